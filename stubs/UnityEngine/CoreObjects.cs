// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour, Resources, Debug): an in-memory scene, no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    // AddComponent adds the required components first.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objName;
        internal bool destroyed;

        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) EngineLoop.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub. In Unity, the flag must be true
        /// to destroy an asset; without it, the call logs an error and destroys nothing.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineLoop.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)EngineLoop.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineLoop.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)EngineLoop.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)EngineLoop.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)EngineLoop.Clone(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => EngineLoop.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => EngineLoop.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineLoop.Clone(original, null, false, position, rotation);

        internal Object CloneAsset() { var c = (Object)MemberwiseClone(); c.id = ++nextId; c.name = name + "(Clone)"; return c; }

        public static T FindObjectOfType<T>() where T : Object { var a = FindObjectsOfType<T>(); return a.Length > 0 ? a[0] : null; }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in EngineLoop.Find(typeof(T), includeInactive, false)) list.Add((T)o);
            return list.ToArray();
        }
        public static Object FindObjectOfType(Type type) { var a = FindObjectsOfType(type); return a.Length > 0 ? a[0] : null; }
        public static Object[] FindObjectsOfType(Type type) => EngineLoop.Find(type, false, false).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool active = true, keep, asset, dying;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            tr = (Transform)EngineLoop.Create(rect ? typeof(RectTransform) : typeof(Transform), this);
            this.components.Add(tr);
            EngineLoop.objects.Add(this);
            if (components != null) foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (tr.par == null ? !asset : tr.par.go.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;
        // Scene objects belong to the one loaded scene; registered assets (prefabs) to none.
        public SceneManagement.Scene scene => new SceneManagement.Scene(!tr.root.go.asset && !destroyed);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy) EngineLoop.Propagate(this, !before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) && !(tr is RectTransform) ? tr.ToRect() : null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            var c = EngineLoop.Create(type, this);
            components.Add(c);
            if (c is MonoBehaviour mb) { EngineLoop.behaviours.Add(mb); EngineLoop.Refresh(mb); }
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t && !c.destroyed) l.Add(t); return l.ToArray(); }
        public Component[] GetComponents(Type type) => Collect<Component>(type, false, true, false, true).ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = Collect<T>(typeof(T), true, includeInactive, true, false); return l.Count > 0 ? l[0] : default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { var l = Collect<Component>(type, true, includeInactive, true, false); return l.Count > 0 ? l[0] : null; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(typeof(T), true, includeInactive, false, false).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Collect<Component>(type, true, includeInactive, false, false).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = tr; t != null; t = t.par)
                if (includeInactive || t.go.activeInHierarchy) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = tr; t != null; t = t.par) if (includeInactive || t.go.activeInHierarchy) l.AddRange(t.go.GetComponents<T>());
            return l.ToArray();
        }

        // Depth-first over this object (and its children when deep), as GetComponent(s)InChildren do.
        List<T> Collect<T>(Type type, bool deep, bool inactive, bool first, bool selfOnly, List<T> into = null)
        {
            into ??= new List<T>();
            if (!inactive && !activeInHierarchy && !selfOnly) return into;
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) { into.Add((T)(object)c); if (first) return into; }
            if (deep) foreach (var ch in tr.children) { ch.go.Collect(type, true, inactive, first, false, into); if (first && into.Count > 0) break; }
            return into;
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) EngineLoop.CallByName(mb, methodName, value);
        }

        public static GameObject Find(string name)
        {
            foreach (var g in EngineLoop.objects.ToArray())
                if (g.activeInHierarchy && (g.name == name || (name.Contains('/') && Path(g) .EndsWith(name.TrimStart('/'))))) return g;
            return null;
        }
        static string Path(GameObject g) => g.tr.par == null ? g.name : Path(g.tr.par.go) + "/" + g.name;
        public static GameObject FindWithTag(string tag) { foreach (var g in EngineLoop.objects) if (g.activeInHierarchy && g.tag == tag) return g; return null; }
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        /// <summary>
        /// Tags need no definition in this stub, so an unknown tag just gives an empty result.
        /// Unity throws for a tag that is not defined in the tag manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.objects.FindAll(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public Component() { go = EngineLoop.pending; }

        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (this is MonoBehaviour mb) EngineLoop.Refresh(mb); }
        }
        public bool isActiveAndEnabled => on && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, isOn, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (destroyed || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartRoutine(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineLoop.coroutines) if (c.owner == this && c.root == routine) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in EngineLoop.coroutines) if (c.owner == this) c.done = true; }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.owner == this && i.method.Name == methodName);
        public bool IsInvoking(string methodName) => EngineLoop.invokes.Exists(i => i.owner == this && i.method.Name == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        // Stand-ins put assets (prefabs, cards) here; a registered GameObject becomes an asset: out of the scene's loop.
        public static void Register(string path, Object asset)
        {
            registry[path] = asset;
            if (asset is GameObject g && !g.asset)
            {
                bool was = g.activeInHierarchy;
                g.asset = true;
                if (was) EngineLoop.Propagate(g, false);
            }
        }
        public static Object Load(string path) => registry.TryGetValue(path, out var o) && o ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path, Type type) { var o = Load(path); return o != null && type.IsInstanceOfType(o) ? o : null; }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var o in FindObjectsOfTypeAll(typeof(T))) l.Add((T)o);
            return l.ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var l = EngineLoop.Find(type, true, true);
            foreach (var o in registry.Values) if (o && type.IsInstanceOfType(o) && !l.Contains(o)) l.Add(o);
            return l.ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            T o;
            // Each call builds a new object named by the path. Unity returns its own built-in
            // asset, the same instance on every call.
            try { o = (T)Activator.CreateInstance(typeof(T), true); }
            catch (MissingMethodException) { o = (T)Activator.CreateInstance(typeof(T), path); }
            o.name = path;
            return o;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        // Every message logged, in order; the tests and the example read it.
        public static readonly List<KeyValuePair<LogType, string>> History = new List<KeyValuePair<LogType, string>>();
        // Set false to keep the console quiet (History still fills).
        public static bool Echo = true;

        public static void Record(LogType type, string text)
        {
            lock (History) History.Add(new KeyValuePair<LogType, string>(type, text));
            if (Echo) Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
        }
        public static void Log(object message) => Record(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is dropped in this stub. In Unity, the context links the message to
        /// that object in the Editor console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Record(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Record(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Record(LogType.Exception, exception?.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        /// <summary>
        /// These draw nothing in this stub. Unity draws such lines in the Scene view, and in the
        /// Game view only when gizmos are shown.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub. Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly bool valid;
        internal Scene(bool valid) { this.valid = valid; }
        public bool IsValid() => valid;
        public bool isLoaded => valid;
        /// <summary>
        /// A valid scene always reports the fixed name Game and build index 0 here. Unity reports
        /// the loaded scene's own name and build index.
        /// </summary>
        public string name => valid ? "Game" : null;
        public int buildIndex => valid ? 0 : -1;
    }
}
