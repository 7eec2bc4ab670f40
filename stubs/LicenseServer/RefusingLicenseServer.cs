// Plain stand-in for the licence server. It grants nothing: no licence, trial or activation.
// GET (the four internet probes)   -> 200 "OK".
// POST from LicenseChecker (its own literal JSON keys: cID+stamp, or devID+machine)
//                                  -> 200 with an empty body, which the checker reads as NotFound.
// Every other POST (licence/trial requests, orders, latest version, error reports)
//                                  -> 403 with a short body; the client sees a failed request.
// The answers depend on nothing the client sends beyond those key names: no key, date or setting
// turns them into a grant.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace LicenseServer
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        public const int DefaultPort = 48120;

        private readonly HttpListener listener = new HttpListener();
        private Task loop;

        /// <summary>Every request seen, as "METHOD /path status".</summary>
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        public RefusingLicenseServer(int port = DefaultPort)
        {
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            loop = Task.Run(Serve);
        }

        public void Stop()
        {
            if (!listener.IsListening) return;
            listener.Stop();
            try { loop?.Wait(2000); } catch (AggregateException) { }
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; } // stopped
                try { Answer(context); }
                catch (Exception) { context.Response.Abort(); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            int status;
            string text;
            if (request.HttpMethod == "GET") { status = 200; text = "OK"; }
            else if (IsCheckerCall(body)) { status = 200; text = ""; }
            else { status = 403; text = "refused"; }

            Log.Enqueue(request.HttpMethod + " " + request.Url.AbsolutePath + " " + status);
            var bytes = Encoding.UTF8.GetBytes(text);
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "text/plain";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        // LicenseChecker.CheckLicense posts {cID, stamp, website} (validation) or
        // {product, devID, machine} (first run) under these literal names.
        private static bool IsCheckerCall(string body)
        {
            try
            {
                using (var json = JsonDocument.Parse(body))
                {
                    var root = json.RootElement;
                    if (root.ValueKind != JsonValueKind.Object) return false;
                    return root.TryGetProperty("stamp", out _)
                        || (root.TryGetProperty("devID", out _) && root.TryGetProperty("machine", out _));
                }
            }
            catch (JsonException) { return false; }
        }
    }
}
