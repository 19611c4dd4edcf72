/*
 * Tests the FILE watcher feeding the CMPS viewer. Case numbers written to a watched file must
 * reach the viewer's open.txt, checked and cleaned. The Service must start the same chain, and a
 * deleted watched file must not block Run. CheckConfiguration must report a missing watched file
 * and a missing viewer folder.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BriraRa.CaseLauncher.Tests
{
    public class CmpsTests
    {
        /// <summary>
        /// A number is kept only when it starts with an upper-case letter, and the two word groups
        /// of a "word-word" number are joined.
        /// </summary>
        private const string Rules = "CheckCaseNumber true\nCheckRegEx ^[A-Z]\nRemoveByRegex true\nRemoveRegEx ^(\\w+)-(\\w+)$";

        [Fact]
        public void WatchedFileNumbersReachOpenTxtCheckedAndCleaned()
        {
            string watched = Setup.Write("case.txt", "");
            Setup.Configure("Watcher FILE", "WatcherUrl " + watched, "Viewer CMPS", "CheckCasesDirectly false", Rules);
            var connector = WatcherConnectorFactory.GetConnector();
            using (var watcher = WatcherConnectorFactory.GetWatcher())
            {
                Assert.Empty(watcher.CheckConfiguration());
                Assert.Empty(connector.CheckConfiguration());
                watcher.Run(connector);

                // "A-1" becomes "A1". "1-C" is dropped because it starts with a digit. " B/2 "
                // comes out as "B2". The blank line adds nothing.
                File.WriteAllText(watched, "A-1\r\n\r\n1-C\n B/2 \n");
                Setup.Eventually(() => Setup.ReadOpenFile() == "Id:[\"A1\",\"B2\"]");
                // A system.txt file must appear in the interop folder beside the Open folder.
                Assert.True(File.Exists(Path.Combine(Setup.Interop, "system.txt")));
                watcher.Stop();
            }

            // Disposing the connector must remove open.txt.
            connector.Dispose();
            Assert.False(File.Exists(Setup.OpenFile));
        }

        [Fact]
        public void ServiceStartsTheWatcherAndTheCaseReachesOpenTxt()
        {
            Setup.Configure("Watcher FILE", "WatcherUrl " + Setup.Write("case.txt", "D4\n"), "Viewer CMPS");
            using (var service = new Service())
            {
                Assert.Empty(service.Init());
                service.Run();
                Setup.Eventually(() => Setup.ReadOpenFile() == "Id:[\"D4\"]");
                service.Stop();
            }
        }

        [Fact]
        public void AWatchedFileDeletedBeforeTheStartDoesNotBlockIt()
        {
            string watched = Setup.Write("case.txt", "E5\n");
            Setup.Configure("Watcher FILE", "WatcherUrl " + watched, "Viewer CMPS");
            var connector = WatcherConnectorFactory.GetConnector();
            using (var watcher = WatcherConnectorFactory.GetWatcher())
            {
                File.Delete(watched);
                // Run must return within five seconds even though its file is gone.
                Assert.True(Task.Run(() => watcher.Run(connector)).Wait(5000));
                watcher.Stop();
            }
        }

        [Fact]
        public void MissingFilesAndFoldersAreReported()
        {
            Setup.Configure("Watcher FILE", "WatcherUrl " + Path.Combine(Setup.Folder, "none.txt"), "Viewer CMPS");
            // The message is the language text followed directly by the missing path.
            Assert.Equal(new[] { LanguageManager.GetValue("FileNotExist") + Path.Combine(Setup.Folder, "none.txt") }, WatcherConnectorFactory.GetWatcher().CheckConfiguration());

            // Moved aside, so that the viewer counts as not installed.
            string aside = Setup.CmpsBase + ".aside";
            Directory.Move(Setup.CmpsBase, aside);
            try
            {
                Assert.Equal(new[] { LanguageManager.GetValue("CMPSNotInstalled") }, WatcherConnectorFactory.GetConnector().CheckConfiguration());
            }
            finally
            {
                // The folder is moved back in finally, because Setup.Configure and the other CMPS
                // tests expect it to exist.
                Directory.Move(aside, Setup.CmpsBase);
            }
        }
    }
}
