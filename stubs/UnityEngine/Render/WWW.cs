// Stand-in for the Unity engine: WWW and WWWForm. Reads local paths and file:// URLs, and plain http(s) served
// by this machine (loopback names and addresses only; any other host answers with an error). A coroutine that
// yields a WWW waits until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        readonly List<Tuple<string, byte[], string, string>> m_Files = new List<Tuple<string, byte[], string, string>>();
        readonly string m_Boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Files.Add(Tuple.Create(fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        bool Multipart { get { return m_Files.Count > 0; } }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                if (!Multipart)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, string> f in m_Fields)
                    {
                        if (sb.Length > 0) sb.Append('&');
                        sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                    }
                    return Encoding.UTF8.GetBytes(sb.ToString());
                }
                MemoryStream ms = new MemoryStream();
                Action<string> w = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                foreach (KeyValuePair<string, string> f in m_Fields)
                {
                    w("--" + m_Boundary + "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n");
                    w(f.Value + "\r\n");
                }
                foreach (Tuple<string, byte[], string, string> f in m_Files)
                {
                    w("--" + m_Boundary + "\r\nContent-Type: " + f.Item4 + "\r\nContent-disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\n\r\n");
                    ms.Write(f.Item2, 0, f.Item2.Length);
                    w("\r\n");
                }
                w("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient();

        readonly string m_Url;
        Task m_Task;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        AssetBundle m_Bundle;

        public WWW(string url) : this(url, null, null, false) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers, true) { }
        public WWW(string url, byte[] postData) : this(url, postData, null, true) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, true) { }

        WWW(string url, byte[] postData, Dictionary<string, string> headers, bool post)
        {
            m_Url = url ?? "";
            Start(postData, headers, post);
        }

        void Start(byte[] postData, Dictionary<string, string> headers, bool post)
        {
            string u = m_Url.Trim();
            Uri uri;
            bool isHttp = (u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                && Uri.TryCreate(u, UriKind.Absolute, out uri);
            if (!isHttp)
            {
                ReadLocal(u);
                m_Task = Task.CompletedTask;
                return;
            }
            uri = new Uri(u);
            if (!IsThisMachine(uri.Host))
            {
                m_Error = "Cannot connect to destination host";
                m_Task = Task.CompletedTask;
                return;
            }
            m_Task = Fetch(uri, postData, headers, post);
        }

        void ReadLocal(string u)
        {
            string path = u;
            if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(5);
                if (path.StartsWith("///")) path = path.Substring(2);
                else if (path.StartsWith("//")) path = path.Substring(2);
                path = Uri.UnescapeDataString(path);
            }
            try
            {
                if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
                else m_Error = "Couldn't open file " + path;
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
        }

        static bool IsThisMachine(string host)
        {
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
            IPAddress ip;
            if (IPAddress.TryParse(host.Trim('[', ']'), out ip)) return IPAddress.IsLoopback(ip);
            return string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase);
        }

        async Task Fetch(Uri uri, byte[] postData, Dictionary<string, string> headers, bool post)
        {
            try
            {
                HttpRequestMessage req = new HttpRequestMessage(post ? HttpMethod.Post : HttpMethod.Get, uri);
                if (post)
                {
                    req.Content = new ByteArrayContent(postData ?? new byte[0]);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage resp = await s_Http.SendAsync(req).ConfigureAwait(false))
                {
                    byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    m_Bytes = body;
                    if ((int)resp.StatusCode >= 400) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
        }

        void Wait()
        {
            if (m_Task != null && !m_Task.IsCompleted) m_Task.Wait();
        }

        public override bool keepWaiting { get { return !isDone; } }

        public bool isDone { get { return m_Task == null || m_Task.IsCompleted; } }
        /// <summary>
        /// Only 0 or 1 here; Unity reports the fraction downloaded, between 0 and 1, while a
        /// request is still running.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string url { get { return m_Url; } }

        public string error { get { Wait(); return m_Error; } }

        public byte[] bytes { get { Wait(); return m_Bytes; } }

        public string text
        {
            get
            {
                Wait();
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        // A new texture each time, as the engine gives.
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            Wait();
            texture.LoadImage(m_Bytes);
        }

        public AudioClip audioClip { get { return GetAudioClip(true); } }
        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
        /// <summary>
        /// threeD and stream are not used here; in Unity threeD chooses a 2D or 3D clip and stream
        /// lets the clip play while it downloads.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            Wait();
            return AudioClip.FromBytes(m_Bytes, Path.GetFileNameWithoutExtension(m_Url));
        }

        // The bundle made from the downloaded bytes; the same one on every call, null if they are not a bundle.
        public AssetBundle assetBundle
        {
            get
            {
                Wait();
                if (m_Bundle == null && m_Error == null) m_Bundle = AssetBundle.LoadFromMemory(m_Bytes);
                return m_Bundle;
            }
        }

        // The request is finished or runs out on its own; nothing is held.
        public void Dispose() { }

        public static string EscapeURL(string s)
        {
            if (s == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
