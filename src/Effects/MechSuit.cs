/*
 * Puts the owner into a timed armored mode with reduced damage taken, shooting blocked through
 * NoShoot, fire presses turned into melee punches, and a mid-air stomp. Entry is broadcast by RPC;
 * every client stores an expiry time in the static active dictionary, which InMech and the damage
 * prefix read, and builds the visual rig. Punch and stomp damage is applied only on the owner's
 * client in Update, while RPCs replay rig motion, effects and knockback everywhere. Once the
 * expiry passes, Update removes the rig and state through ResetSpawns.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>Mech: a short-lived armored frame. While inside: -50% damage taken,
    /// no shooting, and heavy melee punches; a jump press in mid-air with no jumps left
    /// slams down with a shockwave.</summary>
    public class MechSuit : KeyAbility
    {
        public const float Duration = 6f;
        public const float CooldownSeconds = 15f;
        public const float DamageTaken = 0.5f;
        public const float PunchEvery = 0.4f;
        public const float PunchRange = 3.2f;
        public const float PunchFrac = 0.9f;
        public const float PunchMin = 30f;
        public const float PunchLaunch = 55f;
        public const float StompRadius = 5f;
        public const float StompDamage = 35f;
        public const float StompLaunch = 48f;
        public const float StompSpeed = 48f;

        /// <summary>
        /// Maps playerID to the Time.time at which the suit ends. Expired entries stay until
        /// ResetSpawns removes them; InMech compares times instead of relying on removal.
        /// </summary>
        internal static readonly Dictionary<int, float> active = new();
        /// <summary>
        /// A fire press is added and consumed in the same Update. Because Remove runs before the
        /// cooldown test, a press during cooldown is discarded, not buffered.
        /// </summary>
        internal static readonly HashSet<int> punchQueued = new();
        internal static readonly Color Accent = new(1f, 0.6f, 0.2f);
        private MechRig rig;
        private float punchCd;
        private bool stomping;
        /// <summary>
        /// Allows one stomp per airborne stretch; cleared whenever the player is grounded.
        /// </summary>
        private bool airborneJumpUsed;
        /// <summary>
        /// Seconds since leaving the ground; the stomp needs more than 0.25 of them.
        /// </summary>
        private float airTime;

        internal static bool InMech(int id) => active.TryGetValue(id, out var t) && Time.time < t;

        protected override KeyCode Key => Plugin.MechKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Accent;

        protected override bool OnActivateOwner()
        {
            NetworkingManager.RPC(typeof(MechSuit), nameof(RPCA_Enter), player.playerID);
            return true;
        }

        /// <summary>
        /// Also called from Update on expiry, so it clears this player's mech state on every
        /// client.
        /// </summary>
        protected override void ResetSpawns()
        {
            if (player != null)
            {
                active.Remove(player.playerID);
                ZenUtil.NoShoot.Remove(player.playerID);
                punchQueued.Remove(player.playerID);
            }
            if (rig != null) Destroy(rig.gameObject);
            rig = null;
            stomping = false;
        }

        [UnboundRPC]
        private static void RPCA_Enter(int id)
        {
            var p = ZenUtil.GetPlayer(id);
            var self = p != null ? p.GetEffect<MechSuit>() : null;
            if (self == null) return;
            // Entering again while already in the mech pushes the expiry to now plus 6 s and
            // replaces the rig.
            active[id] = Time.time + Duration;
            ZenUtil.NoShoot.Add(id);
            if (self.rig != null) Destroy(self.rig.gameObject);
            self.rig = MechRig.Build(p);
            ZenFx.Burst(p.transform.position, new Color(Accent.r, Accent.g, Accent.b, 0.6f), 0.5f, 3.5f, 0.3f);
            ZenFx.Puff(p.transform.position, new Color(0.7f, 0.72f, 0.78f, 0.9f), 12, 6f, 0.2f, 0.5f);
            ZenAudio.Play("Sfx_Clank.wav", 0.25f, 0.8f);
        }

        protected override void Update()
        {
            base.Update();
            if (player == null) return;
            var id = player.playerID;

            // Armor state is derived, but the rig gets torn down when the suit expires
            var alive = InMech(id);
            // Runs on every client because active is set everywhere by RPCA_Enter, so each client
            // tears down its own rig.
            if (!alive && rig != null)
            {
                ZenFx.Puff(player.transform.position, new Color(0.7f, 0.72f, 0.78f, 0.9f), 12, 6f, 0.2f, 0.5f);
                ResetSpawns();
                return;
            }
            if (!alive || !player.IsMine())
            {
                punchQueued.Remove(id);
                return;
            }

            // Owner-side: melee and stomp detection
            punchCd -= Time.deltaTime;
            if (player.data.input != null && player.data.input.shootWasPressed) punchQueued.Add(id);
            // Punches fire at most once per 0.4 s.
            if (punchQueued.Remove(id) && punchCd <= 0f)
            {
                punchCd = PunchEvery;
                Punch();
            }

            var grounded = player.data.isGrounded;
            if (grounded)
            {
                airborneJumpUsed = false;
                airTime = 0f;
            }
            else airTime += Time.deltaTime;

            // A jump press while airborne with no jumps left starts the stomp.
            if (!grounded && airTime > 0.25f && !stomping && !airborneJumpUsed
                && player.data.input != null && player.data.input.jumpWasPressed && player.data.currentJumps <= 0)
            {
                airborneJumpUsed = true;
                stomping = true;
                // Starts the dive at once; the stomping branch below keeps it pinned downward each
                // frame.
                player.SetVelocity(Vector2.down * StompSpeed);
            }
            if (stomping)
            {
                // Horizontal speed is halved every frame during the dive, so drift decays fast.
                if (!grounded)
                {
                    // Drive straight down until landing.
                    player.SetVelocity(new Vector2(player.GetVelocity().x * 0.5f, -StompSpeed));
                }
                else
                {
                    // On landing, damage is dealt here on the owner's client, and the RPC adds
                    // effects and knockback on all clients.
                    stomping = false;
                    var at = (Vector2)player.transform.position;
                    foreach (var v in ZenUtil.Enemies(player, at, StompRadius, checkLos: true).ToList())
                        player.Damage(v, StompDamage, (Vector2)v.transform.position - at);
                    NetworkingManager.RPC(typeof(MechSuit), nameof(RPCA_Stomp), id);
                }
            }
        }

        /// <summary>
        /// Hits enemies within reach plus their hit radius in line of sight and inside a cone
        /// around the aim, since dot ≥ 0.35 is within about 69.5 degrees. Blocking enemies are
        /// skipped. Damage is max(30, bullet damage × 0.9): 55 bullet damage gives 49.5, while 20
        /// gives 30.
        /// </summary>
        private void Punch()
        {
            var at = (Vector2)player.transform.position;
            var faceDir = player.AimDirection();
            var hit = new List<int>();
            foreach (var v in ZenUtil.Enemies(player, at, PunchRange + 1f, checkLos: true))
            {
                var off = (Vector2)v.transform.position - at;
                if (off.magnitude > PunchRange + v.HitRadius()) continue;
                if (Vector2.Dot(off.normalized, faceDir) < 0.35f) continue;
                if (v.data.block != null && v.data.block.IsBlocking()) continue; // parryable
                player.Damage(v, Mathf.Max(PunchMin, player.BulletDamage() * PunchFrac), faceDir);
                hit.Add(v.playerID);
            }
            // Hit victims are sent as comma-separated IDs so every client can apply the same
            // knockback.
            NetworkingManager.RPC(typeof(MechSuit), nameof(RPCA_Punch), player.playerID, faceDir.x, faceDir.y,
                string.Join(",", hit));
        }

        [UnboundRPC]
        private static void RPCA_Punch(int id, float dx, float dy, string ids)
        {
            var p = ZenUtil.GetPlayer(id);
            var self = p != null ? p.GetEffect<MechSuit>() : null;
            var dir = new Vector2(dx, dy);
            if (self != null && self.rig != null) self.rig.Punch(dir);
            // A whiff still animates the rig and plays the clank.
            if (string.IsNullOrEmpty(ids)) return;
            foreach (var s in ids.Split(','))
            {
                if (!int.TryParse(s, out var v)) continue;
                var victim = ZenUtil.GetPlayer(v);
                if (victim == null) continue;
                ZenFx.Burst(victim.transform.position, new Color(1f, 0.85f, 0.5f, 0.8f), 0.3f, 2.2f, 0.18f);
                // The punch direction is tilted upward by 0.35 before launching.
                ZenLaunch.Launch(victim, dir + Vector2.up * 0.35f, PunchLaunch, 0.25f);
            }
            ZenAudio.Play("Sfx_Clank.wav", 0.2f, 0.6f);
        }

        /// <summary>
        /// Each client reselects enemies in range at its own view of positions and launches them
        /// away from the landing point.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Stomp(int id)
        {
            var p = ZenUtil.GetPlayer(id);
            if (p == null) return;
            var at = (Vector2)p.transform.position;
            ZenFx.Burst(ZenUtil.GroundBelow(at, 3f), new Color(Accent.r, Accent.g, Accent.b, 0.6f), 0.6f, StompRadius * 2f,
                0.35f);
            ZenFx.Puff(ZenUtil.GroundBelow(at, 3f), new Color(0.8f, 0.78f, 0.72f, 0.9f), 16, StompRadius * 2f, 0.25f, 0.6f);
            foreach (var v in ZenUtil.Enemies(p, at, StompRadius, checkLos: true).ToList())
            {
                var away = (Vector2)v.transform.position - at;
                // A victim standing exactly on the stomp point is pushed right so normalizing does
                // not give a zero vector.
                if (away.sqrMagnitude < 0.01f) away = Vector2.right;
                // Mostly upward with some outward push: an enemy 3 units to the right gets
                // direction (0.6, 1).
                ZenLaunch.Launch(v, away.normalized * 0.6f + Vector2.up, StompLaunch, 0.25f);
            }
            ZenAudio.Play("Sfx_Clank.wav", 0.3f, 0.45f);
        }
    }

    /// <summary>Armor: scales damage taken while the suit lasts.</summary>
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeDamage), typeof(Vector2), typeof(Vector2),
        typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool))]
    internal static class MechArmorPatch
    {
        /// <summary>
        /// Halves incoming damage for a player whose suit has not expired; returns early when no
        /// player has ever entered since the last reset.
        /// </summary>
        private static void Prefix(HealthHandler __instance, ref Vector2 damage)
        {
            if (MechSuit.active.Count == 0) return;
            var data = __instance.GetComponent<CharacterData>();
            if (data != null && data.player != null && MechSuit.InMech(data.player.playerID))
                damage *= MechSuit.DamageTaken;
        }
    }
}
