// Stands in for Unity's Android bridge (AndroidJavaObject/AndroidJavaClass) and the device behind it: the Java classes the game names keep what they are asked.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    // Stand-in only: what the device was asked to do.
    public static class AndroidDevice {
        // SetNotification/SetRepeatingNotification arguments by notification id.
        public static Dictionary<int, object[]> ScheduledNotifications { get; } = new Dictionary<int, object[]>();
        // Shown notifications: { activity, message }.
        public static List<string[]> ShownNotifications { get; } = new List<string[]>();
        // Intents passed to startActivity (a web view is a VIEW intent with extra "url").
        public static List<AndroidJavaObject> StartedActivities { get; } = new List<AndroidJavaObject>();

        public static void Reset() {
            ScheduledNotifications.Clear();
            ShownNotifications.Clear();
            StartedActivities.Clear();
        }
    }

    public class AndroidJavaObject : IDisposable {
        internal const string Intent = "android.content.Intent";
        internal readonly string className;
        internal string uri;

        // Stand-in view of an intent.
        public string Action { get; set; }
        public string Type { get; set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Unity passes every argument to the Java constructor. This stub keeps only an Intent's
        /// first argument, as its Action, and ignores all other arguments.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) {
            this.className = className;
            if (className == Intent && args.Length > 0) Action = args[0] as string;
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }
        /// <summary>
        /// Unity's Dispose releases the Java reference; this one does nothing.
        /// </summary>
        public void Dispose() { }

        object Invoke(string method, object[] args) {
            switch (className + "." + method) {
                case Intent + ".setAction":
                    Action = (string)args[0];
                    return this;
                case Intent + ".setType":
                    Type = (string)args[0];
                    return this;
                case Intent + ".putExtra":
                    Extras[(string)args[0]] = args[1];
                    return this;
                case "android.net.Uri.toString":
                    return uri;
                case "com.unity3d.player.UnityPlayerActivity.startActivity":
                    AndroidDevice.StartedActivities.Add((AndroidJavaObject)args[0]);
                    return null;
            }
            // Any other call throws here, even one a device would answer. It throws a plain
            // Exception, where Unity throws AndroidJavaException.
            throw new Exception("java.lang.NoSuchMethodError: " + className + "." + method);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        const string Features = "com.taldelix.nativeandroidfeatures.NativeAndroidFeatures";
        static readonly AndroidJavaObject activity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");

        public AndroidJavaClass(string className) : base(className) { }

        public void CallStatic(string methodName, params object[] args) { InvokeStatic(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)InvokeStatic(methodName, args); }

        public T GetStatic<T>(string fieldName) {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity") return (T)(object)activity;
            if (className == Intent && fieldName.StartsWith("ACTION_")) return (T)(object)("android.intent.action." + fieldName.Substring(7));
            if (className == Intent && fieldName.StartsWith("EXTRA_")) return (T)(object)("android.intent.extra." + fieldName.Substring(6));
            throw new Exception("java.lang.NoSuchFieldError: " + className + "." + fieldName);
        }

        object InvokeStatic(string method, object[] args) {
            switch (className + "." + method) {
                case Features + ".SetNotification":
                case Features + ".SetRepeatingNotification":
                    AndroidDevice.ScheduledNotifications[(int)args[0]] = args;
                    return null;
                case Features + ".CancelPendingNotification":
                    AndroidDevice.ScheduledNotifications.Remove((int)args[0]);
                    return null;
                case Features + ".ClearShowingNotifications":
                    AndroidDevice.ShownNotifications.Clear();
                    return null;
                case Features + ".ShowNotification":
                    AndroidDevice.ShownNotifications.Add(new[] { (string)args[0], (string)args[1] });
                    return null;
                case Features + ".StartWebView":
                    AndroidJavaObject view = new AndroidJavaObject(Intent, "android.intent.action.VIEW");
                    view.Extras["url"] = args[0];
                    AndroidDevice.StartedActivities.Add(view);
                    return null;
                case Intent + ".createChooser":
                    AndroidJavaObject chooser = new AndroidJavaObject(Intent, "android.intent.action.CHOOSER");
                    chooser.Extras["android.intent.extra.INTENT"] = args[0];
                    chooser.Extras["android.intent.extra.TITLE"] = args[1];
                    return chooser;
                case "android.net.Uri.parse":
                    return new AndroidJavaObject("android.net.Uri") { uri = (string)args[0] };
            }
            throw new Exception("java.lang.NoSuchMethodError: " + className + "." + method);
        }
    }
}
