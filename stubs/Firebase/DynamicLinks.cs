// Stands in for Firebase Dynamic Links: builds long links, keeps short ones, hands received links to the app.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.DynamicLinks {
    public class ReceivedDynamicLink {
        public Uri Url { get; internal set; }
    }

    public class ReceivedDynamicLinkEventArgs : EventArgs {
        public ReceivedDynamicLink ReceivedDynamicLink { get; internal set; }
    }

    public class IOSParameters {
        public IOSParameters(string bundleId) {
            BundleId = bundleId;
        }

        public string BundleId { get; private set; }
    }

    public class AndroidParameters {
        public AndroidParameters(string packageName) {
            PackageName = packageName;
        }

        public string PackageName { get; private set; }
    }

    public class DynamicLinkComponents {
        public DynamicLinkComponents(Uri link, string dynamicLinkDomain) {
            Link = link;
            DynamicLinkDomain = dynamicLinkDomain;
        }

        public Uri Link { get; set; }
        public string DynamicLinkDomain { get; set; }
        public IOSParameters IOSParameters { get; set; }
        public AndroidParameters AndroidParameters { get; set; }

        public Uri LongDynamicLink {
            get {
                StringBuilder sb = new StringBuilder("https://" + DynamicLinkDomain + "/?link=" + Uri.EscapeDataString(Link.OriginalString));
                if (AndroidParameters != null) sb.Append("&apn=").Append(Uri.EscapeDataString(AndroidParameters.PackageName));
                if (IOSParameters != null) sb.Append("&ibi=").Append(Uri.EscapeDataString(IOSParameters.BundleId));
                return new Uri(sb.ToString());
            }
        }
    }

    public enum DynamicLinkPathLength { Default, Short, Unguessable }

    public class DynamicLinkOptions {
        public DynamicLinkPathLength PathLength { get; set; }
    }

    public class ShortDynamicLink {
        public Uri Url { get; internal set; }
        public IEnumerable<string> Warnings { get; internal set; }
    }

    public static class DynamicLinks {
        // Stand-in record: short link -> long link.
        public static readonly Dictionary<string, string> ShortLinks = new Dictionary<string, string>();

        private static EventHandler<EventArgs> received;
        private static readonly List<Uri> pending = new List<Uri>();
        private static readonly System.Random random = new System.Random();

        // Links that arrived before anyone listened are handed to the first handler, as the SDK does at launch.
        public static event EventHandler<EventArgs> DynamicLinkReceived {
            add {
                received += value;
                foreach (Uri url in pending) Raise(url);
                pending.Clear();
            }
            remove { received -= value; }
        }

        // Stand-in: the app is opened through a link. A short or long dynamic link gives the app its deep link.
        public static void Receive(Uri url) {
            string link = url.OriginalString;
            string longLink;
            if (ShortLinks.TryGetValue(link, out longLink)) link = longLink;
            int query = link.IndexOf('?');
            foreach (string pair in query < 0 ? new string[0] : link.Substring(query + 1).Split('&')) {
                if (pair.StartsWith("link=")) link = Uri.UnescapeDataString(pair.Substring(5));
            }
            if (received == null) pending.Add(new Uri(link));
            else Raise(new Uri(link));
        }

        private static void Raise(Uri url) {
            EngineHost.Post(() => {
                EventHandler<EventArgs> handlers = received;
                if (handlers != null) handlers(null, new ReceivedDynamicLinkEventArgs { ReceivedDynamicLink = new ReceivedDynamicLink { Url = url } });
            });
        }

        public static Task<ShortDynamicLink> GetShortLinkAsync(DynamicLinkComponents components, DynamicLinkOptions options) {
            // Nothing is sent to a server: the link is made locally and the task is already
            // complete, never faulting and always with no warnings, unlike Firebase's network
            // call.
            string longLink = components.LongDynamicLink.AbsoluteUri;
            int length = options != null && options.PathLength == DynamicLinkPathLength.Short ? 4 : 17;
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            string shortLink;
            lock (ShortLinks) {
                do {
                    StringBuilder code = new StringBuilder();
                    for (int i = 0; i < length; i++) code.Append(chars[random.Next(chars.Length)]);
                    shortLink = "https://" + components.DynamicLinkDomain + "/" + code;
                } while (ShortLinks.ContainsKey(shortLink));
                ShortLinks[shortLink] = longLink;
            }
            return Task.FromResult(new ShortDynamicLink { Url = new Uri(shortLink), Warnings = new List<string>() });
        }
    }
}
