// Stand-in for the Unity engine's networking (UnityEngine.WWW, WWWForm, Ping, Network): HttpClient on a background task; only the local server is ever contacted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine
{
    /// <summary>GET, or POST when there is a body. file:// reads the local file. A URL of any host but the loopback one is
    /// sent to the game's server stand-in (settings "serverHost"/"serverPort") with the same path and query, the original
    /// host in the header X-Original-Host. With the setting "online" false it fails as a device without network does.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(Settings.GetInt("httpTimeoutSeconds", 30)) };

        volatile bool done;
        byte[] body;
        string failure;
        Texture2D tex;
        public string url { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var copy = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            Net.Begin();
            Task.Run(() => Run(postData, copy));
        }

        async Task Run(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    if (File.Exists(uri.LocalPath)) body = File.ReadAllBytes(uri.LocalPath);
                    else failure = "Couldn't open file " + uri.LocalPath;
                    return;
                }
                if (!Settings.GetBool("online", true)) { failure = "Cannot resolve destination host"; return; }
                var target = uri;
                if (!uri.IsLoopback)
                {
                    target = new Uri("http://" + Settings.Get("serverHost") + ":" + Settings.Get("serverPort") + uri.PathAndQuery);
                    headers["X-Original-Host"] = uri.Host;
                }
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (req.Content != null) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                    }
                    else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (HttpResponseMessage res = await http.SendAsync(req))
                {
                    body = await res.Content.ReadAsByteArrayAsync();
                    var rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in res.Headers) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (var h in res.Content.Headers) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    responseHeaders = rh;
                    if (!res.IsSuccessStatusCode) failure = (int)res.StatusCode + " " + res.ReasonPhrase;
                }
            }
            catch (Exception e) { failure = e is TaskCanceledException ? "Request timeout" : e.Message; }
            finally { done = true; Net.End(); }
        }

        public override bool keepWaiting { get { return !done; } }
        public bool isDone { get { return done; } }
        /// <summary>
        /// Stays 0 until the request ends and then jumps to 1, as uploadProgress below does;
        /// Unity's WWW reports the share transferred so far.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public float uploadProgress { get { return done ? 1f : 0f; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done && body != null ? body : new byte[0]; } }
        public string text { get { return done && body != null ? Encoding.UTF8.GetString(body).TrimStart('\uFEFF') : ""; } }
        public Texture2D texture
        {
            get
            {
                if (tex == null) { tex = new Texture2D(2, 2); if (done && body != null) tex.LoadImage(body); }
                return tex;
            }
        }
        public void Dispose() { }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? ""); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s ?? ""); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    /// <summary>No packet leaves the machine: the answer follows the setting "online" (time from "pingMs", default 30; -1 offline).</summary>
    public sealed class Ping
    {
        public Ping(string address) { ip = address; }
        public string ip { get; private set; }
        public bool isDone { get { return true; } }
        public int time { get { return Settings.GetBool("online", true) ? Settings.GetInt("pingMs", 30) : -1; } }
        public void DestroyPing() { }
    }

    public struct NetworkPlayer
    {
        /// <summary>The device's address on its network: the server's (same machine) when online, 0.0.0.0 without network.</summary>
        public string ipAddress { get { return Settings.GetBool("online", true) ? Settings.Get("serverHost") : "0.0.0.0"; } }
    }

    public class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }
}
