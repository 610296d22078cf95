// Replacement for the cloud object storage (a public container): serves a folder over HTTP GET on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace StorageServer
{
    // GET <path>: repeated slashes collapse, the file under the root folder is the body (200), else 404.
    // Other methods get 405. Every request path is recorded in Requests.
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string root;

        public int Port { get; private set; }

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public Server(string root, int port)
        {
            this.root = Path.GetFullPath(root);
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        // A port no one listens on now.
        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var path = Regex.Replace(Uri.UnescapeDataString(context.Request.Url.AbsolutePath), "/{2,}", "/");
            Requests.Enqueue(path);
            var response = context.Response;
            var file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            if (context.Request.HttpMethod != "GET")
            {
                // Any method but GET, HEAD included, gets 405 here, whereas object storage answers
                // HEAD with the object's headers and no body.
                response.StatusCode = 405;
            }
            else if (file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file))
            {
                var body = File.ReadAllBytes(file);
                // Every file goes out as application/octet-stream, whereas object storage returns
                // the content type stored with each object.
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
            response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
