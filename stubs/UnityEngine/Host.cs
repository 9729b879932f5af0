// Stands in for Unity's player loop: the frame driver (EngineHost), life-cycle messages, Instantiate, Destroy, coroutines, invokes, Time, the main thread's SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine {
    /// <summary>
    /// Drives a simulated Unity player loop. Each frame, started from outside through EngineHost,
    /// advances Time by a fixed step, steps async operations and runs queued task continuations. It
    /// then sends Start and Update, resumes coroutines, fires due invokes and finally carries out
    /// pending destroys. Engine keeps the shared lists of objects, behaviours, coroutines and
    /// invokes that Core's classes add to, and it finds message methods by name through reflection,
    /// caching them per type. While a hold is open, new GameObjects get no Awake or OnEnable until
    /// the outermost Release, so Instantiate copies a whole tree before any of its scripts wake.
    /// Work posted from other threads reaches the main loop at the next frame through a task
    /// scheduler and a synchronization context.
    /// </summary>
    public static class Time {
        internal static double now;

        public static float time { get { return (float)now; } }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object waitFor;
        internal Coroutine child;
        internal double until;
        internal int yieldFrame;
        internal bool done;

        internal Coroutine() { }
    }

    // Stand-in only: drives frames for the player and the tests.
    public static class EngineHost {
        static readonly MainLoopScheduler scheduler = new MainLoopScheduler();

        // Simulated seconds per frame.
        public static float FrameStep { get; set; } = 0.05f;
        public static TaskScheduler MainScheduler { get { return scheduler; } }

        /// <summary>Runs action on the main loop at the next frame, as SDKs raise their callbacks.</summary>
        public static void Post(Action action) {
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, scheduler);
        }
        // Exceptions that game code threw inside frames (logged, not rethrown, as Unity does).
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        public static void Start(string persistentDataPath) { Application.persistentDataPath = persistentDataPath; }

        public static void RunFrame() {
            Engine.waitingOutside = false;
            scheduler.Run(Engine.Frame);
            if (Engine.waitingOutside) Thread.Sleep(1);
        }

        public static void RunFrames(int n) {
            for (int i = 0; i < n; i++) RunFrame();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames = 2000) {
            for (int i = 0; !done(); i++) {
                if (i >= maxFrames) return false;
                RunFrame();
            }
            return true;
        }

        // Runs a on the main loop now, as if inside a frame; its exceptions reach the caller.
        public static void Run(Action a) { scheduler.Run(a); }

        public static void Pause(bool paused) { scheduler.Run(() => Engine.Broadcast(Engine.Msg.OnApplicationPause, paused)); }
        public static void Quit() { scheduler.Run(() => Engine.Broadcast(Engine.Msg.OnApplicationQuit, null)); }
    }

    // Continuations made by game code (TaskScheduler.Current inside a frame) queue here and run at
    // the start of the next frame.
    sealed class MainLoopScheduler : TaskScheduler {
        readonly ConcurrentQueue<Task> queue = new ConcurrentQueue<Task>();

        protected override void QueueTask(Task task) { queue.Enqueue(task); }
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) { return Engine.onMain && TryExecuteTask(task); }
        protected override IEnumerable<Task> GetScheduledTasks() { return queue.ToArray(); }
        public override int MaximumConcurrencyLevel { get { return 1; } }

        internal void RunQueued() {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out Task t); n--)
                if (TryExecuteTask(t) && t.IsFaulted) Engine.Report(t.Exception);
        }

        internal void Run(Action body) {
            bool outer = Engine.onMain;
            SynchronizationContext context = SynchronizationContext.Current;
            Engine.onMain = true;
            SynchronizationContext.SetSynchronizationContext(MainLoopContext.Instance);
            try {
                Task t = new Task(body);
                t.RunSynchronously(this);
                if (t.IsFaulted) ExceptionDispatchInfo.Capture(t.Exception.InnerException).Throw();
            } finally {
                Engine.onMain = outer;
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }

    // Unity's UnitySynchronizationContext, current on the main thread: a post runs on the main loop
    // at the next frame.
    sealed class MainLoopContext : SynchronizationContext {
        internal static readonly MainLoopContext Instance = new MainLoopContext();

        public override void Post(SendOrPostCallback d, object state) { EngineHost.Post(() => d(state)); }
        public override SynchronizationContext CreateCopy() { return this; }
    }

    internal static class Engine {
        /// <summary>
        /// Only these messages exist, so FixedUpdate, LateUpdate, OnGUI and Unity's other callbacks
        /// are never called on scripts here, though Unity calls them.
        /// </summary>
        internal enum Msg { Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit }

        internal sealed class Invocation {
            internal MonoBehaviour owner;
            internal string method;
            internal double due;
            internal float rate;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<GameObject> heldObjects = new List<GameObject>();
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Asset mode: GameObjects made meanwhile are assets (Resources builders).
        internal static int assetMode;
        // Held: life cycle of new GameObjects waits until the outermost Release (scene builds, Instantiate).
        static int hold;
        [ThreadStatic] internal static bool onMain;

        // Listeners added while building assets or scenes are "persistent": Instantiate copies them.
        internal static bool Building { get { return assetMode > 0 || hold > 0; } }

        internal static void Report(Exception e) {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            lock (EngineHost.Exceptions) EngineHost.Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- frame

        internal static void Frame() {
            Time.frameCount++;
            // Every frame advances by the same FrameStep scaled by timeScale, for example 0.05 × 1
            // = 0.05 seconds; in Unity, deltaTime measures the real time between frames.
            Time.deltaTime = EngineHost.FrameStep * Time.timeScale;
            Time.now += Time.deltaTime;
            Input.BeginFrame();

            foreach (AsyncOperation op in operations.ToArray()) {
                try {
                    op.Step();
                } catch (Exception e) {
                    op.done = true;
                    Report(e);
                }
            }
            operations.RemoveAll(op => op.done);

            ((MainLoopScheduler)EngineHost.MainScheduler).RunQueued();

            for (int i = 0; i < behaviours.Count; i++) {
                MonoBehaviour b = behaviours[i];
                if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled) {
                    b.started = true;
                    Call(b, Msg.Start);
                }
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, Msg.Update);

            RunCoroutines();
            RunInvokes();

            while (doomed.Count > 0) {
                Object o = doomed[0];
                doomed.RemoveAt(0);
                DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
        }

        internal static void Broadcast(Msg msg, object arg) {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.awoken && !b.destroyed && b.go.activeInHierarchy) Call(b, msg, arg);
        }

        // ---- objects and life cycle

        internal static void Register(GameObject go) {
            if (assetMode > 0) {
                go.isAsset = true;
                return;
            }
            objects.Add(go);
            if (hold > 0) {
                go.held = true;
                heldObjects.Add(go);
            }
        }

        internal static Component CreateComponent(GameObject go, Type type) {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb && !go.isAsset) behaviours.Add(mb);
            return c;
        }

        internal static void Hold() { hold++; }

        // Awake and OnEnable for what was made while held, in creation order.
        internal static void Release() {
            if (--hold > 0) return;
            GameObject[] list = heldObjects.ToArray();
            heldObjects.Clear();
            foreach (GameObject go in list) go.held = false;
            foreach (GameObject go in list)
                if (!go.destroyed) RefreshObject(go);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable up to its object's active state.
        internal static void Refresh(MonoBehaviour b) {
            GameObject go = b.go;
            if (b.destroyed || go.isAsset || go.held) return;
            bool active = go.activeInHierarchy;
            if (active && !b.awoken) {
                b.awoken = true;
                Call(b, Msg.Awake);
                if (b.destroyed) return;
                active = go.activeInHierarchy;
            }
            if (active && b.m_Enabled && b.awoken && !b.enabledState) {
                b.enabledState = true;
                Call(b, Msg.OnEnable);
            } else if ((!active || !b.m_Enabled) && b.enabledState) {
                b.enabledState = false;
                Call(b, Msg.OnDisable);
            }
            if (!go.activeInHierarchy) StopCoroutines(b, c => true);
        }

        internal static void RefreshObject(GameObject go) {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb) Refresh(mb);
        }

        internal static void RefreshTree(GameObject go) {
            if (go.isAsset) return;
            RefreshObject(go);
            foreach (Transform t in go.transform.children.ToArray()) RefreshTree(t.gameObject);
        }

        static MethodInfo Message(Type type, Msg msg) {
            if (!messages.TryGetValue(type, out MethodInfo[] found)) {
                found = new MethodInfo[8];
                for (int i = 0; i < found.Length; i++) {
                    Type[] ps = i == (int)Msg.OnApplicationPause ? new[] { typeof(bool) } : Type.EmptyTypes;
                    for (Type t = type; found[i] == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        found[i] = t.GetMethod(((Msg)i).ToString(), Declared, null, ps, null);
                }
                messages[type] = found;
            }
            return found[(int)msg];
        }

        internal static void Call(MonoBehaviour b, Msg msg, object arg = null) {
            MethodInfo m = Message(b.GetType(), msg);
            if (m == null) return;
            try {
                object r = m.Invoke(b, msg == Msg.OnApplicationPause ? new[] { arg } : null);
                if (msg == Msg.Start && r is IEnumerator routine) b.StartCoroutine(routine);
            } catch (Exception e) {
                Report(e);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, Func<ParameterInfo[], bool> fits) {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                    if (m.Name == name && fits(m.GetParameters())) return m;
            return null;
        }

        // Unity's SendMessage: every script on the (active) object; the overload whose parameter
        // takes the argument, else the parameterless one.
        internal static void SendMessage(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options) {
            if (!go.activeInHierarchy) return;
            bool received = false;
            foreach (Component c in go.components.ToArray()) {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = null;
                if (hasArg)
                    m = FindMethod(c.GetType(), name, ps => ps.Length == 1 &&
                        (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)));
                m = m ?? FindMethod(c.GetType(), name, ps => ps.Length == 0);
                if (m == null) continue;
                received = true;
                try {
                    m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                } catch (Exception e) {
                    Report(e);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // ---- destroy

        internal static void Destroy(Object o) {
            if (!Object.Alive(o)) return;
            if (o is Transform) {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            GameObject go = o as GameObject ?? (o as Component)?.go;
            if (!(go is null) && go.isAsset) {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (!doomed.Contains(o)) doomed.Add(o);
        }

        internal static void DestroyNow(Object o) {
            if (!Object.Alive(o)) return;
            if (o is GameObject go) {
                List<GameObject> all = go.Walk(true).ToList();
                foreach (MonoBehaviour mb in all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray()) {
                    if (!mb.enabledState) continue;
                    mb.enabledState = false;
                    Call(mb, Msg.OnDisable);
                }
                foreach (MonoBehaviour mb in all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
                    if (mb.awoken && !mb.destroyed) Call(mb, Msg.OnDestroy);
                Transform t = go.transform;
                t.parentT?.children.Remove(t);
                t.parentT = null;
                foreach (GameObject g in all) {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
            } else if (o is Component c) {
                // A Transform passed straight to DestroyImmediate is skipped without any log,
                // whereas Unity reports the same error that Destroy gives.
                if (c is Transform) return;
                if (c is MonoBehaviour mb) {
                    if (mb.enabledState) {
                        mb.enabledState = false;
                        Call(mb, Msg.OnDisable);
                    }
                    if (mb.awoken) Call(mb, Msg.OnDestroy);
                }
                c.go.components.Remove(c);
                c.destroyed = true;
            } else {
                o.destroyed = true;
            }
        }

        // ---- Instantiate

        sealed class RefComparer : IEqualityComparer<Object> {
            internal static readonly RefComparer Instance = new RefComparer();
            public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        internal static Object Clone(Object original, Transform parent) {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if (source is null) {
                Object copy = original.ShallowClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(RefComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            Hold();
            try {
                GameObject root = CloneTree(source, map, pairs);
                foreach (KeyValuePair<Component, Component> p in pairs) {
                    p.Value.hideFlags = p.Key.hideFlags;
                    if (p.Key is Behaviour b) ((Behaviour)p.Value).m_Enabled = b.m_Enabled;
                    CopyFields(p.Key, p.Value, map, 0);
                }
                root.name = source.name + "(Clone)";
                if (!(parent is null)) root.transform.SetParent(parent, false);
                return map[original];
            } finally {
                Release();
            }
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs) {
            GameObject go = new GameObject(src.name);
            go.active = src.active;
            go.hideFlags = src.hideFlags;
            go.rectTransform.CopyFrom(src.rectTransform);
            map[src] = go;
            map[src.rectTransform] = go.rectTransform;
            foreach (Component c in src.components) {
                if (c is Transform) continue;
                Component copy = CreateComponent(go, c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.rectTransform.children) {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.rectTransform.parentT = go.rectTransform;
                go.rectTransform.children.Add(cc.rectTransform);
            }
            return go;
        }

        // Unity's serialization rules: public or [SerializeField] fields, not readonly or [NonSerialized].
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth) {
            for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(Declared)) {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (TryCopy(f.GetValue(src), f.FieldType, map, depth, out object v)) f.SetValue(dst, v);
                }
            }
        }

        // False when Unity would not serialize the type (the clone keeps its own value).
        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object result) {
            result = value;
            if (typeof(Object).IsAssignableFrom(type)) {
                if (value is Object o && map.TryGetValue(o, out Object mapped)) result = mapped;
                return true;
            }
            if (type.IsValueType || type == typeof(string)) return true;
            if (depth > 8) return false;
            if (typeof(UnityEventBase).IsAssignableFrom(type)) {
                if (value != null) result = ((UnityEventBase)value).CloneFor(o => map.TryGetValue(o, out Object m) ? m : o);
                return true;
            }
            // A list or array whose elements are themselves lists or arrays is copied here too,
            // though Unity does not serialize nested collections.
            Type element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null) {
                if (value == null) return true;
                IList source = (IList)value;
                IList copy = type.IsArray ? Array.CreateInstance(element, source.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < source.Count; i++) {
                    if (!TryCopy(source[i], element, map, depth + 1, out object item)) return false;
                    if (type.IsArray) copy[i] = item;
                    else copy.Add(item);
                }
                result = copy;
                return true;
            }
            if (type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("System")) {
                if (value == null) return true;
                Type actual = value.GetType();
                object copy = actual.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(actual, true) : FormatterServices.GetUninitializedObject(actual);
                CopyFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            if (routine == null) {
                if (methodName == null) throw new ArgumentNullException("routine");
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (owner.destroyed || owner.go is null || !owner.go.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static object CallByName(MonoBehaviour b, string name, object arg) {
            MethodInfo m = FindMethod(b.GetType(), name, ps => ps.Length == (arg == null ? 0 : 1)) ?? FindMethod(b.GetType(), name, ps => ps.Length == 1);
            return m?.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
        }

        // Runs the routine to its next yield and records what it waits for.
        static void Step(Coroutine c) {
            bool more;
            try {
                more = c.routine.MoveNext();
            } catch (Exception e) {
                c.done = true;
                Report(e);
                return;
            }
            if (!more || c.done) {
                c.done = true;
                return;
            }
            object y = c.routine.Current;
            c.yieldFrame = Time.frameCount;
            c.waitFor = y;
            c.child = null;
            if (y is WaitForSeconds w) {
                c.until = Time.now + w.seconds;
            } else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) {
                c.child = StartCoroutine(c.owner, nested, null);
                c.waitFor = c.child;
            }
        }

        // Nothing resumes in the frame it yielded in.
        static bool Ready(Coroutine c) {
            if (c.yieldFrame >= Time.frameCount) return false;
            switch (c.waitFor) {
                case WaitForSeconds _: return Time.now >= c.until;
                case Coroutine other: return other.done;
                case CustomYieldInstruction y:
                    bool waiting = y.keepWaiting;
                    waitingOutside |= waiting;
                    return !waiting;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // Set when a coroutine waits on something outside the loop (a download, a thread's result):
        // the frame then takes a little real time, as a real frame would.
        internal static bool waitingOutside;

        static void RunCoroutines() {
            foreach (Coroutine c in routines.ToArray()) {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) {
                    c.done = true;
                    continue;
                }
                bool ready;
                try {
                    ready = Ready(c);
                } catch (Exception e) {
                    c.done = true;
                    Report(e);
                    continue;
                }
                if (ready) Step(c);
            }
            routines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
            foreach (Coroutine c in routines)
                if (!c.done && ReferenceEquals(c.owner, owner) && which(c))
                    for (Coroutine k = c; k != null; k = k.child) k.done = true;
        }

        // ---- invokes

        internal static void AddInvoke(MonoBehaviour b, string method, float delay, float rate) {
            invokes.Add(new Invocation { owner = b, method = method, due = Time.now + delay, rate = rate });
        }

        static void RunInvokes() {
            foreach (Invocation i in invokes.ToArray()) {
                if (i.owner.destroyed) {
                    invokes.Remove(i);
                    continue;
                }
                if (!invokes.Contains(i) || Time.now < i.due || !i.owner.go.activeInHierarchy) continue;
                if (i.rate > 0) i.due += i.rate;
                else invokes.Remove(i);
                MethodInfo m = FindMethod(i.owner.GetType(), i.method, ps => ps.Length == 0);
                if (m == null) {
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                    continue;
                }
                try {
                    m.Invoke(i.owner, null);
                } catch (Exception e) {
                    Report(e);
                }
            }
        }
    }
}
