/*
 * Groups the bullets a shooter registers through Join within one frame. On the first Arrange call
 * for any of those bullets, it repositions and re-aims the whole group once. A group whose first
 * bullet carries a CrossRound is split round-robin over four arms (forward, back and both sides),
 * and empty arms are filled with BulletCopy shots. FiringSquadRound groups of two or more are laid
 * side by side along a single forward line. The done flag closes a group, so later Join calls in
 * the same frame start a new one.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Lines up the bullets a player fires in the same frame: cross rounds
    // go out in four arms, firing-squad rounds side by side in a row.
    internal static class Formation
    {
        /// <summary>
        /// Preferred spacing between squad bullets and the widest a row may spread. Spacing shrinks
        /// when n bullets would go past that width.
        /// </summary>
        public const float Gap = 0.75f;
        public const float MaxWidth = 4.5f;

        class Group
        {
            public int frame;
            public Player shooter;
            public readonly List<GameObject> bullets = new List<GameObject>();
            public bool done;
        }

        /// <summary>
        /// Marks a bullet as joined and links it to its group.
        /// </summary>
        class Member : MonoBehaviour
        {
            public Group group;
        }

        /// <summary>
        /// Latest group for each shooter, keyed by playerID.
        /// </summary>
        static readonly Dictionary<int, Group> current = new Dictionary<int, Group>();

        // bullets registered in firing order
        public static void Join(Player shooter, GameObject bullet)
        {
            if (shooter == null || bullet == null) return;
            // Bullets that have already joined, and BulletCopy copies, are left out.
            if (bullet.GetComponent<Member>() != null) return;
            if (BulletCopy.Kind(bullet) != 0) return;
            int key = shooter.playerID;
            Group g;
            // A new group starts when the shooter has none, when the stored group is from an
            // earlier frame, or when it has already been arranged.
            if (!current.TryGetValue(key, out g) || g.frame != Time.frameCount || g.done)
            {
                g = new Group { frame = Time.frameCount, shooter = shooter };
                current[key] = g;
            }
            g.bullets.Add(bullet);
            bullet.AddComponent<Member>().group = g;
        }

        public static void Arrange(GameObject bullet)
        {
            var m = bullet != null ? bullet.GetComponent<Member>() : null;
            if (m == null || m.group == null || m.group.done) return;
            Group g = m.group;
            // Set before the layout runs, so a group is laid out at most once even if Layout
            // throws.
            g.done = true;
            try
            {
                Layout(g);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[EvtaLix] Formation failed: " + e.Message);
            }
        }

        static void Layout(Group g)
        {
            // Destroyed bullets drop out, and the first survivor decides the formation type.
            g.bullets.RemoveAll(b => b == null);
            if (g.bullets.Count == 0 || g.shooter == null) return;
            GameObject proto = g.bullets[0];
            bool cross = proto.GetComponentInChildren<CrossRound>(true) != null;
            bool squad = proto.GetComponentInChildren<FiringSquadRound>(true) != null;
            if (!cross && !squad) return;
            // A squad of one has nothing to line up. A single cross bullet still gets three copies
            // for its empty arms.
            if (!cross && g.bullets.Count < 2) return;

            Player sh = g.shooter;
            Vector2 origin = ExtendoArmo.Origin(sh);
            Vector2 sum = Vector2.zero;
            foreach (var b in g.bullets) sum += Vel(b).normalized;
            // Forward is the mean of the normalized velocities, or the aim direction when they
            // cancel out.
            Vector2 forward = sum.sqrMagnitude > 0.01f ? sum.normalized : ZenUtil.AimDirection(sh);
            if (cross)
            {
                Vector2 aim = ZenUtil.AimDirection(sh);
                forward = aim;
                // On the owner's client with a mouse, a cross aims at the cursor if it is more
                // than 0.5 units from the origin and on the aim's side.
                if (ZenUtil.IsMine(sh) && ZenUtil.UsesMouse(sh))
                {
                    Vector2 toMouse = ZenUtil.AimPoint(sh) - origin;
                    if (toMouse.sqrMagnitude > 0.25f && Vector2.Dot(toMouse, aim) > 0f)
                        forward = toMouse.normalized;
                }
            }
            Vector2 side = new Vector2(-forward.y, forward.x);

            Vector2[] dirs = cross
                ? new Vector2[] { forward, -forward, side, -side }
                : new Vector2[] { forward };
            for (int arm = 0; arm < dirs.Length; arm++)
            {
                var row = new List<GameObject>();
                // Bullet i goes to arm i mod the arm count, so 6 cross bullets give arms of 2, 2,
                // 1 and 1.
                for (int i = arm; i < g.bullets.Count; i += dirs.Length) row.Add(g.bullets[i]);
                int n = row.Count;
                // An empty cross arm gets a copy of the shot, fired straight along the arm.
                if (n == 0 && cross) BulletCopy.Fire(sh, origin + dirs[arm] * 0.3f, dirs[arm], 1f, BulletCopy.Cross);
                if (n == 0) continue;
                Vector2 fwd = dirs[arm];
                Vector2 perp = new Vector2(-fwd.y, fwd.x);
                // Spacing stays 0.75 until the row would pass 4.5 units wide. n = 5 keeps 0.75,
                // and n = 10 gives 0.5.
                float spacing = n > 1 ? Mathf.Min(Gap, MaxWidth / (n - 1)) : 0f;
                for (int i = 0; i < n; i++)
                {
                    GameObject b = row[i];
                    MoveTransform mt = b.GetComponentInChildren<MoveTransform>();
                    if (mt == null) continue;
                    Vector2 v = mt.velocity;
                    float speed = Mathf.Max(1f, v.magnitude);
                    Vector2 pos = b.transform.position;
                    // Keeps the distance already travelled along the bullet's own velocity, with a
                    // minimum of 0.3.
                    float ahead = Mathf.Max(0.3f, Vector2.Dot(pos - origin,
                        v.sqrMagnitude > 0.01f ? v.normalized : forward));
                    Vector2 dir;
                    Vector2 want;
                    if (squad)
                    {
                        dir = fwd;
                        // The row is centred, so n = 3 gives offsets of −0.75, 0 and 0.75.
                        want = origin + fwd * ahead + perp * ((i - (n - 1) * 0.5f) * spacing);
                    }
                    else
                    {
                        // Cross bullets keep their angle from forward, rotated onto their arm, so
                        // the spread within an arm survives.
                        float off = v.sqrMagnitude > 0.01f ? Vector2.SignedAngle(forward, v) : 0f;
                        dir = Rotate(fwd, off);
                        want = origin + dir * ahead;
                    }
                    if (cross) mt.gravity = 0f;
                    // Keeps each bullet's speed, with a minimum of 1.
                    mt.velocity = dir * speed;
                    Place(b, origin, want);
                    // LookRotation points the transform's z axis along the new direction.
                    b.transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, dir.y, 0f));
                }
            }
        }

        static Vector2 Vel(GameObject b)
        {
            MoveTransform mt = b.GetComponentInChildren<MoveTransform>();
            // Returns zero when there is no MoveTransform, so such a bullet adds nothing to the
            // forward sum.
            return mt != null ? (Vector2)mt.velocity : Vector2.zero;
        }

        static Vector2 Rotate(Vector2 v, float degrees)
        {
            float a = degrees * Mathf.Deg2Rad;
            float c = Mathf.Cos(a), s = Mathf.Sin(a);
            // Counterclockwise rotation by the given number of degrees.
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }

        // keep one-frame-old bullets out of the wall
        static void Place(GameObject b, Vector2 origin, Vector2 want)
        {
            var hit = Physics2D.Linecast(origin, want, ZenUtil.GroundMask);
            // A blocked path stops 0.15 units short of the hit point, back toward the origin.
            if (hit.collider != null) want = hit.point + (origin - want).normalized * 0.15f;
            Vector3 p = new Vector3(want.x, want.y, b.transform.position.z);
            b.transform.position = p;
            var trail = b.GetComponentInChildren<RayCastTrail>();
            // The trail's private lastPos is set to the new spot, so its next step starts from
            // there rather than from the old position.
            if (trail != null) Traverse.Create(trail).Field("lastPos").SetValue(p);
        }
    }
}
