// Plain stand-in for the licence server. It grants nothing: no licence, trial or activation.
// GET  (the four internet probes)                      -> 200 "OK".
// POST (licence check and activation, trial, licence requests and orders, latest version,
//       error reports: every call the add-in makes)    -> 403 "refused".
// HttpWebRequest turns the 403 into an exception, so LicenseManager.RequestWithRetries tries three
// times and hands back LicenseManager.ErrorContent: the checker reads that as NotFound (licence
// check) or ConnectionFailed (first run), the requests report failure. The answer depends on
// nothing the client sends: no key, date or setting turns it into a grant.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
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
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                reader.ReadToEnd(); // the request body is read and ignored

            bool probe = request.HttpMethod == "GET";
            int status = probe ? 200 : 403;
            string text = probe ? "OK" : "refused";

            Log.Enqueue(request.HttpMethod + " " + request.Url.AbsolutePath + " " + status);
            var bytes = Encoding.UTF8.GetBytes(text);
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "text/plain";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
