using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Sonic: KEY rolls you along the ground in the chosen direction for a few seconds. Side walls bounce the roll back,
    // anyone you run into takes damage and knockback, and pressing KEY again stops the roll early.
    public class Sonic : KeyAbility
    {
        private float dir = 1f;
        // Anti-spam: opponents already bonked this roll, with when.
        private readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();
        private float lastBlockFx = -10f;
        private bool rolling;
        private float rollLeft;

        public const float MaxRoll = 3f;
        public const float RollSpeed = 51f;
        public const float HitDamage = 0.15f;
        public const float KnockSpeed = 230f;
        public const float KnockUp = 40f;
        public const float HitAgain = 0.6f;
        public const float BlockFxCooldown = 0.5f;

        protected override KeyCode Key => Plugin.SonicKey.Value;
        protected override float BaseCooldown => 5f;
        internal static readonly Color Blue = new Color(0.2f, 0.45f, 0.95f, 1f);
        protected override Color PipColor => Blue;
        /// <summary>
        /// While rolling the key must stay usable so a second press can stop the roll.
        /// </summary>
        protected override bool IgnoresCooldown() { return rolling; }

        protected override bool OnActivateOwner()
        {
            if (rolling) { StopRoll(); return true; }              // pressing KEY while rolling ends it
            float input = player.data.input != null ? player.data.input.direction.x : 0f;
            float aim = ZenUtil.AimDirection(player).x;            // mouse/pad aim, for pad players
            // Movement input above 0.3 wins, then aim above 0.1, otherwise the previous direction
            // is kept.
            dir = Mathf.Abs(input) > 0.3f ? Mathf.Sign(input) : (Mathf.Abs(aim) > 0.1f ? Mathf.Sign(aim) : dir);
            rolling = true;
            rollLeft = MaxRoll;
            lastHit.Clear();
            NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Roll), player.playerID, true, dir);
            // Returning false holds the cooldown back; it is set when the roll stops.
            return false;       // cooldown starts when the roll ENDS
        }

        private void StopRoll()
        {
            if (!rolling) { return; }
            rolling = false;
            if (player != null) { NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Roll), player.playerID, false, dir); }
        }

        // A roll cut short by a reset costs the full cooldown.
        protected override void ResetSpawns()
        {
            // Only the owning client sets the cooldown, since that client runs the roll.
            if (rolling && player != null && player.IsMine()) { cooldownLeft = Cooldown; }
            rolling = false;
            if (player != null) { SpinBall.End(player); }
        }

        protected override void Update()
        {
            base.Update();

            // Keeps at least one jump available while active.
            if (player != null && player.IsMine() && player.IsActive() && player.data.currentJumps < 1)
            {
                player.data.currentJumps = 1;
            }

            if (!rolling || player == null || !player.IsMine()) { return; }
            // Dying or being deactivated mid-roll goes through the reset, which charges the full
            // cooldown.
            if (!player.IsActive()) { ResetSpawns(); return; }

            rollLeft -= Time.deltaTime;
            if (rollLeft <= 0f) { StopRoll(); cooldownLeft = Cooldown; return; }   // ran out of time: full cooldown
            float input = player.data.input != null ? player.data.input.direction.x : 0f;
            if (Mathf.Abs(input) > 0.3f && Mathf.Sign(input) != dir)
            {
                dir = Mathf.Sign(input);                                            // still steerable mid-roll
                NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Roll), player.playerID, true, dir);
            }

            Vector2 pos = player.transform.position;
            float radius = player.HitRadius();
            // Ceiling above and floor below don't count: only SIDE contact flips the roll.
            foreach (RaycastHit2D hit in Physics2D.CircleCastAll(pos, radius * 0.7f, new Vector2(dir, 0f), HitAgain, ZenUtil.GroundMask))
            {
                // Players are skipped here; contact with them is handled as damage below.
                if (hit.collider == null || hit.collider.GetComponentInParent<Player>() != null) { continue; }
                // HitAgain (0.6) doubles as the cast distance and the side threshold: surfaces
                // whose normal is less than 0.6 horizontal are floors or slopes and are ignored.
                if (Mathf.Abs(hit.normal.x) < HitAgain) { continue; }
                dir = -dir;                                                         // wall: bounce back
                NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Roll), player.playerID, true, dir);
                break;
            }
            // Horizontal speed is forced to the roll speed; vertical speed is kept.
            Vector2 vel = Traverse.Create(player.data.playerVel).Field("velocity").GetValue<Vector2>();
            player.SetVelocity(new Vector2(dir * RollSpeed, vel.y));

            // A wide search radius first, then the exact edge-to-edge test, which allows a 0.2
            // gap.
            var enemies = player.Enemies(pos, radius + 1.6f).ToList();
            foreach (Player other in enemies)
            {
                if (Vector2.Distance(pos, other.transform.position) > radius + other.HitRadius() + 0.2f) { continue; }
                // The same opponent is hit at most once every 0.6 seconds.
                if (lastHit.TryGetValue(other.playerID, out float when) && Time.time - when < HitAgain) { continue; }
                lastHit[other.playerID] = Time.time;
                // Pushes mostly along the roll with some lift: (1, 0.45) normalizes to about
                // (0.91, 0.41).
                Vector2 bonk = new Vector2(dir, 0.45f).normalized;
                player.Damage(other, player.BulletDamage() * HitDamage, bonk);      // the hit counts as damage you DEALT (stat cards)
                NetworkingManager.RPC(typeof(Sonic), nameof(RPCA_Bonk), other.playerID, bonk.x, bonk.y);   // the victim's client applies the knockback
                if (Time.time - lastBlockFx >= 0.5f)
                {
                    lastBlockFx = Time.time;                                        // block effects only, throttled
                    player.data.block.CallDoBlock(true, true, BlockTrigger.BlockTriggerType.Default, Vector3.zero, true);
                }
            }
        }

        // ---------- RPCs ----------

        [UnboundRPC]
        private static void RPCA_Roll(int playerId, bool on, float dir)
        {
            // Every client runs this; the visual is shown or removed on each.
            Player player = ZenUtil.GetPlayer(playerId);
            if (player == null) { return; }
            if (on) { SpinBall.Begin(player, dir); }
            else { SpinBall.End(player); }
        }

        [UnboundRPC]
        private static void RPCA_Bonk(int victimId, float x, float y)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) { return; }
            Vector2 knock = new Vector2(x, y);
            ZenFx.Burst(victim.transform.position, new Color(0.55f, 0.75f, 1f, 0.9f), 0.4f, 2.4f, 0.25f);
            ZenFx.Puff(victim.transform.position, Color.white, 8, 7f, 0.2f, 0.4f);
            ZenAudio.Play("Sfx_SpinHit.wav", 0.35f, UnityEngine.Random.Range(0.9f, 1.1f));
            // Only the victim's own client moves them, since it owns that player's physics.
            if (victim.IsMine())
            {
                victim.AddVelocity(knock.normalized * KnockSpeed + Vector2.up * KnockUp);
            }
        }
    }
}
