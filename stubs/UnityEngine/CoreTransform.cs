// Stand-in for the Unity engine's Transform, RectTransform, Camera and Screen: a real hierarchy with TRS math, a fixed orthographic camera, no renderer.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform par;
        internal readonly List<Transform> children = new List<Transform>();

        public virtual Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Transform parent { get => par; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.par != null) t = t.par; return t; } }
        public int childCount => children.Count;

        public Vector3 position
        {
            get => par == null ? localPosition : par.TransformPoint(localPosition);
            set => localPosition = par == null ? value : par.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => par == null ? lr : par.rotation * lr;
            set => lr = par == null ? value : Quaternion.Inverse(par.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale { get { var s = ls; for (var t = par; t != null; t = t.par) s = Vector3.Scale(s, t.ls); return s; } }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        public Vector3 TransformPoint(Vector3 p) { var q = localPosition + lr * Vector3.Scale(ls, p); return par == null ? q : par.TransformPoint(q); }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            var q = Quaternion.Inverse(lr) * ((par == null ? w : par.InverseTransformPoint(w)) - localPosition);
            return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);
        public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null;
            if (p == par) return;
            for (var t = p; t != null; t = t.par) if (t == this) { Debug.LogError("Cannot make " + name + " a child of itself or its own child."); return; }
            bool before = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            par?.children.Remove(this);
            par = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (before != go.activeInHierarchy) EngineLoop.Propagate(go, !before);
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Rotate(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(Quaternion.Euler(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Rotate(Quaternion.AngleAxis(angle, axis), relativeTo);
        void Rotate(Quaternion q, Space s) { if (s == Space.Self) lr = lr * q; else rotation = q * rotation; }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void Translate(Vector3 t, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(t) : t;
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition) { var d = worldPosition - position; if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d); }

        public Transform GetChild(int index) => children[index];
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform hit = null;
                foreach (var c in t.children) if (c.go.name == part) { hit = c; break; }
                if (hit == null) return null;
                t = hit;
            }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.par) if (t == p) return true; return false; }
        /// <summary>
        /// A root object reports 0 here, and SetSiblingIndex leaves it in place. Unity orders root
        /// objects within their scene and gives each one's index among them.
        /// </summary>
        public int GetSiblingIndex() => par == null ? 0 : par.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (par == null) return;
            par.children.Remove(this);
            par.children.Insert(Mathf.Clamp(index, 0, par.children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null, true); }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal void CopyLocalTo(Transform t)
        {
            t.lp = lp; t.lr = lr; t.ls = ls;
            if (this is RectTransform a && t is RectTransform b)
            { b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.pivot = a.pivot; b.sizeDelta = a.sizeDelta; b.anchoredPosition = a.anchoredPosition; }
        }

        // AddComponent<RectTransform>() on a plain object swaps its Transform for a RectTransform, as Unity does.
        internal RectTransform ToRect()
        {
            var r = (RectTransform)EngineLoop.Create(typeof(RectTransform), go);
            r.lr = lr; r.ls = ls;
            r.par = par;
            r.localPosition = lp;
            if (par != null) par.children[par.children.IndexOf(this)] = r;
            foreach (var c in children) { c.par = r; r.children.Add(c); }
            go.components[go.components.IndexOf(this)] = r;
            go.tr = r;
            destroyed = true;
            return r;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;

        // The local position follows from the anchors in the parent's rect plus anchoredPosition.
        public override Vector3 localPosition
        {
            get { var r = AnchorRef(); return new Vector3(r.x + anchoredPosition.x, r.y + anchoredPosition.y, lp.z); }
            set { var r = AnchorRef(); anchoredPosition = new Vector2(value.x - r.x, value.y - r.y); lp = value; }
        }
        Vector2 AnchorRef()
        {
            if (!(par is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            return pr.min + Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot), pr.size);
        }
        internal bool IsCanvas => go != null && go.components.Exists(c => c.GetType().Name == "Canvas");

        public Rect rect
        {
            get
            {
                var size = par is RectTransform p ? sizeDelta + Vector2.Scale(anchorMax - anchorMin, p.rect.size)
                    : IsCanvas ? new Vector2(Screen.width, Screen.height) : sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        // Without a camera the root canvas is taken as a screen overlay centred on the screen.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            Vector3 world;
            if (cam != null) world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            else
            {
                Transform root = rect;
                for (var t = rect.par; t != null; t = t.par) if (t is RectTransform) root = t;
                world = root.TransformPoint(new Vector3(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f, 0f));
            }
            var local = rect.InverseTransformPoint(world);
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cams = new List<Camera>();
        public Camera() { cams.Add(this); }

        public bool orthographic = true;
        public float orthographicSize = 20f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The first live camera tagged MainCamera; one is made (and kept across Reset) when there is none.
        public static Camera main
        {
            get
            {
                cams.RemoveAll(c => !c);
                foreach (var c in cams) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                // In this case Unity returns null, whereas this stub creates a camera at z = -100.
                var g = new GameObject("Main Camera") { tag = "MainCamera" };
                g.transform.position = new Vector3(0f, 0f, -100f);
                DontDestroyOnLoad(g);
                return g.AddComponent<Camera>();
            }
        }

        /// <summary>
        /// The camera is treated as orthographic and unrotated: the orthographic flag, fieldOfView
        /// and the camera's rotation are unused here. Unity projects through the camera's actual
        /// view.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var p = transform.position;
            return new Vector3(p.x + (s.x / Screen.width * 2f - 1f) * orthographicSize * aspect, p.y + (s.y / Screen.height * 2f - 1f) * orthographicSize, p.z + s.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var p = transform.position;
            return new Vector3(((w.x - p.x) / (orthographicSize * aspect) + 1f) / 2f * Screen.width, ((w.y - p.y) / orthographicSize + 1f) / 2f * Screen.height, w.z - p.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(ViewportToScreenPoint(v));
        public Vector3 WorldToViewportPoint(Vector3 w) => ScreenToViewportPoint(WorldToScreenPoint(w));
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable here, starting at 1920 by 1080. In Unity, Screen.width and height are
        /// read-only, follow the actual window, and change through Screen.SetResolution.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        /// <summary>
        /// Fixed at 96 in this stub. Unity reports the device's DPI, or 0 when it cannot be read.
        /// </summary>
        public static float dpi => 96f;
    }
}
