/*
 * Runs one update: reads the six arguments into ServiceConfig, points the log at the configured
 * directory, hands the config to UpdateManager, and records whether a ServiceException occurred so
 * that finalizeApllication can log success or errors.
 */
using AutoUpdate.Base;
using AutoUpdate.Util;
using System;

namespace AutoUpdate
{
    class ServiceApllication
    {
        private Log log;
        private ServiceConfig config;

        private string logName = "dotUpdater";
        private bool indicaErro = false;

        public ServiceApllication()
        {
            // An empty directory makes Log write to the user's temp folder until startApllication
            // swaps in the configured one.
            this.log = new Log(logName, "", true);
            this.config = new ServiceConfig();
        }

        public void startApllication(String[] args)
        {
            try
            {
                //Leitura das configurações da aplicação
                this.config.loadConfig(args);

                //update log directory
                log._DiretorioLog = config._DIRECTORY_LOG;

                log.Add("Iniciando atualização do aplicativo dotUpdater...");
                log.Add("Diretório da aplicação: " + this.config._DIRECTORY_UPDATER);

                UpdateManager updateManager = new UpdateManager(config);
                updateManager.startUpdate();
            }
            catch (ServiceException e)
            {
                log.Add(e.ToString());
                // Only ServiceException is caught; any other exception leaves startApllication, so
                // Main never reaches finalizeApllication.
                indicaErro = true;
            }
        }

        public void finalizeApllication()
        {
            String mensagem = "Processo de atualização finalizado com ";
            if (indicaErro)
            {
                mensagem += "erros.";
            }
            else
            {
                mensagem += "sucesso.";
            }
            log.Add(mensagem);
        }
    }
}
