using System;
using System.IO;
using System.Text;
using System.Threading;

namespace AutoUpdate.Base
{
    /// <summary>
    /// Appends one timestamped line per call to a text file. Write failures never throw; they show
    /// only in the return value of Add.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Caminho do diretório de log
        /// </summary>
        public string _DiretorioLog;

        /// <summary>
        /// Indica se a data é acrescentada ao nome do arquivo de log.
        /// </summary>
        private bool IncluirDataNomeLog;

        private string NomeLog = "";

        /// <summary>
        /// Construtor do log
        /// </summary>
        /// <param name="nomeLog">Nome do arquivo de log</param>
        /// <param name="diretorioLog">Diretório onde os arquivos de log serão criados</param>
        /// <param name="incluirDataNomeArquivo">Indica se deverá ser acrescentada a data ao nome do arquivo de log.</param>
        public Log(string nomeLog, string diretorioLog, bool incluirDataNomeArquivo)
        {
            // Whitespace-only names are rejected because the name becomes the file name.
            if (string.IsNullOrWhiteSpace(nomeLog))
                throw new ArgumentNullException("Nome do log Inválido");

            if (string.IsNullOrEmpty(diretorioLog))
            {
                this._DiretorioLog = Path.GetTempPath(); //Caso não informade um caminho de log, guarda o log no TEMP do usuario.
            }
            else
            {
                // The directory is joined to the file name with no separator added, so it must end
                // with one.
                this._DiretorioLog = diretorioLog;
            }

            this.NomeLog = nomeLog;
            this.IncluirDataNomeLog = incluirDataNomeArquivo;
        }

        /// <summary>
        /// Grava um log de texto no arquivo definido no construtor
        /// </summary>
        /// <param name="mensagem">Mensagem de Log</param>
        /// <returns></returns>
        public bool Add(string mensagem)
        {
            if (string.IsNullOrWhiteSpace(mensagem))
            {
                mensagem = "{Log invocado sem parametro}";
            }

            // Newlines are replaced so each message stays on one log line.
            mensagem = mensagem.Replace("\n", " | ");

            string NomeLogAux, hora;
            DateTime data = DateTime.Now;
            bool indicaErro = false;

            hora = data.ToLongTimeString();

            if (this.IncluirDataNomeLog)
            {
                // Gives a name like dotUpdater-yyyyMMdd.txt, so each day writes to a new file.
                NomeLogAux = this.NomeLog + "-" + data.ToString("yyyyMMdd") + ".txt";
            }
            else
            {
                NomeLogAux = this.NomeLog + ".txt";
            }

            try
            {
                FileInfo arquivoLogAux = new FileInfo(this._DiretorioLog + NomeLogAux);
                StringBuilder msgLog = new StringBuilder();
                msgLog.Append(hora);
                msgLog.Append(": ");
                // No separator follows the user name, so the message text comes right after it.
                msgLog.Append(string.Format("{0}-{1}", Environment.MachineName, Environment.UserName));
                msgLog.Append(mensagem);
               
                // Created on first write, so the configured log directory need not exist
                // beforehand.
                if (!(Directory.Exists(this._DiretorioLog)))
                {
                    Directory.CreateDirectory(this._DiretorioLog);
                }

                if (!arquivoLogAux.Exists)
                {
                    StreamWriter stArquivoLogAux = arquivoLogAux.CreateText();
                    Thread.Sleep(300);
                    stArquivoLogAux.Close();
                }

                //gravação da mensagem de erro ao final do arquivo
                StreamWriter sw = new StreamWriter(arquivoLogAux.FullName, true, Encoding.UTF8, msgLog.ToString().Length);
                sw.WriteLine(msgLog.ToString());
                sw.Close();
            }
            catch
            {
                // Any failure, such as a bad path or a locked file, is swallowed. Callers see only
                // false.
                indicaErro = true;
            }

            return !indicaErro;
        }

        /// <summary>
        /// Realiza o fim de log do processo do serviço
        /// </summary>
        /// <param name="indicaErro"> Indica erro no processo finalizado</param>
        public void endProcess(bool indicaErro)
        {
            string log = "Processo finalizado com ";
            if (indicaErro == true)
            {
                log = log + "erros.";
            }
            else
            {
                log = log + "sucesso.";
            }

            this.Add(log);
        }

        /// <summary>
        /// Cria o início do log.
        /// </summary>
        public void startProcess()
        {
            this.Add(string.Format("Processo {0} iniciado", this.NomeLog));
        }
    }
}
