// Part of the Unity engine stand-in: replaces UnityEngine.Networking.UnityWebRequest and its async operation (real HTTP through HttpClient on a background task, file:// URLs read from disk).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; private set; }
    }

    // Sending starts the transfer on a background task; the reply is handed to the download handler and the
    // operation completes on the main thread, before Update of the frame after it arrived (or when aborted).
    // Only loopback hosts are reached: any other host fails as an unreachable network (nothing here may go out).
    public class UnityWebRequest : IDisposable
    {
        sealed class Reply
        {
            internal long code;
            internal byte[] body;
            internal string error;
            internal Dictionary<string, string> headers;
        }

        static readonly ConcurrentQueue<KeyValuePair<UnityWebRequest, Reply>> replies = new ConcurrentQueue<KeyValuePair<UnityWebRequest, Reply>>();
        static readonly List<UnityWebRequest> inFlight = new List<UnityWebRequest>();
        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        UnityWebRequestAsyncOperation m_Operation;
        CancellationTokenSource m_Cancel;
        long m_Received;
        long m_Expected = -1;
        string m_Error;
        bool m_NetworkError;

        [ModuleInitializer]
        internal static void Init()
        {
            Frame.BeforeUpdate += DeliverReplies;
            Frame.ResetState += () =>
            {
                foreach (var r in inFlight.ToArray())
                {
                    r.m_Cancel.Cancel();
                }
                inFlight.Clear();
                while (replies.TryDequeue(out _))
                {
                }
            };
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }

        /// <summary>
        /// Unlike Unity, which throws InvalidOperationException when url, method and similar
        /// settings are changed after sending, these setters do no check; ReadFile reads url again
        /// on the background task, so a later change can alter which file it opens.
        /// </summary>
        public string url { get; set; }

        public string method { get; set; } = "GET";

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        // Seconds; 0 waits as long as it takes.
        public int timeout { get; set; }

        public int redirectLimit { get; set; } = 32;

        public bool useHttpContinue { get; set; } = true;

        public long responseCode { get; private set; }

        public bool isDone
        {
            get { return m_Operation != null && m_Operation.isDone; }
        }

        public bool isNetworkError
        {
            get { return isDone && m_NetworkError; }
        }

        public bool isHttpError
        {
            get { return isDone && !m_NetworkError && responseCode >= 400; }
        }

        public string error
        {
            get { return m_Error; }
        }

        public float downloadProgress
        {
            get
            {
                if (isDone)
                {
                    return 1f;
                }
                long expected = Interlocked.Read(ref m_Expected);
                return expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref m_Received) / expected) : 0f;
            }
        }

        public ulong downloadedBytes
        {
            get { return (ulong)Interlocked.Read(ref m_Received); }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            // Unity throws when a system-specified header such as Host or Content-Length is set,
            // or when a header is set after sending; this stub stores any non-empty name at any
            // time, and headers added after Message has run are not sent.
            m_RequestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            string v;
            return m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders);
        }

        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its fields cannot be altered");
            }
            m_Operation = new UnityWebRequestAsyncOperation(this);
            m_Cancel = new CancellationTokenSource();
            inFlight.Add(this);
            var cached = downloadHandler is DownloadHandlerAssetBundle ab ? ab.FromCache() : null;
            if (cached != null)
            {
                replies.Enqueue(new KeyValuePair<UnityWebRequest, Reply>(this, new Reply { code = 200, body = cached, headers = new Dictionary<string, string>() }));
                return m_Operation;
            }
            var message = Message(out string refused);
            var token = m_Cancel.Token;
            Task.Run(async () =>
            {
                Reply reply;
                try
                {
                    reply = refused != null ? new Reply { error = refused } : message == null ? ReadFile() : await Fetch(message, token);
                }
                catch (OperationCanceledException)
                {
                    reply = new Reply { error = token.IsCancellationRequested ? "Request aborted" : "Request timeout" };
                }
                catch (Exception e)
                {
                    reply = new Reply { error = "Cannot connect to destination host (" + (e.InnerException ?? e).Message + ")" };
                }
                replies.Enqueue(new KeyValuePair<UnityWebRequest, Reply>(this, reply));
            });
            return m_Operation;
        }

        // Null for a file URL; refused is set when the URL cannot be sent from here.
        HttpRequestMessage Message(out string refused)
        {
            refused = null;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                refused = "Cannot resolve destination host";
                return null;
            }
            if (uri.IsFile)
            {
                return null;
            }
            if (uri.Scheme != "http" && uri.Scheme != "https" || !uri.IsLoopback)
            {
                Debug.LogWarning("UnityWebRequest: no network here except 127.0.0.1; " + url + " is not reached.");
                refused = "Cannot resolve destination host";
                return null;
            }
            var msg = new HttpRequestMessage(new HttpMethod(method ?? "GET"), uri);
            var data = uploadHandler == null ? null : uploadHandler.data;
            if (data != null)
            {
                msg.Content = new ByteArrayContent(data);
                msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }
            msg.Headers.ExpectContinue = useHttpContinue && data != null;
            foreach (var h in m_RequestHeaders)
            {
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                {
                    msg.Content.Headers.Remove(h.Key);
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return msg;
        }

        Reply ReadFile()
        {
            var path = new Uri(url).LocalPath;
            if (!File.Exists(path))
            {
                return new Reply { error = "Cannot connect to destination host" };
            }
            var body = File.ReadAllBytes(path);
            Interlocked.Exchange(ref m_Expected, body.Length);
            Interlocked.Exchange(ref m_Received, body.Length);
            return new Reply { code = 200, body = body, headers = new Dictionary<string, string>() };
        }

        async Task<Reply> Fetch(HttpRequestMessage msg, CancellationToken aborted)
        {
            using (var handler = new SocketsHttpHandler { AllowAutoRedirect = redirectLimit > 0, MaxAutomaticRedirections = Math.Max(1, redirectLimit), UseCookies = false })
            using (var client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan })
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(aborted))
            {
                if (timeout > 0)
                {
                    cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                }
                using (var response = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                {
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers)
                    {
                        headers[h.Key] = string.Join(", ", h.Value);
                    }
                    foreach (var h in response.Content.Headers)
                    {
                        headers[h.Key] = string.Join(", ", h.Value);
                    }
                    Interlocked.Exchange(ref m_Expected, response.Content.Headers.ContentLength ?? -1);
                    var body = new MemoryStream();
                    using (var stream = await response.Content.ReadAsStreamAsync(cts.Token))
                    {
                        var buffer = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cts.Token)) > 0)
                        {
                            body.Write(buffer, 0, n);
                            Interlocked.Add(ref m_Received, n);
                        }
                    }
                    var code = (long)response.StatusCode;
                    return new Reply
                    {
                        code = code,
                        body = body.ToArray(),
                        headers = headers,
                        error = code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null
                    };
                }
            }
        }

        static void DeliverReplies()
        {
            foreach (var r in inFlight)
            {
                r.m_Operation.m_Progress = r.downloadProgress;
            }
            KeyValuePair<UnityWebRequest, Reply> item;
            while (replies.TryDequeue(out item))
            {
                item.Key.Finish(item.Value);
            }
        }

        void Finish(Reply reply)
        {
            if (isDone || !inFlight.Remove(this))
            {
                return;
            }
            responseCode = reply.code;
            m_ResponseHeaders = reply.headers;
            m_Error = reply.error;
            m_NetworkError = reply.code == 0;
            if (downloadHandler != null)
            {
                try
                {
                    downloadHandler.Receive(this, reply.body ?? new byte[0], reply.error == null);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            m_Operation.Complete();
        }

        public void Abort()
        {
            if (m_Operation != null && !isDone)
            {
                m_Cancel.Cancel();
                Finish(new Reply { error = "Request aborted" });
            }
        }

        public void Dispose()
        {
            Abort();
            // Handlers are always disposed here; Unity skips this when
            // disposeDownloadHandlerOnDispose or disposeUploadHandlerOnDispose is false,
            // properties this stub does not have.
            if (downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }
    }
}
