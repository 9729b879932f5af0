// Stands in for Firebase Realtime Database: an in-memory tree with get/set and ChildAdded events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Database {
    public class DatabaseError {
        public string Message { get; internal set; }
    }

    public class ChildChangedEventArgs : EventArgs {
        public DataSnapshot Snapshot { get; internal set; }
        public DatabaseError DatabaseError { get; internal set; }
    }

    public class DataSnapshot {
        // Key: the last path segment (null at the root). Value: null when absent, a leaf as
        // stored, or a Dictionary<string, object> for a node (a copy taken when the snapshot was).
        public string Key { get; private set; }
        public object Value { get; private set; }

        internal DataSnapshot(string key, object value) {
            Key = key;
            Value = value;
        }

        public DataSnapshot Child(string path) {
            DataSnapshot snapshot = this;
            foreach (string segment in FirebaseDatabase.Segments(path))
                snapshot = new DataSnapshot(segment, FirebaseDatabase.ChildOf(snapshot.Value, segment));
            return snapshot;
        }
    }

    public class DatabaseReference {
        private readonly FirebaseDatabase database;
        private readonly string path;

        internal DatabaseReference(FirebaseDatabase database, string path) {
            this.database = database;
            this.path = string.Join("/", FirebaseDatabase.Segments(path));
        }

        public DatabaseReference Child(string childPath) {
            // The path is taken as given, so characters such as '.', '#', '$', '[' and ']' pass
            // unchecked here, unlike Firebase, which rejects such paths.
            return new DatabaseReference(database, path + "/" + childPath);
        }

        public Task<DataSnapshot> GetValueAsync() {
            // The returned task is already complete in this stub and never fails, unlike Firebase,
            // whose task finishes only after the value is read from the server.
            return Task.FromResult(database.Snapshot(path));
        }

        public Task SetValueAsync(object value) {
            // The tree changes before this returns and the task is already complete, unlike
            // Firebase, whose task completes once the server has accepted the write.
            database.Write(path, value);
            return Task.FromResult(true);
        }

        // Raised (at the next frame) for each existing child when subscribed and for each child added later.
        public event EventHandler<ChildChangedEventArgs> ChildAdded {
            add { database.AddChildAdded(path, value); }
            remove { database.RemoveChildAdded(path, value); }
        }
    }

    public class FirebaseDatabase {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        private object root; // null, a leaf or a Dictionary<string, object>; empty nodes are pruned
        private readonly List<KeyValuePair<string, EventHandler<ChildChangedEventArgs>>> listeners = new List<KeyValuePair<string, EventHandler<ChildChangedEventArgs>>>();

        public DatabaseReference RootReference {
            get { return new DatabaseReference(this, ""); }
        }

        public DatabaseReference GetReference(string path) {
            return new DatabaseReference(this, path);
        }

        // Stand-in helper for tests: empties the tree and drops the listeners.
        public void Clear() {
            lock (this) {
                root = null;
                listeners.Clear();
            }
        }

        internal static string[] Segments(string path) {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static object ChildOf(object node, string key) {
            Dictionary<string, object> dict = node as Dictionary<string, object>;
            object child;
            return dict != null && dict.TryGetValue(key, out child) ? child : null;
        }

        private object Find(string path) {
            object node = root;
            foreach (string segment in Segments(path))
                node = ChildOf(node, segment);
            return node;
        }

        // Snapshots hold deep copies so later writes do not change them.
        private static object Copy(object node) {
            Dictionary<string, object> dict = node as Dictionary<string, object>;
            if (dict == null) return node;
            Dictionary<string, object> copy = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> child in dict)
                copy[child.Key] = Copy(child.Value);
            return copy;
        }

        // Values written: leaves as given, dictionaries become nodes, null (or an empty node) deletes.
        private static object ToNode(object value) {
            IDictionary dict = value as IDictionary;
            // Leaves are kept as the object given, so an int reads back as an int, while Firebase
            // returns whole numbers as long and other numbers as double.
            if (dict == null) return value;
            Dictionary<string, object> node = new Dictionary<string, object>();
            foreach (DictionaryEntry entry in dict) {
                object child = ToNode(entry.Value);
                if (child != null) node[entry.Key.ToString()] = child;
            }
            return node.Count == 0 ? null : node;
        }

        private static object With(object node, string[] segments, int i, object value) {
            if (i == segments.Length) return value;
            Dictionary<string, object> dict = node as Dictionary<string, object>;
            if (dict == null) {
                if (value == null) return node;
                dict = new Dictionary<string, object>();
            }
            object child = With(ChildOf(dict, segments[i]), segments, i + 1, value);
            if (child == null) dict.Remove(segments[i]);
            else dict[segments[i]] = child;
            return dict.Count == 0 ? null : dict;
        }

        private static ICollection<string> ChildKeys(object node) {
            Dictionary<string, object> dict = node as Dictionary<string, object>;
            return dict != null ? (ICollection<string>)new List<string>(dict.Keys) : new string[0];
        }

        internal DataSnapshot Snapshot(string path) {
            string[] segments = Segments(path);
            lock (this) return new DataSnapshot(segments.Length == 0 ? null : segments[segments.Length - 1], Copy(Find(path)));
        }

        internal void Write(string path, object value) {
            List<Action> raise = new List<Action>();
            lock (this) {
                List<ICollection<string>> before = listeners.ConvertAll(l => ChildKeys(Find(l.Key)));
                root = With(root, Segments(path), 0, ToNode(value));
                for (int i = 0; i < listeners.Count; i++) {
                    foreach (string key in ChildKeys(Find(listeners[i].Key))) {
                        if (!before[i].Contains(key)) raise.Add(ChildAddedCall(listeners[i].Key, listeners[i].Value, key));
                    }
                }
            }
            raise.ForEach(EngineHost.Post);
        }

        // Call under the lock: the snapshot is taken now, the handler runs at the next frame.
        private Action ChildAddedCall(string path, EventHandler<ChildChangedEventArgs> handler, string key) {
            ChildChangedEventArgs args = new ChildChangedEventArgs { Snapshot = new DataSnapshot(key, Copy(Find(path + "/" + key))) };
            DatabaseReference sender = new DatabaseReference(this, path);
            return () => handler(sender, args);
        }

        internal void AddChildAdded(string path, EventHandler<ChildChangedEventArgs> handler) {
            List<Action> raise = new List<Action>();
            lock (this) {
                listeners.Add(new KeyValuePair<string, EventHandler<ChildChangedEventArgs>>(path, handler));
                foreach (string key in ChildKeys(Find(path)))
                    raise.Add(ChildAddedCall(path, handler, key));
            }
            raise.ForEach(EngineHost.Post);
        }

        internal void RemoveChildAdded(string path, EventHandler<ChildChangedEventArgs> handler) {
            lock (this) listeners.RemoveAll(l => l.Key == path && l.Value == handler);
        }
    }
}
