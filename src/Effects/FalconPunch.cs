/*
 * A key-triggered, charged dash punch whose timing runs on the owner's client. Activation stores
 * an anchor and sends RPCA_Start, which builds a FalconFx on every client and adds the player to
 * ZenUtil.NoShoot. Update holds the player near the anchor for WindUp seconds, sends RPCA_Go, then
 * dashes for DashTime. On contact it damages an enemy that isn't blocking and sends RPCA_Hit, then
 * finishes with RPCA_End. The fx field doubles as the in-progress flag; LateUpdate and FalconFx's
 * own timers clear leftovers.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class FalconPunch : KeyAbility
    {
        internal static readonly Color Fire = new Color(0.9f, 0.42f, 0.12f, 1f);

        public const float CooldownSeconds = 10f;
        public const float WindUp = 1.2f;
        public const float DashTime = 0.22f;
        public const float DashSpeed = 48f;
        public const float Damage = 90f;
        public const float KnockSpeed = 260f;
        public const float KnockUp = 50f;
        public const float SfxVolume = 0.2f;

        /// <summary>
        /// Non-null while a punch is under way. OnActivateOwner turns down another start until it
        /// is cleared.
        /// </summary>
        private FalconFx fx;
        /// <summary>
        /// Position at activation; during the wind-up the player is pulled back toward it.
        /// </summary>
        private Vector2 anchor;
        private Vector2 dashDir;
        private float age;
        private bool dashing;
        private bool hit;

        protected override KeyCode Key { get { return Plugin.FalconKey.Value; } }
        protected override float BaseCooldown { get { return CooldownSeconds; } }
        protected override Color PipColor { get { return Fire; } }

        protected override bool OnActivateOwner()
        {
            if (fx != null) return false;
            anchor = player.transform.position;
            age = 0f;
            dashing = false;
            hit = false;
            NetworkingManager.RPC(typeof(FalconPunch), nameof(RPCA_Start), player.playerID);
            return true;
        }

        protected override void Update()
        {
            base.Update();
            // Only the owner's client drives the phases; other clients only show what the RPCs
            // send.
            if (fx == null || player == null || !ZenUtil.IsMine(player)) return;

            age += Time.deltaTime;
            Vector2 mouse = ZenUtil.AimPoint(player) - (Vector2)player.transform.position;
            // A cursor within 0.5 units of the player (0.25 squared) gives no usable direction, so
            // the player's aim direction is used instead.
            Vector2 dir = mouse.sqrMagnitude > 0.25f ? mouse.normalized : ZenUtil.AimDirection(player);

            if (!dashing)
            {
                // Velocity is the offset to the anchor times CooldownSeconds (10), capped at 20.
                // One unit away gives 10; three units gives 30, which is capped to 20. This holds
                // the player near the spot while charging.
                ZenUtil.SetVelocity(player, Vector2.ClampMagnitude((anchor - (Vector2)player.transform.position) * CooldownSeconds, 20f));
                // Only this client updates the fx aim during the charge. Other clients keep their
                // aim until RPCA_Go passes the locked direction to Launch.
                fx.aim = dir;
                if (age >= WindUp)
                {
                    dashing = true;
                    // The direction is frozen here, so later mouse movement no longer steers the
                    // dash.
                    dashDir = dir;
                    NetworkingManager.RPC(typeof(FalconPunch), nameof(RPCA_Go), player.playerID, dir.x, dir.y);
                }
                return;
            }

            // The dash runs from age 1.2 s to 1.42 s, or until the first hit. After a hit, the
            // next frame falls through to the end message.
            if (age < WindUp + DashTime && !hit)
            {
                ZenUtil.SetVelocity(player, dashDir * DashSpeed);
                // Enemies within 6 units are gathered and then tested for contact. With both hit
                // radii at 1, the limit is 1 + 1 × 1.1 = 2.1.
                foreach (Player enemy in ZenUtil.Enemies(player, player.transform.position, 6f, false))
                {
                    if (Vector2.Distance(player.transform.position, enemy.transform.position)
                        > ZenUtil.HitRadius(enemy) + ZenUtil.HitRadius(player) * 1.1f) continue;
                    hit = true;
                    // A blocking enemy takes no damage, but the hit is still sent with its blocked
                    // flag and still ends the dash.
                    bool blocked = enemy.data.block != null && enemy.data.block.IsBlocking();
                    if (!blocked) ZenUtil.Damage(player, enemy, Damage, dashDir);
                    NetworkingManager.RPC(typeof(FalconPunch), nameof(RPCA_Hit), player.playerID, enemy.playerID,
                        dashDir.x, dashDir.y, blocked);
                    // The attacker rebounds at 8 units per second, opposite to the dash.
                    ZenUtil.SetVelocity(player, -dashDir * 8f);
                    break;
                }
                return;
            }

            // Reached once the dash time runs out or a hit has landed. fx is cleared locally here,
            // and RPCA_End finishes the effect on every client.
            NetworkingManager.RPC(typeof(FalconPunch), nameof(RPCA_End), player.playerID);
            fx = null;
        }

        private void LateUpdate()
        {
            if (fx == null || player == null) return;
            // Fallback after 2.92 s of fx age: it finishes the effect and lifts the shooting ban
            // wherever no end message has cleared fx.
            if (fx.Age > 2f + DashTime + 0.7f)
            {
                fx.Finish();
                fx = null;
                ZenUtil.NoShoot.Remove(player.playerID);
            }
        }

        protected override void ResetSpawns()
        {
            // Destroys the effect at once rather than fading it, and lifts the shooting ban.
            if (fx != null) Object.Destroy(fx.gameObject);
            fx = null;
            if (player != null) ZenUtil.NoShoot.Remove(player.playerID);
        }

        /// <summary>
        /// Finds the ability anywhere under the player's object; a null player gives null.
        /// </summary>
        private static FalconPunch On(Player p) { return p == null ? null : p.gameObject.GetComponentInChildren<FalconPunch>(); }

        [UnboundRPC]
        private static void RPCA_Start(int id)
        {
            Player p = ZenUtil.GetPlayer(id);
            FalconPunch fp = On(p);
            if (fp == null) return;
            // An effect left from an earlier start is destroyed first, so a player never has two.
            if (fp.fx != null) Object.Destroy(fp.fx.gameObject);
            GameObject go = new GameObject("Zen_FalconFx");
            go.transform.SetParent(ZenSprites.Root, false);
            fp.fx = go.AddComponent<FalconFx>();
            fp.fx.Init(p);
            // The id stays in NoShoot until RPCA_End, the LateUpdate timeout or ResetSpawns
            // removes it.
            ZenUtil.NoShoot.Add(id);
            ZenAudio.Play("Sfx_FalconPunch.wav", 0.16f);
            ZenAudio.Play("Sfx_FalconCharge.wav", 0.04f);
        }

        [UnboundRPC]
        private static void RPCA_Go(int id, float dx, float dy)
        {
            FalconPunch fp = On(ZenUtil.GetPlayer(id));
            if (fp != null && fp.fx != null) fp.fx.Launch(new Vector2(dx, dy));
        }

        [UnboundRPC]
        private static void RPCA_Hit(int id, int victimId, float dx, float dy, bool blocked)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            Vector2 at = victim.transform.position;

            // Blocked hits pass 1.25 as the third audio argument and get smaller bursts and a
            // weaker shake (1.5 against 4).
            ZenAudio.Play("Sfx_FalconHit.wav", 0.12f, blocked ? 1.25f : 1f);
            ZenFx.Burst(at, new Color(1f, 0.85f, 0.4f, 0.95f), 0.5f, blocked ? 2.5f : 5.5f, 0.3f);
            ZenFx.Burst(at, new Color(Fire.r, Fire.g, Fire.b, 0.7f), 0.8f, blocked ? 3.5f : 8f, 0.45f);
            ZenFx.Puff(at, new Color(0.95f, 0.5f, 0.15f, 0.9f), 18, 12f, 0.18f, 0.5f);
            EffectKit.Shake(new Vector2(dx, dy) * (blocked ? 1.5f : 4f));

            // Knockback is applied only on the victim's own client: the dash direction × 260, plus
            // 50 upward.
            if (!blocked && ZenUtil.IsMine(victim))
                ZenUtil.Knock(victim, new Vector2(dx, dy) * KnockSpeed + Vector2.up * KnockUp);

            FalconPunch attacker = On(ZenUtil.GetPlayer(id));
            // The attacker's fireball fades at once on each client.
            if (attacker != null && attacker.fx != null) attacker.fx.Impact();
        }

        [UnboundRPC]
        private static void RPCA_End(int id)
        {
            FalconPunch fp = On(ZenUtil.GetPlayer(id));
            if (fp == null) return;
            // Finish delays destruction by 0.25 s, while fx is dropped now so a new punch can
            // start.
            if (fp.fx != null) fp.fx.Finish();
            fp.fx = null;
            ZenUtil.NoShoot.Remove(id);
        }
    }

    /// <summary>A fireball follows its owner while it charges, then flies off in the stored
    /// direction.  Positions are recomputed every frame from the owner's transform.</summary>
    public class FalconFx : MonoBehaviour
    {
        private Player owner;
        private SpriteRenderer bird;
        private SpriteRenderer glow;
        private float age;
        private float flyAge;
        private bool flying;
        private bool ending;

        /// <summary>
        /// Fireball direction. The owner's ability sets it on each charge frame, and Launch sets it
        /// on every client.
        /// </summary>
        internal Vector2 aim = Vector2.right;
        /// <summary>
        /// Read by FalconPunch.LateUpdate for its timeout.
        /// </summary>
        internal float Age { get { return age; } }

        public void Init(Player o)
        {
            owner = o;
            glow = ZenSprites.MakeSprite("Zen_FalconGlow", ZenSprites.Circle, o.transform.position,
                new Color(FalconPunch.Fire.r, FalconPunch.Fire.g, FalconPunch.Fire.b, 0.35f), 13);
            // Both sprites are children of this object, so destroying it removes them.
            glow.transform.SetParent(transform, true);
            bird = ZenSprites.MakeSprite("Zen_FalconBird", ZenSprites.Load("Spr_FireBird.png", 2.6f), o.transform.position,
                new Color(1f, 1f, 1f, 0f), 14);
            bird.transform.SetParent(transform, true);
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
        }

        private void Kill()
        {
            if (this != null) Object.Destroy(gameObject);
        }

        /// <summary>The fireball leaves the fist along <paramref name="d"/>.</summary>
        internal void Launch(Vector2 d)
        {
            flying = true;
            aim = d;
            flyAge = 0f;
            ZenFx.Burst(owner.transform.position, new Color(1f, 0.7f, 0.3f, 0.7f), 0.4f, 3f, 0.25f);
        }

        /// <summary>Contact was made — fade the fireball out at once.</summary>
        internal void Impact()
        {
            // A flight age of 99 is far past the 0.45 s fade window, so the fade drops to 0 on the
            // next frame.
            flyAge = 99f;
        }

        internal void Finish()
        {
            // Repeated calls schedule destruction only once. ending also forces the flight fade to
            // 0.
            if (ending) return;
            ending = true;
            Object.Destroy(gameObject, 0.25f);
        }

        private void Update()
        {
            // The effect removes itself once its owner is gone or inactive.
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                Object.Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            age += dt;
            // Hard limit of 3.92 s, later than LateUpdate's 2.92 s finish.
            if (age > 3f + FalconPunch.DashTime + 0.7f)
            {
                Object.Destroy(gameObject);
                return;
            }

            Vector2 at = owner.transform.position;
            // A flipped root would put the fireball behind its own owner; use the magnitude of the scale.
            float sc = Mathf.Max(0.7f, Mathf.Abs(owner.transform.localScale.x));
            float angle = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            // Aiming left mirrors the sprite vertically, so the bird rotated near 180 degrees is
            // drawn upright.
            bool flipY = aim.x < 0f;

            if (!flying)
            {
                // Charge progress runs from 0 to 1 over WindUp. At age 0.6 it is 0.5, giving a
                // bird scale of 0.65 × sc and an alpha of 0.6.
                float p = Mathf.Clamp01(age / FalconPunch.WindUp);
                // The fist sits half a scaled unit behind the owner, opposite the aim.
                Vector2 fist = at - aim * 0.5f * sc;
                bird.transform.position = (Vector3)(fist + aim * 0.3f);
                bird.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                bird.transform.localScale = new Vector3(1f, flipY ? -1f : 1f, 1f) * (0.3f + 0.7f * p) * sc;
                bird.color = new Color(1f, 1f, 1f, 0.3f + 0.6f * p);
                glow.transform.position = (Vector3)fist;
                // The glow grows from 0.5 to 2.7 × sc and pulses by ±8%.
                glow.transform.localScale = Vector3.one * (0.5f + 2.2f * p) * sc * (1f + Mathf.Sin(age * 40f) * 0.08f);
                if (Random.value < 0.6f)
                {
                    ZenFx.Puff(fist + Random.insideUnitCircle * 0.8f * sc,
                        new Color(0.95f, 0.45f + Random.value * 0.3f, 0.1f, 0.85f), 1, 3f, 0.1f, 0.35f);
                }
                // Camera shake grows with the charge, but only on the owner's client.
                if (ZenUtil.IsMine(owner)) EffectKit.Shake(Random.insideUnitCircle * 0.2f * p);
                return;
            }

            flyAge += dt;
            // Fade is 1 until 0.25 s of flight and reaches 0 by 0.45 s; at 0.35 s it is 0.5.
            float fade = ending ? 0f : Mathf.Clamp01(1f - (flyAge - 0.25f) / 0.2f);
            // The bird moves out at 6 units per second for 0.2 s, ending 0.9 × sc + 1.2 units
            // ahead of the owner, then rides along with them.
            bird.transform.position = (Vector3)(at + aim * (0.9f * sc + Mathf.Min(flyAge, 0.2f) * 6f));
            bird.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            bird.transform.localScale = new Vector3(1f, flipY ? -1f : 1f, 1f) * 1.15f * sc;
            bird.color = new Color(1f, 1f, 1f, 0.95f * fade);
            glow.transform.position = at;
            glow.transform.localScale = Vector3.one * 2.4f * sc * fade;
            if (Random.value < 0.9f)
                ZenFx.Puff(at - aim * 0.4f * sc, new Color(0.95f, 0.5f, 0.15f, 0.8f), 2, 4f, 0.12f, 0.3f);
        }
    }
}
