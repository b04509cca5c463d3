// Stand-in for the BestHTTP plugin (HTTPRequest/HTTPResponse): a real GET through HttpClient, any host but the loopback one sent to the game's server stand-in (as the engine's WWW does); the callback runs on the game's frame, with a null response when the request fails.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using StandIn;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public bool IsSuccess { get; internal set; }
        public byte[] Data { get; internal set; }
        public string DataAsText { get; internal set; }
    }

    public class HTTPRequest
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public Uri Uri { get; private set; }
        public HTTPResponse Response { get; private set; }
        readonly OnRequestFinishedDelegate callback;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            this.callback = callback;
        }

        public HTTPRequest Send()
        {
            SdkFrames.Prepare();
            if (!Settings.GetBool("online", true)) { SdkFrames.Next(() => Finish(null)); return this; }
            Task.Run(async () =>
            {
                HTTPResponse r = null;
                try
                {
                    var req = new HttpRequestMessage(HttpMethod.Get, Uri);
                    // Every host but the loopback one is sent to the configured serverHost and
                    // serverPort, with its own name kept in X-Original-Host, unlike BestHTTP,
                    // which connects to the host in the request's Uri.
                    if (!Uri.IsLoopback)
                    {
                        req.RequestUri = new Uri("http://" + Settings.Get("serverHost") + ":" + Settings.Get("serverPort") + Uri.PathAndQuery);
                        req.Headers.TryAddWithoutValidation("X-Original-Host", Uri.Host);
                    }
                    using (req)
                    using (HttpResponseMessage m = await client.SendAsync(req))
                    {
                        byte[] data = await m.Content.ReadAsByteArrayAsync();
                        int code = (int)m.StatusCode;
                        r = new HTTPResponse { StatusCode = code, IsSuccess = (code >= 200 && code < 300) || code == 304, Data = data, DataAsText = System.Text.Encoding.UTF8.GetString(data) };
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
                {
                    Console.Error.WriteLine("[sdk] http GET " + Uri + " failed: " + e.Message);
                }
                SdkFrames.Post(() => Finish(r));
            });
            return this;
        }

        void Finish(HTTPResponse r)
        {
            Response = r;
            callback?.Invoke(this, r);
        }
    }
}
