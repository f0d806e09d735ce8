/*
 * Every client runs Update, counting down cooldown and drawing flight puffs, but only the
 * controlling client reads the block input, draws the aim and broadcasts the fling. RPCA_Fling
 * sets the flight state on each client's copy and launches the player. During flight the
 * controlling client rams each enemy once and broadcasts RPCA_Slam, which every client uses to
 * knock the victim back and show effects. A reset clears hold, charge, flight and cooldown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Block: hold to charge and aim, let go to fling yourself along the aim
    // for 0.55s. Enemies you pass through are hit once per fling and knocked
    // away; a longer hold flies faster and hits harder. 3s recharge.
    public class Slingshot : StackingEffect
    {
        /// <summary>
        /// A hold shorter than 0.12s is cancelled, and the hold stops growing at 0.9s.
        /// </summary>
        public const float MinHold = 0.12f, FullHold = 0.9f;
        public const float MinSpeed = 45f, MaxSpeed = 100f;
        public const float FlyTime = 0.55f;
        public const float Cooldown = 3f;
        public const float HitDamage = 0.8f;

        Player player;
        float hold, cooldown;
        bool charging;
        LineRenderer band;
        readonly List<SpriteRenderer> dots = new List<SpriteRenderer>();
        readonly HashSet<int> hit = new HashSet<int>();          // one hit per fling

        static readonly Color Band = new Color(0.95f, 0.6f, 0.25f, 0.95f);

        void Start()
        {
            player = GetComponentInParent<Player>();
            ZenCleanup.OnReset += ResetAll;
        }

        void OnDestroy() { ZenCleanup.OnReset -= ResetAll; ClearAim(); }

        void ResetAll()
        {
            hold = 0f; charging = false; flying = 0f; cooldown = 0f;
            ClearAim();
        }

        // --- input, every instance ---
        void Update()
        {
            if (player == null) return;
            float dt = Time.deltaTime;
            if (cooldown > 0f) cooldown -= dt;
            if (flying > 0f) Fly(dt);

            if (!ZenUtil.IsMine(player)) return;
            bool live = ZenUtil.IsActive(player);
            // Charging needs block held, no cooldown and no flight in progress. Otherwise a charge
            // that was running ends in the branch below.
            if (live && player.data.playerActions != null
                && player.data.playerActions.Block.IsPressed && cooldown <= 0f && flying <= 0f)
            {
                charging = true;
                hold = Mathf.Min(FullHold, hold + dt);
                DrawAim();
            }
            else if (charging)
            {
                charging = false;
                ClearAim();
                // A release while dead, or with a hold under MinHold, fizzles without starting the
                // cooldown.
                if (live && hold >= MinHold)
                {
                    // Maps the hold to 0..1. For example, a hold of 0.51 gives t = 0.5 and a speed
                    // of 72.5.
                    float t = Mathf.InverseLerp(MinHold, FullHold, hold);
                    Vector2 dir = ZenUtil.AimDirection(player);
                    NetworkingManager.RPC(typeof(Slingshot), nameof(RPCA_Fling), player.playerID, dir.x, dir.y, t);
                    cooldown = Cooldown;
                }
                hold = 0f;
            }
        }

        float SpeedFor(float t) { return Mathf.Lerp(MinSpeed, MaxSpeed, t); }

        // --- aim: a slingshot, because releasing a band IS the gesture ---
        // The band is pulled back behind the player and the dots trace the
        // flight out the front.
        void DrawAim()
        {
            Vector2 o = player.transform.position, d = ZenUtil.AimDirection(player);
            float t = Mathf.InverseLerp(MinHold, FullHold, hold);

            if (band == null)
                band = EffectKit.Line(ZenSprites.Root, "Zen_SlingBand", 0.09f, Band, 19, 2);
            band.positionCount = 3;
            // The pull runs from 0.6 to 2.2 units as t goes from 0 to 1.
            float pull = 0.6f + 1.6f * t;                         // grows with the hold
            Vector2 fork = o - d * pull;
            band.SetPosition(0, o + new Vector2(-d.y, d.x) * 0.7f);  // corners on the player
            band.SetPosition(1, fork);                               // the pouch, 0.6..2.2 behind
            band.SetPosition(2, o - new Vector2(-d.y, d.x) * 0.7f);

            while (dots.Count < 8)
                dots.Add(ZenSprites.MakeSprite("Zen_SlingDot", ZenSprites.Circle, o,
                    new Color(1, 1, 1, 0.6f), 19));
            float spd = SpeedFor(t);
            for (int i = 0; i < dots.Count; i++)
            {
                float k = (i + 1) * 0.06f;
                // Each dot sits at k from 0.06 to 0.48, pushed forward by spd * k * FlyTime and
                // dropped by 9k². At full charge the last dot is 26.4 ahead and about 2.07 lower.
                Vector2 q = o + d * spd * k * FlyTime + Vector2.down * 9f * k * k;
                dots[i].transform.position = q;
                // Dots shrink from 0.22 to 0.115 along the path.
                dots[i].transform.localScale = Vector3.one * (0.22f - i * 0.015f);
            }
        }

        void ClearAim()
        {
            if (band != null) Destroy(band.gameObject);
            band = null;
            foreach (var d in dots) if (d != null) Destroy(d.gameObject);
            dots.Clear();
        }

        // --- the fling ---
        [UnboundRPC]
        static void RPCA_Fling(int id, float dx, float dy, float t)
        {
            var p = ZenUtil.GetPlayer(id);
            var e = ZenUtil.GetEffect<Slingshot>(p);
            // Nothing happens if the player has no Slingshot effect.
            if (e == null) return;
            e.flyDir = new Vector2(dx, dy).normalized;
            e.power = t;
            e.flying = FlyTime;
            // Emptying the set lets every enemy be struck again in this new fling.
            e.hit.Clear();

            ZenLaunch.Launch(p, e.flyDir, e.SpeedFor(t), 0.33f, false, false);
            ZenFx.Burst(p.transform.position, Band, 0.3f, 2f, 0.2f);
            ZenAudio.Play("Sfx_Boing.wav", 0.07f, 1.1f + 0.3f * t);
        }

        // --- the flight: ram enemies on the way past ---
        float flying;
        float power;
        Vector2 flyDir;

        void Fly(float dt)
        {
            flying -= dt;
            if (UnityEngine.Random.value < 0.8f)
                ZenFx.Puff(player.transform.position, new Color(1f, 0.85f, 0.5f, 0.7f), 1, 1f, 0.1f, 0.3f);
            // Only the controlling client detects rams, so each hit is dealt and broadcast once.
            if (!ZenUtil.IsMine(player)) return;

            foreach (var v in ZenUtil.Enemies(player, player.transform.position, 4f, false))
            {
                if (hit.Contains(v.playerID)) continue;
                // Contact means the centres are within this player's hit radius plus 0.8 of the
                // victim's.
                if (Vector2.Distance(player.transform.position, v.transform.position)
                    > ZenUtil.HitRadius(player) + ZenUtil.HitRadius(v) * 0.8f) continue;
                hit.Add(v.playerID);
                // The multiplier is 0.8 times bullet damage, scaled from 0.5 to 1 by power, so a
                // full charge gives 0.8x and a minimal charge 0.4x.
                ZenUtil.Damage(player, v, ZenUtil.BulletDamage(player) * HitDamage * Mathf.Lerp(0.5f, 1f, power), flyDir);
                NetworkingManager.RPC(typeof(Slingshot), nameof(RPCA_Slam), v.playerID, flyDir.x, flyDir.y, power);
            }
        }

        [UnboundRPC]
        static void RPCA_Slam(int victimId, float dx, float dy, float t)
        {
            var v = ZenUtil.GetPlayer(victimId);
            if (v == null) return;
            // Pushes along the fling direction tilted up by 0.35 and renormalised, with a strength
            // from 40 to 80 depending on power.
            ZenLaunch.Launch(v, (new Vector2(dx, dy) + Vector2.up * 0.35f).normalized,
                Mathf.Lerp(40f, 80f, t), 0.25f, false, true);
            ZenFx.Burst(v.transform.position, new Color(1f, 0.9f, 0.4f, 0.8f), 0.3f, 2.4f, 0.25f);
            ZenFx.Puff(v.transform.position, new Color(1f, 1f, 1f, 0.9f), 10, 7f, 0.08f, 0.3f);
            ZenAudio.Play("Sfx_Boing.wav", 0.08f, 0.8f);
        }
    }
}
