/*
 * Watches one configured file and turns each new version of its content into a CaseInfo for the
 * connector. The constructor builds a FileSystemWatcher for that file's name and for last-write
 * changes only, but no events arrive until Run stores the connector and enables them. Each change
 * event reads the whole file, retrying while it is locked, and compares a hash of the text with
 * the last one. Only when the hash differs does it parse the lines into case numbers and call
 * connector.Run. Stop turns events off again, and CheckConfiguration can be called on its own to
 * probe that the file is readable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using BriraRa.CaseLauncher.Interfaces;

namespace BriraRa.CaseLauncher.Watcher
{
    public class FileWatcher : ICaseDataWatcher
    {
        /// <summary>
        /// Reads straight through to the inner watcher, so it is false before Run and after Stop.
        /// </summary>
        public bool IsRunning { get { return watcher.EnableRaisingEvents; } }

        private string uri = null;
        private FileSystemWatcher watcher = null;
        /// <summary>
        /// Hash of the last content passed on. Int32.MaxValue is the start value, so the first read
        /// counts as changed unless its hash is exactly that value.
        /// </summary>
        private int contentHash = Int32.MaxValue;
        private FileInfo fileInfo;
        private ISystemConnector connector;

        public FileWatcher()
        {
            uri = ConfigManager.WatcherUrl;
            fileInfo = new FileInfo(uri);
            // Watching the parent folder with the bare file name as filter limits events to this
            // one file; no events are raised until Run enables them.
            watcher = new FileSystemWatcher(fileInfo.Directory.FullName, fileInfo.Name);
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Changed += new FileSystemEventHandler(ObservedFileChanged);
        }

        public void Dispose()
        {
            if (watcher != null)
            {
                watcher.Dispose();
                watcher = null;
            }

            fileInfo = null;
        }

        public void Run(ISystemConnector connector)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("connector", LanguageManager.GetValue("ConnectorIsNull"));
            }

            // The connector is set before events are enabled because the change handler calls
            // connector.Run and can fire as soon as the next line runs.
            this.connector = connector;

            watcher.EnableRaisingEvents = true;
            if (ConfigManager.CheckCasesDirectly)
            {
                // Simulates a change event so that content already in the file is handled at start
                // instead of waiting for the next write; the handler does not use the null source.
                var e = new FileSystemEventArgs(WatcherChangeTypes.Changed, fileInfo.Directory.FullName, fileInfo.Name);
                ObservedFileChanged(null, e);
            }
        }

        public void Stop()
        {
            Logger.Instance.WriteMessage("Stop watcher.");
            watcher.EnableRaisingEvents = false;
        }

        public List<string> CheckConfiguration()
        {
            var result = new List<string>();

            if (!String.IsNullOrWhiteSpace(uri))
            {
                try
                {
                    // Reading the whole file is the probe and the content is discarded.
                    // FileNotFoundException has to be caught before IOException, which it derives
                    // from; a missing folder raises DirectoryNotFoundException and so reports
                    // CanNotReadFile.
                    File.ReadAllText(uri);
                }
                catch (FileNotFoundException)
                {
                    result.Add(LanguageManager.GetValue("FileNotExist") + uri);
                }
                catch (IOException)
                {
                    result.Add(LanguageManager.GetValue("CanNotReadFile") + uri);
                }
                catch (SecurityException)
                {
                    result.Add(LanguageManager.GetValue("NoFileAccess") + uri);
                }
                catch (UnauthorizedAccessException)
                {
                    result.Add(LanguageManager.GetValue("OsFileAccessError") + uri);
                }
            }
            else
            {
                result.Add(LanguageManager.GetValue("MonitorFileNotDefined"));
            }

            // An empty list means the file could be read.
            return result;
        }

        private void ObservedFileChanged(object source, FileSystemEventArgs e)
        {
            Logger.Instance.WriteMessage("Observed file changed.");
            // string.Equals here is an ordinal, case-sensitive comparison of the full paths.
            if (e.FullPath.Equals(fileInfo.FullName))
            {
                // Blocks the watcher thread until the file can be read. GetContent retries with no
                // limit while the file is held, and gives up when it is missing.
                var task = Task.Run<string>(async () => { return await GetContent(); });
                task.Wait();
                var newContent = task.Result;
                // One save can raise several Changed events, and the hash check stops identical
                // content from running the connector again.
                if (ContentIsChanged(newContent))
                {
                    Logger.Instance.WriteMessage("New content: " + newContent.Replace("\r\n", ", ").Replace("\n", ", "));

                    var caseInfo = CreateInfo(newContent);

                    if (caseInfo == null)
                    {
                        return;
                    }

                    connector.Run(caseInfo);
                }
            }
        }

        private async Task<string> GetContent()
        {
            string content = null;

            do
            {
                try
                {
                    content = File.ReadAllText(fileInfo.FullName);
                }
                catch (IOException exc) when (!(exc is FileNotFoundException) && !(exc is DirectoryNotFoundException))
                {
                    // IOException usually means the writer still holds the file. Retries every 10
                    // ms until the read succeeds. A missing file or folder is handled below.
                    content = null;
                    await Task.Delay(10);
                }
                catch (Exception exc)
                {
                    Logger.Instance.WriteMessage(exc.Message);
                    Logger.Instance.WriteMessage(exc.StackTrace);
                    // Any other failure, including a missing file or folder, ends the retry loop
                    // with empty content. If that differs from the last content, it leads to a
                    // CaseInfo without numbers.
                    content = "";
                }
            }
            while (content == null);

            // Line ends are normalized so that CreateInfo only has to split on '\n': "A\r\nB\rC"
            // becomes "A\nB\nC".
            return content.Replace("\r\n", "\n").Replace("\r", "\n");
        }

        private bool ContentIsChanged(string content)
        {
            // Only the hash is stored, so two different texts with equal hash codes count as
            // unchanged.
            int hash = content.GetHashCode();

            if (contentHash == hash)
            {
                return false;
            }
            else
            {
                contentHash = hash;
                return true;
            }
        }

        private CaseInfo CreateInfo(string content)
        {
            CaseInfo caseInfo = new CaseInfo();

            var lines = content.Split('\n');
            foreach (var line in lines)
            {
                if (!String.IsNullOrWhiteSpace(line))
                {
                    var l = line.Trim();
                    // Each trimmed line is checked as it stands and only then rewritten by
                    // Replacer. Lines that fail the check are dropped, and duplicates are kept.
                    if (CaseNumberChecker.CheckNumber(l))
                    {
                        l = Replacer.Replace(l);
                        caseInfo.CaseNumbers.Add(l);
                    }
                }
            }

            return caseInfo;
        }
    }
}
