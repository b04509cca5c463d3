// Stand-in for the Unity engine (UnityEngine.Networking: UnityWebRequest, DownloadHandler, DownloadHandlerScript): HttpClient on a background task, the body handed to the download handler on the main thread.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine.Networking
{
    /// <summary>Receives a download's body: UnityWebRequest calls these hooks on the main thread.</summary>
    public abstract class DownloadHandler : IDisposable
    {
        protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void CompleteContent() { }
        /// <summary>Script handlers report their own progress; the base knows none.</summary>
        protected virtual float GetProgress() { return 0f; }
        public virtual void Dispose() { }

        internal virtual int ChunkSize { get { return 4096; } }

        /// <summary>The whole body in chunks of ChunkSize; false when the handler stopped the transfer.</summary>
        internal bool Deliver(byte[] body)
        {
            ReceiveContentLength(body.Length);
            byte[] chunk = new byte[ChunkSize];
            for (int at = 0; at < body.Length; at += chunk.Length)
            {
                int n = Math.Min(chunk.Length, body.Length - at);
                Buffer.BlockCopy(body, at, chunk, 0, n);
                if (!ReceiveData(chunk, n)) return false;
            }
            CompleteContent();
            return true;
        }
    }

    /// <summary>A handler written in script; the buffer handed in is reused for each chunk of data.</summary>
    public class DownloadHandlerScript : DownloadHandler
    {
        readonly byte[] m_Buffer;
        public DownloadHandlerScript() { }
        public DownloadHandlerScript(byte[] preallocatedBuffer) { m_Buffer = preallocatedBuffer; }
        internal override int ChunkSize { get { return m_Buffer != null && m_Buffer.Length > 0 ? m_Buffer.Length : base.ChunkSize; } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>
    /// A GET. The same routes as WWW: file:// reads the local file; a URL of any host but the loopback one goes to the
    /// game's server stand-in (settings "serverHost"/"serverPort") with the same path and query, the original host in
    /// the header X-Original-Host; with the setting "online" false it fails as a device without network does.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(Settings.GetInt("httpTimeoutSeconds", 30)) };

        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url) { this.url = url; }

        public string url { get; set; }
        public string method { get { return "GET"; } }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        /// <summary>Null on success; the failure, or "HTTP/1.1 code reason" for an error status.</summary>
        public string error { get; private set; }
        public bool isDone { get { return operation != null && operation.isDone; } }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Net.Begin();
            Task.Run(Fetch);
            return operation;
        }

        async Task Fetch()
        {
            byte[] body = null;
            string failure = null;
            long code = 0;
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    if (File.Exists(uri.LocalPath)) { body = File.ReadAllBytes(uri.LocalPath); code = 200; }
                    else failure = "Cannot connect to destination host";
                }
                else if (!Settings.GetBool("online", true)) failure = "Cannot resolve destination host";
                else
                {
                    HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, uri);
                    if (!uri.IsLoopback)
                    {
                        req.RequestUri = new Uri("http://" + Settings.Get("serverHost") + ":" + Settings.Get("serverPort") + uri.PathAndQuery);
                        req.Headers.TryAddWithoutValidation("X-Original-Host", uri.Host);
                    }
                    using (HttpResponseMessage res = await http.SendAsync(req))
                    {
                        code = (int)res.StatusCode;
                        body = await res.Content.ReadAsByteArrayAsync();
                        if (code >= 400) failure = "HTTP/1.1 " + code + " " + res.ReasonPhrase;
                    }
                }
            }
            catch (Exception e) { failure = e is TaskCanceledException ? "Request timeout" : e.Message; }
            Engine.Post(() => Finish(body, failure, code));
            Net.End();
        }

        void Finish(byte[] body, string failure, long code)
        {
            responseCode = code;
            error = failure;
            try
            {
                if (body != null && downloadHandler != null && !downloadHandler.Deliver(body) && error == null)
                    error = "Request aborted";
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (error == null) error = e.Message;
            }
            operation.Finish();
        }

        public void Dispose()
        {
            if (downloadHandler != null) downloadHandler.Dispose();
        }
    }
}
