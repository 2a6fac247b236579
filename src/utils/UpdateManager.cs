/*
 * Replaces the application's top-level files with the contents of a versioned zip, then writes a
 * SQL script that records the new version. startUpdate drives the sequence: renameFiles moves
 * current files aside under an OLD_ prefix, extractUpdate unpacks into the freed names,
 * deleteRenameFiles removes the set-aside copies and the control file, and createScriptUpdate
 * writes the script. If renaming or extraction fails, undoRenameFiles restores the prefixed files
 * and a ServiceException is thrown.
 */
using AutoUpdate.Base;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
namespace AutoUpdate.Util
{
    public class UpdateManager
    {
        private ServiceConfig config;
        /// <summary>
        /// renameFiles skips any name containing this marker anywhere, while the undo and delete
        /// steps select names that start with it.
        /// </summary>
        private string _PREFIX_RENAME = "OLD_";
      
        public UpdateManager(ServiceConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// Returns true whenever it does not throw; rename, extraction and script failures surface
        /// as ServiceException, and the result of deleteRenameFiles is ignored.
        /// </summary>
        public bool startUpdate()
        {
            //Prepara o update renomeando os arquivos
            //Este comando retorna apenas em situações de erro, 
            //caso haja sucesso a aplicaçao continua e substitui os arquivos

            int quantidadeMaximaTentativasRenomearArquivos = 10;
            int tentativa = 0;
            // Up to 10 rename passes with a 2-second pause after each failure, including the last,
            // so giving up takes about 20 seconds; repeating a partial pass is harmless because
            // already prefixed files are skipped.
            while (tentativa < quantidadeMaximaTentativasRenomearArquivos)
            {
                if (renameFiles())
                {
                    break;
                }
                tentativa++;
                //Aguarda 2 segundos
                Thread.Sleep(2000);
            }
            //Esgotou as tentativas, desiste e dispara exceção
            if (tentativa >= quantidadeMaximaTentativasRenomearArquivos)
            {
                undoRenameFiles();
                throw new ServiceException("O aplicativo não conseguiu atualizar os arquivos do sistema.\nNão foi possível renomear os arquivos.",
                    "Verifique as permissões de acesso");
            }
            //extrai e apaga diretorio da versao se ok
            if (extractUpdate())
            {
                //cria script de atualização
                deleteRenameFiles();
                // The OLD_ copies are already deleted by this point, so a script failure throws
                // without any rollback.
                createScriptUpdate();
            }
            else
            {
                // Extraction may have stopped part way; the undo overwrites any extracted file
                // that shares a restored name.
                undoRenameFiles();
                throw new ServiceException("O aplicativo não conseguiu extrair os arquivos do sistema para realizar a atualização.\nNão foi possível renomear os arquivos.",
                        "Verifique as permissões de acesso");
            }
                      
            return true;
        }

        /// <summary>
        /// Renomeia os arquivos, idependente da versão.
        /// Indica erro caso algum arquivo esteja bloqueado por outro processo.
        /// </summary>
        /// <returns></returns>
        public bool renameFiles()
        {
            try
            {
                DirectoryInfo diretorioApp = new DirectoryInfo(config._DIRECTORY_UPDATER);
                foreach (FileInfo _File in diretorioApp.GetFiles("*", SearchOption.TopDirectoryOnly))
                {
                    if (!_File.Name.Contains(_PREFIX_RENAME))
                    {
                        // Example: C:\App\Main.dll becomes C:\App\OLD_Main.dll.
                        String newName = _File.Directory.ToString().AddBs() + _PREFIX_RENAME + _File.Name;
                        File.Move(_File.FullName, newName);
                    }
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Only I/O and access errors count as a retryable failure; files renamed earlier
                // in the pass stay renamed.
                return false;
            }
        }

        /// <summary>
        /// Desfaz o rename dos arquivos
        /// </summary>
        /// <returns></returns>
        public bool undoRenameFiles()
        {
            try
            {
                DirectoryInfo diretorioApp = new DirectoryInfo(config._DIRECTORY_UPDATER);
                foreach (FileInfo _File in diretorioApp.GetFiles(_PREFIX_RENAME + "*", SearchOption.TopDirectoryOnly))
                {
                    // Replace strips every OLD_ occurrence, not only the prefix: OLD_Main.dll goes
                    // back to Main.dll.
                    String newName = _File.Directory.ToString().AddBs() + _File.Name.Replace(_PREFIX_RENAME, "");
                    // Overwrite is needed because an extracted file may already occupy the
                    // original name.
                    File.Move(_File.FullName, newName, true);
                }

                //apaga o arquivo de controle do diretório de update
                if (File.Exists(config._FILE_CONTROL_UPDATE))
                {
                    // The control file is removed whether the update is undone here or completed
                    // in deleteRenameFiles.
                    File.Delete(config._FILE_CONTROL_UPDATE);
                }

                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool deleteRenameFiles()
        {
            try
            {
                DirectoryInfo diretorioApp = new DirectoryInfo(config._DIRECTORY_UPDATER);
                foreach (FileInfo _File in diretorioApp.GetFiles(_PREFIX_RENAME + "*", SearchOption.TopDirectoryOnly))
                {
                    File.Delete(_File.FullName);
                }

                //apaga o arquivo de controle do diretório de update
                if (File.Exists(config._FILE_CONTROL_UPDATE))
                {
                    File.Delete(config._FILE_CONTROL_UPDATE);
                }

                return true;
            }
            catch (IOException)
            {
                // Only IOException is absorbed here, and startUpdate ignores the returned false.
                return false;
            }
        }

        //Extrai a atualização

        public bool extractUpdate()
        {
            try
            {
                // Example: version 2.1 gives <files dir>\2.1_Update.zip.
                String versionFilesUpdate = config._DIRECORY_UPDATER_FILES.AddBs() + config._VERSION + "_Update.zip";
                if (File.Exists(versionFilesUpdate))
                {
                    // This overload does not overwrite existing files, so it depends on
                    // renameFiles having moved the current names out of the way.
                    ZipFile.ExtractToDirectory(versionFilesUpdate, config._DIRECTORY_UPDATER);
                    // The package is deleted only after a full extraction, so a failed run leaves
                    // it in place.
                    File.Delete(versionFilesUpdate);
                    return true;
                }

                // A missing package counts as a failure, which makes startUpdate undo the renames.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void createScriptUpdate()
        {
            try
            {
                String scriptName = "AutoUpdate.sql";
                String directoryScriptSQL = Path.Combine("Userprograms", "Scripts").AddBs();
                // Single quotes are doubled so the values stay inside their SQL string literals,
                // and null becomes empty: a'b is written as a''b.
                String scriptUpdateVersion = string.Format(@"INSERT INTO LOJA_EVENTOS_LOG( CODIGO_FILIAL,TERMINAL,DATA_EVENTO,ID_EVENTO,TIPO_EVENTO,HISTORICO)
                                   VALUES('{0}','0',getdate(),'1','78', 'Sistema de Update atualizado para a versao: {1}')",
                                   (config._CODIGO_FILIAL ?? "").Replace("'", "''"), (config._VERSION ?? "").Replace("'", "''"));

                //verifica diretórios de criação do script
                DirectoryInfo diretorioScript = Directory.GetParent(Directory.GetParent(config._DIRECTORY_UPDATER).ToString());
                // Because _DIRECTORY_UPDATER ends with a separator, the first GetParent only trims
                // it: C:\Sys\Updater\ gives C:\Sys\Updater and then C:\Sys, so the folder checked
                // is C:\Sys\Userprograms\Scripts\.
                if (!Directory.Exists(diretorioScript.ToString().AddBs() + directoryScriptSQL))
                {
                    throw new ServiceException("Pasta de rotinas do sistema não encontrado.", "Verifique as permissões de acesso");
                }

                if (File.Exists(diretorioScript + directoryScriptSQL + scriptName))
                {
                    File.Delete(diretorioScript + directoryScriptSQL + scriptName);
                }


                //cria script com o UPDATE DO SISTEMA
                using (StreamWriter sw = File.CreateText(diretorioScript.ToString().AddBs() + directoryScriptSQL + scriptName))
                {
                    sw.WriteLine(scriptUpdateVersion);
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                // Every failure, including the missing-folder exception above, is wrapped again
                // with the inner exception's full text.
                throw new ServiceException(string.Format("Erro ao criar script de atualização. Erro: {0}", e.ToString()),
                    "Verifique permissões de acesso na máquina");
            }

        }
    }
}
