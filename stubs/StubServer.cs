// Stand-in server for the web services that the Case Launcher calls and that are not on this
// machine: the order service (Http2Watcher), the DSS web viewer (DSSConnector) and an HTTP config
// source (ConfigManager's ConfigUrl). It listens on 127.0.0.1 and answers from a JSON data file,
// read anew on each request:
//   { "OpenOrder": "<order id or null>", "Orders": { "<order id>": ["<case number>", ...] },
//     "Token": "<auto login token>", "Config": { "<key>": "<value>", ... } }
// Start: mono StubServer.exe <port> <data file>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BriraRa.CaseLauncher.Stubs
{
    public class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFile;

        public StubServer(int port, string dataFile)
        {
            this.dataFile = dataFile;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() => Listen());
        }

        static void Main(string[] args)
        {
            using (new StubServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine($"Stub server on http://127.0.0.1:{args[0]}/ with {args[1]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // A data file caught half written answers 500, and the server goes on.
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{context.Request.Url.PathAndQuery}: {e.Message}");
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            JObject data = JObject.Parse(File.ReadAllText(dataFile));
            var query = context.Request.QueryString;
            string opt = query["opt"];
            int status = 200;
            JToken body = null;

            switch (context.Request.Url.AbsolutePath)
            {
                // Order service: the open order, and the case numbers of an order.
                case "/orders/OpenCase":
                    body = new JObject { ["MedOrderGuidPE"] = data["OpenOrder"] };
                    break;
                case "/orders/CasesOfCase":
                    var numbers = data["Orders"]?[query["MedOrderGuid"] ?? ""] ?? new JArray();
                    body = new JArray(numbers.Select(n => new JObject { ["OrderNumber"] = n }));
                    break;
                // DSS web viewer.
                case "/dss/mobilesuite.aspx":
                    if (opt == "autologin" && query["token"] != (string)data["Token"])
                        status = 401;
                    else if (opt == "sat-create")
                        body = new JObject { ["sat"] = Guid.NewGuid().ToString("N") };
                    else if (opt != null && opt != "autologin" && opt != "slide-search" && opt != "slide-search-h")
                        status = 500;
                    break;
                // Config source.
                case "/config":
                    body = data["Config"];
                    break;
                default:
                    status = 404;
                    break;
            }

            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
            byte[] bytes = Encoding.UTF8.GetBytes(body?.ToString() ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
