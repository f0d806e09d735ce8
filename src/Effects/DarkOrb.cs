using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A heavy floating sphere that zaps enemies in range as it drifts.
    /// It speeds up and swells over time, bounces off one wall, then bursts.
    /// </summary>
    public class DarkOrb : MonoBehaviour
    {
        // ---- numbers worth tuning ---------------------------------------
        public const float Speed = 6f;            // units/sec it drifts at
        public const float Accel = 7f;            // extra per second, gets a little more every second
        public const float Growth = 0.55f;         // sphere swells by this per second alive (too much and it eats the map)
        public const float MaxGrow = 3f;          // and stops at this
        public const float Life = 4f;             // then bursts on its own
        public const float ZapRange = 6.5f;        // its little shocks
        public const float ZapEvery = 0.4f;
        public const float ZapDamage = 0.3f;
        public const float BurstRadius = 4f;       // what it kills with on the way out
        public const float BurstDamage = 0.8f;
        public const float Radius = 0.7f;

        private Player owner;
        private Vector2 vel;
        private float age;
        private float zapT;
        private float crackleT;
        private bool ending;
        private int bounces;
        private float endT;

        private SpriteRenderer haze, core, rim, rim2;

        /// <summary>
        /// Size multiplier: 1 at spawn, rising 0.55 per second, capped at 3 from about 3.64s on. At
        /// Life (4s) the uncapped value would be 3.2.
        /// </summary>
        private float Grow => Mathf.Min(MaxGrow, 1f + Growth * age);

        /// <summary>
        /// Call once, after placing the object. Sprites are made at the current position and
        /// parented with their world position kept, so they follow the orb and are destroyed with
        /// it. A second call would add another set of sprites and a second reset subscription.
        /// </summary>
        public void Init(Player o, Vector2 dir)
        {
            owner = o;
            vel = dir.normalized * Speed;
            Vector2 at = transform.position;
            haze = ZenSprites.MakeSprite("Zen_DMHaze", ZenSprites.Circle, at, new Color(0.45f, 0.1f, 0.85f, 0.22f), 15);
            core = ZenSprites.MakeSprite("Zen_DMCore", ZenSprites.Circle, at, new Color(0.02f, 0.0f, 0.05f, 1f), 17);
            rim = ZenSprites.MakeSprite("Zen_DMRim", ZenSprites.Load("Spr_ZenRing.png", 1f), at, Purple, 18);
            rim2 = ZenSprites.MakeSprite("Zen_DMRim2", ZenSprites.Load("Spr_ZenRing.png", 1f), at, Pale, 18);
            foreach (var s in new[] { haze, core, rim, rim2 }) s.transform.SetParent(transform, true);
            ZenCleanup.OnReset += Kill;
        }

        /// <summary>
        /// Unity's null check is true for an already destroyed component, so a reset arriving after
        /// destruction does nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }
        private void OnDestroy() => ZenCleanup.OnReset -= Kill;

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            Vector2 p = transform.position;

            float pulse = 1f + 0.08f * Mathf.Sin(age * 14f);
            float g = Grow;

            if (ending)
            {
                // caught the ground or ran out of time: shrinks, then detonates
                endT += dt;
                // Lerp clamps t, so the sphere shrinks from its current size to 0.15 over 0.25s
                // and then holds there until the burst.
                float show = Mathf.Lerp(g, 0.15f, endT / 0.25f);
                SetSize(show);
                if (endT >= 0.25f)
                {
                    Burst(p);
                    Destroy(gameObject);
                }
                return;
            }

            SetSize(pulse * g);
            // Direction is kept and only the length is reset each frame. Speed rises linearly with
            // age: 6 at spawn, 20 at 2s, 34 at 4s.
            vel = vel.normalized * (Speed + Accel * age);

            if (rim != null) rim.transform.Rotate(0f, 0f, 260f * dt);
            if (rim2 != null) rim2.transform.Rotate(0f, 0f, -420f * dt);

            // crackle of static all over its surface, plus a bolt off it once in a while
            float a = age * 9f;
            ZenFx.Puff((Vector3)(p + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Radius * 1.4f * g), Pale, 1, 0.3f, 0.06f * g, 0.3f);
            ZenFx.Puff((Vector3)(p - vel.normalized * Radius), new Color(0.35f, 0.08f, 0.6f, 0.7f), 1, 0.8f, 0.14f, 0.5f);
            crackleT -= dt;
            if (crackleT <= 0f)
            {
                crackleT = Random.Range(0.06f, 0.14f);
                Vector2 to = p + Random.insideUnitCircle.normalized * Random.Range(1.0f, 2.2f) * g;
                FxLines.Bolt(p, to, new Color(0.8f, 0.55f, 1f, 0.8f), 0.04f, 0.12f, 0.25f, 5);
            }

            // motion, with one bounce off a wall or the floor
            Vector2 step = vel * dt;
            RaycastHit2D hit = Physics2D.CircleCast(p, 0.35f * g, step.normalized, step.magnitude, ZenUtil.GroundMask);
            // Hits in the first 0.1s are ignored, so the orb passes through anything it spawned
            // against. It bounces at most once, and never once Life is reached.
            if (hit.collider != null && age > 0.1f && bounces < 1 && age < Life)
            {
                bounces++;
                vel = Vector2.Reflect(vel, hit.normal);
                // park it just off the surface so it starts moving away clear of the collision shape it was scraping
                transform.position = (Vector3)(hit.centroid + hit.normal * 0.08f);
                ZenFx.Burst((Vector3)hit.point, new Color(0.65f, 0.3f, 1f, 0.7f), 0.3f, 2.5f, 0.2f);
                for (int i = 0; i < 3; i++)
                    FxLines.Bolt(hit.point, hit.point + (hit.normal + Random.insideUnitCircle * 0.8f).normalized * Random.Range(1f, 2f), Pale, 0.04f, 0.15f, 0.3f, 5);
                // Returning here skips both the normal move and this frame's zap check.
                return;
            }
            // A second contact ends it, as does any contact after Life, or just reaching Life in
            // open air.
            if (age >= Life || (hit.collider != null && age > 0.1f))
            {
                if (hit.collider != null) // moved to it without bouncing: still detonate on the wall/floor
                    transform.position = (Vector3)hit.centroid;
                ending = true;
                return;
            }
            transform.position = (Vector3)(p + step);

            // little shocks on anyone in its range
            if (owner == null || !owner.IsMine()) return;
            zapT -= dt;
            // zapT starts at 0, so the first zap lands on the first frame that gets this far, then
            // every 0.4s after.
            if (zapT > 0f) return;
            zapT = ZapEvery;
            // Range scales with the square root of size: 6.5 at size 1, about 11.3 at size 3.
            float zr = ZapRange * Mathf.Sqrt(g);
            foreach (Player e in ZenUtil.Enemies(owner, p, zr))
            {
                ZenUtil.Damage(owner, e, ZenUtil.BulletDamage(owner) * ZapDamage, e.transform.position - (Vector3)p);
                NetworkingManager.RPC(typeof(DarkOrb), nameof(RPCA_Zap), p.x, p.y, e.playerID);
            }
        }

        private void SetSize(float s)
        {
            // Core diameter is 1.4 × size. The rims are 1.25× and 1.5× that, and the haze is 3.2×.
            float d = 1.4f * s;
            if (core != null) core.transform.localScale = Vector3.one * d;
            if (rim != null) rim.transform.localScale = Vector3.one * d * 1.25f;
            if (rim2 != null) rim2.transform.localScale = Vector3.one * d * 1.5f;
            if (haze != null) haze.transform.localScale = Vector3.one * d * 3.2f;
        }

        private void Burst(Vector2 at)
        {
            // At full size 3 this is about 6.93.
            float r = BurstRadius * Mathf.Sqrt(Grow);
            ZenFx.Burst((Vector3)at, new Color(0.65f, 0.3f, 1f, 0.85f), 0.3f, r * 2.2f, 0.35f);
            ZenFx.Burst((Vector3)at, new Color(0.05f, 0f, 0.1f, 0.7f), 0.2f, r * 1.4f, 0.45f);
            ZenFx.Puff((Vector3)at, Pale, 14, 10f, 0.08f, 0.45f);
            for (int i = 0; i < 7; i++)
                FxLines.Bolt(at, at + Random.insideUnitCircle.normalized * Random.Range(2f, r + 1f), Purple, 0.06f, 0.25f, 0.4f, 6);
            ZenAudio.Play("Sfx_Zap.wav", 0.09f, 0.4f);
            // Visuals play on every instance, damage only on the one whose owner is local.
            if (owner == null || !owner.IsMine()) return;
            // Enemies are gathered with a 1-unit margin, then each must be within r plus half its
            // hit radius.
            foreach (Player e in ZenUtil.Enemies(owner, at, r + 1f))
            {
                if (Vector2.Distance(at, e.transform.position) > r + ZenUtil.HitRadius(e) * 0.5f) continue;
                ZenUtil.Damage(owner, e, ZenUtil.BulletDamage(owner) * BurstDamage, e.transform.position - (Vector3)at);
            }
        }

        [UnboundRPC]
        private static void RPCA_Zap(float x, float y, int victimId)
        {
            // The victim may have left between the zap being sent and arriving.
            Player v = ZenUtil.GetPlayer(victimId);
            if (v == null) return;
            Vector2 from = new Vector2(x, y), to = v.transform.position;
            FxLines.Bolt(from, to, new Color(0.7f, 0.35f, 1f, 1f), 0.11f, 0.2f, 0.5f, 9);
            FxLines.Bolt(from, to, new Color(0.95f, 0.88f, 1f, 1f), 0.04f, 0.15f, 0.35f, 9);
            ZenFx.Puff((Vector3)to, new Color(0.75f, 0.45f, 1f, 0.9f), 5, 5f, 0.07f, 0.3f);
        }

        private static readonly Color Purple = new Color(0.62f, 0.25f, 1f, 1f);
        private static readonly Color Pale = new Color(0.9f, 0.75f, 1f, 1f);
    }
}
