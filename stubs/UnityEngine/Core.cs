// Stands in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform/RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Imitates Unity's object model in plain C#. Each object carries an id and a destroyed flag,
    /// and the flag makes it compare equal to null. A GameObject owns a component list whose first
    /// entry is its transform, and transforms link into a parent/child tree. Adding components,
    /// changing active state, reparenting and enabling behaviours hand off to the Engine class,
    /// which sends the life-cycle messages, so these calls only work together with that class.
    /// World positions are worked out on demand by walking up the parent chain. RectTransform
    /// derives its local position from its anchors, its pivot and the parent's rect.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max) {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public class Object {
        static int lastId;
        int id = System.Threading.Interlocked.Increment(ref lastId);
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return id; }

        // Unity's "fake null": a destroyed object compares equal to null.
        internal static bool Alive(Object o) { return !(o is null) && !o.destroyed; }

        public static bool operator ==(Object x, Object y) {
            bool xl = Alive(x), yl = Alive(y);
            if (!xl || !yl) return !xl && !yl;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return Alive(exists); }

        public override bool Equals(object other) {
            if (other == null) return !Alive(this);
            Object o = other as Object;
            return !(o is null) && this == o;
        }

        public override int GetHashCode() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal Object ShallowClone() {
            Object copy = (Object)MemberwiseClone();
            copy.id = System.Threading.Interlocked.Increment(ref lastId);
            copy.destroyed = false;
            return copy;
        }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Clone(original, parent); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent); }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        /// <summary>
        /// Unlike Destroy here, this makes no asset check, so asset objects are marked destroyed as
        /// well; Unity's DestroyImmediate refuses assets unless allowDestroyingAssets is passed as
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (go.transform.parentT is null) go.dontDestroy = true;
            else Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
        }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        // Live scene objects on active GameObjects; no assets, nothing inactive.
        public static Object[] FindObjectsOfType(Type type) {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.objects.ToArray()) {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform rectTransform;
        internal bool active = true;
        internal bool isAsset;
        internal bool held;
        internal bool dontDestroy;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            // Every object gets a RectTransform here, unlike Unity, where a new GameObject gets a
            // plain Transform and only UI objects carry a RectTransform.
            rectTransform = new RectTransform { go = this };
            this.components.Add(rectTransform);
            Engine.Register(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return rectTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy {
            get {
                for (Transform t = rectTransform; !(t is null); t = t.parentT)
                    if (!t.gameObject.active) return false;
                return true;
            }
        }

        public void SetActive(bool value) {
            if (active == value) return;
            active = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) {
            if (typeof(Transform).IsAssignableFrom(componentType)) return rectTransform;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) is null) AddComponent(t);
            Component c = Engine.CreateComponent(this, componentType);
            if (c is MonoBehaviour mb) Engine.Refresh(mb);
            return c;
        }

        public T GetComponent<T>() {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type) {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        internal IEnumerable<GameObject> Walk(bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in rectTransform.children.ToArray())
                foreach (GameObject go in child.gameObject.Walk(includeInactive))
                    yield return go;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return Walk(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        public void SendMessage(string methodName) { Engine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Engine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Engine.SendMessage(this, methodName, null, false, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.SendMessage(this, methodName, value, true, options); }

        // Active objects only. A name with '/' is a path: its last part is the object, the parts
        // before it its parents ('/' at the start: the first part is a root).
        public static GameObject Find(string name) {
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject go in Engine.objects.ToArray()) {
                if (go.destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                Transform t = go.transform;
                int i = parts.Length - 2;
                for (; i >= 0 && parts[i] != ""; i--) {
                    t = t.parentT;
                    if (t is null || t.name != parts[i]) break;
                }
                if (i >= 0 && parts[i] != "") continue;
                if (rooted && !(t.parentT is null)) continue;
                return go;
            }
            return null;
        }
    }

    public class Component : Object {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transform; } }

        public override string name {
            get { return go is null ? "" : go.name; }
            set { go.name = value; }
        }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled {
            get { return m_Enabled; }
            set {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) Engine.Refresh(mb);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !(go is null) && !go.isAsset && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, enabledState, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value) {
            return Engine.StartCoroutine(this, (IEnumerator)Engine.CallByName(this, methodName, value), methodName);
        }

        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.methodName == methodName); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, 0f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
    }

    public class Transform : Component, IEnumerable {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected Transform() { }

        public virtual Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value.Normalized(); } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        // World space is canvas/screen space: parents' position, rotation and scale applied.
        public Vector3 position {
            get { return parentT is null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT is null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parentT is null ? m_LocalRotation : parentT.rotation * m_LocalRotation; }
            set { localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentT is null ? m_LocalScale : Vector3.Scale(parentT.lossyScale, m_LocalScale); } }

        public Vector3 TransformPoint(Vector3 p) {
            Vector3 v = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return parentT is null ? v : parentT.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p) {
            if (!(parentT is null)) p = parentT.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
        }

        static Vector3 Divide(Vector3 a, Vector3 b) {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }

        public void Rotate(Vector3 axis, float angle) { localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis); }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays) {
            if (ReferenceEquals(p, parentT)) return;
            for (Transform t = p; !(t is null); t = t.parentT) {
                if (ReferenceEquals(t, this)) {
                    Debug.LogError("SetParent: '" + name + "' cannot be a child of itself.");
                    return;
                }
            }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) {
                rotation = wr;
                m_LocalScale = p is null ? ws : Divide(ws, p.lossyScale);
                position = wp;
            }
            Engine.RefreshTree(gameObject);
        }

        // A path of child names; inactive children count.
        public Transform Find(string n) { return Find(n.Split('/'), 0); }

        Transform Find(string[] path, int i) {
            if (i == path.Length) return this;
            foreach (Transform child in children)
                if (child.name == path[i]) {
                    Transform found = child.Find(path, i + 1);
                    if (!(found is null)) return found;
                }
            return null;
        }

        public int GetSiblingIndex() { return parentT is null ? 0 : parentT.children.IndexOf(this); }

        public void SetSiblingIndex(int index) {
            if (parentT is null) return;
            List<Transform> list = parentT.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    // Every GameObject's transform. anchoredPosition is kept; localPosition is derived from it
    // through the parent's rect, anchors and pivot.
    public class RectTransform : Transform {
        internal Vector2 m_AnchoredPosition;
        internal Vector2 m_SizeDelta = new Vector2(100, 100);
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        public Rect rect {
            get {
                Vector2 size = m_SizeDelta;
                if (parentT is RectTransform p) size += Vector2.Scale(p.rect.size, m_AnchorMax - m_AnchorMin);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference() {
            if (!(parentT is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            Vector2 anchor = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return r.min + Vector2.Scale(r.size, anchor);
        }

        public override Vector3 localPosition {
            get {
                Vector2 v = AnchorReference() + m_AnchoredPosition;
                return new Vector3(v.x, v.y, m_LocalPosition.z);
            }
            set {
                m_AnchoredPosition = (Vector2)value - AnchorReference();
                m_LocalPosition.z = value.z;
            }
        }

        internal void CopyFrom(RectTransform o) {
            m_LocalPosition = o.m_LocalPosition;
            m_LocalRotation = o.m_LocalRotation;
            m_LocalScale = o.m_LocalScale;
            m_AnchoredPosition = o.m_AnchoredPosition;
            m_SizeDelta = o.m_SizeDelta;
            m_AnchorMin = o.m_AnchorMin;
            m_AnchorMax = o.m_AnchorMax;
            m_Pivot = o.m_Pivot;
        }
    }

    public static class RectTransformUtility {
        // No cameras: the screen point is in the canvas' world space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            // The camera argument is ignored and the result is always true; Unity casts a ray
            // through the given camera, or uses the point directly when the camera is null, and
            // returns false when that ray misses the rectangle's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    public class Camera : Behaviour {
        /// <summary>
        /// Always null here; in Unity this gives the first enabled camera tagged MainCamera and is
        /// null only when there is none.
        /// </summary>
        public static Camera main { get { return null; } }
    }

    public class Canvas : Behaviour { }

    // Keeps state only; nothing is heard.
    public class AudioSource : Behaviour {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_Volume = 1f;
        bool playing;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        /// <summary>
        /// Stays true after a non-looping clip would have ended, until Stop is called; in Unity
        /// isPlaying turns false once such a clip finishes.
        /// </summary>
        public bool isPlaying { get { return playing && isActiveAndEnabled; } }

        public void Play() { playing = !(m_Clip is null); }
        public void Stop() { playing = false; }
        /// <summary>Stand-in only: the clips played as one-shots, in order (the device's speaker).</summary>
        public static List<AudioClip> OneShots { get; } = new List<AudioClip>();
        /// <summary>
        /// Records the clip whether or not the source is active and enabled, and both overloads
        /// ignore any volume; Unity plays nothing from a disabled source and logs a warning
        /// instead.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { OneShots.Add(clip); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { OneShots.Add(clip); }
    }
}
