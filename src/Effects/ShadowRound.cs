using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Shadow Round: the shot records its path as (time, point) samples, starting
    /// at the shooter. Up to two hidden phantom bolts follow that same path, each
    /// a further delay behind, dealing reduced damage.
    /// </summary>
    public class ShadowRound : BulletMod
    {
        public const float Delay = 0.3f;
        public const float DamageFactor = 0.4f;

        /// <summary>
        /// Samples are appended in increasing age, and the followers' forward-only index relies on
        /// that order.
        /// </summary>
        private readonly List<KeyValuePair<float, Vector2>> path = new();
        private readonly List<ShadowFollower> shadows = new();

        protected override void OnBulletStart()
        {
            StraightShot.Look(bullet, out Color shotCol, out float hum);
            var col = new Color(shotCol.r * 0.45f, shotCol.g * 0.35f, shotCol.b * 0.6f + 0.25f, 0.85f);
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            // Phantom damage is 40% of the bullet's hit damage, or of the shooter's bullet damage
            // when no ProjectileHit is present; 50 damage gives 20 per phantom.
            float dmg = (hit != null ? hit.damage : ZenUtil.BulletDamage(shooter)) * DamageFactor;
            var me = (Vector2)shooter.transform.position;
            // the shooter's position is the first sample
            path.Add(new KeyValuePair<float, Vector2>(0f, me));
            // Copies above two still produce only two phantoms, lagging 0.3s and 0.6s.
            int n = Mathf.Min(Copies, 2); // at most two phantoms
            for (int c = 1; c <= n; c++)
            {
                // The phantom starts at the shooter at rest; its follower sets every velocity
                // after this.
                var b = ZenBolt.Fire(shooter, me, Vector2.zero, dmg, col, hum * 0.9f);
                b.stopAtWalls = false; // phantoms pass through walls
                b.life = 10f;          // the follower decides when it ends
                var f = b.gameObject.AddComponent<ShadowFollower>();
                f.bolt = b;
                // Every follower shares this same list, so samples added later become visible to
                // all of them.
                f.path = path;
                f.delay = Delay * c;
                var sr = b.GetComponent<SpriteRenderer>();
                if (sr != null) sr.enabled = false; // hidden until its delay is up
                shadows.Add(f);
            }
        }

        protected override void OnBulletUpdate()
        {
            // record the shot's path
            path.Add(new KeyValuePair<float, Vector2>(age, (Vector2)bullet.transform.position));
        }

        void OnDestroy()
        {
            // the path is complete: followers end when they reach its end
            foreach (var f in shadows)
                if (f != null) f.sourceDone = true;
        }
    }

    /// <summary>
    /// A phantom: waits until its delay is up, then shows itself and steers its
    /// bolt along the recorded path, lagging the shot by that delay.
    /// </summary>
    public class ShadowFollower : MonoBehaviour
    {
        internal ZenBolt bolt;
        internal List<KeyValuePair<float, Vector2>> path;
        internal float delay;
        internal bool sourceDone;
        private float t;
        private int idx;
        private SpriteRenderer sr;

        void Start() { sr = GetComponent<SpriteRenderer>(); }

        void Update()
        {
            if (bolt == null || path == null) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // Time on the recorded path that this phantom has reached; negative while it is still
            // waiting out its delay.
            float te = t - delay;
            if (te < 0f) // still waiting
            {
                bolt.velocity = Vector2.zero;
                return;
            }
            if (sr != null && !sr.enabled) sr.enabled = true; // show the phantom
            while (idx < path.Count - 1 && path[idx + 1].Key <= te) idx++;
            // At the last sample, the phantom waits for new samples while the shot lives and is
            // destroyed once the path is marked complete.
            if (idx >= path.Count - 1)
            {
                if (sourceDone) { Destroy(gameObject); return; }
                bolt.velocity = Vector2.zero; // caught up with the path's head: wait
                return;
            }
            var a = path[idx];
            var b = path[idx + 1];
            // The 0.0001 floor covers two samples sharing a time; the clamp holds the point on the
            // segment.
            float u = Mathf.Clamp01((te - a.Key) / Mathf.Max(0.0001f, b.Key - a.Key));
            var tgt = Vector2.Lerp(a.Value, b.Value, u);
            // Steers onto the interpolated point in one frame, the same way BoltSteer does.
            bolt.velocity = (tgt - (Vector2)bolt.transform.position) / Mathf.Max(Time.deltaTime, 0.001f);
        }
    }
}
