// Stands in for the game's web backend (Constants.backEndUrl): a small HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Backend {
    public class FBProgress {
        public int maxPlayedMapIndex;
        public int maxPlayedLevel;
        public int totalScore;
    }

    public class BackendServer {
        // The version storeFcmToken answers; "0.0" is never newer than the app, so play goes on.
        public string Version = "0.0";
        // What the server keeps. Lock on the server object when reading while requests may run.
        public readonly Dictionary<string, Dictionary<string, string>> FcmTokens = new Dictionary<string, Dictionary<string, string>>();
        public readonly Dictionary<string, Dictionary<string, string>> Users = new Dictionary<string, Dictionary<string, string>>();
        public readonly Dictionary<string, FBProgress> Progress = new Dictionary<string, FBProgress>();
        public string BaseUrl { get; private set; }

        private HttpListener listener;
        private Thread thread;

        public string Start() {
            if (listener != null) return BaseUrl;
            for (int attempt = 0; ; attempt++) {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                string url = "http://127.0.0.1:" + port + "/";
                HttpListener l = new HttpListener();
                l.Prefixes.Add(url);
                try {
                    l.Start();
                } catch (HttpListenerException) {
                    if (attempt >= 5) throw;
                    continue;
                }
                listener = l;
                BaseUrl = url;
                break;
            }
            thread = new Thread(Serve) { IsBackground = true, Name = "BackendServer" };
            thread.Start();
            return BaseUrl;
        }

        public void Stop() {
            if (listener == null) return;
            listener.Close();
            listener = null;
            thread.Join(2000);
        }

        private void Serve() {
            HttpListener l = listener;
            while (true) {
                HttpListenerContext context;
                try {
                    context = l.GetContext();
                } catch (Exception) {
                    return; // closed by Stop
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context) {
            int status = 200;
            string answer;
            try {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                Dictionary<string, string> form = ParseForm(body);
                lock (this) answer = Answer(form);
                if (answer == null) {
                    status = 400;
                    answer = "{\"error\":\"unknown action\"}";
                }
            } catch (Exception e) {
                status = 500;
                answer = "{\"error\":" + Json(e.Message) + "}";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Answer(Dictionary<string, string> form) {
            switch (Field(form, "action")) {
            case "storeFcmToken":
                FcmTokens[Field(form, "token")] = form;
                return "{\"version\":" + Json(Version) + "}";
            case "storeFBUserDetails":
                Users[Field(form, "fbId")] = form;
                return "{\"success\":true}";
            case "storeFBProgress":
                Progress[Field(form, "fbId")] = new FBProgress {
                    maxPlayedMapIndex = int.Parse(Field(form, "maxPlayedMapIndex")),
                    maxPlayedLevel = int.Parse(Field(form, "maxPlayedLevel")),
                    totalScore = int.Parse(Field(form, "totalScore"))
                };
                return "{\"success\":true}";
            case "getFBFriendsProgress":
                StringBuilder sb = new StringBuilder("{\"data\":[");
                bool first = true;
                foreach (string id in Field(form, "fbIds").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
                    FBProgress p;
                    if (!Progress.TryGetValue(id, out p)) continue;
                    Dictionary<string, string> user;
                    string name = Users.TryGetValue(id, out user) ? Field(user, "name") : "";
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append("{\"fbId\":").Append(Json(id)).Append(",\"name\":").Append(Json(name))
                        .Append(",\"maxPlayedMapIndex\":").Append(p.maxPlayedMapIndex)
                        .Append(",\"maxPlayedLevel\":").Append(p.maxPlayedLevel)
                        .Append(",\"totalScore\":").Append(p.totalScore).Append('}');
                }
                return sb.Append("]}").ToString();
            }
            return null;
        }

        private static string Field(Dictionary<string, string> form, string key) {
            string value;
            return form.TryGetValue(key, out value) ? value : "";
        }

        // application/x-www-form-urlencoded: a=b&c=d, '+' for spaces.
        private static Dictionary<string, string> ParseForm(string body) {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&')) {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                form[Unescape(key)] = Unescape(value);
            }
            return form;
        }

        private static string Unescape(string s) {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static string Json(string s) {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s) {
                switch (c) {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
