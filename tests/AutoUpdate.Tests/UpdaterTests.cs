/*
 * Tests the updater end to end by building a throwaway application folder under the system temp
 * path and running the service the way the program entry point does. Each test prepares its folder
 * with montar, runs executar, and checks the files, the generated SQL script and the last lines of
 * the day's log. In that log the second-to-last line carries the error and the last line the final
 * status. The last test exercises the Log class directly.
 */
using AutoUpdate.Base;
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace AutoUpdate.Tests
{
    // Uma única classe: o xunit roda os testes em sequência e o log de parâmetros incorretos (pasta temp) não se mistura.
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xunit creates a new instance for every test, so each test gets its own GUID-named root,
        /// and Dispose removes it recursively afterwards.
        /// </summary>
        private readonly string raiz = Path.Combine(Path.GetTempPath(), "dotUpdaterTests-" + Guid.NewGuid().ToString("N"));
        private string App => Path.Combine(raiz, "Sistema", "Updater");
        private string Script => Path.Combine(raiz, "Sistema", "Userprograms", "Scripts", "AutoUpdate.sql");
        public void Dispose()
        {
            if (Directory.Exists(raiz)) Directory.Delete(raiz, true);
        }

        /// <summary>
        /// The log file name the tests expect is the prefix, the local date as yyyyMMdd and .txt.
        /// </summary>
        private static string NomeLog => "dotUpdater-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";

        // Pasta da aplicação com a.txt, b.txt e control.txt; o zip troca a.txt e traz c.txt.
        private void montar(bool comZip, bool comScripts)
        {
            Directory.CreateDirectory(Path.Combine(App, "files"));
            File.WriteAllText(Path.Combine(App, "a.txt"), "velho");
            File.WriteAllText(Path.Combine(App, "b.txt"), "antigo");
            File.WriteAllText(Path.Combine(App, "control.txt"), "controle");
            if (comScripts)
                Directory.CreateDirectory(Path.GetDirectoryName(Script));
            if (comZip)
            {
                // Only a.txt and c.txt are packed, so a successful run is expected to replace
                // a.txt, add c.txt and leave no b.txt behind.
                using var zip = ZipFile.Open(Path.Combine(App, "files", "2.0_Update.zip"), ZipArchiveMode.Create);
                using (var w = new StreamWriter(zip.CreateEntry("a.txt").Open())) w.Write("novo");
                using (var w = new StreamWriter(zip.CreateEntry("c.txt").Open())) w.Write("criado");
            }
        }

        // Como Program.Main, sem a espera de 5 s; devolve as linhas do log.
        private static string[] executar(string pastaLog, params string[] args)
        {
            // Start and finalize run back to back with no wait, and the log is read only after
            // finalizeApllication returns.
            var app = new ServiceApllication();
            app.startApllication(args);
            app.finalizeApllication();
            return File.ReadAllLines(Path.Combine(pastaLog, NomeLog));
        }

        /// <summary>
        /// The arguments, in order, are the application folder, log subfolder, package subfolder,
        /// control file, version, and a value with an apostrophe that the first test expects
        /// doubled inside the SQL VALUES clause.
        /// </summary>
        private string[] executar() => executar(Path.Combine(App, "log"), App, "log", "files", "control.txt", "2.0", "0'01");

        [Fact]
        public void Atualiza_arquivos_e_cria_script()
        {
            montar(comZip: true, comScripts: true);
            string[] log = executar();

            Assert.Equal("novo", File.ReadAllText(Path.Combine(App, "a.txt")));
            Assert.Equal("criado", File.ReadAllText(Path.Combine(App, "c.txt")));
            Assert.False(File.Exists(Path.Combine(App, "b.txt")));
            // After success, no OLD_ backup copies may remain next to the updated files.
            Assert.Empty(Directory.GetFiles(App, "OLD_*"));
            Assert.False(File.Exists(Path.Combine(App, "files", "2.0_Update.zip")));
            Assert.False(File.Exists(Path.Combine(App, "control.txt")));
            string sql = File.ReadAllText(Script);
            Assert.Contains("INSERT INTO LOJA_EVENTOS_LOG", sql);
            Assert.Contains("VALUES('0''01'", sql);
            Assert.Contains("versao: 2.0", sql);
            Assert.EndsWith("finalizado com sucesso.", log[^1]);
        }

        [Fact]
        public void Parametros_incorretos_registram_erro_no_temp()
        {
            // With a single argument there is no application folder to log into, so the log is
            // read from the temp folder, as the class comment says.
            string[] log = executar(Path.GetTempPath(), "só um");

            Assert.Contains("Parâmetros de entrada da aplicação incorretos", log[^2]);
            Assert.EndsWith("finalizado com erros.", log[^1]);
        }

        [Fact]
        public void Sem_pacote_desfaz_renomeacao()
        {
            // There is no zip in files, so the test expects the renamed files back under their
            // original names and the control file still removed.
            montar(comZip: false, comScripts: true);
            string[] log = executar();

            Assert.Equal("velho", File.ReadAllText(Path.Combine(App, "a.txt")));
            Assert.Equal("antigo", File.ReadAllText(Path.Combine(App, "b.txt")));
            Assert.Empty(Directory.GetFiles(App, "OLD_*"));
            Assert.False(File.Exists(Path.Combine(App, "control.txt")));
            Assert.Contains("não conseguiu extrair", log[^2]);
            Assert.EndsWith("finalizado com erros.", log[^1]);
        }

        [Fact]
        public void Extracao_parcial_restaura_arquivos()
        {
            montar(comZip: false, comScripts: true);
            // The repeated a.txt entry makes extraction fail partway, and the test expects the old
            // contents restored with no OLD_ leftovers.
            using (var zip = ZipFile.Open(Path.Combine(App, "files", "2.0_Update.zip"), ZipArchiveMode.Create))
                foreach (string nome in new[] { "a.txt", "b.txt", "a.txt" })
                    using (var w = new StreamWriter(zip.CreateEntry(nome).Open())) w.Write("novo");
            string[] log = executar();

            Assert.Equal("velho", File.ReadAllText(Path.Combine(App, "a.txt")));
            Assert.Equal("antigo", File.ReadAllText(Path.Combine(App, "b.txt")));
            Assert.Empty(Directory.GetFiles(App, "OLD_*"));
            Assert.EndsWith("finalizado com erros.", log[^1]);
        }

        // Pasta da aplicação imutável (chattr +i): renomear e apagar negam acesso, mesmo como root.
        [Fact]
        public void Acesso_negado_registra_erro()
        {
            montar(comZip: true, comScripts: true);
            // The log folder is created before the folder is made immutable, because no new entry
            // can be created inside it afterwards.
            Directory.CreateDirectory(Path.Combine(App, "log"));
            // This needs the chattr tool and the rights to set the immutable flag. The flag is
            // cleared in finally so that Dispose can still delete the folder if executar throws.
            void chattr(string flag) => System.Diagnostics.Process.Start("chattr", new[] { flag, App }).WaitForExit();
            chattr("+i");
            string[] log;
            try { log = executar(); } finally { chattr("-i"); }

            Assert.Equal("velho", File.ReadAllText(Path.Combine(App, "a.txt")));
            Assert.Contains("não conseguiu atualizar", log[^2]);
            Assert.EndsWith("finalizado com erros.", log[^1]);
        }

        [Fact]
        public void Sem_pasta_de_scripts_atualiza_e_registra_erro()
        {
            // Without the Scripts folder the files are still updated, but the run ends with
            // errors.
            montar(comZip: true, comScripts: false);
            string[] log = executar();

            Assert.Equal("novo", File.ReadAllText(Path.Combine(App, "a.txt")));
            Assert.Contains("Pasta de rotinas do sistema não encontrado", log[^2]);
            Assert.EndsWith("finalizado com erros.", log[^1]);
        }

        [Fact]
        public void Log_grava_mensagens_no_arquivo_do_nome()
        {
            // The folder is passed with a trailing separator, and the file is expected directly
            // inside raiz.
            string pasta = raiz + Path.DirectorySeparatorChar;
            var log = new Log("teste", pasta, true);
            // An empty message is written as a placeholder, and a newline inside a message becomes
            // " | ", as the asserts below check.
            log.Add("");
            log.Add("linha1\nlinha2");
            log.endProcess(true);
            // With false as the third argument the file name carries no date, so a second file,
            // teste.txt, is expected.
            new Log("teste", pasta, false).Add("sem data");

            string[] linhas = File.ReadAllLines(Path.Combine(raiz, "teste-" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.EndsWith("{Log invocado sem parametro}", linhas[0]);
            Assert.EndsWith("linha1 | linha2", linhas[1]);
            Assert.EndsWith("Processo finalizado com erros.", linhas[2]);
            Assert.EndsWith("sem data", File.ReadAllText(Path.Combine(raiz, "teste.txt")).TrimEnd());
        }
    }
}
