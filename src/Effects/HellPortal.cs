/*
 * Spawns a fire portal on the floor that lives for 4.4 seconds, pulls enemies toward its mouth and
 * claws those inside a box-shaped reach. Init must run before the first Update, which destroys the
 * object while owner is null; Init builds the flattened ring sprites and four DemonHand children
 * and subscribes Kill to ZenCleanup.OnReset. Each frame Update advances age, recomputes Open and
 * the pop-in/close scale, animates the ring and emits particles. Damage runs only on the owner's
 * client and broadcasts RPCA_Claw for the visuals. Pull runs on every client but only moves
 * players that client owns, and the hands read Open and NearestInReach to aim and extend.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace EvtaLix.Effects
{
    // ============== The portal itself (grows/gravitates on others) ==============
    public class HellPortal : MonoBehaviour
    {
        /// <summary>
        /// Rises linearly from 0 to 1 over the first 0.35 s, holds at 1, then falls back to 0
        /// between 4.0 and 4.4 s. Pull scales its force by it, and each hand scales its reach and
        /// alpha by it.
        /// </summary>
        internal float Open { get; private set; }          // 0..1 opening/pull gate, also used by the hands
        internal Player Owner => owner;

        /// <summary>Closest enemy within the catch reach (pull centre).</summary>
        internal Player NearestInReach(Vector2 from)
        {
            Player best = null;
            var bestD = 999f;
            // With no owner or player manager there is no target, so the hands fall back to their
            // idle gesture.
            if (owner == null || PlayerManager.instance == null) return null;
            // Reach is tested as a box around the portal, but distance is measured from the
            // calling hand's position, so each hand may lock onto a different enemy.
            foreach (var p in PlayerManager.instance.players)
                if (p != null && p.teamID != owner.teamID && ZenUtil.IsActive(p) && InReach(p))
                {
                    var d = Vector2.Distance(from, p.transform.position);
                    if (d < bestD) { bestD = d; best = p; }
                }
            return best;
        }

        private readonly List<DemonHand> hands     = new List<DemonHand>();
        private readonly Dictionary<int, float> sinceHit = new Dictionary<int, float>();

        private Player owner;
        /// <summary>
        /// age is seconds since the first Update; tick and emberTimer are countdowns to the next
        /// damage pass and the next particle.
        /// </summary>
        private float age, tick, emberTimer;
        private Transform squash;
        private SpriteRenderer halo, swirl, swirl2, rim;

        public void Init(Player o)
        {
            owner = o;

            // The ring sprites hang under this child, flattened to 0.32 in y so round art reads as
            // an ellipse on the floor. The hands are parented to the portal itself, so they are
            // not flattened.
            squash = new GameObject("Zen_HellSquash").transform;
            squash.SetParent(transform, false);
            squash.localScale = new Vector3(1f, 0.32f, 1f);          // the gates sit on the floor

            halo = ZenSprites.MakeSprite("Zen_HellHalo", ZenSprites.Circle, transform.position,
                new Color(Hellgate.Fire.r, 0.25f, 0.05f, 0.35f), 8);
            // SetParent with false keeps the sprite's world coordinates as local values, so the
            // local position is reset to zero right after.
            halo.transform.SetParent(squash, false);
            halo.transform.localPosition = Vector3.zero;

            swirl = ZenSprites.MakeSprite("Zen_HellSwirl", ZenSprites.Load("Spr_HellSwirl.png", 6.6f),
                transform.position, Color.white, 9);
            swirl.transform.SetParent(squash, false);
            swirl.transform.localPosition = Vector3.zero;

            swirl2 = ZenSprites.MakeSprite("Zen_HellSwirl2", ZenSprites.Load("Spr_HellSwirl.png", 5f),
                transform.position, new Color(1f, 1f, 1f, 0.55f), 9);
            swirl2.transform.SetParent(squash, false);
            swirl2.transform.localPosition = Vector3.zero;

            rim = ZenSprites.MakeSprite("Zen_HellRim", ZenSprites.Load("Spr_HellRim.png", 7.2f),
                transform.position, Color.white, 12);
            rim.transform.SetParent(squash, false);
            rim.transform.localPosition = Vector3.zero;

            // Four fixed demon hands around the rim — each is its own portal-child
            // so it shares the pop-in/close animation and disappears with it.
            var xs = new[] { -2.3f, -0.8f, 0.8f, 2.3f };
            // The four hands sit at x −2.3, −0.8, 0.8 and 2.3, just above the centre line. Indices
            // 0 and 2 get a mirrored sprite.
            for (var i = 0; i < xs.Length; i++)
            {
                var h = new GameObject("Zen_DemonHand").AddComponent<DemonHand>();
                h.transform.SetParent(transform, false);
                h.Init(this, new Vector2(xs[i], 0.05f), i, i % 2 == 0);
                hands.Add(h);
            }

            // Starts invisible; Update overwrites the scale every frame from age.
            transform.localScale = Vector3.zero;
            ZenFx.Burst(transform.position, new Color(1f, 0.4f, 0.1f, 0.8f), 0.5f, 7f, 0.35f);
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy() => ZenCleanup.OnReset -= Kill;
        private void Kill()
        {
            // The Unity null check skips the call when the reset event fires after this component
            // was already destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            var dt = Time.deltaTime;
            age += dt;

            // lifeEnd is closeTime plus the 0.4 s shrink that popOut uses.
            var lifeEnd   = 4.4f;
            var closeTime = 4f;
            if (age > lifeEnd) { Destroy(gameObject); return; }

            // Open/close gate drives the pop, the wind and the hands' blend
            var popIn  = age < 0.35f ? EaseOutBack(age / 0.35f) : 1f;
            // Example: at age 4.2, popOut = 1 − 0.2 / 0.4 = 0.5.
            var popOut = age > closeTime ? 1f - (age - closeTime) / 0.4f : 1f;
            var scaleGate = Mathf.Clamp01(age > closeTime ? popOut : Mathf.Clamp01(age / 0.35f));
            Open = scaleGate;
            // The visible scale uses the overshooting ease while Open uses a linear ramp. At age
            // 0.175 the scale is about 1.09 while Open is 0.5.
            transform.localScale = Vector3.one * Mathf.Max(0f, popIn * (age > closeTime ? popOut : 1f));

            // Fire-ring swirl + pulsing halo
            swirl.transform.localRotation  = Quaternion.Euler(0f, 0f, -age * 160f);
            swirl2.transform.localRotation = Quaternion.Euler(0f, 0f, age * 240f + 40f);
            var pulse = 1f + Mathf.Sin(age * 8f) * 0.06f;
            halo.transform.localScale = Vector3.one * 9.5f * pulse;
            halo.color = new Color(1f, 0.3f, 0.06f, 0.28f + Mathf.Sin(age * 13f) * 0.06f);
            rim.color  = new Color(1f, 0.9f + Mathf.Sin(age * 17f) * 0.1f, 0.9f, 1f);

            // Fire embers + a few smoke wisps rising out of the mouth
            emberTimer -= dt;
            // Emits every 0.03 s until closing starts. When ember is true (30% chance) the
            // particle is the larger dark smoke at sort order 7; otherwise it is a small bright
            // spark at order 13.
            if (emberTimer <= 0f && age < closeTime)
            {
                emberTimer = 0.03f;
                var at  = (Vector2)transform.position + new Vector2(Random.Range(-3f, 3f), Random.Range(-0.2f, 0.3f));
                var ember = Random.value < 0.3f;
                var fx = ZenSprites.MakeSprite(ember ? "Zen_HellSmoke" : "Zen_HellEmber", ZenSprites.Circle, at,
                    ember ? new Color(0.18f, 0.04f, 0.03f, 0.45f) : new Color(1f, Random.Range(0.3f, 0.6f), 0.08f, 0.9f),
                    ember ? 7 : 13);
                fx.transform.localScale = Vector3.one * (ember ? Random.Range(0.4f, 0.8f) : Random.Range(0.06f, 0.16f));
                var mv = fx.gameObject.AddComponent<FxMover>();
                mv.sprite    = fx;
                mv.life      = Random.Range(0.6f, 1.1f);
                mv.velocity  = new Vector3(Random.Range(-0.6f, 0.6f), Random.Range(2.5f, 5f), 0f);
                mv.gravity   = -1.5f;
                if (ember) mv.growTo = fx.transform.localScale.x * 2.2f;     // smoke dilates as it rises
            }

            // Damage and its RPC come only from the owner's client, so a hit is never applied
            // twice.
            if (ZenUtil.IsMine(owner) && age < closeTime)
            {
                Hurt(dt);
            }

            // pull every frame while it's still open — fades out with the gate
            if (age < closeTime) Pull(dt);
        }

        /// <summary>Gravitate every active enemy toward the mouth while the gate is open.
        /// Pull fades with distance so the hands own the close-range "thrust".</summary>
        private void Pull(float dt)
        {
            if (PlayerManager.instance == null || owner == null) return;
            // The pull aims 0.4 units above the portal centre.
            var mouth = (Vector2)transform.position + Vector2.up * 0.4f;

            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null || p.teamID == owner.teamID) continue;
                // Each client only changes the velocity of players it owns.
                if (!ZenUtil.IsMine(p) || !ZenUtil.IsActive(p)) continue;
                var to = mouth - (Vector2)p.transform.position;
                var dist = to.magnitude;
                // Beyond 8 units nothing happens. Under 0.05 units the direction would divide by a
                // near-zero length, so that case is skipped.
                if (dist > 8f || dist < 0.05f) continue;

                // The strength falls off linearly from 1 at the mouth to 0.45 at 8 units. Example:
                // at 4 units with Open = 1 and 60 fps, 42 × 0.725 / 60 ≈ 0.51 units/s is added per
                // frame.
                var pull = Open * (1f - dist / 8f * 0.55f);
                var v    = ZenUtil.GetVelocity(p) + (to / dist) * 42f * pull * dt;
                // inside the hand reach, dampen the soak so we don't stack into the hitbox
                if (dist < 1.4f) v *= Mathf.Clamp01(1f - 2.5f * dt);
                ZenUtil.SetVelocity(p, v);
            }
        }

        /// <summary>
        /// Maps 0..1 to 0..1 with an overshoot. For t = 0.5: 1 + 2.70158 × (−0.125) + 1.70158 ×
        /// 0.25 ≈ 1.088.
        /// </summary>
        private static float EaseOutBack(float t)
        {
            const float s = 1.70158f;
            return 1f + (s + 1f) * Mathf.Pow(t - 1f, 3) + s * Mathf.Pow(t - 1f, 2);
        }

        /// <summary>
        /// A box relative to the portal centre, padded by 60% of the target's hit radius, and not
        /// scaled by the pop animation. Example: hit radius 1 accepts |x| ≤ 4.0 and y from −1.4 to
        /// 4.2.
        /// </summary>
        internal bool InReach(Player e)
        {
            var rel = (Vector2)e.transform.position - (Vector2)transform.position;
            var pad = ZenUtil.HitRadius(e) * 0.6f;
            return Mathf.Abs(rel.x) <= 3.4f + pad &&
                   rel.y   >= -0.8f          - pad &&
                   rel.y   <=  3.6f          + pad;
        }

        private void Hurt(float dt)
        {
            // tick starts at 0, so the first pass fires on the owner's first frame. Resetting to
            // 0.25 drops any leftover time, so passes are at least 0.25 s apart. That is up to 30
            // damage per second per enemy, roughly 16 passes before closing.
            tick -= dt;
            if (tick > 0f) return;
            tick = 0.25f;
            foreach (var e in ZenUtil.Enemies(owner, transform.position, 9999f, false))
            {
                // InReach is the real filter; the 9999 radius only gathers candidates.
                if (!InReach(e)) continue;
                ZenUtil.Damage(owner, e, 7.5f, Vector2.up);
                NetworkingManager.RPC(typeof(HellPortal), nameof(RPCA_Claw),
                    e.transform.position.x, e.transform.position.y);
            }
        }

        [UnboundRPC]
        private static void RPCA_Claw(float x, float y)
        {
            // Draws three parallel slashes 0.28 units apart. Each runs from 0.6 above to 0.6 below
            // the hit point and drifts 0.4 to the right, then fades over 0.22 s.
            var at = new Vector2(x, y);
            for (var i = 0; i < 3; i++)
            {
                var line = EffectKit.Line(ZenSprites.Root, "Zen_ClawSlash", 0.09f,
                    new Color(1f, 0.35f, 0.1f, 0.9f), 16, 3);
                var a = at + new Vector2(-0.55f + i * 0.28f, 0.6f);
                var c = at + new Vector2(-0.15f + i * 0.28f, -0.6f);
                line.SetPosition(0, a);
                line.SetPosition(1, c);
                line.endWidth = 0.02f;
                line.gameObject.AddComponent<FadeLine>().Init(line, 0.22f);
            }
            ZenFx.Puff(at, new Color(0.7f, 0.08f, 0.05f, 0.9f), 5, 6f, 0.1f, 0.3f);
        }
    }

    /// <summary>One demon hand of the portal — fixed at its rim position, angled
    /// toward the nearest enemy in catch reach, otherwise gestures idly. Sits as a
    /// portal-child so it shares the pop-in/close animation.</summary>
    public class DemonHand : MonoBehaviour
    {
        /// <summary>
        /// Length also serves as the idle sway frequency in Update.
        /// </summary>
        public const float Length = 2.4f;            // how far the hand extends along its shaft

        private HellPortal portal;
        private Vector2 basePos;
        private int index;
        private SpriteRenderer sr;
        /// <summary>
        /// Can exceed 1, up to about 1.63 when a target is far away.
        /// </summary>
        private float reach;                         // current extension 0..1
        private float ang;                           // current rotation (degrees)
        /// <summary>
        /// A per-hand phase offset, so the four hands do not wave in unison.
        /// </summary>
        private float seed;

        public void Init(HellPortal p, Vector2 at, int i, bool flip)
        {
            portal = p;          basePos = at;      index = i;     seed = i * 1.7f;
            transform.localPosition = at;

            sr = gameObject.AddComponent<SpriteRenderer>();
            // The pivot sits near the bottom of the sprite, so scaling y extends the hand upward
            // from its wrist on the rim.
            sr.sprite = EffectKit.LoadPivot("Spr_DemonHand.png", 1.1f, new Vector2(0.5f, 0.04f));
            sr.flipX  = flip;
            sr.sortingLayerName = "MostFront";
            sr.sortingOrder = 10;

            // Hidden at zero height until Update grows it.
            transform.localScale = new Vector3(1f, 0f, 1f);
        }

        private void Update()
        {
            if (portal == null) return;
            var dt = Time.deltaTime;
            var t  = Time.time + seed;
            var from = (Vector2)transform.position;
            var target = portal.NearestInReach(from);

            // Angle toward the target (hand sprite points up, so subtract 90)
            float wantAng;
            float wantReach;
            if (target != null)
            {
                var rel = (Vector2)target.transform.position - from;
                // The sprite points up, so 90° is subtracted. A target straight above gives 0°.
                wantAng = Mathf.Atan2(rel.y, rel.x) * Mathf.Rad2Deg - 90f;
                // little twitch once a target is locked — keeps it feeling alive
                wantAng += Mathf.Sin(t * 22f) * 18f;
                // Example: a target 4.8 units away gives 2.0, clamped to 1.6. A target 1.2 units
                // away gives 0.5, raised to 0.6. A ±12% twitch is then applied.
                wantReach = Mathf.Clamp(rel.magnitude / Length, 0.6f, 1.6f) *
                            (0.9f + Mathf.Sin(t * 22f) * 0.12f);
            }
            else
            {
                // Idle gesture: each hand sweeps its own lopsided wave
                wantAng   = Mathf.Sin(t * Length) * 16f + (index - 1.5f) * -8f;
                wantReach = 0.75f + Mathf.Sin(t * 3.1f) * 0.12f;
            }

            // 1 − exp(−14·dt) makes the smoothing independent of frame rate, about 0.21 per frame
            // at 60 fps. The ±80° clamp keeps the hand from pointing below the floor line.
            ang   = Mathf.LerpAngle(ang, Mathf.Clamp(wantAng, -80f, 80f), 1f - Mathf.Exp(-dt * 14f));
            // Multiplying by Open retracts the hands as the portal closes.
            reach = Mathf.Lerp(reach, wantReach * portal.Open, 1f - Mathf.Exp(-dt * 10f));

            // A reach of 1 gives a y scale of 2.4 / 2.2 ≈ 1.09.
            transform.localScale    = new Vector3(1f, Mathf.Max(0f, reach) * Length / 2.2f, 1f);
            transform.localRotation = Quaternion.Euler(0f, 0f, ang);

            // The hand is fully opaque once Open reaches about 0.67.
            var a = Mathf.Clamp01(portal.Open * 1.5f);
            sr.color = new Color(1f, 1f, 1f, a);
        }
    }
}
