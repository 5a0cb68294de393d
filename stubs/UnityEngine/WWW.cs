// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm, real HTTP (GET, or POST of the form) on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        /// <summary>application/x-www-form-urlencoded body.</summary>
        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.ToArray())); } }
    }

    /// <summary>Yield it from a coroutine to wait until it is done.</summary>
    public sealed class WWW : IDisposable
    {
        volatile bool done;
        string m_text, m_error;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            byte[] body = form == null ? null : form.data;
            new Thread(() => Fetch(body)) { IsBackground = true }.Start();
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        /// <summary>null on success.</summary>
        public string error { get { return done ? m_error : null; } }
        public string text { get { return done ? m_text ?? "" : ""; } }
        /// <summary>
        /// Dispose does nothing in this stub: the request thread runs on to the end, where Unity's
        /// WWW aborts the download.
        /// </summary>
        public void Dispose() { }

        void Fetch(byte[] body)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                if (body != null)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = body.Length;
                    using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    m_text = reader.ReadToEnd();
            }
            catch (Exception e) { m_error = e.Message; }
            done = true;
        }
    }
}
