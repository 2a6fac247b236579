using AutoUpdate.Util;
using System;

namespace AutoUpdate.Base
{
    /// <summary>
    /// Classe modelo com as configurações da aplicação
    /// Essa classe carrega as configurações a partir dos parâmetros de execução da aplicação
    /// </summary>
    public class ServiceConfig
    {
        //Propriedades de configuração da classe
        public String _DIRECTORY_LOG;
        public String _DIRECTORY_UPDATER;
        public String _DIRECORY_UPDATER_FILES;
        public String _FILE_CONTROL_UPDATE;
        public String _VERSION;
        public String _CODIGO_FILIAL;

        /// <summary>
        /// prepareArguments throws ServiceException unless there are exactly six arguments.
        /// </summary>
        public void loadConfig(String[] args)
        {
            Arguments argumentos = new Arguments();
            argumentos.prepareArguments(args);

            // Directory fields end with the separator so file names can be appended directly. The
            // control file path and the values are kept as given.
            _DIRECTORY_LOG = argumentos._DIRECTORY_LOG.AddBs();
            _DIRECTORY_UPDATER = argumentos._DIRECTORY_UPDATER.AddBs();
            _DIRECORY_UPDATER_FILES = argumentos._DIRECORY_UPDATER_FILES.AddBs();
            _FILE_CONTROL_UPDATE = argumentos._FILE_CONTROL_UPDATE;
            _VERSION = argumentos._VERSION;
            _CODIGO_FILIAL = argumentos._CODIGO_FILIAL;     
        }
    }
}
