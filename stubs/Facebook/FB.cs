// Stands in for the Facebook SDK for Unity: sign-in with one local account (FacebookAccount.Current) and its graph answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Facebook.Unity {
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult {
        Texture2D Texture { get; }
    }

    public interface IAppRequestResult : IResult { }

    public interface IAppInviteResult : IResult { }

    internal class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppInviteResult {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public Texture2D Texture { get; set; }

        public static Result Failed(string message) {
            return new Result { Error = message, RawResult = "{\"error\":{\"message\":" + Json.Str(message) + "}}" };
        }
    }

    public class AccessToken {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; private set; }
        public string TokenString { get; private set; }

        internal AccessToken(string userId) {
            UserId = userId;
            TokenString = "EAA" + Guid.NewGuid().ToString("N");
        }
    }

    // Stand-in setting: the device's Facebook account (friends are accounts with an Id and Name).
    public class FacebookAccount {
        public static FacebookAccount Current = new FacebookAccount { Id = "100000000000001", Name = "Local Player", Email = "local.player@example.com" };

        public string Id;
        public string Name;
        public string Email;
        public bool AcceptsLogin = true;
        public List<FacebookAccount> Friends = new List<FacebookAccount>();

        // A 1x1 PNG per account, written on first use, so picture urls can be downloaded.
        internal string PictureFile {
            get {
                string file = Path.Combine(Path.Combine(Path.GetTempPath(), "facebook-standin"), Id + ".png");
                if (!File.Exists(file)) {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
                }
                return file;
            }
        }
    }

    public static class FB {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return account != null; } }

        // Stand-in records: app request messages and app invite links.
        public static readonly List<string> AppRequests = new List<string>();
        public static readonly List<Uri> AppInvites = new List<Uri>();

        private static FacebookAccount account; // the signed-in account

        /// <summary>
        /// onHideUnity is never called in this stub, and completion is only posted through
        /// EngineHost.Post; in the Facebook SDK, Init loads the platform SDK before reporting
        /// completion.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null) {
            IsInitialized = true;
            if (onInitComplete != null) EngineHost.Post(() => onInitComplete());
        }

        public static void ActivateApp() {
            // Only this method checks FB.Init in this stub, so login, API and app requests work
            // without it, whereas the Facebook SDK fails calls made before FB.Init.
            if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
        }

        /// <summary>
        /// No login dialog is shown and the permissions are not checked. FacebookAccount.Current is
        /// signed in unless it is null or refuses login, in which case a cancelled result is
        /// reported.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
            FacebookAccount asked = FacebookAccount.Current;
            EngineHost.Post(() => {
                Result result;
                if (asked != null && asked.AcceptsLogin) {
                    account = asked;
                    AccessToken.CurrentAccessToken = new AccessToken(asked.Id);
                    result = new Result {
                        AccessToken = AccessToken.CurrentAccessToken,
                        RawResult = "{\"user_id\":" + Json.Str(asked.Id) + ",\"access_token\":" + Json.Str(AccessToken.CurrentAccessToken.TokenString)
                            + ",\"granted_permissions\":" + Json.Str(string.Join(",", permissions ?? new string[0])) + "}"
                    };
                } else {
                    result = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
                }
                if (callback != null) callback(result);
            });
        }

        public static void LogOut() {
            account = null;
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// formData is ignored, and only GET requests for me, me/friends and id/picture are
        /// answered, from local accounts; the Facebook SDK sends the request, with formData, to the
        /// Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) {
            Result result = Graph(query, method);
            if (callback != null) EngineHost.Post(() => callback(result));
        }

        private static Result Graph(string query, HttpMethod method) {
            if (account == null) return Result.Failed("An active access token must be used to query information about the current user.");
            int q = query.IndexOf('?');
            string[] path = (q < 0 ? query : query.Substring(0, q)).Trim('/').Split('/');
            HashSet<string> fields = Fields(q < 0 ? "" : query.Substring(q + 1));
            if (method != HttpMethod.GET) return Result.Failed("Unsupported " + method + " request.");
            if (path.Length == 1 && path[0] == "me")
                return new Result { RawResult = UserJson(account, fields ?? new HashSet<string> { "id", "name" }) };
            if (path.Length == 2 && path[0] == "me" && path[1] == "friends") {
                StringBuilder sb = new StringBuilder("{\"data\":[");
                for (int i = 0; i < account.Friends.Count; i++)
                    sb.Append(i > 0 ? "," : "").Append(UserJson(account.Friends[i], fields ?? new HashSet<string> { "id", "name" }));
                return new Result { RawResult = sb.Append("]}").ToString() };
            }
            if (path.Length == 2 && path[1] == "picture") {
                FacebookAccount owner = path[0] == "me" || path[0] == account.Id ? account : account.Friends.Find(f => f.Id == path[0]);
                if (owner == null) return Result.Failed("Unsupported get request. Object with ID '" + path[0] + "' does not exist.");
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(owner.PictureFile));
                return new Result { Texture = texture, RawResult = "{\"data\":{\"url\":" + Json.Str("file://" + owner.PictureFile) + "}}" };
            }
            return Result.Failed("Unsupported get request: " + query);
        }

        // "fields=id,name,picture.width(64).fields(url)" -> { id, name, picture }; null without fields.
        private static HashSet<string> Fields(string queryString) {
            foreach (string pair in queryString.Split('&')) {
                if (!pair.StartsWith("fields=")) continue;
                HashSet<string> fields = new HashSet<string> { "id" };
                int depth = 0, start = 0;
                string list = Uri.UnescapeDataString(pair.Substring(7)) + ",";
                for (int i = 0; i < list.Length; i++) {
                    if (list[i] == '(') depth++;
                    else if (list[i] == ')') depth--;
                    else if (list[i] == ',' && depth == 0) {
                        string field = list.Substring(start, i - start);
                        fields.Add(field.Split('.', '(')[0].Trim());
                        start = i + 1;
                    }
                }
                return fields;
            }
            return null;
        }

        private static string UserJson(FacebookAccount user, HashSet<string> fields) {
            List<string> parts = new List<string>();
            if (fields.Contains("id")) parts.Add("\"id\":" + Json.Str(user.Id));
            if (fields.Contains("name")) parts.Add("\"name\":" + Json.Str(user.Name));
            if (fields.Contains("email") && user.Email != null) parts.Add("\"email\":" + Json.Str(user.Email));
            if (fields.Contains("picture")) parts.Add("\"picture\":{\"data\":{\"url\":" + Json.Str("file://" + user.PictureFile) + "}}");
            return "{" + string.Join(",", parts.ToArray()) + "}";
        }

        /// <summary>
        /// filters, excludeIds, maxRecipients, data and title are ignored, and no dialog is shown;
        /// the message is only recorded in AppRequests.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
                IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
                FacebookDelegate<IAppRequestResult> callback = null) {
            Result result;
            if (account == null) {
                result = Result.Failed("The user must be logged in to send app requests.");
            } else {
                AppRequests.Add(message);
                List<string> recipients = to != null ? new List<string>(to) : account.Friends.ConvertAll(f => f.Id);
                result = new Result { RawResult = "{\"request\":" + Json.Str(AppRequests.Count.ToString()) + ",\"to\":" + Json.Str(string.Join(",", recipients.ToArray())) + "}" };
            }
            if (callback != null) EngineHost.Post(() => callback(result));
        }

        public static class Mobile {
            /// <summary>
            /// previewImageUrl is ignored, and the invite always reports completion without showing
            /// a dialog.
            /// </summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null) {
                AppInvites.Add(appLinkUrl);
                Result result = new Result { RawResult = "{\"didComplete\":true}" };
                if (callback != null) EngineHost.Post(() => callback(result));
            }
        }
    }

    internal static class Json {
        public static string Str(string s) {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s) {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c == '\n') sb.Append("\\n");
                else if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
