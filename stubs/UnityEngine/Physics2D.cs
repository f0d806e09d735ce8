// Stand-in for the Unity engine's 2D physics queries: casts and overlaps answered from the scene's circle and box colliders; no physics engine (Rigidbody2D stores what is set).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    public struct LayerMask
    {
        static readonly string[] names = new string[32];
        static LayerMask() { names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; }

        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        // Unknown names get the next free user layer (8..31), standing in for the project's layer settings.
        public static int NameToLayer(string layerName)
        {
            int free = -1;
            for (int i = 0; i < 32; i++) { if (names[i] == layerName) return i; if (free < 0 && i >= 8 && names[i] == null) free = i; }
            if (free >= 0) names[free] = layerName;
            return free;
        }
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            // Because NameToLayer here gives unknown names a free user layer, GetMask also sets a
            // bit for such names, where Unity leaves them out of the mask.
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness, friction = 0.4f;
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Vector2 relativeVelocity { get; set; }
        public float separation { get; set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    // Stand-ins that simulate a contact fill one and send it with SendMessage("OnCollisionEnter2D", c).
    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Vector2 relativeVelocity { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public int contactCount => contacts.Length;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Rigidbody2D otherRigidbody => otherCollider != null ? otherCollider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity, mass = 1f, gravityScale = 1f, drag, angularDrag = 0.05f, inertia = 1f;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public RigidbodyConstraints2D constraints;
        public CollisionDetectionMode2D collisionDetectionMode;
        public RigidbodyInterpolation2D interpolation;
        public bool simulated = true, freezeRotation, useAutoMass;
        public PhysicsMaterial2D sharedMaterial;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0f, 0f, value); }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            // Velocity changes at once; Unity applies a force during the next physics step
            // instead. Here Force mode scales by Time.fixedDeltaTime, so a force of 10 on mass 2
            // with a 0.02 step adds 0.1 to velocity.
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
        /// <summary>
        /// The position is ignored, so no torque comes from an off-centre force, unlike Unity.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) => AddForce(force, mode);
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType == RigidbodyType2D.Dynamic && inertia > 0f) angularVelocity += torque / inertia * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime) * Mathf.Rad2Deg;
        }
        /// <summary>
        /// The body jumps to the new position at once, where Unity moves it during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector2 p) => position = p;
        public void MoveRotation(float angle) => rotation = angle;
        /// <summary>
        /// Sleep and WakeUp do nothing here; in Unity they change the body's sleep state.
        /// </summary>
        public void Sleep() { }
        public void WakeUp() { }
    }

    public abstract class Collider2D : Behaviour
    {
        protected Collider2D() { Physics2D.all.Add(this); }
        public bool isTrigger, usedByEffector;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;
        public float density = 1f;

        public Rigidbody2D attachedRigidbody => go.GetComponentInParent<Rigidbody2D>(true);
        internal Vector2 Center => transform.TransformPoint(offset);
        internal float Angle => transform.eulerAngles.z;
        // World half-extents of the box shape (circles answer with their radius).
        internal abstract Vector2 Half { get; }
        internal virtual bool IsCircle => false;

        internal Vector2 ToLocal(Vector2 p) => Physics2D.Rot(p - Center, -Angle);
        public Bounds bounds
        {
            get
            {
                var h = Half; float a = Angle * Mathf.Deg2Rad, c = Mathf.Abs(Mathf.Cos(a)), s = Mathf.Abs(Mathf.Sin(a));
                var e = IsCircle ? h : new Vector2(c * h.x + s * h.y, s * h.x + c * h.y);
                return new Bounds(Center, new Vector3(e.x * 2f, e.y * 2f, 0f));
            }
        }
        public Vector2 ClosestPoint(Vector2 p)
        {
            if (IsCircle)
            {
                var d = p - Center;
                return d.magnitude <= Half.x ? p : Center + d.normalized * Half.x;
            }
            var l = ToLocal(p); var h = Half;
            return Center + Physics2D.Rot(new Vector2(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y)), Angle);
        }
        internal float Distance(Vector2 p) => (ClosestPoint(p) - p).magnitude;
        public bool OverlapPoint(Vector2 p) => Distance(p) <= 1e-5f;

        // Ray from o along unit d, against this shape grown by r (circle casts) or by box (box casts).
        internal bool Cast(Vector2 o, Vector2 d, float max, float r, Vector2 box, out float t, out Vector2 n)
        {
            t = 0f; n = -d;
            var h = Half;
            if (IsCircle && box == Vector2.zero)
            {
                float rad = h.x + r;
                var f = o - Center;
                if (f.sqrMagnitude <= rad * rad) return true;
                float b = Vector2.Dot(f, d), c = f.sqrMagnitude - rad * rad, disc = b * b - c;
                if (disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                if (t < 0f || t > max) return false;
                n = (o + d * t - Center) / rad;
                return true;
            }
            // In a box cast a circle collider is tested as its bounding square, so a cast passing
            // a corner of that square can hit where Unity's round shape would be missed.
            h += box + new Vector2(r, r);
            float ang = IsCircle ? 0f : Angle;
            var lo = Physics2D.Rot(o - Center, -ang); var ld = Physics2D.Rot(d, -ang);
            if (Mathf.Abs(lo.x) <= h.x && Mathf.Abs(lo.y) <= h.y) return true;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            var ln = Vector2.zero;
            for (int i = 0; i < 2; i++)
            {
                float p = i == 0 ? lo.x : lo.y, v = i == 0 ? ld.x : ld.y, e = i == 0 ? h.x : h.y;
                if (Mathf.Abs(v) < 1e-9f) { if (Mathf.Abs(p) > e) return false; continue; }
                float t1 = (-e - p) / v, t2 = (e - p) / v;
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin) { tmin = t1; ln = i == 0 ? new Vector2(-Mathf.Sign(v), 0f) : new Vector2(0f, -Mathf.Sign(v)); }
                tmax = Mathf.Min(tmax, t2);
            }
            if (tmin > tmax || tmin < 0f || tmin > max) return false;
            t = tmin; n = Physics2D.Rot(ln, ang);
            return true;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool IsCircle => true;
        internal override Vector2 Half { get { var s = transform.lossyScale; float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); return new Vector2(r, r); } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public float edgeRadius;
        public bool autoTiling;
        internal override Vector2 Half { get { var s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x) / 2f + edgeRadius, Mathf.Abs(size.y * s.y) / 2f + edgeRadius); } }
    }

    // Capsules and polygons are answered as their bounding boxes.
    public sealed class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 Half { get { var s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x) / 2f, Mathf.Abs(size.y * s.y) / 2f); } }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        public int pathCount => 1;
        public Vector2[] GetPath(int index) => points;
        public void SetPath(int index, Vector2[] path) => points = path;
        internal override Vector2 Half
        {
            get
            {
                float x = 0f, y = 0f; var s = transform.lossyScale;
                foreach (var p in points) { x = Mathf.Max(x, Mathf.Abs(p.x * s.x)); y = Mathf.Max(y, Mathf.Abs(p.y * s.y)); }
                return new Vector2(x, y);
            }
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1, IgnoreRaycastLayer = 4;
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true, queriesStartInColliders = true;
        internal static readonly List<Collider2D> all = new List<Collider2D>();
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        internal static Vector2 Rot(Vector2 v, float deg)
        {
            if (deg == 0f) return v;
            float a = deg * Mathf.Deg2Rad, c = Mathf.Cos(a), s = Mathf.Sin(a);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }

        static List<Collider2D> Live(int mask)
        {
            var l = new List<Collider2D>();
            foreach (var c in all)
                if (!c.destroyed && c.enabled && c.go != null && c.go.activeInHierarchy && (!c.isTrigger || queriesHitTriggers) && ((mask >> c.go.layer) & 1) != 0) l.Add(c);
            return l;
        }

        static List<RaycastHit2D> Sweep(Vector2 o, float r, Vector2 box, Vector2 dir, float max, int mask)
        {
            var hits = new List<RaycastHit2D>();
            var d = dir.normalized;
            foreach (var c in Live(mask))
            {
                if (!c.Cast(o, d, max, r, box, out float t, out Vector2 n)) continue;
                if (t == 0f && !queriesStartInColliders) continue;
                var centroid = o + d * t;
                hits.Add(new RaycastHit2D
                {
                    collider = c, distance = t, normal = n, centroid = centroid,
                    point = r == 0f && box == Vector2.zero ? centroid : c.ClosestPoint(centroid),
                    fraction = float.IsInfinity(max) || max <= 0f ? 0f : t / max,
                });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
        static RaycastHit2D First(List<RaycastHit2D> l) => l.Count > 0 ? l[0] : default;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => First(Sweep(origin, 0f, Vector2.zero, direction, distance, layerMask));
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Sweep(origin, 0f, Vector2.zero, direction, distance, layerMask).ToArray();
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => Raycast(start, end - start, (end - start).magnitude, layerMask);
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => RaycastAll(start, end - start, (end - start).magnitude, layerMask);
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => First(Sweep(origin, radius, Vector2.zero, direction, distance, layerMask));
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Sweep(origin, radius, Vector2.zero, direction, distance, layerMask).ToArray();
        // Box casts treat the cast box as unrotated.
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => First(Sweep(origin, 0f, size / 2f, direction, distance, layerMask));
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Sweep(origin, 0f, size / 2f, direction, distance, layerMask).ToArray();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Live(layerMask).FindAll(c => c.Distance(point) <= radius).ToArray();
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Live(layerMask).Find(c => c.Distance(point) <= radius);
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
            => Live(layerMask).FindAll(c => c.OverlapPoint(point)).ToArray();
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
            => Live(layerMask).Find(c => c.OverlapPoint(point));
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
            => Live(layerMask).FindAll(c => InBox(c.ClosestPoint(point), point, size / 2f, angle)).ToArray();
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
            => Live(layerMask).Find(c => InBox(c.ClosestPoint(point), point, size / 2f, angle));
        static bool InBox(Vector2 p, Vector2 center, Vector2 half, float angle)
        {
            var l = Rot(p - center, -angle);
            return Mathf.Abs(l.x) <= half.x + 1e-5f && Mathf.Abs(l.y) <= half.y + 1e-5f;
        }

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore) ignored.Add((a, b)); else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }
        public static bool GetIgnoreCollision(Collider2D a, Collider2D b) => ignored.Contains((a, b)) || ignored.Contains((b, a));
        /// <summary>
        /// This does nothing here, where Unity records the layer pair in its collision matrix.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
    }
}
