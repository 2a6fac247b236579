using AutoUpdate.Util;
using System;

namespace AutoUpdate.Base
{
    /// <summary>
    /// Responsável por coletar e carregar os parametros de execução da aplicação.
    /// </summary>
    class Arguments
    {
        //propriedades que recebem os argumentos da aplicação
        //São os únicos campos que recebem os paramêtros na execução do sistema.
        public String _DIRECTORY_UPDATER;
        public String _DIRECTORY_LOG;
        public String _DIRECORY_UPDATER_FILES;
        public String _FILE_CONTROL_UPDATE;
        public String _VERSION;
        public String _CODIGO_FILIAL;
          
        /// <summary>
        /// Expects exactly six arguments: updater directory; log directory, files directory and
        /// control file relative to it; version; _CODIGO_FILIAL.
        /// </summary>
        public void prepareArguments(String[] args)
        {
            if (args.Length != 6)
            {
                String parametros = "";
                foreach(var arg in args) {
                    parametros += arg + "|";
                }
                // The received arguments are listed joined by '|', e.g. a, b gives "a|b|".
                throw new ServiceException(string.Format("Parâmetros de entrada da aplicação incorretos. Número de parâmetros {0} parametros: {1} ", args.Length, parametros),
                                           "Verifique se o aplicativo está atualizado");
            }

            _DIRECTORY_UPDATER =   args[0].AddBs();
            // With "app" as argument 0 and "logs" as argument 1, on Windows this gives "app\logs".
            _DIRECTORY_LOG = _DIRECTORY_UPDATER +  args[1];
            _DIRECORY_UPDATER_FILES = _DIRECTORY_UPDATER +  args[2];
            _FILE_CONTROL_UPDATE = _DIRECTORY_UPDATER + args[3];
            _VERSION = args[4];
            _CODIGO_FILIAL = args[5];   
        }
    }
}
