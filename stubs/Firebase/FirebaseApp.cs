// Stands in for Firebase App, Firebase.Unity.Editor and Firebase Analytics (Firebase Unity SDK).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase {
    public enum DependencyStatus { Available, UnavailableMissing, UnavailableUpdating, UnavailableOther }

    public class FirebaseApp {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
        internal string databaseUrl;

        // Everything the stand-ins need is here, so nothing is ever missing.
        public static DependencyStatus CheckDependencies() {
            return DependencyStatus.Available;
        }

        public static Task FixDependenciesAsync() {
            return Task.FromResult(0);
        }
    }
}

namespace Firebase.Unity.Editor {
    public static class FirebaseEditorExtensions {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) {
            app.databaseUrl = url;
        }
    }
}

namespace Firebase.Analytics {
    public static class FirebaseAnalytics {
        // Each logged event: { name } or { name, parameterName, parameterValue }.
        public static readonly List<string[]> LoggedEvents = new List<string[]>();

        public static void LogEvent(string name) {
            LoggedEvents.Add(new[] { name });
        }

        public static void LogEvent(string name, string parameterName, string parameterValue) {
            LoggedEvents.Add(new[] { name, parameterName, parameterValue });
        }
    }
}
