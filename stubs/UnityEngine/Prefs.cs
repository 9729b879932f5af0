// Stands in for Unity's PlayerPrefs, Application, Debug and SystemInfo: prefs in a file under persistentDataPath, settings from ProjectSettings.asset, logs to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
    // Written through to <persistentDataPath>/PlayerPrefs.txt on every change.
    public static class PlayerPrefs {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        internal static void Open(string folder) {
            lock (values) {
                values.Clear();
                file = folder == null ? null : Path.Combine(folder, "PlayerPrefs.txt");
                if (file == null || !File.Exists(file)) return;
                foreach (string line in File.ReadAllLines(file)) {
                    string[] p = line.Split('\t');
                    if (p.Length != 3) continue;
                    string value = Unescape(p[2]);
                    values[Unescape(p[1])] = p[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
                        : p[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture) : (object)value;
                }
            }
        }

        static void Set(string key, object value) {
            lock (values) {
                values[key] = value;
                Save();
            }
        }

        static T Get<T>(string key, T defaultValue) {
            lock (values) return values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static bool HasKey(string key) {
            lock (values) return values.ContainsKey(key);
        }

        public static void DeleteKey(string key) {
            lock (values) {
                values.Remove(key);
                Save();
            }
        }

        public static void DeleteAll() {
            lock (values) {
                values.Clear();
                Save();
            }
        }

        public static void Save() {
            lock (values) {
                if (file == null) return;
                File.WriteAllLines(file, values.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key) + "\t" +
                    Escape(Convert.ToString(kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : kv.Value, CultureInfo.InvariantCulture))));
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s) {
            StringBuilder b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++) {
                if (s[i] != '\\' || i + 1 == s.Length) {
                    b.Append(s[i]);
                    continue;
                }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }
    }

    public static class Application {
        static string persistentPath;
        static Dictionary<string, string> settings;

        // Settable (stand-in): setting it loads that folder's PlayerPrefs.
        public static string persistentDataPath {
            get { return persistentPath; }
            set {
                persistentPath = value;
                if (value != null) Directory.CreateDirectory(value);
                PlayerPrefs.Open(value);
            }
        }

        /// <summary>
        /// Gives the program's base folder in this stub; Unity gives the project's Assets folder in
        /// the editor and the player's data folder in a build.
        /// </summary>
        public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string productName { get { return Setting("productName"); } }
        public static string version { get { return Setting("bundleVersion"); } }
        public static string identifier { get { return Setting("applicationIdentifier"); } }

        // Stand-in records.
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static int QuitCount { get; set; }

        public static void OpenURL(string url) { OpenedUrls.Add(url); }
        /// <summary>
        /// Only counts in this stub; Unity closes a running player.
        /// </summary>
        public static void Quit() { QuitCount++; }

        // "  key: value" lines of <base>/ProjectSettings/ProjectSettings.asset.
        static string Setting(string key) {
            if (settings == null) {
                Dictionary<string, string> read = new Dictionary<string, string>();
                string file = Path.Combine(Path.Combine(dataPath, "ProjectSettings"), "ProjectSettings.asset");
                if (File.Exists(file)) {
                    foreach (string line in File.ReadAllLines(file)) {
                        int colon = line.IndexOf(':');
                        if (colon > 0) read[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                }
                settings = read;
            }
            return settings.TryGetValue(key, out string v) ? v : "";
        }
    }

    public static class Debug {
        // Settable (stand-in); false: a release player.
        public static bool isDebugBuild { get; set; }
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) { Console.WriteLine(Text(message)); }
        /// <summary>
        /// The context object is dropped in this stub; Unity uses it to select that object in the
        /// editor when the message is clicked.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        /// <summary>
        /// These draw nothing in this stub; Unity draws the line or ray in the Scene view for the
        /// given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// Does nothing in this stub; Unity pauses the editor here.
        /// </summary>
        public static void Break() { }
        public static void DebugBreak() { }
        public static void ClearDeveloperConsole() { }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public static class SystemInfo {
        static readonly string processId = Guid.NewGuid().ToString("N");

        // Stable per data folder (kept in <persistentDataPath>/device-id).
        public static string deviceUniqueIdentifier {
            get {
                string folder = Application.persistentDataPath;
                if (folder == null) return processId;
                string file = Path.Combine(folder, "device-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
    }
}
