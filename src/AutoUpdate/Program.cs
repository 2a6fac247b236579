/*
 * Waits five seconds, runs one configured update through ServiceApllication, then logs whether it
 * ended with errors.
 */
using AutoUpdate.Base;
using System.Threading;

namespace AutoUpdate
{
    class Program
    {
        static void Main(string[] args)
        {
            //Executar timer aguardando fechar o Sistema
            Thread.Sleep(5000);

            ServiceApllication app = new ServiceApllication();
            app.startApllication(args);
            app.finalizeApllication();
        }
    }
}
