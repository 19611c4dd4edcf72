/*
 * Tests how config.cfg is read: comments, blank lines, key case, and ConfigUrl chaining to a file.
 * Also covers loading language packs, the factories that build watchers and connectors by name,
 * the errors of Service.Init, and the call counting of the TestSys information system.
 */
using System;
using System.IO;
using System.Linq;
using BriraRa.CaseLauncher.Connector;
using BriraRa.CaseLauncher.Watcher;
using Xunit;

namespace BriraRa.CaseLauncher.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ConfigIsReadWithCommentsBlankLinesAndKeyCase()
        {
            // "# Viewer DSS" is skipped as a comment and the blank and whitespace-only lines are
            // ignored. "vIeWeR" matches despite its case, and a value runs to the end of the line,
            // spaces included. Keys that are not set leave WatcherUrl null and Watcher at
            // NOWATCHER.
            Setup.Configure("# Viewer DSS", "", "  ", "vIeWeR cmps", "RPM 30", "ViewerUrl http://host/a b");

            Assert.Equal(WatcherConnectorFactory.Viewer.CMPS, ConfigManager.Viewer);
            Assert.Equal(30, ConfigManager.RPM);
            Assert.Equal("http://host/a b", ConfigManager.ViewerUrl);
            Assert.Null(ConfigManager.WatcherUrl);
            Assert.Equal(WatcherConnectorFactory.Watcher.NOWATCHER, ConfigManager.Watcher);
        }

        [Fact]
        public void ConfigUrlChainsToAnotherFileAndAMissingFileGivesItsError()
        {
            // The Viewer DSS in the chained file wins over the Viewer CMPS in config.cfg.
            string other = Setup.Write("other.cfg", "Viewer DSS\nLanguage en\nLogPath " + Setup.Folder);
            Setup.Configure("Viewer CMPS", "ConfigUrl " + other);
            Assert.Equal(WatcherConnectorFactory.Viewer.DSS, ConfigManager.Viewer);
            Assert.Equal("en", ConfigManager.Language);

            File.Delete(Setup.ConfigFile);
            // A missing config.cfg and a ConfigUrl that points at a missing file give the same
            // single error.
            Assert.Equal(new[] { "Config file not exists." }, ConfigManager.ReloadConfig());

            File.WriteAllText(Setup.ConfigFile, "ConfigUrl " + Path.Combine(Setup.Folder, "missing.cfg"));
            Assert.Equal(new[] { "Config file not exists." }, ConfigManager.ReloadConfig());
        }

        [Fact]
        public void LanguagePackIsLoadedAndMissingKeysAndPacksShow()
        {
            Setup.Configure("Language EN");
            Assert.True(LanguageManager.LanguagePackIsLoaded);
            Assert.Equal("Configuration error", LanguageManager.ConfigurationError);
            // A missing key comes back as its name in square brackets.
            Assert.Equal("[NoSuchKey]", LanguageManager.GetValue("NoSuchKey"));
            Assert.Equal(new[] { "DE", "EN" }, LanguageManager.GetPackages().OrderBy(p => p));

            // The file is written directly instead of through Setup.Configure, which would call
            // LoadLanguagePack itself and throw there.
            File.WriteAllText(Setup.ConfigFile, "Language xx");
            ConfigManager.ReloadConfig();
            Assert.Throws<ApplicationException>(() => LanguageManager.LoadLanguagePack());
            // Program checks this flag before it uses the pack's Error caption.
            Assert.False(LanguageManager.LanguagePackIsLoaded);
        }

        [Theory]
        [InlineData("FILE", typeof(FileWatcher))]
        [InlineData("http1", typeof(Http1Watcher))]
        [InlineData("HTTP2", typeof(Http2Watcher))]
        [InlineData("NOWATCHER", null)]
        public void FactoryMakesTheConfiguredWatcher(string watcher, Type type)
        {
            // WatcherUrl names an existing file so that the FILE watcher can be built. Names match
            // in any case ("http1"). NOWATCHER gives null, and a using on null simply skips
            // disposal.
            Setup.Configure("Watcher " + watcher, "WatcherUrl " + Setup.Write("case.txt", ""));
            using (var made = WatcherConnectorFactory.GetWatcher())
            {
                Assert.Equal(type, made?.GetType());
            }
        }

        [Theory]
        [InlineData("DSS", typeof(DSSConnector))]
        [InlineData("cmps", typeof(CMPSConnector))]
        [InlineData("NOVIEWER", null)]
        public void FactoryMakesTheConfiguredConnector(string viewer, Type type)
        {
            Setup.Configure("Viewer " + viewer);
            Assert.Equal(type, WatcherConnectorFactory.GetConnector()?.GetType());
        }

        [Fact]
        public void UnknownWatcherNameThrowsAndHttp1IsNotImplemented()
        {
            Setup.Configure("Watcher FTP");
            // An unknown name throws. HTTP1 is built, but its check reports it as not implemented.
            Assert.Throws<ArgumentException>(() => WatcherConnectorFactory.GetWatcher());

            Setup.Configure("Watcher HTTP1", "WatcherUrl http://127.0.0.1/");
            Assert.Equal(new[] { "Not implemented yet." }, WatcherConnectorFactory.GetWatcher().CheckConfiguration());
        }

        [Fact]
        public void ServiceInitReportsMissingWatcherAndConnector()
        {
            // With an empty configuration, Init must report both the watcher and the connector as
            // undefined.
            Setup.Configure();
            var errors = new Service().Init();
            Assert.Contains(LanguageManager.GetValue("WatcherNotDefined"), errors);
            Assert.Contains(LanguageManager.GetValue("ConnectorNotDefined"), errors);
        }

        [Fact]
        public void TestSystemOpensAtTheFifthCallAndClosesAtTheFiveThousandth()
        {
            // Under TestSys, IsOpen depends on the call count. Calls 1 to 4 return false, calls 5
            // to 4999 (indices 4 to 4998) return true, and call 5000 returns false again.
            Setup.Configure("CheckInfSysIsOpen TestSys");
            var calls = Enumerable.Range(1, 5000).Select(i => InformationSystemChecker.IsOpen()).ToList();
            Assert.All(calls.Take(4), open => Assert.False(open));
            Assert.All(calls.Skip(4).Take(4995), open => Assert.True(open));
            Assert.False(calls[4999]);

            Setup.Configure();
            // Without CheckInfSysIsOpen, the system counts as open.
            Assert.True(InformationSystemChecker.IsOpen());
        }
    }
}
