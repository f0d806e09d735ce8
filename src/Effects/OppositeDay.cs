/*
 * A block ability with no cooldown of its own that, on each block, mirrors the aim of enemies
 * within 8 units for 2.5 seconds. The owner picks the targets and sends their ids; every client
 * then sets the reverse timer and shows a spinning icon.
 */
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Nearby enemies get mirrored aim for a bit.
    public class OppositeDay : BlockAbility
    {
        internal static readonly Color Col = new Color(0.55f, 0.3f, 0.7f, 1f);
        public const float Radius = 8f;
        public const float Duration = 2.5f;

        protected override float BaseCooldown => 0f;

        protected override bool OnBlockOwner()
        {
            // Targets come from the blocker's client only, so every client flips the same players.
            int[] ids = ZenUtil.Enemies(player, player.transform.position, Radius, false).Select(p => p.playerID).ToArray();
            NetworkingManager.RPC(typeof(OppositeDay), nameof(RPCA_Flip), player.playerID, string.Join(",", ids));
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Flip(int ownerId, string ids)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            // The burst plays even when no enemy was in range.
            if (owner != null) ZenFx.Burst(owner.transform.position, Col, 0.5f, 16f, 0.35f);
            if (string.IsNullOrEmpty(ids)) return;
            foreach (string s in ids.Split(','))
            {
                if (!int.TryParse(s, out int id)) continue;
                Player p = ZenUtil.GetPlayer(id);
                if (p == null) continue;
                // A fresh block overwrites the end time rather than adding to it.
                InputTricks.reverseUntil[id] = Time.time + Duration;
                TrickIcon.Show(p, Duration, Col, "reverse", 200f);
            }
        }
    }
}
