using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Black Sun — blocking raises a red-and-gold flaring orb that HUNTS the
    /// nearest enemy (6 u/s), scorching everything within 3.5 u at
    /// 10%×stacks MaxHP/s. At most two at a time; blocking with two alive
    /// raises none. Orbs go out on reset or when the card is removed.
    /// </summary>
    public class BlackSun : StackingEffect
    {
        public const int MaxSuns = 2;
        internal readonly List<BlackSunOrb> live = new List<BlackSunOrb>();

        private Player player;
        private Block block;

        private void Start()
        {
            player = GetComponentInParent<Player>();
            if (player == null)
            {
                Destroy(gameObject);
                return;
            }
            block = player.data.block;
            block.BlockAction += this.OnBlock;
        }

        private void OnDestroy()
        {
            if (block != null)
            {
                block.BlockAction -= this.OnBlock;
            }
            foreach (BlackSunOrb o in this.live) // card removed mid-game: no orphans
            {
                if (o != null)
                {
                    Destroy(o.gameObject);
                }
            }
            this.live.Clear();
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // Destroyed orbs are pruned before counting, so expired suns free their slot.
            this.live.RemoveAll(o => o == null);
            // Only the owner checks the cap and sends the rise; the RPC raises the orb on every
            // client.
            if (player == null || !player.IsMine() || this.live.Count >= MaxSuns || !player.IsActive())
            {
                return;
            }
            // Sent as coordinates, so every client places the orb at the same point.
            Vector2 p = (Vector2)player.transform.position + Vector2.up * 2f;
            NetworkingManager.RPC(typeof(BlackSun), nameof(RPCA_Rise), player.playerID, p.x, p.y);
        }

        [UnboundRPC]
        private static void RPCA_Rise(int id, float x, float y)
        {
            Player p = id.GetPlayer();
            BlackSun bs = StackingEffect.Live<BlackSun>(p);
            if (bs == null)
            {
                return;
            }
            bs.live.RemoveAll(o => o == null);
            // Receivers enforce the cap themselves. Index 0 is the earliest added, so the oldest
            // is dropped first.
            while (bs.live.Count >= MaxSuns) // keep the two newest
            {
                if (bs.live[0] != null)
                {
                    Destroy(bs.live[0].gameObject);
                }
                bs.live.RemoveAt(0);
            }
            GameObject go = new GameObject("Zen_BlackSun");
            // Parented to the shared root rather than the player, so the orb does not ride along
            // with its owner.
            go.transform.SetParent(ZenSprites.Root, false);
            go.transform.position = new Vector2(x, y);
            BlackSunOrb orb = go.AddComponent<BlackSunOrb>();
            // Stacks are fixed at rise; later stack changes do not affect this orb.
            orb.Init(p, bs.Stacks);
            bs.live.Add(orb);
            ZenAudio.Play("Sfx_KameBlast.wav", 0.05f, 0.5f);
        }
    }
}
