/*
 * A bullet modifier that attaches a hit effect. When that effect strikes an active enemy, it swaps
 * the player's shoot and block inputs for 2 seconds. Only the shooter's client decides the hit and
 * sends the RPC; each client then sets the swap timer, shows the icon and plays a burst.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class WrongButtonRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            var ph = bullet.GetComponentInChildren<ProjectileHit>();
            if (ph == null) return;
            // Reuses an existing component on the bullet, and the Contains check keeps it from
            // being added to the hit list twice.
            WrongButtonHit h = bullet.GetComponent<WrongButtonHit>() ?? bullet.AddComponent<WrongButtonHit>();
            h.shooter = shooter;
            if (ph.effects != null && !ph.effects.Contains(h)) ph.effects.Add(h);
        }
    }

    public class WrongButtonHit : RayHitEffect
    {
        public Player shooter;
        internal static readonly Color Col = new Color(0.8f, 0.45f, 0.15f, 1f);
        public const float Duration = 2f;
        public const float Lockout = 3f;
        private int lastFrame = -1;
        private static readonly Dictionary<int, float> lastSwap = new Dictionary<int, float>(); // shooter-side anti-spam

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Runs at most once per frame per bullet, even if several hit callbacks fire in the
            // same frame.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;
            Player victim = hit.transform.GetComponentInParent<Player>();
            if (victim == null || victim.teamID == shooter.teamID || !ZenUtil.IsActive(victim)) return HasToReturn.canContinue;
            // A victim can be swapped again only 3 seconds after the last swap, counted across all
            // bullets on this client.
            if (lastSwap.TryGetValue(victim.playerID, out float prev) && Time.time - prev < Lockout) return HasToReturn.canContinue;
            lastSwap[victim.playerID] = Time.time;
            NetworkingManager.RPC(typeof(WrongButtonHit), nameof(RPCA_Swap), victim.playerID);
            // Always continues, so the bullet's normal hit handling is never cut short.
            return HasToReturn.canContinue;
        }

        [UnboundRPC]
        private static void RPCA_Swap(int victimId)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            // Overwrites any running swap, restarting the 2 second window.
            InputTricks.swapUntil[victimId] = Time.time + Duration;
            TrickIcon.Show(victim, Duration, Col, "swap", 0f);
            ZenFx.Burst(victim.transform.position, Col, 0.3f, 2f, 0.25f);
        }
    }
}
