/*
 * Polls a JSON web service at a configured rate and runs the connector whenever the currently open
 * order changes. CheckConfiguration must run first: it sets the base address from the configured
 * URL, checks that the address answers, and reads the polls-per-minute value that the Running loop
 * divides by. Each poll asks the OpenCase endpoint for the open order's MedOrderGuidPE and
 * compares its hash with the previous one. On a change it fetches that order's cases and turns
 * their OrderNumber values into a CaseInfo. Stop clears IsRunning, which ends the loop after its
 * current wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using BriraRa.CaseLauncher.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BriraRa.CaseLauncher.Watcher
{
    public class Http2Watcher : ICaseDataWatcher
    {
        private const string prevCases = "CasesOfCase?MedOrderGuid=";
        private const string prevCases1 = "values/";

        private HttpClient client;
        private int maxPolls;
        private Logger logger;
        private string url;
        private const string caseRequest = "OpenCase";
        private const string caseRequest1 = "values";

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Hash of the last seen order id. Int32.MaxValue as start value makes the first poll
        /// report unless the id's hash is that value; OpenCase uses Int32.MinValue for no order.
        /// </summary>
        private int contentHash = Int32.MaxValue;

        public Http2Watcher()
        {
            logger = Logger.Instance;
            // UseDefaultCredentials sends the current Windows user's credentials when the server
            // asks for authentication.
            var handler = new HttpClientHandler() { UseDefaultCredentials = true };
            client = new HttpClient(handler);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public List<string> CheckConfiguration()
        {
            var result = new List<string>();

            url = ConfigManager.WatcherUrl;
            if (!String.IsNullOrWhiteSpace(url))
            {
                // Connecting is tried only when the form checks passed, because only then is
                // BaseAddress set.
                result.AddRange(CheckUrl());

                if (result.Count() == 0)
                {
                    if (!TestUrl())
                    {
                        var message = LanguageManager.GetValue("CanNotConnectToUrl");
                        logger.WriteMessage(message);
                        result.Add(message);
                    }
                }
            }
            else
            {
                var message = LanguageManager.GetValue("WatcherUrlNotDefined");
                logger.WriteMessage(message);
                result.Add(message);
            }

            maxPolls = ConfigManager.RPM;
            result.AddRange(CheckPolls());

            return result;
        }

        private List<string> CheckPolls()
        {
            List<string> result = new List<string>();
            // A value of -1 produces two messages, because it also falls below the lower bound;
            // the accepted range is 1 to 60.
            if (maxPolls == -1)
            {
                result.Add(LanguageManager.GetValue("RpmNotDefined"));
            }

            if (maxPolls < 1)
            {
                result.Add(LanguageManager.GetValue("RpmToLow"));
            }
            else if (maxPolls > 60)
            {
                result.Add(LanguageManager.GetValue("RpmToHigh"));
            }

            return result;
        }

        private List<string> CheckUrl()
        {
            List<string> result = new List<string>();

            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                result.Add(LanguageManager.GetValue("FalseStartUrlDefinition"));
            }

            if (!url.EndsWith("/"))
            {
                result.Add(LanguageManager.GetValue("FalseEndUrlDefinition"));
            }

            if (result.Count() == 0)
            {
                client.BaseAddress = new Uri(url);
            }

            return result;
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }

        public void Run(ISystemConnector connector)
        {
            IsRunning = true;
            // Running is async void, so Run returns when the loop first awaits, and the first poll
            // still runs on the caller's thread.
            Running(connector);
        }

        private async void Running(ISystemConnector connector)
        {
            // Time per poll in ms. With 12 polls per minute it is 5000; if OpenCase took 1200 ms
            // the loop waits 3800, and if it took longer than the period it polls again at once.
            // maxPolls must be at least 1 here.
            int maxWaitTime = 60000 / maxPolls;
            var watch = new Stopwatch();

            while (IsRunning)
            {
                watch.Reset();
                watch.Start();
                OpenCase(connector);
                watch.Stop();

                int wait = (int)(maxWaitTime - watch.ElapsedMilliseconds);

                if (wait > 0)
                {
                    await Task.Delay(wait);
                }
            }
        }

        public void Stop()
        {
            IsRunning = false;
        }

        private bool TestUrl()
        {
            bool result = false;

            try
            {
                // Blocks on Result. Any exception, including a refused connection, leaves the
                // result false.
                var response = client.GetAsync(caseRequest);
                if (response.Result.IsSuccessStatusCode)
                {
                    result = true;
                }

                response.Result.Dispose();
            }
            catch
            {
            }

            return result;
        }

        private void OpenCase(ISystemConnector connector)
        {
            var cases = MakeRequest(caseRequest);
            var number = String.IsNullOrWhiteSpace(cases) ? null : GetOrderNum(cases);
            // Int32.MinValue stands for no open order. A failed or unparsable request also ends up
            // here, so it counts as the order closing and runs the connector with an empty
            // CaseInfo.
            var hash = number == null ? Int32.MinValue : number.GetHashCode();

            if (hash != contentHash)
            {
                logger.WriteMessage("Get the new information about open cases.");
                contentHash = hash;
                // A null order id, or the text "null", skips the second request, so CreateCaseInfo
                // gets null and returns a CaseInfo without numbers.
                cases = number == null || number == "null" ? null : MakeRequest(prevCases + number);
                var caseInfo = CreateCaseInfo(cases);
                connector.Run(caseInfo);
            }
        }

        private CaseInfo CreateCaseInfo(string value)
        {
            var result = new CaseInfo();

            if (!String.IsNullOrWhiteSpace(value))
            {
                try
                {
                    // Expects a JSON array of objects that each have an OrderNumber field. If an
                    // item fails partway through, numbers already added from earlier items stay in
                    // the result.
                    var array = JArray.Parse(value);
                    foreach (var item in array)
                    {
                        var caseNumber = (string)item.SelectToken("OrderNumber");
                        if (!String.IsNullOrEmpty(caseNumber))
                        {
                            if (CaseNumberChecker.CheckNumber(caseNumber))
                            {
                                result.CaseNumbers.Add(Replacer.Replace(caseNumber));
                            }
                        }
                    }
                }
                catch
                {
                    logger.WriteMessage("Creating case info failed.");
                }
            }

            return result;
        }

        private string GetOrderNum(string value)
        {
            try
            {
                var json = JObject.Parse(value);
                if (json.ContainsKey("MedOrderGuidPE"))
                {
                    // Returns the field as a string, and a JSON null value gives null. Input that
                    // is not a JSON object throws and is logged with its line breaks flattened.
                    return (string)json.SelectToken("MedOrderGuidPE");
                }
            }
            catch
            {
                logger.WriteMessage(LanguageManager.GetValue("ParseMedOrderError") + " " + value.Replace("\r\n", " ").Replace("\n", " "));
            }

            return null;
        }

        private string MakeRequest(string request)
        {
            try
            {
                // GetStringAsync throws for a non-success status. That and any network failure are
                // logged and turned into null.
                var response = client.GetStringAsync(request);
                return response.Result;
            }
            catch
            {
                logger.WriteMessage(LanguageManager.GetValue("RequestError"));
            }

            return null;
        }
    }
}
