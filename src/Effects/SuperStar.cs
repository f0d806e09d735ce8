/*
 * Holds three player effects. SuperStar is a key ability: the owner's RPC attaches a StarPower to
 * the player on every client, or refreshes one already there. StarPower raises movement speed,
 * draws a colour-cycling aura, orbiting stars and a trail, and on the owner's client damages
 * enemies it touches. Each touch is sent as RPCA_Bonk, which plays effects everywhere, and the
 * victim's own client adds a StarLaunch that throws that player upward. GarlicRound hooks a
 * GarlicHit into bullets, so the shooter's client sends Garlic.RPCA_Hit, and every client gives
 * the victim a Garlicked curse that gives off pale particles.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class SuperStar : KeyAbility
    {
        public const float CooldownSeconds = 5f;
        public const float Duration = 2.5f;
        public const float SpeedMult = 1.4f;
        /// <summary>
        /// HitFrac is the share of bullet damage dealt per touch. ReHit is the minimum number of
        /// seconds between touches on the same victim.
        /// </summary>
        public const float HitFrac = 0.6f;
        public const float Bonk = 120f;
        public const float ReHit = 0.6f;

        protected override KeyCode Key => Plugin.StarKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(1f, 0.85f, 0.25f, 1f);

        protected override bool OnActivateOwner()
        {
            // Nothing is checked locally, so activation always counts; RPCA_Star does the player
            // checks.
            NetworkingManager.RPC(typeof(SuperStar), nameof(RPCA_Star), player.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Star(int id)
        {
            Player p = ZenUtil.GetPlayer(id);
            if (p == null || !ZenUtil.IsActive(p)) return;
            var sp = p.GetComponentInChildren<StarPower>();
            // A repeat activation only resets the timer and does not multiply speed again.
            // GetComponentInChildren finds StarPower because Init reparents it under the player.
            if (sp != null) { sp.Refresh(); return; }
            var go = new GameObject("Zen_StarPower");
            go.transform.SetParent(ZenSprites.Root, false);
            go.AddComponent<StarPower>().Init(p);
        }

        [UnboundRPC]
        internal static void RPCA_Bonk(int ownerId, int victimId, float dx, float dy)
        {
            Player v = ZenUtil.GetPlayer(victimId);
            if (v == null) return;
            // Only the victim's own client applies the launch. An existing StarLaunch is reused,
            // and Go restarts its timer.
            if (ZenUtil.IsMine(v) && ZenUtil.IsActive(v))
                (v.GetComponent<StarLaunch>() ?? v.gameObject.AddComponent<StarLaunch>()).Go();
            Vector2 at = v.transform.position;
            // The eight puffs are spaced evenly in hue around the colour wheel.
            for (int i = 0; i < 8; i++)
            {
                var col = Color.HSVToRGB(i / 8f, 0.8f, 1f);
                ZenFx.Puff(at, col, 2, 8f, 0.1f, 0.4f);
            }
            ZenFx.Burst(at, new Color(1f, 1f, 1f, 0.8f), 0.4f, 3.2f, 0.25f);
            ZenAudio.Play("Sfx_Pop.wav", 0.07f, 1.4f);
        }
    }

    public class StarLaunch : MonoBehaviour
    {
        private float left;
        private Player p;
        /// <summary>
        /// Go gives one 120 upward shove, then arms FixedUpdate for 0.22 s.
        /// </summary>
        internal void Go() { p = GetComponent<Player>(); left = 0.22f; if (p != null) ZenUtil.Shove(p, new Vector2(0f, 120f)); }
        private void FixedUpdate()
        {
            if (left <= 0f || p == null) return;
            left -= Time.fixedDeltaTime;
            if (!ZenUtil.IsActive(p)) { left = 0f; return; }
            Vector2 v = ZenUtil.GetVelocity(p);
            // Each physics step shoves with half the current horizontal velocity and a vertical
            // component of at least 108.
            ZenUtil.Shove(p, new Vector2(v.x * 0.5f, Mathf.Max(v.y, 108f)));
        }
    }

    public class StarPower : MonoBehaviour
    {
        private Player p;
        private float left;
        private readonly List<SpriteRenderer> orbit = new List<SpriteRenderer>();
        private SpriteRenderer aura;
        /// <summary>
        /// Maps a victim's playerID to the Time.time of their last counted touch.
        /// </summary>
        private readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();
        private float age;
        private float trailT;
        /// <summary>
        /// The sped flag ensures OnDestroy divides movementSpeed only after Init multiplied it, and
        /// only once.
        /// </summary>
        private bool sped;

        public void Init(Player owner)
        {
            p = owner;
            left = SuperStar.Duration;
            transform.SetParent(p.transform, false);
            // The aura and orbit sprites are not parented to this object, so Update positions them
            // by hand and OnDestroy destroys them.
            aura = ZenSprites.MakeSprite("Zen_StarAura", ZenSprites.Circle, p.transform.position,
                new Color(1f, 1f, 1f, 0.3f), 9);
            for (int i = 0; i < 5; i++)
                orbit.Add(ZenSprites.MakeSprite("Zen_StarOrbit", ZenSprites.Load("Spr_Star.png", 0.45f), p.transform.position, Color.white, 18));
            p.data.stats.movementSpeed *= SuperStar.SpeedMult;
            sped = true;
            ZenCleanup.OnReset += Kill;
            Vector2 at = p.transform.position;
            ZenFx.Burst(at, new Color(1f, 0.95f, 0.6f, 0.8f), 0.5f, 5f, 0.35f);
            for (int i = 0; i < 12; i++)
                ZenFx.Puff(at, Color.HSVToRGB(i / 12f, 0.8f, 1f), 1, 9f, 0.12f, 0.5f);
            ZenAudio.Play("Sfx_Evolve.wav", 0.06f, 1.5f);
        }

        internal void Refresh() { left = SuperStar.Duration; }

        private void Kill() { if (this != null) Destroy(gameObject); }

        /// <summary>
        /// Disabling the player's object disables this child too, which ends the effect and
        /// restores speed.
        /// </summary>
        private void OnDisable() { if (this != null) Destroy(gameObject); }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            if (sped && p != null) p.data.stats.movementSpeed /= SuperStar.SpeedMult;
            sped = false;
            if (aura != null) Destroy(aura.gameObject);
            foreach (var o in orbit) if (o != null) Destroy(o.gameObject);
        }

        private void Update()
        {
            if (p == null || !ZenUtil.IsActive(p)) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;
            left -= dt;
            Vector2 at = p.transform.position;
            float s = Mathf.Max(0.7f, p.transform.localScale.x);
            if (left <= 0f)
            {
                for (int i = 0; i < 10; i++)
                    ZenFx.Puff(at, Color.HSVToRGB(i / 10f, 0.7f, 1f), 1, 6f, 0.1f, 0.4f);
                Destroy(gameObject);
                return;
            }
            // In the last 0.6 s, alpha flips between 1 and 0.35 with the sign of sin(age·40), a
            // cycle of about 0.157 s.
            float blink = left < 0.6f ? (Mathf.Sin(age * 40f) > 0f ? 1f : 0.35f) : 1f;
            // The hue wraps around 2.2 times per second.
            Color cur = Color.HSVToRGB((age * 2.2f) % 1f, 0.75f, 1f);
            aura.transform.position = at;
            // The aura pulses ±8% around 2.6·s.
            aura.transform.localScale = Vector3.one * 2.6f * s * (1f + Mathf.Sin(age * 16f) * 0.08f);
            aura.color = new Color(cur.r, cur.g, cur.b, 0.32f * blink);
            for (int i = 0; i < orbit.Count; i++)
            {
                // The stars are spaced evenly around the circle, at 72° apart for five, and turn
                // at 7 rad/s on an ellipse 1.25·s wide and 1.0·s tall. Each star's hue is offset
                // by its share of the circle.
                float a = age * 7f + i * (Mathf.PI * 2f / orbit.Count);
                var o = orbit[i];
                o.transform.position = at + new Vector2(Mathf.Cos(a), Mathf.Sin(a) * 0.8f) * 1.25f * s;
                o.transform.Rotate(0f, 0f, 500f * dt);
                Color c = Color.HSVToRGB(((age * 2.2f) + i / (float)orbit.Count) % 1f, 0.6f, 1f);
                o.color = new Color(c.r, c.g, c.b, blink);
            }
            trailT -= dt;
            if (trailT <= 0f)
            {
                // A trail mote spawns at most once per frame and at least 0.035 s apart, within
                // 0.4 of the player.
                trailT = 0.035f;
                ZenSprites.MakeSprite("Zen_StarTrail", ZenSprites.Load("Spr_Star.png", 0.4f), at + (Random.insideUnitCircle * 0.4f), new Color(cur.r, cur.g, cur.b, 0.9f), 8)
                    .gameObject.AddComponent<StarMote>();
            }
            // Touch checks run only on the owner's client, so damage and RPCA_Bonk happen once per
            // hit.
            if (!ZenUtil.IsMine(p)) return;
            foreach (Player v in ZenUtil.Enemies(p, at, 6f, false))
            {
                // A touch counts when the centres are no farther apart than the victim's radius
                // plus 0.9 times the owner's radius.
                if (Vector2.Distance(at, (Vector2)v.transform.position) > (ZenUtil.HitRadius(v) + ZenUtil.HitRadius(p) * 0.9f)) continue;
                if (lastHit.TryGetValue(v.playerID, out float last) && Time.time - last < SuperStar.ReHit) continue;
                // The timestamp is set before the block check, so a blocked touch also starts the
                // ReHit wait. A block at t=1.0 allows the next hit at 1.6.
                lastHit[v.playerID] = Time.time;
                if (v.data.block != null && v.data.block.IsBlocking()) continue;
                Vector2 raw = (v.transform.position - p.transform.position).normalized;
                // Knockback is always up and away: the x sign comes from the relative position,
                // with zero counted as right. After normalising, the direction is (±0.781, 0.625).
                Vector2 dir = new Vector2(Mathf.Sign(raw.x == 0 ? 1f : raw.x), 0.8f).normalized;
                ZenUtil.Damage(p, v, ZenUtil.BulletDamage(p) * SuperStar.HitFrac, dir);
                NetworkingManager.RPC(typeof(SuperStar), nameof(SuperStar.RPCA_Bonk), p.playerID, v.playerID, dir.x, dir.y);
            }
        }

        /// <summary>
        /// Each mote shrinks and fades linearly to nothing over 0.45 s while drifting and spinning
        /// at 400°/s. The drift is random with a 0.3 downward bias.
        /// </summary>
        private class StarMote : MonoBehaviour
        {
            private float age;
            private SpriteRenderer sr;
            private Color c0;
            private Vector2 drift;
            private void Start()
            {
                sr = GetComponent<SpriteRenderer>();
                c0 = sr.color;
                drift = Random.insideUnitCircle * 0.6f + Vector2.down * 0.3f;
            }
            private void Update()
            {
                age += Time.deltaTime;
                float k = 1f - age / 0.45f;
                if (k <= 0f) { Destroy(gameObject); return; }
                transform.position += (Vector3)(drift * Time.deltaTime);
                transform.Rotate(0f, 0f, 400f * Time.deltaTime);
                transform.localScale = Vector3.one * k;
                sr.color = new Color(c0.r, c0.g, c0.b, c0.a * k);
            }
        }
    }

    public static class Garlic
    {
        public const float Duration = 3f;
        internal static readonly Color Clove = new Color(0.97f, 0.94f, 0.8f, 1f);

        [UnboundRPC]
        internal static void RPCA_Hit(int victimId)
        {
            Player v = ZenUtil.GetPlayer(victimId);
            if (v == null || !ZenUtil.IsActive(v)) return;
            Curse.Give<Garlicked>(v, Duration);
            ZenFx.Puff(v.transform.position, Clove, 8, 2.5f, 0.16f, 0.6f);
        }
    }

    public class GarlicRound : BulletMod
    {
        /// <summary>
        /// The hit effect is skipped for bullets without a ProjectileHit. The Contains check keeps
        /// a bullet from registering the same GarlicHit twice.
        /// </summary>
        protected override void OnBulletStart()
        {
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit == null) return;
            var g = bullet.GetComponent<GarlicHit>() ?? bullet.AddComponent<GarlicHit>();
            g.shooter = shooter;
            if (hit.effects != null && !hit.effects.Contains(g)) hit.effects.Add(g);
        }
    }

    public class GarlicHit : RayHitEffect
    {
        public Player shooter;
        private int lastFrame = -1;
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Only the first call in a frame is handled. Every path returns canContinue.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            // Only the shooter's own client sends the RPC, so each hit is sent once.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;
            Player v = hit.transform.GetComponentInParent<Player>();
            // Teammates and inactive players are skipped.
            if (v == null || v.teamID == shooter.teamID || !ZenUtil.IsActive(v)) return HasToReturn.canContinue;
            NetworkingManager.RPC(typeof(Garlic), nameof(Garlic.RPCA_Hit), v.playerID);
            return HasToReturn.canContinue;
        }
    }

    public class Garlicked : Curse
    {
        protected override void Tick()
        {
            // Roughly 15% of ticks emit a puff. It is placed up to 0.45·s either side and 0.3 to
            // 1.1·s above the player's position.
            if (Random.value > 0.15f) return;
            float s = Mathf.Max(0.7f, p.transform.localScale.x);
            ZenFx.Puff((Vector2)p.transform.position + new Vector2(Random.Range(-0.45f, 0.45f) * s, Random.Range(0.3f, 1.1f) * s),
                new Color(Garlic.Clove.r, Garlic.Clove.g, Garlic.Clove.b, 0.5f), 1, 0.4f, Random.Range(0.12f, 0.22f), 0.9f);
        }
    }
}
