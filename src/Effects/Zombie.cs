/*
 * When a holder dies with at least one teammate, the victim's own client marks its Zombie as used
 * and broadcasts RPCA_Grave. That RPC spawns a ZombieGrave under the sprite root on every client.
 * SendRise broadcasts RPCA_Rise, which revives the body at the given point with health scaled by
 * stacks. The used flag clears whenever ZenCleanup.OnReset fires.
 */
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using System.Linq;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Dying with teammates around leaves a grave where the holder fell, once per
    /// life until the next reset. Rising revives the body at the given spot with
    /// 25% of maximum health per stack (at most full health).
    /// </summary>
    public class Zombie : StackingEffect
    {
        public const float RiseDelay = 3f;
        public const float ReviveHealthFraction = 0.25f;

        internal static readonly Color Rot = new Color(0.45f, 0.85f, 0.3f, 1f);
        internal bool used;

        /// <summary>
        /// Subscribing in Awake and unsubscribing in OnDestroy ties the reset handler to this
        /// component's lifetime.
        /// </summary>
        private void Awake() => ZenCleanup.OnReset += ResetUse;
        private void OnDestroy() => ZenCleanup.OnReset -= ResetUse;
        private void ResetUse() => used = false;

        public static void Register()
        {
            DeathWatch.OnDied += OnDied;
        }

        private static void OnDied(Player victim, Vector2 where, Player killer)
        {
            // Only the victim's owning client acts, so each death sends at most one grave RPC.
            if (!ZenUtil.IsMine(victim)) return;
            // Passing true also finds a Zombie on an inactive child.
            Zombie z = victim.GetComponentsInChildren<Zombie>(true).FirstOrDefault();
            if (z == null || z.used) return;
            if (!ZenUtil.Teammates(victim).Any()) return; // with no one around there is no one to bring you back
            z.used = true;
            NetworkingManager.RPC(typeof(Zombie), nameof(RPCA_Grave), victim.playerID, where.x, where.y);
        }

        [UnboundRPC]
        private static void RPCA_Grave(int victimId, float x, float y)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            // The grave receives both the point of death and the point GroundBelow finds under it.
            Vector2 spot = ZenUtil.GroundBelow(new Vector2(x, y), 8f);
            GameObject pivot = new GameObject("Zen_ZombieGrave");
            pivot.transform.SetParent(ZenSprites.Root, false);
            pivot.AddComponent<ZombieGrave>().Init(victim, new Vector2(x, y), spot);
        }

        [UnboundRPC]
        private static void RPCA_Rise(int victimId, float x, float y)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            // The dead check turns a repeated or late rise into a no-op for a living player.
            if (victim == null || !victim.data.dead) return;
            victim.data.healthHandler.Revive(false); // body back to life
            ZenUtil.Teleport(victim, new Vector2(x, y));
            Zombie z = victim.GetComponentsInChildren<Zombie>(true).FirstOrDefault();
            int extraStacks = z != null ? z.Stacks : 1;
            // Example: 3 stacks give 0.75 of max health; 5 stacks give 1.25, capped at 1. Without
            // a component the factor is 0.25. The floor of 1 health keeps the revived body above
            // zero.
            float fraction = Mathf.Min(1f, ReviveHealthFraction * extraStacks);
            victim.data.health = Mathf.Max(1f, victim.data.maxHealth * fraction);
            ZenFx.Puff(new Vector2(x, y), new Color(0.4f, 0.3f, 0.2f), 18, 9f, 0.3f, 0.7f);
            ZenFx.Burst(new Vector2(x, y), new Color(Rot.r, Rot.g, Rot.b, 0.7f), 0.4f, 4f, 0.35f);
        }

        internal static void SendRise(Player victim, Vector2 at)
        {
            NetworkingManager.RPC(typeof(Zombie), nameof(RPCA_Rise), victim.playerID, at.x, at.y);
        }
    }
}
