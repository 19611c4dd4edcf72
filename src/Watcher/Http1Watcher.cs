/*
 * Polls the configured URL once a second until a non-blank response body arrives, then hands the
 * resulting CaseInfo to the connector. Run blocks its caller for the whole polling, and the
 * connector is run once for each Run call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;
using BriraRa.CaseLauncher.Interfaces;


namespace BriraRa.CaseLauncher.Watcher
{
    public class Http1Watcher : ICaseDataWatcher
    {
        public bool IsRunning { get { throw new NotImplementedException(); } }

        private string baseUri = null;
        private ISystemConnector connector = null;

        public Http1Watcher()
        {
            var uri = ConfigManager.WatcherUrl;
            if (String.IsNullOrEmpty(uri))
            {
                // Construction fails at once when no URL is configured, so GetWatcher throws
                // instead of returning a watcher.
                throw new ArgumentException("Param is not a correct.", "uri");
            }

            baseUri = uri;
        }

        public void Dispose()
        {
        }

        public void Run(ISystemConnector connector)
        {
            this.connector = connector;

            CaseInfo caseInfo = GetCaseInfo();

            connector.Run(caseInfo);
        }

        public List<string> CheckConfiguration()
        {
            return new List<string>() { "Not implemented yet." };
        }

        private WebRequest GetWebRequest()
        {
            string login = WindowsIdentity.GetCurrent().Name;

            string watchUrl = baseUri ?? "";

            return WebRequest.Create(watchUrl);
        }

        private CaseInfo GetCaseInfo()
        {
            CaseInfo info = null;

            // Polls until a response gives a case info. A request can be sent only once, so each
            // poll gets a new one.
            var task = Task.Run(async () => 
            {
                while (info == null)
                {
                    var request = GetWebRequest();
                    // SendRequest resets info to null first, so a blank body keeps the loop going.
                    SendRequest(request, out info);
                    await Task.Delay(1000);
                }
            });
            // An exception from GetResponse, such as a WebException for an error status or an
            // unreachable host, ends the loop, and Wait rethrows it as an AggregateException.
            task.Wait();

            return info;
        }

        private void SendRequest(WebRequest request, out CaseInfo caseInfo)
        {
            caseInfo = null;

            var response = request.GetResponse();
            using (var stream = response.GetResponseStream())
            {
                string result = new StreamReader(stream).ReadToEnd();

                // A null, empty or whitespace-only body leaves caseInfo null.
                if (!String.IsNullOrEmpty(result) && !String.IsNullOrWhiteSpace(result))
                {
                    caseInfo = TryParseCaseInfo(result);
                }
            }

            // The using block disposes the stream, and closing the response afterwards releases
            // the connection for the next poll.
            response.Close();
        }

        private CaseInfo TryParseCaseInfo(string infoString)
        {
            var info = new CaseInfo();

            return info;
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }
    }
}
