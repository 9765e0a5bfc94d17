// Stand-in for the Unity engine's WWW: a real HTTP request through HttpClient in the background (honours http_proxy / https_proxy).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly Dictionary<string, HttpClient> s_Clients = new Dictionary<string, HttpClient>();
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) req.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            var client = ClientFor(url);
            Task.Run(async () =>
            {
                try
                {
                    using (var resp = await client.SendAsync(req))
                    {
                        m_Bytes = await resp.Content.ReadAsByteArrayAsync();
                        if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e) { m_Error = e.InnerException?.Message ?? e.Message; }
                finally { m_Done = true; }
            });
        }

        static HttpClient ClientFor(string url)
        {
            bool https = url.StartsWith("https:", StringComparison.OrdinalIgnoreCase);
            string proxy = (https ? Env("https_proxy") : null) ?? Env("http_proxy") ?? "";
            lock (s_Clients)
            {
                if (s_Clients.TryGetValue(proxy, out var c)) return c;
                var handler = new HttpClientHandler();
                if (proxy.Length > 0) { handler.Proxy = new WebProxy(proxy) { BypassProxyOnLocal = false }; handler.UseProxy = true; }
                else handler.UseProxy = false;
                return s_Clients[proxy] = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) };
            }
        }
        static string Env(string name) { var v = Environment.GetEnvironmentVariable(name) ?? Environment.GetEnvironmentVariable(name.ToUpperInvariant()); return string.IsNullOrEmpty(v) ? null : v; }

        public bool isDone => m_Done;
        public override bool keepWaiting => !m_Done;
        public string error => m_Done ? m_Error : null;
        public string text
        {
            get
            {
                if (!m_Done) return "";
                var b = m_Bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, which aborts a running request; the
        /// background task here always runs to its end.
        /// </summary>
        public void Dispose() { }
    }
}
