/*
 * Implements a block-triggered ground slam with a 4 second base cooldown. When the owner blocks,
 * OnBlockOwner damages each enemy that ZenUtil.Enemies finds within Radius of the owner, then
 * broadcasts RPCA_Slam with the owner's player id. Each receiving client looks the owner up, plays
 * a pink burst and a dust puff on the ground below, and runs its own enemy query at the owner's
 * position to stun and launch those players. In this code, damage comes only from OnBlockOwner,
 * while stun, throw and visuals come from the RPC.
 */
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class BigMama : BlockAbility
    {
        public const float Radius = 6f;
        public const float Damage = 40f;
        public const float StunTime = 0.75f;
        public const float Throw = 45f;
        protected override float BaseCooldown
        {
            get { return 4f; }
        }
        internal static readonly Color Pink = new Color(1f, 0.45f, 0.75f, 1f);
        protected override Color PipColor
        {
            get { return Pink; }
        }

        protected override bool OnBlockOwner()
        {
            Vector2 center = player.transform.position;
            // ToList materializes the enemy query once before the loop body runs.
            foreach (Player p in ZenUtil.Enemies(player, center, Radius, true).ToList())
            {
                // The hit direction points from the slam center to the victim.
                ZenUtil.Damage(player, p, Damage, (Vector2)p.transform.position - center);
            }
            NetworkingManager.RPC(typeof(BigMama), nameof(RPCA_Slam), player.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Slam(int ownerId)
        {
            Player p = ZenUtil.GetPlayer(ownerId);
            if (p == null)
            {
                return;
            }
            Vector2 c = p.transform.position;
            ZenFx.Burst(c, new Color(Pink.r, Pink.g, Pink.b, 0.6f), 0.6f, 12f, 0.35f);
            ZenFx.Puff(ZenUtil.GroundBelow(c, 3f), new Color(0.85f, 0.8f, 0.75f, 0.9f), 14, 9f, 0.25f, 0.6f);
            foreach (Player q in ZenUtil.Enemies(p, c, Radius, true).ToList())
            {
                Vector2 d = (Vector2)q.transform.position - c;
                // A victim within 0.1 units of the center (squared distance 0.01) gives a
                // near-zero vector that cannot be normalized meaningfully, so it is pushed to the
                // right instead.
                if (d.sqrMagnitude < 0.01f)
                {
                    d = Vector2.right;
                }
                if (q.data.stunHandler != null)
                {
                    q.data.stunHandler.AddStun(StunTime);
                }
                // The launch direction adds 0.8 upward to the unit vector, so an enemy straight to
                // the right is thrown along (1, 0.8), about 39 degrees above horizontal.
                ZenLaunch.Launch(q, d.normalized + Vector2.up * 0.8f, Throw, 0.25f, false);
            }
        }
    }
}
