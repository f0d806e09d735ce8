/*
 * Runs a charged dash attack whose timing lives only on the owner's client, with every visible
 * change sent as an RPC. OnActivateOwner records the anchor and broadcasts RPCA_Start, which
 * builds a FalconFx and adds the owner's id to ZenUtil.NoShoot. Update then pins the owner through
 * the wind-up, sends RPCA_Go, and dashes along a fixed direction. It sends RPCA_Hit on contact and
 * RPCA_End when the dash connects or times out. The fx field is the shared in-progress marker: it
 * is set by RPCA_Start and cleared by the end RPC or ResetSpawns.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Falcon Punch, on its own key. The owner is held in place while a fiery bird charges
    /// in front of him; after the wind-up he dashes along his aim and hits the first enemy
    /// he reaches, knocking it away.
    /// </summary>
    public class FalconPunch : KeyAbility
    {
        public const float CooldownSeconds = 10f;
        public const float WindUp = 1.2f;   // holding the pose before it goes
        public const float DashTime = 0.22f;
        /// <summary>
        /// With DashTime, the dash covers at most about 0.22 × 48 ≈ 10.6 units if nothing slows it.
        /// </summary>
        public const float DashSpeed = 48f;
        public const float Damage = 90f;
        public const float KnockSpeed = 260f;
        public const float KnockUp = 50f;

        /// <summary>Fire orange, shared by the pip and the effects.</summary>
        internal static readonly Color Fire = new Color(0.9f, 0.42f, 0.12f, 1f);

        /// <summary>
        /// Non-null while a punch is under way; OnActivateOwner refuses a new one until it is
        /// cleared.
        /// </summary>
        private FalconFx fx;
        private Vector2 anchor, dashDir;
        private float age;
        private bool dashing, hit;

        protected override KeyCode Key { get { return Plugin.FalconKey.Value; } }
        protected override float BaseCooldown { get { return CooldownSeconds; } }
        protected override Color PipColor { get { return Fire; } }

        protected override bool OnActivateOwner()
        {
            // can't charge a second one while the first is still flying
            if (fx != null) return false;

            // Captured once; every wind-up frame snaps the owner back to this point.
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
            // Only the owner's client runs the sequence. Because fx arrives through RPCA_Start,
            // the wind-up clock does not start here until that RPC has been handled locally.
            if (fx == null || player == null || !ZenUtil.IsMine(player)) return;

            age += Time.deltaTime;
            // toward the aim point; when that is too close to tell, the aim direction
            Vector2 aim = ZenUtil.AimPoint(player) - (Vector2)player.transform.position;
            // 0.25 squared magnitude means the aim point must be more than 0.5 units away to be
            // used.
            aim = aim.sqrMagnitude > 0.25f ? aim.normalized : ZenUtil.AimDirection(player);

            if (!dashing)
            {
                // held in place through the wind-up
                player.transform.position = new Vector3(anchor.x, anchor.y, player.transform.position.z);
                ZenUtil.SetVelocity(player, Vector2.zero);
                fx.aim = aim;

                // Age counts from zero, so the dash begins on the first frame at or after 1.2 s.
                if (age >= WindUp)
                {
                    dashing = true;
                    // The direction is frozen here; later aim changes do not steer the dash.
                    dashDir = aim;
                    NetworkingManager.RPC(typeof(FalconPunch), nameof(RPCA_Go), player.playerID, aim.x, aim.y);
                }
                return;
            }

            // dash until it connects or runs out
            if (age < WindUp + DashTime && !hit)
            {
                // Velocity is reapplied every frame of the dash window, which runs until age
                // reaches WindUp + DashTime = 1.42 s.
                ZenUtil.SetVelocity(player, dashDir * DashSpeed);

                foreach (var e in ZenUtil.Enemies(player, player.transform.position, 6f, false))
                {
                    // Contact means the distance is within the victim's radius plus 1.1 times the
                    // owner's. For example, radii of 1 and 1 give contact at 2.1 units or less;
                    // the 6-unit search only pre-filters.
                    if (Vector2.Distance(player.transform.position, e.transform.position)
                        > ZenUtil.HitRadius(e) + ZenUtil.HitRadius(player) * 1.1f) continue;

                    hit = true;
                    // A block cancels the damage but still counts as a hit, so the dash ends and
                    // the effects play in their blocked form.
                    bool blocked = e.data.block != null && e.data.block.IsBlocking();
                    if (!blocked) ZenUtil.Damage(player, e, Damage, dashDir);
                    NetworkingManager.RPC(typeof(FalconPunch), nameof(RPCA_Hit), player.playerID, e.playerID, dashDir.x, dashDir.y, blocked);

                    // bounce back off the victim
                    ZenUtil.SetVelocity(player, -dashDir * 8f);
                    // Only the first enemy in contact is struck.
                    break;
                }
                // After a hit, the dash condition fails on the next frame, so that frame sends
                // RPCA_End.
                return;
            }

            NetworkingManager.RPC(typeof(FalconPunch), nameof(RPCA_End), player.playerID);
            // Cleared locally at once so this branch does not send RPCA_End again.
            fx = null;
        }

        protected override void ResetSpawns()
        {
            // Destroys the effect immediately instead of fading it, and lifts the owner's NoShoot
            // entry.
            if (fx != null) Destroy(fx.gameObject);
            fx = null;
            if (player != null) ZenUtil.NoShoot.Remove(player.playerID);
        }

        // --- network ---

        private static FalconPunch On(Player p) { return p == null ? null : p.GetComponentInChildren<FalconPunch>(); }

        [UnboundRPC]
        private static void RPCA_Start(int id)
        {
            var owner = ZenUtil.GetPlayer(id);
            var self = On(owner);
            if (self == null) return;
            // A leftover effect from an earlier start is removed so only one exists per owner.
            if (self.fx != null) Destroy(self.fx.gameObject);

            var go = new GameObject("Zen_FalconFx");
            go.transform.SetParent(ZenSprites.Root, false);
            self.fx = go.AddComponent<FalconFx>();
            self.fx.Init(owner);

            // The owner's id stays in NoShoot until RPCA_End or ResetSpawns removes it.
            ZenUtil.NoShoot.Add(id);
            ZenAudio.Play("Sfx_FalconPunch.wav", 0.8f, 1f);
            ZenAudio.Play("Sfx_FalconCharge.wav", 0.2f, 1f); // quieter, under it
        }

        [UnboundRPC]
        private static void RPCA_Go(int id, float dx, float dy)
        {
            var self = On(ZenUtil.GetPlayer(id));
            if (self != null && self.fx != null) self.fx.Launch(new Vector2(dx, dy));
        }

        [UnboundRPC]
        private static void RPCA_Hit(int id, int victimId, float dx, float dy, bool blocked)
        {
            // Knockback on the victim is applied only on the victim's own client. With direction
            // (1,0) it adds (260, 50).
            var victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            Vector2 atV = victim.transform.position;

            ZenAudio.Play("Sfx_FalconHit.wav", 0.6f, blocked ? 1.25f : 1f);
            // The blocked flag shrinks the effects: burst sizes drop from 5.5 and 8 to 2.5 and
            // 3.5, and the shake drops from 4 to 1.5.
            ZenFx.Burst(atV, new Color(1f, 0.85f, 0.40f, 0.95f), 0.5f, blocked ? 2.5f : 5.5f, 0.30f);
            ZenFx.Burst(atV, new Color(Fire.r, Fire.g, Fire.b, 0.7f), 0.8f, blocked ? 3.5f : 8f, 0.45f);
            ZenFx.Puff(atV, new Color(0.95f, 0.5f, 0.15f, 0.9f), 18, 12f, 0.18f, 0.5f);
            EffectKit.Shake(new Vector2(dx, dy) * (blocked ? 1.5f : 4f));

            // Knock the victim, not us.
            if (!blocked && ZenUtil.IsMine(victim))
                ZenUtil.AddVelocity(victim, new Vector2(dx, dy) * KnockSpeed + Vector2.up * KnockUp);

            var self = On(ZenUtil.GetPlayer(id));
            // Cuts the bird's flight short on every client.
            if (self != null && self.fx != null) self.fx.Impact();
        }

        [UnboundRPC]
        private static void RPCA_End(int id)
        {
            var self = On(ZenUtil.GetPlayer(id));
            if (self == null) return;
            if (self.fx != null) self.fx.Finish(); // fade out, don't vanish
            self.fx = null;
            ZenUtil.NoShoot.Remove(id);
        }
    }

    /// <summary>
    /// The bird itself: a glow and a fire-bird sprite that charge up in front of the owner
    /// and then fly out ahead of his dash.
    /// </summary>
    public class FalconFx : MonoBehaviour
    {
        private Player owner;
        private SpriteRenderer bird, glow;
        private float age;
        private bool flying, ending;

        /// <summary>Direction it's pointing: aim side while charging, travel side while flying.</summary>
        internal Vector2 aim = Vector2.right;
        private float flyAge;

        public void Init(Player o)
        {
            owner = o;

            glow = ZenSprites.MakeSprite("Zen_FalconGlow", ZenSprites.Circle, o.transform.position,
                new Color(FalconPunch.Fire.r, FalconPunch.Fire.g, FalconPunch.Fire.b, 0.35f), 13);
            glow.transform.SetParent(transform, true);

            bird = ZenSprites.MakeSprite("Zen_FalconBird", ZenSprites.Load("Spr_FireBird.png", 2.6f),
                o.transform.position, new Color(1f, 1f, 1f, 0f), 14);
            bird.transform.SetParent(transform, true);

            ZenCleanup.OnReset += Kill; // nothing should outlive the round
        }

        /// <summary>
        /// Unsubscribes so a reset does not call Kill on a destroyed effect.
        /// </summary>
        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }
        /// <summary>
        /// Unity's overloaded null check skips an object that is already destroyed.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        internal void Launch(Vector2 d)
        {
            flying = true;
            aim = d;
            flyAge = 0f;

            ZenFx.Burst(owner.transform.position, new Color(1f, 0.70f, 0.30f, 0.7f), 0.4f, 3f, 0.25f);
        }

        /// <summary>
        /// A flyAge of 99 drives the fade formula in Update far below zero, and the clamp holds it
        /// at 0. The bird and glow disappear at once.
        /// </summary>
        internal void Impact() { flyAge = 99f; } // any connection ends the flight

        internal void Finish()
        {
            ending = true;
            Destroy(gameObject, 0.25f);
        }

        private void Update()
        {
            // If the owner is gone or no longer active, the effect removes itself.
            if (owner == null || !ZenUtil.IsActive(owner)) { Destroy(gameObject); return; }

            float dt = Time.deltaTime;
            age += dt;

            Vector2 p = owner.transform.position;
            // The owner's scale sets the size, but never below 0.7.
            float ts = Mathf.Max(0.7f, Mathf.Abs(owner.transform.localScale.x));
            float deg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            // When aiming left, the Y scale is mirrored so the rotated sprite is not drawn upside
            // down.
            bool flip = aim.x < 0f;

            if (!flying)
            {
                // it grows and brightens over the wind-up
                float k = Mathf.Clamp01(age / FalconPunch.WindUp);
                // The charge point sits half a scale-unit behind the owner, opposite the aim.
                Vector2 at = p - aim * 0.5f * ts;
                bird.transform.position = at + aim * 0.30f;
                bird.transform.rotation = Quaternion.Euler(0f, 0f, deg);
                // The bird grows from 0.3 to 1.0 times ts over the wind-up; halfway, with k = 0.5,
                // it is 0.65.
                bird.transform.localScale = new Vector3(1f, flip ? -1f : 1f, 1f) * (0.30f + 0.70f * k) * ts;
                bird.color = new Color(1f, 1f, 1f, 0.30f + 0.60f * k);

                glow.transform.position = at;
                // The glow grows from 0.5 to 2.7 times ts and pulses by ±8%.
                glow.transform.localScale = Vector3.one * (0.5f + 2.2f * k) * ts * (1f + Mathf.Sin(age * 40f) * 0.08f);

                if (Random.value < 0.6f)
                    ZenFx.Puff(at + (Vector2)Random.insideUnitCircle * 0.8f * ts,
                        new Color(0.95f, 0.45f + Random.value * 0.30f, 0.10f, 0.85f), 1, 3f, 0.10f, 0.35f);

                // only the owner's own view shakes while charging
                if (ZenUtil.IsMine(owner)) EffectKit.Shake(Random.insideUnitCircle * 0.2f * k);
                return;
            }

            flyAge += dt;
            // out ahead of the dash, fading out once the flight is over
            float fade = ending ? 0f : Mathf.Clamp01((1f - (flyAge - 0.25f) / 0.20f));
            // The bird leads the owner by 0.9 ts and moves a further 1.2 units out over the first
            // 0.2 s.
            bird.transform.position = p + aim * (0.9f * ts + Mathf.Min(flyAge, 0.2f) * 6f);
            bird.transform.rotation = Quaternion.Euler(0f, 0f, deg);
            bird.transform.localScale = new Vector3(1f, flip ? -1f : 1f, 1f) * 1.15f * ts;
            bird.color = new Color(1f, 1f, 1f, 0.95f * fade);

            glow.transform.position = p;
            glow.transform.localScale = Vector3.one * 2.4f * ts * fade;

            // On about 90% of frames, puffs trail behind the owner.
            if (Random.value < 0.9f)
                ZenFx.Puff(p - aim * 0.4f * ts, new Color(0.95f, 0.5f, 0.15f, 0.8f), 2, 4f, 0.12f, 0.30f);
        }

    }
}
