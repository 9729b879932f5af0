// Stands in for Unity's WWW/WWWForm: real HTTP on a background thread; file:// and jar:file:// read at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine {
    public class WWW : CustomYieldInstruction, IDisposable {
        volatile bool done;
        byte[] data = new byte[0];
        string failure;

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form) {
            this.url = url;
            if (url.StartsWith("http://") || url.StartsWith("https://")) {
                new Thread(() => Fetch(form)) { IsBackground = true }.Start();
                return;
            }
            // jar:file://<folder>!/<entry> reads <folder>/<entry>; file://<path> reads <path>.
            string path = url;
            if (path.StartsWith("jar:")) path = path.Substring(4).Replace("!/", "/");
            if (path.StartsWith("file://")) path = path.Substring(7);
            try {
                data = File.ReadAllBytes(path);
            } catch (Exception e) {
                failure = "Couldn't open file " + path + " (" + e.Message + ")";
            }
            done = true;
        }

        void Fetch(WWWForm form) {
            try {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = null;
                if (form != null) {
                    byte[] body = form.data;
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) data = Read(response);
            } catch (WebException e) when (e.Response is HttpWebResponse response) {
                data = Read(response);
                failure = (int)response.StatusCode + " " + response.StatusDescription;
            } catch (Exception e) {
                failure = e.Message;
            }
            done = true;
        }

        static byte[] Read(HttpWebResponse response) {
            using (Stream s = response.GetResponseStream())
            using (MemoryStream m = new MemoryStream()) {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        public string error { get { return failure; } }
        public byte[] bytes { get { return data; } }
        public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }

        public Texture2D texture {
            get {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(data);
                return t;
            }
        }

        public override bool keepWaiting { get { return !done; } }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose aborts a running download and frees its data.
        /// </summary>
        public void Dispose() { }
    }

    public class WWWForm {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        // application/x-www-form-urlencoded
        public byte[] data {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
    }
}
