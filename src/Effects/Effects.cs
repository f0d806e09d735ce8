/*
 * Implements two block-triggered abilities and a shared forced-movement helper. For Wolverine, the
 * owning client picks a direction and broadcasts it. Every client then builds a ClawCombo that
 * animates the claws, but only the owner lunges and deals slash damage. Each hit is sent back out
 * so every client plays hit effects, and the first hit on a victim also applies bleed. Wolverine
 * holders take scaled-down force through the TakeForce prefix and slower ZenLaunch launches. For
 * ForceChoke, an RPC gives the target a Choked curse, which lifts them, roots the caster and keeps
 * the caster in ZenUtil.NoShoot; when the grip runs out, ZenLaunch tosses the victim away.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>Brief forced-movement launch (ZenLaunch.Launch).</summary>
    public class ZenLaunch : MonoBehaviour
    {
        private Player p;
        private Vector2 dir;
        private float speed;
        /// <summary>
        /// time is the full launch duration and left counts down from it in FixedUpdate; left &lt;=
        /// 0 means the component is idle.
        /// </summary>
        private float time, left;
        /// <summary>
        /// Set when tumble is false; such launches end early once the player lands.
        /// </summary>
        private bool self;

        /// <param name="blockable">false = unavoidable</param>
        /// <param name="tumble">false = stays upright</param>
        public static void Launch(Player victim, Vector2 dir, float speed,
            float duration = 0.3f, bool blockable = true, bool tumble = true)
        {
            // Only the owning client runs this, so the velocity is set where the player is
            // simulated; null or inactive victims are ignored.
            if (victim == null || !ZenUtil.IsMine(victim) || !ZenUtil.IsActive(victim))
                return;
            // Blockable launches are dropped while the victim blocks; passing blockable false
            // bypasses this check.
            if (blockable && victim.data.block != null && victim.data.block.IsBlocking())
                return;
            // Wolverine holders keep 35% of the speed, e.g. 32 becomes 11.2.
            if (Wolverine.Has(victim)) speed *= 0.35f;
            // An existing component is reused, so a new launch overwrites the previous one's
            // direction, speed and timer instead of stacking.
            var m = victim.GetComponent<ZenLaunch>() ?? victim.gameObject.AddComponent<ZenLaunch>();
            m.p = victim;
            // Must be unit length, because FixedUpdate measures speed along dir with a dot
            // product.
            m.dir = dir.normalized;
            m.speed = speed;
            m.time = m.left = duration;
            m.self = !tumble;
            if (tumble)
            {
                try
                {
                    // The impulse is speed × 100 along dir; any exception here is discarded so the
                    // velocity below is still applied.
                    victim.data.healthHandler.TakeForce(m.dir * speed * 100f, ForceMode2D.Impulse,
                        true, true, duration + 0.6f);
                }
                catch (System.Exception) { }
            }
            ZenUtil.SetVelocity(victim, m.dir * speed);
        }

        private void FixedUpdate()
        {
            if (left <= 0 || p == null) return;
            left -= Time.fixedDeltaTime;
            if (!ZenUtil.IsActive(p)) { left = 0; return; }
            // Landing ends an upright launch only after 0.08 s have passed, so the player being
            // grounded at takeoff does not cancel it at once.
            if (self && time - left > 0.08f && p.data.isGrounded) { left = 0; return; }
            // keep the speed along dir above a floor that eases down over the launch
            float f = Mathf.Clamp01(left / Mathf.Max(0.01f, time));
            Vector2 v = ZenUtil.GetVelocity(p);
            float along = Vector2.Dot(v, dir);
            float floor = speed * Mathf.Lerp(0.6f, 1f, f);
            if (along < floor)
                ZenUtil.SetVelocity(p, v + dir * (floor - along));
        }
    }

    // --- Wolverine: adamantium ---
    public class Wolverine : BlockAbility
    {
        /// <summary>
        /// Search radius for the target that sets the lunge direction.
        /// </summary>
        public const float Range = 5f;
        public const float LungeSpeed = 18f;
        public const float LungeTime = 0.13f;
        /// <summary>
        /// Fraction of ZenUtil.BulletDamage dealt by each slash.
        /// </summary>
        public const float SlashFrac = 0.25f;
        public const float BleedFrac = 0.15f;
        public const float BleedTime = 2f;

        /// <summary>
        /// Seconds between slashes; it also sets the period of the claw jab animation.
        /// </summary>
        public const float Gap = 0.09f;
        public const float Reach = 2.3f;
        public const int Slashes = 3;
        /// <summary>
        /// Multiplier that WolverineKnockbackPatch applies to force taken.
        /// </summary>
        public const float KnockTaken = 0.15f;
        public const float LaunchTaken = 0.35f;

        internal static readonly Color Steel = new Color(0.82f, 0.86f, 0.92f, 1f);
        internal static readonly Color Spark = new Color(1f, 0.82f, 0.45f, 1f);

        /// <summary>
        /// No cooldown and no pip, so every block triggers a combo.
        /// </summary>
        protected override float BaseCooldown => 0;
        protected override bool ShowPip => false;

        protected override bool OnBlockOwner()
        {
            Vector2 o = player.transform.position;
            Player t = ZenUtil.Targets(player, o, Range, true).FirstOrDefault();
            // Aims at the first player returned by ZenUtil.Targets, or along the aim direction
            // when there is none.
            Vector2 dir = t != null ? ((Vector2)t.transform.position - o).normalized : ZenUtil.AimDirection(player);
            // Falls back to right when the direction is near zero, so ClawCombo always gets a
            // usable direction.
            if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
            // Only the direction is sent; each client positions its combo from the owner's current
            // transform.
            NetworkingManager.RPC(typeof(Wolverine), nameof(RPCA_Snikt), player.playerID, dir.x, dir.y);
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Snikt(int id, float dx, float dy)
        {
            Player owner = ZenUtil.GetPlayer(id);
            // Dropped on clients where the owner is missing or inactive.
            if (owner == null || !ZenUtil.IsActive(owner)) return;
            var go = new GameObject("Zen_ClawCombo");
            go.transform.SetParent(ZenSprites.Root, false);
            go.AddComponent<ClawCombo>().Init(owner, new Vector2(dx, dy));
        }

        [UnboundRPC]
        internal static void RPCA_ClawHit(int ownerId, int victimId, bool first)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player v = ZenUtil.GetPlayer(victimId);
            if (owner == null || v == null) return;
            Vector2 at = v.transform.position;
            ZenFx.Puff(at, new Color(0.6f, 0.03f, 0.05f, 1f), 7, 4.5f, Gap, 0.45f);
            ZenFx.Puff(at, Spark, 5, 7f, 0.05f, SlashFrac);
            ZenAudio.Play("Sfx_Whip.wav", 0.05f, Random.Range(0.8f, 1f));
            if (first)
            {
                // Bleed totals BulletDamage × 0.15 over 2 s; e.g. 50 damage gives 7.5.
                ZenUtil.Poison(owner, v, ZenUtil.BulletDamage(owner) * BleedFrac, BleedTime,
                    new Color(0.55f, 0.02f, 0.04f, 1f));
                SpellAura.Give(v, SpellAura.Style.Blood, BleedTime,
                    new Color(0.55f, 0.02f, 0.04f, 1f));
            }
        }

        internal static bool Has(Player p)
        {
            // Searches child objects too, so the ability anywhere under the player counts; a null
            // player gives false.
            return p != null && p.GetComponentInChildren<Wolverine>() != null;
        }
    }

    /// <summary>Three claw-swipes after a short lunge.</summary>
    public class ClawCombo : MonoBehaviour
    {
        private Player p;
        private Vector2 dir;
        /// <summary>
        /// Seconds since the combo began; it drives the lunge window, claw animation, slash timing
        /// and self-destruction.
        /// </summary>
        private float t;
        /// <summary>
        /// Number of slashes already performed, from 0 to Wolverine.Slashes.
        /// </summary>
        private int done;
        private bool lunged;
        private SpriteRenderer claws;

        /// <summary>
        /// Must run right after AddComponent, since Update reads p and claws; the reset
        /// subscription is removed in OnDestroy.
        /// </summary>
        public void Init(Player owner, Vector2 d)
        {
            p = owner;
            dir = d.normalized;
            claws = ZenSprites.MakeSprite("Zen_Claws", ZenSprites.Load("Spr_WolvClaws.png", 1.5f),
                p.transform.position, Color.white, 17);
            ZenCleanup.OnReset += Kill;
            Vector2 h = Hand();
            ZenFx.Burst(h, new Color(1f, 1f, 1f, 0.8f), 0.2f, 1.8f, 0.15f);
            ZenFx.Puff(h, Wolverine.Steel, 6, 5f, 0.05f, 0.2f);
            ZenAudio.Play("Sfx_Clank.wav", 0.05f, 1.9f);
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            if (claws != null) Destroy(claws.gameObject);
        }

        private Vector2 Hand()
        {
            // The hand point lies 0.9 units along dir, scaled by the player's x scale but never
            // below 0.7; e.g. scale 1.2 gives 1.08.
            return (Vector2)p.transform.position
                   + dir * 0.9f * Mathf.Max(0.7f, p.transform.localScale.x);
        }

        private void FixedUpdate()
        {
            // Runs on the owner's client only, for the first 0.13 s, keeping the velocity
            // component along dir at or above LungeSpeed.
            if (p == null || !ZenUtil.IsMine(p) || t > Wolverine.LungeTime) return;
            Vector2 v = ZenUtil.GetVelocity(p);
            float along = Vector2.Dot(v, dir);
            if (along < Wolverine.LungeSpeed)
                ZenUtil.SetVelocity(p, v + dir * (Wolverine.LungeSpeed - along));
        }

        /// <summary>
        /// Victim IDs already bled by this combo.
        /// </summary>
        private readonly HashSet<int> bled = new HashSet<int>();

        private void Update()
        {
            // The combo is removed if its owner vanishes or becomes inactive; OnDestroy then
            // removes the claw sprite.
            if (p == null || !ZenUtil.IsActive(p)) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            bool mine = ZenUtil.IsMine(p);

            if (mine && !lunged)
            {
                lunged = true;
                // The lunge starts once, on the owner's client, with a small upward kick of 3.
                ZenUtil.SetVelocity(p, dir * Wolverine.LungeSpeed + Vector2.up * 3f);
            }

            // claw rack flies out, jabs, retracts — once per combo
            float jab = Mathf.Abs(Mathf.Sin(t * Mathf.PI / Wolverine.Gap)) * 0.25f;
            // Fades in over the first 0.06 s and out between 0.45 and 0.55 s; e.g. t = 0.5 gives 1
            // × 0.5 = 0.5.
            float vis = Mathf.Clamp01(t / 0.06f) * Mathf.Clamp01((0.55f - t) / 0.1f);
            claws.transform.position = Hand() + dir * (0.45f + jab) * vis;
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            claws.transform.rotation = Quaternion.Euler(0, 0, ang);
            // The x scale carries the fade, and y flips when facing left so the sprite is not
            // drawn upside down.
            claws.transform.localScale = new Vector3(Mathf.Max(0.01f, vis), dir.x >= 0 ? 1f : -1f, 1f);
            if (Random.value < 0.3f)
                ZenFx.Puff(claws.transform.position, Color.white, 1, 1f, 0.04f, 0.15f);

            // Slash k fires at 0.05 + k × 0.09 s (0.05, 0.14, 0.23). The while loop lets a long
            // frame fire several overdue slashes.
            while (done < Wolverine.Slashes && t >= 0.05f + done * Wolverine.Gap)
            {
                Slash(done, mine);
                done++;
            }
            if (t > 0.6f) Destroy(gameObject);
        }

        /// <summary>
        /// Visuals and sound run on every client; only the owner's client (mine) finds and damages
        /// victims.
        /// </summary>
        private void Slash(int k, bool mine)
        {
            Vector2 at = (Vector2)p.transform.position + dir * 1.7f;
            float baseA = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90f;
            // Slashes 0 and 2 swing 55° one way and slash 1 the other, around the perpendicular to
            // dir, with ±10° jitter.
            float arc = k == 1 ? -55f : 55f;
            float ang = baseA + arc + Random.Range(-10f, 10f);
            Vector2 d = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
            Vector2 perp = new Vector2(-d.y, d.x);
            // three blade-scars fanned along the swipe
            for (int i = -1; i <= 1; i++)
            {
                Vector2 off = perp * i * 0.32f;
                PetLine.Flash(at - d * 1.5f + off, at + d * 1.5f + off,
                    new Color(1f, 1f, 1f, 0.95f), 0.13f, 0.16f);
                PetLine.Flash(at - d * 1.3f + off, at + d * 1.3f + off,
                    new Color(0.7f, 0.85f, 1f, 0.7f), 0.3f, 0.12f);
            }
            ZenFx.Puff(at + d * Random.Range(-1f, 1f), Wolverine.Spark, 6, 8f, 0.05f, 0.25f);
            ZenAudio.Play("Sfx_Whip.wav", 0.05f, Random.Range(1.3f, 1.6f));

            if (!mine) return;
            // The broad search uses Reach + 2, then each victim is checked exactly against Reach
            // plus half its hit radius; e.g. hit radius 1 gives 2.8.
            foreach (Player v in ZenUtil.Enemies(p, at, Wolverine.Reach + 2f, false))
            {
                if (Vector2.Distance(at, v.transform.position)
                    > Wolverine.Reach + ZenUtil.HitRadius(v) * 0.5f) continue;
                // A blocking victim only shows local sparks, with no damage and no RPC.
                if (v.data.block != null && v.data.block.IsBlocking())
                {
                    ZenFx.Puff(v.transform.position, Wolverine.Spark, 8, 6f, 0.05f, 0.2f);
                    continue;
                }
                ZenUtil.Damage(p, v, ZenUtil.BulletDamage(p) * Wolverine.SlashFrac, dir);
                // HashSet.Add returns true only the first time, which marks the hit that should
                // bleed.
                bool first = bled.Add(v.playerID);
                NetworkingManager.RPC(typeof(Wolverine), nameof(Wolverine.RPCA_ClawHit),
                    p.playerID, v.playerID, first);
            }
        }
    }

    // --- Wolverine takes reduced knockback ---
    [HarmonyPatch(typeof(HealthHandler), "TakeForce")]
    internal static class WolverineKnockbackPatch
    {
        /// <summary>
        /// Scales every TakeForce on a Wolverine holder to 15%. This includes the tumble impulse
        /// from ZenLaunch, whose speed has also been cut to 35%. If the check throws, the force
        /// passes through unchanged.
        /// </summary>
        private static void Prefix(HealthHandler __instance, ref Vector2 force)
        {
            try
            {
                if (Wolverine.Has(__instance.GetComponent<Player>()))
                    force *= Wolverine.KnockTaken;
            }
            catch (System.Exception) { }
        }
    }

    /// <summary>Choke them with awesome powers.</summary>
    public class ForceChoke : BlockAbility
    {
        public const float Range = 16f;
        public const float Duration = 1.5f;
        public const float DrainFrac = 0.14f;
        public const float Lift = 2.4f;
        public const float Toss = 32f;
        public const float CooldownSeconds = 5f;

        internal static readonly Color Dark = new Color(0.55f, 0.04f, 0.08f, 1f);
        internal static readonly Color Glow = new Color(1f, 0.2f, 0.25f, 1f);

        protected override float BaseCooldown => CooldownSeconds;
        protected override bool ShowPip => true;
        protected override Color PipColor => Glow;

        /// <summary>
        /// Returns false without sending anything when no target is found, and true once the choke
        /// is broadcast.
        /// </summary>
        protected override bool OnBlockOwner()
        {
            Player t = ZenUtil.Targets(player, player.transform.position, Range, true).FirstOrDefault();
            if (t == null) return false;
            // The blocked state is read on the owner's client and sent along, so all clients take
            // the same branch.
            bool blocked = t.data.block != null && t.data.block.IsBlocking();
            NetworkingManager.RPC(typeof(ForceChoke), nameof(RPCA_Choke),
                player.playerID, t.playerID, blocked);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Choke(int ownerId, int victimId, bool blocked)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player v = ZenUtil.GetPlayer(victimId);
            if (owner == null || v == null) return;
            if (blocked)
            {
                ZenFx.Burst(v.transform.position, new Color(Glow.r, Glow.g, Glow.b, 0.5f),
                    0.4f, 3f, 0.25f);
                PetLine.Flash(owner.transform.position, v.transform.position,
                    new Color(Dark.r, Dark.g, Dark.b, 0.6f), 0.1f, 0.2f);
                return;
            }
            var c = Curse.Give<Choked>(v, ForceChoke.Duration);
            if (c != null) c.Grip(owner);
            // The drain is 14% of the victim's max health over 1.5 s; e.g. 100 max health gives
            // 14.
            ZenUtil.Poison(owner, v, v.data.maxHealth * ForceChoke.DrainFrac,
                ForceChoke.Duration, ForceChoke.Dark);
            try
            {
                if (v.data.silenceHandler != null)
                    v.data.silenceHandler.RPCA_AddSilence(ForceChoke.Duration);
            }
            catch (System.Exception) { }
            ZenAudio.Play("Sfx_Hellgate.wav", 0.05f, 1.6f);
        }
    }

    /// <summary>Lifted and held in the air while the caster stands rooted,
    /// then tossed away when the grip runs out.</summary>
    public class Choked : Curse
    {
        private Player caster;
        private Vector2 start;
        private float holdY;
        private LineRenderer wave;
        private SpriteRenderer hand, ring;
        /// <summary>
        /// True while this curse has added the caster to ZenUtil.NoShoot, so Finish removes only a
        /// lock it placed.
        /// </summary>
        private bool lockedCaster;

        /// <summary>
        /// The first call (wave still null) fixes the hold height and builds the visuals. Later
        /// calls only move the NoShoot lock to the new caster and keep the original start and
        /// height.
        /// </summary>
        internal void Grip(Player o)
        {
            if (wave != null)
            {
                // recast: refresh the window, follow whoever's casting now
                if (caster != o && lockedCaster && caster != null)
                    ZenUtil.NoShoot.Remove(caster.playerID);
                caster = o;
                if (caster != null)
                {
                    ZenUtil.NoShoot.Add(caster.playerID);
                    lockedCaster = true;
                }
                return;
            }
            caster = o;
            start = p.transform.position;
            // rise as far as the ceiling allows
            float lift = ForceChoke.Lift;
            // The ray starts 1.1 above the victim and reaches lift + 1.5 = 3.9. A solid hit at
            // distance 2 gives lift 1.4; no hit keeps 2.4.
            var hit = Physics2D.Raycast((Vector2)start + Vector2.up * 1.1f, Vector2.up,
                lift + 1.5f, ZenUtil.GroundMask);
            if (hit.collider != null && !hit.collider.isTrigger)
                lift = Mathf.Max(0f, hit.distance - 0.6f);
            holdY = start.y + lift;
            if (caster != null)
            {
                ZenUtil.NoShoot.Add(caster.playerID);
                lockedCaster = true;
            }

            // dark red-black energy whirling between you
            wave = Line(transform,
                new Color(ForceChoke.Glow.r, ForceChoke.Glow.g, ForceChoke.Glow.b, 0.8f),
                new Color(ForceChoke.Dark.r, ForceChoke.Dark.g, ForceChoke.Dark.b, 0.5f),
                0.12f, 12);
            // Tick writes all 24 points every frame to draw the wave.
            wave.positionCount = 24;
            hand = ZenSprites.MakeSprite("Zen_ForceHand",
                ZenSprites.Load("Spr_ForceHand.png", 1.1f), p.transform.position,
                Color.white, 18);
            hand.transform.SetParent(transform, true);
            ring = ZenSprites.MakeSprite("Zen_ForceRing",
                ZenSprites.Load("Spr_ForceRing.png", 1.6f), p.transform.position, Color.white, 17);
            ring.transform.SetParent(transform, true);
            ZenFx.Burst(p.transform.position,
                new Color(ForceChoke.Glow.r, ForceChoke.Glow.g, ForceChoke.Glow.b, 0.5f),
                2.5f, 0.4f, 0.3f);
        }

        protected override void Finish()
        {
            // The lock is released before the toss, whatever the reason the curse ended.
            if (lockedCaster && caster != null)
                ZenUtil.NoShoot.Remove(caster.playerID);
            lockedCaster = false;
            // The toss happens only if at most 0.05 s remained, the victim is active and a caster
            // is set.
            if (p != null && left <= 0.05f && ZenUtil.IsActive(p) && caster != null)
            {
                float side = Mathf.Sign(p.transform.position.x - caster.transform.position.x);
                // When both share the same x, the victim is thrown to the right.
                if (side == 0) side = 1f;
                // Unblockable and tumbling; the direction (±1, 0.35) is normalized inside Launch.
                ZenLaunch.Launch(p, new Vector2(side, 0.35f), ForceChoke.Toss, 0.25f, false);
                ZenFx.Puff(p.transform.position, ForceChoke.Dark, 12, 6f, 0.12f, 0.5f);
            }
        }

        private void Hold()
        {
            // Only the victim's own client moves them. The rise follows a smooth step over 0.35 s
            // with a ±0.05 tremor in x. Velocity is zeroed on every call so gravity cannot build
            // up.
            if (!Mine || p == null) return;
            Vector3 pos = p.transform.position;
            float y = Mathf.Lerp(start.y, holdY,
                Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 0.35f)));
            // subtle strain tremor
            float tremor = Mathf.Sin(age * 55f) * 0.05f;
            p.transform.position = new Vector3(start.x + tremor, y, pos.z);
            ZenUtil.SetVelocity(p, Vector2.zero);
        }

        protected override void FixedTick()
        {
            Hold();
            // caster can't walk or jump while they hang raised
            if (caster != null && ZenUtil.IsMine(caster))
            {
                Vector2 v = ZenUtil.GetVelocity(caster);
                // Horizontal velocity is zeroed and upward velocity removed, so the caster can
                // still fall but cannot walk or jump; only the caster's client enforces this.
                ZenUtil.SetVelocity(caster, new Vector2(0f, Mathf.Min(v.y, 0f)));
            }
        }

        protected override void Tick()
        {
            // A missing or inactive caster ends the curse by zeroing the remaining time.
            if (caster == null || !ZenUtil.IsActive(caster)) { left = 0f; return; }
            Hold();
            // a starts 0.9 units from the caster toward the victim.
            Vector2 a = (Vector2)caster.transform.position
                        + ((Vector2)(p.transform.position - caster.transform.position)).normalized * 0.9f;
            // hand floats just above their head, pointed straight at them
            Vector2 b = (Vector2)p.transform.position
                        + Vector2.up * 0.35f * Mathf.Max(0.7f, p.transform.localScale.x);
            Vector2 d = b - a;
            Vector2 perp = new Vector2(-d.y, d.x).normalized;
            for (int i = 0; i < wave.positionCount; i++)
            {
                float f = i / (float)(wave.positionCount - 1);
                float amp = Mathf.Sin(f * Mathf.PI) * 0.35f;   // pinned at both ends
                // The wave travels along the line as age grows, and its sine envelope keeps both
                // ends fixed at a and b.
                wave.SetPosition(i, a + d * f + perp * (Mathf.Sin(f * 14f - age * 22f) * amp));
            }
            // Fades in over the first 0.15 s and out over the last 0.2 s; e.g. 0.1 s left after 1
            // s gives 0.5.
            float aa = Mathf.Clamp01(left / 0.2f) * Mathf.Clamp01(age / 0.15f);
            wave.startColor = new Color(ForceChoke.Glow.r, ForceChoke.Glow.g, ForceChoke.Glow.b, 0.8f * aa);
            wave.endColor = new Color(ForceChoke.Dark.r, ForceChoke.Dark.g, ForceChoke.Dark.b, 0.6f * aa);

            hand.transform.position = b + Vector2.up * 0.25f;
            hand.transform.localScale = Vector3.one * (1f - 0.08f * Mathf.Abs(Mathf.Sin(age * 12f)));
            hand.color = new Color(1f, 1f, 1f, 0.9f * aa);

            ring.transform.position = b;
            ring.transform.Rotate(0f, 0f, -300f * Time.deltaTime);
            // The ring shrinks from 1.4 to 0.75 over the first 0.5 s while pulsing by ±5%.
            ring.transform.localScale = Vector3.one * Mathf.Lerp(1.4f, 0.75f, Mathf.Clamp01(age / 0.5f))
                                        * (1f + Mathf.Sin(age * 20f) * 0.05f);   // breathes
            ring.color = new Color(1f, 1f, 1f, 0.85f * aa);

            if (Random.value < 0.4f)
            {
                Vector2 from = b + Random.insideUnitCircle * 0.5f;
                Vector2 to = from + Random.insideUnitCircle * 0.6f;
                PetLine.Flash(from, to, new Color(1f, 0.35f, 0.4f, 0.9f), 0.04f, 0.07f);
            }
            if (Random.value < 0.5f)
                ZenFx.Puff(a, ForceChoke.Dark, 1, 1.2f, 0.12f, 0.4f);
            if (Random.value < 0.3f)
                ZenFx.Puff((Vector2)p.transform.position + Random.insideUnitCircle * 0.6f,
                    new Color(0.15f, 0.02f, 0.04f, 0.8f), 1, 0.8f, 0.14f, 0.5f);
        }
    }
}
