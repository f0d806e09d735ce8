// Stand-in for the Unity engine's player loop (frames, lifecycle messages, coroutines, Time, Instantiate/Destroy): stepped by the host, no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // The host's handle on the engine: Step frames, Reset the scene between runs.
    public static class EngineLoop
    {
        /// <summary>
        /// Every Step advances the clocks by exactly this amount (Time.time scaled by
        /// Time.timeScale), so frame timing is fixed and chosen by the host, whereas Unity measures
        /// each frame's real duration.
        /// </summary>
        public static float DeltaTime = 1f / 60f;
        internal static double time, unscaledTime, realtime;
        internal static int frameCount = 1;
        internal static bool inFrame;
        internal static Phase phase;
        internal enum Phase { None, Start, Fixed, Update, Routines, Late, Gui, End, Destroy }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
        [ThreadStatic] internal static GameObject pending;

        // One frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame, destroys, then Time advances.
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                inFrame = true;
                try
                {
                    phase = Phase.Start;
                    foreach (var b in behaviours.ToArray())
                        if (!b.started && b.isOn && !b.destroyed) { b.started = true; Call(b, Msg.Start); }
                    // FixedUpdate runs exactly once per stepped frame here, on the same step as
                    // Update, whereas Unity runs it zero or more times per frame on its own fixed
                    // timestep.
                    phase = Phase.Fixed; Each(Msg.FixedUpdate); RunRoutines(Phase.Fixed);
                    phase = Phase.Update; Each(Msg.Update);
                    phase = Phase.Routines; RunRoutines(Phase.Routines); RunInvokes();
                    phase = Phase.Late; Each(Msg.LateUpdate);
                    phase = Phase.Gui; Each(Msg.OnGUI);
                    phase = Phase.End; RunRoutines(Phase.End);
                    phase = Phase.Destroy; RunDestroys(false);
                }
                finally { inFrame = false; phase = Phase.None; }
                Input.EndFrame();
                frameCount++;
                time += DeltaTime * Time.timeScale;
                unscaledTime += DeltaTime;
                realtime += DeltaTime;
            }
        }

        // Destroys every scene object (not those kept by DontDestroyOnLoad, nor registered assets) and clears input.
        public static void Reset()
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.tr.par == null && !g.keep && !g.asset) DestroyNow(g);
            RunDestroys(true);
            pendingDestroy.Clear();
            coroutines.RemoveAll(c => c.done || !c.owner);
            invokes.RemoveAll(v => !v.owner);
            Input.Clear();
            Time.timeScale = 1f;
        }

        static void Each(Msg m)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && b.isOn && !b.destroyed) Call(b, m);
        }

        // ---- messages (found by reflection, the most derived declaration, any visibility, no arguments)
        internal enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy }
        static readonly string[] msgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> msgCache = new Dictionary<Type, MethodInfo[]>();
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo FindMethod(Type t, string name, int args)
        {
            for (var k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                foreach (var m in k.GetMethods(Any))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == args) return m;
            return null;
        }

        internal static void Call(MonoBehaviour b, Msg m)
        {
            if (!msgCache.TryGetValue(b.GetType(), out var ms))
            {
                ms = new MethodInfo[msgNames.Length];
                for (int i = 0; i < ms.Length; i++) ms[i] = FindMethod(b.GetType(), msgNames[i], 0);
                msgCache[b.GetType()] = ms;
            }
            var mi = ms[(int)m];
            if (mi == null) return;
            try
            {
                var r = mi.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (m == Msg.Start && r is IEnumerator e) b.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void CallByName(MonoBehaviour b, string name, object arg)
        {
            var mi = (arg != null ? FindMethod(b.GetType(), name, 1) : null) ?? FindMethod(b.GetType(), name, 0);
            if (mi == null) return;
            try { mi.Invoke(b, BindingFlags.DoNotWrapExceptions, null, mi.GetParameters().Length == 1 ? new[] { arg } : null, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable up to date with its enabled flag and its object's activity.
        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed || b.go == null) return;
            bool act = b.go.activeInHierarchy && !b.go.dying;
            if (act && !b.awoken) { b.awoken = true; Call(b, Msg.Awake); }
            bool on = act && b.on && !b.destroyed && b.go.activeInHierarchy;
            if (on && !b.isOn) { b.isOn = true; Call(b, Msg.OnEnable); }
            else if (!on && b.isOn) { b.isOn = false; Call(b, Msg.OnDisable); }
        }

        // An object's activity in the hierarchy changed to `on`: refresh its behaviours and its active children.
        internal static void Propagate(GameObject g, bool on)
        {
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour mb) { if (!on) mb.StopAllCoroutines(); Refresh(mb); }
            foreach (var ch in g.tr.children.ToArray())
                if (ch.go.active) Propagate(ch.go, on);
        }

        internal static Component Create(Type t, GameObject g)
        {
            var prev = pending;
            pending = g;
            try { var c = (Component)Activator.CreateInstance(t, true); c.go = g; return c; }
            finally { pending = prev; }
        }

        // ---- destroy
        internal static void QueueDestroy(Object o, float t) => pendingDestroy.Add(new KeyValuePair<Object, double>(o, t > 0 ? time + t : -1));

        static void RunDestroys(bool all)
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var ready = pendingDestroy.FindAll(p => all || p.Value <= time);
                if (ready.Count == 0) return;
                pendingDestroy.RemoveAll(p => all || p.Value <= time);
                foreach (var p in ready) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject g) DestroyTree(g);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb) { if (mb.isOn) { mb.isOn = false; Call(mb, Msg.OnDisable); } if (mb.awoken) Call(mb, Msg.OnDestroy); }
                Forget(c);
                c.go.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject root)
        {
            if (root.dying) return;
            var all = new List<GameObject>();
            void Walk(GameObject g) { all.Add(g); g.dying = true; foreach (var ch in g.tr.children) Walk(ch.go); }
            Walk(root);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.isOn && !mb.destroyed) { mb.isOn = false; Call(mb, Msg.OnDisable); }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, Msg.OnDestroy);
            root.tr.par?.children.Remove(root.tr);
            root.tr.par = null;
            foreach (var g in all)
            {
                foreach (var c in g.components) Forget(c);
                objects.Remove(g);
                g.destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                foreach (var r in coroutines) if (r.owner == mb) r.done = true;
                invokes.RemoveAll(v => v.owner == mb);
            }
            else if (c is Collider2D col) Physics2D.all.Remove(col);
        }

        // ---- finding
        internal static List<Object> Find(Type t, bool inactive, bool assets)
        {
            var l = new List<Object>();
            foreach (var g in objects)
            {
                if (g.destroyed || (!inactive && !g.activeInHierarchy) || (!assets && g.tr.root.go.asset)) continue;
                if (t.IsInstanceOfType(g)) l.Add(g);
                foreach (var c in g.components) if (!c.destroyed && t.IsInstanceOfType(c)) l.Add(c);
            }
            return l;
        }

        // ---- Instantiate: copies the hierarchy and its components' fields, remapping references inside it.
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return original.CloneAsset();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(src, map);
            copy.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, sc.GetType(), map);
            Transform t = copy.tr, st = src.tr;
            t.SetParent(parent, false);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null || worldStays) { t.position = st.position; t.rotation = st.rotation; }
            copy.SetActive(src.active);
            return original is Component oc ? (Object)map[oc] : copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, src.tr is RectTransform ? new[] { typeof(RectTransform) } : null);
            g.active = false; g.layer = src.layer; g.tag = src.tag; g.hideFlags = src.hideFlags;
            map[src] = g; map[src.tr] = g.tr;
            src.tr.CopyLocalTo(g.tr);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = Create(c.GetType(), g);
                g.components.Add(n);
                if (n is MonoBehaviour mb) behaviours.Add(mb);
                map[c] = n;
            }
            foreach (var ch in src.tr.children)
            {
                var cg = CopyTree(ch.go, map);
                cg.active = ch.go.active;
                cg.tr.par = g.tr; g.tr.children.Add(cg.tr);
            }
            return g;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth = 0)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Any))
                    if (Copies(f)) f.SetValue(to, Remap(f.GetValue(from), map, depth));
            if (from is Behaviour a) ((Behaviour)to).on = a.on;
        }

        // Stand-ins keep all their state; the plugin's classes copy what Unity serializes (public or [SerializeField]).
        static bool Copies(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType);
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface;
        }

        static object Remap(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case Array a when a.Rank == 1:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(Remap(e, map, depth));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsValueType || t == typeof(string) || t.Assembly == typeof(Object).Assembly || !t.IsDefined(typeof(SerializableAttribute), false) || depth > 6 || t.Namespace?.StartsWith("System") == true) return v;
            var copy = RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, t, map, depth + 1);
            return copy;
        }

        // ---- coroutines
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Resume(c);
            return c;
        }

        static int NextFrame(Phase waitPhase) => inFrame && phase >= waitPhase ? frameCount + 1 : frameCount;

        static void RunRoutines(Phase ph)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || frameCount < c.resumeFrame) continue;
                bool ready = c.wait switch
                {
                    Coroutine other => other.done && ph == Phase.Routines,
                    WaitForFixedUpdate _ => ph == Phase.Fixed,
                    WaitForEndOfFrame _ => ph == Phase.End,
                    _ => ph == Phase.Routines && time >= c.until,
                };
                if (ready) Resume(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Resume(Coroutine c)
        {
            c.wait = null; c.until = 0;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!c.owner || c.done) { c.done = true; return; }
                if (!more) { c.stack.Pop(); if (c.stack.Count == 0) c.done = true; continue; }
                object y = top.Current;
                switch (y)
                {
                    case WaitForSeconds w: c.until = time + w.seconds; c.resumeFrame = NextFrame(Phase.None); return;
                    case WaitForFixedUpdate _: c.wait = y; c.resumeFrame = NextFrame(Phase.Fixed); return;
                    case WaitForEndOfFrame _: c.wait = y; c.resumeFrame = NextFrame(Phase.End); return;
                    case Coroutine other: if (other.done) continue; c.wait = other; c.resumeFrame = frameCount; return;
                    case IEnumerator e: c.stack.Push(e); continue;
                    default: c.resumeFrame = NextFrame(Phase.None); return;
                }
            }
        }

        // ---- Invoke / InvokeRepeating
        internal sealed class Invocation { public MonoBehaviour owner; public MethodInfo method; public double at; public float rate; }

        internal static void AddInvoke(MonoBehaviour b, string name, float delay, float rate)
        {
            var mi = FindMethod(b.GetType(), name, 0);
            if (mi == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called."); return; }
            invokes.Add(new Invocation { owner = b, method = mi, at = time + delay, rate = rate });
        }

        static void RunInvokes()
        {
            foreach (var v in invokes.ToArray())
            {
                if (!v.owner) { invokes.Remove(v); continue; }
                if (v.at > time) continue;
                if (v.rate > 0) v.at += v.rate; else invokes.Remove(v);
                try { v.method.Invoke(v.owner, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static class Time
    {
        public static float time => (float)EngineLoop.time;
        public static float deltaTime => EngineLoop.DeltaTime * timeScale;
        /// <summary>
        /// Equals the frame step and cannot be set here; in Unity it is a separate, settable
        /// timestep (0.02 s by default).
        /// </summary>
        public static float fixedDeltaTime => EngineLoop.DeltaTime;
        public static float unscaledTime => (float)EngineLoop.unscaledTime;
        /// <summary>
        /// unscaledDeltaTime and realtimeSinceStartup advance by DeltaTime on each Step rather than
        /// by wall-clock time as in Unity.
        /// </summary>
        public static float unscaledDeltaTime => EngineLoop.DeltaTime;
        public static float realtimeSinceStartup => (float)EngineLoop.realtime;
        /// <summary>
        /// smoothDeltaTime is plain deltaTime, and fixedTime and timeSinceLevelLoad are plain
        /// Time.time, which Reset does not zero; Unity smooths the first, holds the second at the
        /// last fixed step and restarts the third on each scene load.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedTime => time;
        public static float timeSinceLevelLoad => time;
        public static int frameCount => EngineLoop.frameCount;
        public static float timeScale { get; set; } = 1f;
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int resumeFrame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // EngineLoop.realtime moves only when the host calls Step, so the wait lasts a
                // number of stepped frames rather than real seconds as in Unity: 0.5 s at the
                // default 1/60 step ends after about 30 Steps.
                if (until < 0) until = EngineLoop.realtime + waitTime;
                if (EngineLoop.realtime < until) return true;
                until = -1;
                return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
}
