/*
 * Tests the HTTP watchers, the DSS connector and ConfigUrl against a StubServer on a free loopback
 * port, which answers from a JSON data file. xUnit builds a new instance for each test and
 * disposes it afterwards, so every test gets its own port, data file contents and server. The
 * tests cover HTTP2 order polling through to open.txt, reporting an order change only once, HTTP1
 * polling until it gets a body, the configuration checks of HTTP2 and DSS, and configuration read
 * over HTTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BriraRa.CaseLauncher.Connector;
using BriraRa.CaseLauncher.Interfaces;
using BriraRa.CaseLauncher.Stubs;
using Xunit;

namespace BriraRa.CaseLauncher.Tests
{
    public class HttpTests : IDisposable
    {
        private readonly int port = FreePort();
        private readonly string dataFile;
        private readonly StubServer server;
        private string Root => $"http://127.0.0.1:{port}/";

        public HttpTests()
        {
            Setup.Configure();
            dataFile = WriteData("order-1");
            server = new StubServer(port, dataFile);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port. It is released at once so that
            // the StubServer can listen on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Written beside and renamed over the data file, so that the polling stub never reads it half written.
        /// </summary>
        private string WriteData(string openOrder)
        {
            // order-1 holds three case numbers and order-2 holds one. The token is T0, and Config
            // gives Viewer DSS, RPM 7 and the test LogPath.
            string written = Setup.Write("stubdata.new", $@"{{ ""OpenOrder"": ""{openOrder}"", ""Token"": ""T0"",
                ""Orders"": {{ ""order-1"": [""A-1"", ""1-X"", ""B/2""], ""order-2"": [""C3""] }},
                ""Config"": {{ ""Viewer"": ""DSS"", ""RPM"": 7, ""LogPath"": ""{Setup.Folder}"" }} }}");
            string path = Path.Combine(Setup.Folder, "stubdata.json");
            // File.Replace needs an existing target, so the first write moves the file into place
            // instead.
            if (File.Exists(path))
                File.Replace(written, path, null);
            else
                File.Move(written, path);
            return path;
        }

        /// <summary>
        /// Records each Run call instead of opening a viewer, so tests can count reports and read
        /// their case numbers.
        /// </summary>
        private class RecordingConnector : ISystemConnector
        {
            public List<CaseInfo> Runs = new List<CaseInfo>();
            public bool ViewerIsRunning => true;
            public void Run(CaseInfo info) => Runs.Add(info);
            public List<string> CheckConfiguration() => new List<string>();
            public void Dispose() { }
        }

        [Fact]
        public void OpenOrderNumbersReachOpenTxtCheckedAndCleaned()
        {
            // The groups here are single \w characters. "A-1" matches and becomes "A1", "1-X"
            // fails the check, and "B/2" comes out as "B2".
            Setup.Configure("Watcher HTTP2", $"WatcherUrl {Root}orders/", "Viewer CMPS", "CheckCaseNumber true", "CheckRegEx ^[A-Z]", "RemoveByRegex true", "RemoveRegEx ^(\\w)-(\\w)$");
            using (var service = new Service())
            {
                Assert.Empty(service.Init());
                service.Run();
                Setup.Eventually(() => Setup.ReadOpenFile() == "Id:[\"A1\",\"B2\"]");
                service.Stop();
            }
        }

        [Fact]
        public void AChangeOfTheOpenOrderIsReportedOnce()
        {
            // RPM 60 is the highest value the check accepts (61 is refused below). The
            // RecordingConnector is handed straight to the watcher, with no viewer configured.
            Setup.Configure("Watcher HTTP2", $"WatcherUrl {Root}orders/", "RPM 60");
            var connector = new RecordingConnector();
            using (var watcher = WatcherConnectorFactory.GetWatcher())
            {
                Assert.Empty(watcher.CheckConfiguration());
                watcher.Run(connector);
                Setup.Eventually(() => connector.Runs.Count == 1);
                WriteData("order-2");
                Setup.Eventually(() => connector.Runs.Count == 2);
                // Polling goes on after the second report, so an unchanged order-2 that was
                // reported again would raise the count above two.
                Thread.Sleep(2500);
                watcher.Stop();
            }

            Assert.Equal(2, connector.Runs.Count);
            // No checking or removing rule is set, so "A-1" and "1-X" pass unchanged, while "B/2"
            // still loses its slash.
            Assert.Equal(new[] { "A-1", "1-X", "B2" }, connector.Runs[0].CaseNumbers);
            Assert.Equal(new[] { "C3" }, connector.Runs[1].CaseNumbers);
        }

        [Fact]
        public void Http1PollsWithANewRequestUntilItGetsAnAnswer()
        {
            Setup.Configure("Watcher HTTP1", $"WatcherUrl {Root}config");
            // Without Config, the stub answers /config with an empty body.
            File.Replace(Setup.Write("stubdata.new", "{}"), dataFile, null);
            var connector = new RecordingConnector();
            var run = Task.Run(() => WatcherConnectorFactory.GetWatcher().Run(connector));
            Thread.Sleep(1500);
            Assert.Empty(connector.Runs);

            // Once Config is back in the data, the next request gets a body and Run returns after
            // exactly one report.
            WriteData("order-1");
            Assert.True(run.Wait(5000));
            Assert.NotNull(Assert.Single(connector.Runs));
        }

        [Fact]
        public void Http2ChecksUrlRpmAndConnection()
        {
            // A watcher URL without a trailing slash and RPM 0 give two errors, in this order.
            Setup.Configure("Watcher HTTP2", $"WatcherUrl {Root}orders", "RPM 0");
            Assert.Equal(new[] { LanguageManager.GetValue("FalseEndUrlDefinition"), LanguageManager.GetValue("RpmToLow") }, WatcherConnectorFactory.GetWatcher().CheckConfiguration());

            // A free port with no listener gives the connection error, and RPM 61 is too high.
            Setup.Configure("Watcher HTTP2", $"WatcherUrl http://127.0.0.1:{FreePort()}/orders/", "RPM 61");
            Assert.Equal(new[] { LanguageManager.GetValue("CanNotConnectToUrl"), LanguageManager.GetValue("RpmToHigh") }, WatcherConnectorFactory.GetWatcher().CheckConfiguration());
        }

        [Theory]
        [InlineData("dss/mobilesuite.aspx?", "T0", "ham", null)]
        [InlineData("dss/mobilesuite.aspx", "T0", "ham", "UrlNotForDss")]
        [InlineData("dss/mobilesuite.aspx?", "T1", "ham", "InvalidToken")]
        [InlineData("dss/mobilesuite.aspx?", "T0", "other", "InvalidSearch")]
        public void DssChecksUrlTokenAndSearchVariant(string path, string token, string variant, string error)
        {
            Setup.Configure("Viewer DSS", $"ViewerUrl {Root}{path}", "AutoLogin true", "AutoLoginToken " + token, "ViewerSearchVariant " + variant);
            // Only InvalidSearch appends the rejected variant to its text. The rows show that the
            // viewer URL must end in "?", that token T1 is refused, and that "ham" is accepted
            // while "other" is not.
            var expected = error == null ? new string[0] : new[] { LanguageManager.GetValue(error) + (error == "InvalidSearch" ? variant : "") };
            Assert.Equal(expected, new DSSConnector().CheckConfiguration());
        }

        [Fact]
        public void ConfigUrlFollowsAnHttpSource()
        {
            // Viewer DSS and RPM 7 come from the Config object of the data file.
            Setup.Configure("ConfigUrl " + Root + "config");
            Assert.Equal(WatcherConnectorFactory.Viewer.DSS, ConfigManager.Viewer);
            Assert.Equal(7, ConfigManager.RPM);
        }
    }
}
