/*
 * DoHitEffect runs on the shooter's own client and filters the hit by team, activity, blocking and
 * a per-shooter cooldown. It then broadcasts RPCA_Slinky, which creates or restarts a SlinkyLegs
 * child under the victim on each peer. RPCA_Feet carries the owner's simulated foot position to
 * that victim's legs on the other peers.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    // Hit + shared state: one hit spawns the effect on every peer (RPC, rooted on the victim);
    // physics, drawing and teardown live on SlinkyLegs.
    public class SlinkyHit : RayHitEffect
    {
        /// <summary>
        /// Duration is the lifetime of the legs. Cooldown is added after it before the same shooter
        /// can trigger again.
        /// </summary>
        public const float Duration = 3f, Cooldown = 3f;

        public Player shooter;
        /// <summary>
        /// This is static and keyed by shooter, so all of one shooter's bullets share it. A hit at
        /// t=10 allows the next one at t=16.
        /// </summary>
        private static readonly Dictionary<int, float> readyAt = new Dictionary<int, float>();

        private int lastFrame = -1;
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // At most one hit per frame.
            if (lastFrame == Time.frameCount) { return HasToReturn.negative; }
            lastFrame = Time.frameCount;
            // Only the shooter's owning client goes on, so each hit sends one RPC rather than one
            // per peer.
            if (hit?.transform == null || shooter == null || !ZenUtil.IsMine(shooter))
            { return HasToReturn.negative; }
            var v = hit.transform.GetComponentInParent<Player>();
            if (v == null || v.teamID == shooter.teamID || !ZenUtil.IsActive(v))
            { return HasToReturn.negative; }
            // A blocked hit returns before readyAt is written, so it uses up no cooldown.
            if (v.data.block != null && v.data.block.IsBlocking()) { return HasToReturn.negative; }
            if (readyAt.TryGetValue(shooter.playerID, out var t) && Time.time < t)
            { return HasToReturn.negative; }
            readyAt[shooter.playerID] = Time.time + Duration + Cooldown;
            NetworkingManager.RPC(typeof(SlinkyHit), nameof(RPCA_Slinky), v.playerID);
            return HasToReturn.negative;
        }

        [UnboundRPC]
        private static void RPCA_Slinky(int victimId)
        {
            var v = ZenUtil.GetPlayer(victimId);
            if (v == null) { return; }
            var l = v.GetComponentInChildren<SlinkyLegs>();
            // An existing SlinkyLegs is reused, so a new hit restarts its timer instead of
            // stacking a second set.
            if (l == null)
            {
                var go = new GameObject("Zen_SlinkyLegs");
                go.transform.SetParent(v.transform, false);
                l = go.AddComponent<SlinkyLegs>();
            }
            l.Begin(Duration);
            ZenFx.Burst(v.transform.position, new Color(0.7f, 0.72f, 0.78f, 0.7f), 0.30f, 2.4f, 0.25f);
            ZenAudio.Play("Sfx_Boing.wav", 0.4f);
        }

        [UnboundRPC]
        internal static void RPCA_Feet(int victimId, float x)
        {
            var l = ZenUtil.GetPlayer(victimId)?.GetComponentInChildren<SlinkyLegs>();
            if (l != null) { l.NetFeet(x); }
        }
    }
}
