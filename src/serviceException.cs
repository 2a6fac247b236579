using System;

namespace AutoUpdate.Base
{
    /// <summary>
    /// Exceção do autoUpdate
    /// </summary>
    public class ServiceException : Exception
    {
        private string possivelSolucao;

        /// <summary>
        /// Construtor da exceção AutoUpdateApp
        /// </summary>
        /// <param name="mensagemErro">Descrição da falha ocorrida</param>
        /// <param name="possivelSolucao">Possíveis soluções para o erro ocorrido</param>
        public ServiceException(string mensagemErro, string possivelSolucao) : base(mensagemErro)
        {
            // Read only by ToString, whose text is what ServiceApllication logs.
            this.possivelSolucao = possivelSolucao;
        }

        /// <summary>
        /// Retorna a exceção
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Replaces the default format, so the log shows no stack trace or exception type.
            return this.Message + " Solução: " + this.possivelSolucao;
        }
    }
}
