/*
 * A single sword swing that lasts 0.44 seconds around its owner. Init builds four stacked glow
 * lines, two streak trails and a hilt sprite, all parented to this object, and subscribes to round
 * reset. Each Update then extends the blade and eases its angle through a full turn, redraws the
 * lines and the hilt, and records angle samples for the trails. It next cuts enemies swept since
 * the previous frame and destroys enemy projectiles touching the blade. Only the owner's client
 * decides hits; sparks and knockback reach all clients through RPCs, and only the victim's client
 * applies the knockback.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;
using UnboundLib;
using UnboundLib.Networking;

namespace EvtaLix.Effects
{
    public class Lightsaber : MonoBehaviour
    {
        // Knockback applied to players struck, with an upward pop.
        public const float KnockSpeed = 230f;
        public const float KnockUp = 40f;
        private Player owner;
        /// <summary>
        /// start is the swing's first angle in degrees; spin multiplies the 360-degree turn, so its
        /// sign sets the direction. age counts seconds since Init.
        /// </summary>
        private float start, spin, age;
        private Color color;
        private LineRenderer core, glow, outer, haze, tipStreak, midStreak;
        private SpriteRenderer hilt;
        /// <summary>
        /// Angle from the previous frame; Cut sweeps from here to the current angle so a fast spin
        /// cannot skip a target between frames.
        /// </summary>
        private float lastAngle;
        private float damage;
        /// <summary>
        /// Player IDs already struck. It is never cleared, so each player is hit at most once per
        /// sword.
        /// </summary>
        private readonly HashSet<int> hit = new HashSet<int>();
        /// <summary>
        /// Pairs of (age, angle) from roughly the last 0.09 s, which feed the streak polylines.
        /// </summary>
        private readonly List<KeyValuePair<float, float>> samples = new List<KeyValuePair<float, float>>();

        public void Init(Player o, float startAngle, float dir, Color c)
        {
            owner = o; start = startAngle; spin = dir; color = c; lastAngle = startAngle;
            damage = 50f;
            // Sorting orders stack haze behind outer, glow and the white core, with the streaks
            // below and the hilt at 15 on top.
            haze = Line("Zen_SaberHaze", 0.95f, new Color(c.r, c.g, c.b, 0.12f), 11);
            outer = Line("Zen_SaberOuter", 0.55f, new Color(c.r, c.g, c.b, 0.3f), 12);
            glow = Line("Zen_SaberGlow", 0.32f, new Color(c.r, c.g, c.b, 0.95f), 13);
            core = Line("Zen_SaberCore", 0.15f, new Color(1f, 1f, 1f, 1f), 14);
            tipStreak = StreakLine("Zen_SaberStreak", 0.32f, 0.45f, 10);
            midStreak = StreakLine("Zen_SaberStreakMid", 0.5f, 0.12f, 9);
            hilt = ZenSprites.MakeSprite("Zen_SaberHilt", ZenSprites.Load("Spr_SaberHilt.png", 0.75f),
                o.transform.position, Color.white, 15);
            // Keeping the world position leaves the hilt where it was created, and parenting means
            // it is destroyed along with the sword.
            hilt.transform.SetParent(transform, true);
            ZenCleanup.OnReset += Kill;
        }

        private LineRenderer Line(string name, float width, Color c, int order)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.material = ZenSprites.LineMaterial;
            lr.positionCount = 2;
            lr.numCapVertices = 10;
            lr.numCornerVertices = 4;
            lr.startWidth = width;
            lr.endWidth = width * 0.9f;
            lr.startColor = c;
            lr.endColor = c;
            lr.sortingLayerName = "MostFront";
            lr.sortingOrder = order;
            return lr;
        }

        // On round reset, take the sword with it.
        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }
        /// <summary>
        /// A destroyed Unity object compares equal to null, so a reset arriving after destruction
        /// does nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            age += dt;
            const float total = 0.44f;
            if (age > total) { Destroy(gameObject); return; }

            // Blade snaps out near-instantly and snaps back at the end.
            float extend = 3.4f * Mathf.Clamp01(age / 0.06f) * Mathf.Clamp01((total - age) / 0.06f);
            // The sweep starts at 0.03 s and finishes at 0.35 s, leaving the blade at rest while
            // it retracts.
            float sw = Mathf.Clamp01((age - 0.03f) / 0.32f);
            // Quadratic ease-in-out: sw=0.25 gives 0.125, sw=0.5 gives 0.5, and sw=0.75 gives
            // 1-0.25/2=0.875.
            float eased = sw < 0.5f ? 2f * sw * sw : 1f - Mathf.Pow(-2f * sw + 2f, 2f) / 2f;
            float angle = start + spin * 360f * eased;
            Vector2 o = owner.transform.position;
            Vector2 dir = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
            // The blade starts 0.45 units from the owner's centre, where the hilt is placed.
            Vector2 a = o + dir * 0.45f;
            Vector2 b = a + dir * extend;
            LineRenderer[] lines = { haze, outer, glow, core };
            foreach (LineRenderer lr in lines) { lr.SetPosition(0, a); lr.SetPosition(1, b); }
            // Plasma buzz.
            float flick = 0.9f + Mathf.Sin(Time.time * 90f) * 0.1f;
            outer.startColor = outer.endColor = new Color(color.r, color.g, color.b, 0.3f * flick);
            haze.startColor = haze.endColor = new Color(color.r, color.g, color.b, 0.12f * flick);
            hilt.transform.position = o + dir * 0.45f;
            hilt.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);

            // Streak trails — the dragged sword leaves short kept path lines that pile up.
            samples.Add(new KeyValuePair<float, float>(age, angle));
            // Drops samples older than 0.09 s, so each trail covers only the most recent arc.
            samples.RemoveAll(sm => age - sm.Key > 0.09f);
            Streak(tipStreak, o, extend, 1f);
            Streak(midStreak, o, extend, 0.62f);

            // Cut everything the blade swung through since last frame.
            Cut(o, lastAngle, angle, extend);
            DeleteBullets(a, b);
            lastAngle = angle;
        }

        // Tapering polyline along the recent sample positions.
        private void Streak(LineRenderer lr, Vector2 from, float len, float along)
        {
            int n = samples.Count;
            if (lr == null) return;
            // Trails are hidden with fewer than two samples or while the blade is nearly
            // retracted.
            if (n < 2 || len < 0.5f) { lr.positionCount = 0; return; }
            lr.positionCount = n;
            // Radius along the blade: along=1 puts the trail at the tip (0.45+len), and 0.62 puts
            // it partway out.
            float r = 0.45f + len * along;
            for (int i = 0; i < n; i++)
            {
                // Samples are read newest first, so index 0 sits at the blade and the zero end
                // width and alpha fade the trail toward older positions.
                float a = samples[n - 1 - i].Value * Mathf.Deg2Rad;
                lr.SetPosition(i, from + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r);
            }
        }

        private LineRenderer StreakLine(string name, float width, float alpha, int order)
        {
            LineRenderer lr = Line(name, width, new Color(color.r, color.g, color.b, alpha), order);
            lr.endWidth = 0f;
            lr.endColor = new Color(color.r, color.g, color.b, 0f);
            lr.numCapVertices = 4;
            lr.positionCount = 0;
            return lr;
        }

        // Damage + knock every enemy the blade swung past since the last frame.
        private void Cut(Vector2 from, float a0, float a1, float len)
        {
            // Skips the cut while the blade is shorter than 0.5 units, during its snap in and out.
            if (!ZenUtil.IsMine(owner) || len < 0.5f) return;   // only the owner's client decides (networked via Damage/RPC)
            // Pads the swept arc by 6 degrees on each side. For example, a0=100 and a1=130 give
            // the range 94 to 136.
            float lo = Mathf.Min(a0, a1) - 6f, hi = Mathf.Max(a0, a1) + 6f;
            foreach (Player e in ZenUtil.Enemies(owner, from, len + 1.5f, false))
            {
                if (hit.Contains(e.playerID)) continue;   // per-sword hit memory
                Vector2 off = (Vector2)e.transform.position - from;
                float d = off.magnitude;
                // The target is reachable if its distance from the owner is within the blade
                // length plus the hilt offset plus its own hit radius.
                if (d > len + 0.45f + ZenUtil.HitRadius(e)) continue;
                // Angular sweep test, wide enough to bridge one frame of a fast spin.
                float ang = Mathf.Atan2(off.y, off.x) * Mathf.Rad2Deg;
                bool inSweep = false;
                // Atan2 gives -180..180 while the swing angle can run past that range, so shifts
                // of up to ±720 are tried. For example, a target at -165 with a sweep of 170..200
                // matches at 195.
                for (int k = -2; k <= 2 && !inSweep; k++)
                {
                    float a = ang + 360f * k;
                    inSweep = a >= lo && a <= hi;
                }
                // Targets touching the owner are hit even when outside the swept arc.
                if (!inSweep && d > ZenUtil.HitRadius(e) + 0.5f) continue;
                // Recorded before the block test, so a player who blocks this sword cannot be hit
                // by it later.
                hit.Add(e.playerID);
                if (e.data.block != null && e.data.block.IsBlocking())
                {
                    // A blocked cut sends only a white spark, with no damage and no knockback.
                    NetworkingManager.RPC(typeof(Lightsaber), "RPCA_Spark", e.transform.position.x, e.transform.position.y, 1f, 1f, 1f);
                    continue;
                }
                ZenUtil.Damage(owner, e, damage, off);
                NetworkingManager.RPC(typeof(Lightsaber), "RPCA_Spark", e.transform.position.x, e.transform.position.y, color.r, color.g, color.b);
                // Falls back to straight up when the victim is almost on the owner, which avoids
                // normalizing a near-zero vector.
                Vector2 dir = off.sqrMagnitude > 0.01f ? off.normalized : Vector2.up;
                NetworkingManager.RPC(typeof(Lightsaber), "RPCA_Knock", e.playerID, dir.x, dir.y);
            }
        }

        // Push the victim's own client (velocity is owner-side).
        [UnboundRPC]
        private static void RPCA_Knock(int victimId, float dx, float dy)
        {
            Player p = ZenUtil.GetPlayer(victimId);
            // The push runs only on the client that controls the victim.
            if (p == null || !ZenUtil.IsMine(p)) return;
            ZenUtil.AddVelocity(p, new Vector2(dx, dy) * KnockSpeed + Vector2.up * KnockUp);
        }

        [UnboundRPC]
        private static void RPCA_Spark(float x, float y, float r, float g, float b)
        {
            Color c = new Color(r, g, b, 0.9f);
            ZenFx.Burst(new Vector2(x, y), c, 0.2f, 1.6f, 0.15f);
            ZenFx.Puff(new Vector2(x, y), c, 8, 6f, 0.08f, 0.25f);
        }

        // Bullets and gun projectiles crossing the blade are annihilated.
        private void DeleteBullets(Vector2 a, Vector2 b)
        {
            // Every ProjectileHit in the scene is scanned each frame the sword lives.
            ProjectileHit[] projs = FindObjectsOfType<ProjectileHit>();
            foreach (ProjectileHit ph in projs)
            {
                if (ph == null || ph.ownPlayer == null) continue;
                // Projectiles from the owner's team, including the owner's own, are left alone.
                if (ph.ownPlayer.teamID == owner.teamID) continue;
                Vector2 pos = ph.transform.position;
                // u is the clamped projection onto segment a–b, so a+(b-a)*u is the closest point
                // on the blade. The max guards against a zero-length blade.
                float u = Mathf.Clamp01(Vector2.Dot(pos - a, b - a) / Mathf.Max(0.0001f, (b - a).sqrMagnitude));
                if (Vector2.Distance(pos, a + (b - a) * u) <= 0.45f)
                {
                    ZenFx.Puff(pos, color, 4, 4f, 0.08f, 0.2f);
                    // Destroying the root removes the whole projectile object, not only its hit
                    // component.
                    Destroy(ph.transform.root.gameObject);
                }
            }
        }
    }
}
