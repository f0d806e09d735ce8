using System;
using System.Collections.Generic;
using ModdingUtils.RoundsEffects;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Whoever holds this slows every enemy's shield recharge by a second and
    // a half through Block.cdAdd, the game's cooldown overhead. The holder's
    // team is unaffected: the loop only ever touches the other teams.
    public class ShieldsDown : StackingEffect
    {
        public const float ExtraCooldown = 1.5f;

        Player player;
        readonly HashSet<int> slowed = new HashSet<int>();
        bool gaveBack;

        void Start() { player = GetComponentInParent<Player>(); }

        void Update()
        {
            if (Retired) { GiveBack(); return; }
            if (player == null || PlayerManager.instance == null) return;
            foreach (Player q in PlayerManager.instance.players)
            {
                // Teammates and the holder are skipped.
                if (q == null || q == player || q.teamID == player.teamID || q.data == null) continue;
                Block blk = q.data.block;
                if (blk == null) continue;
                int id = q.playerID;
                // A shield that resets re-reads cdAdd from the base stat, so
                // the one-time add is repeated whenever it has been wiped.
                if (slowed.Contains(id) && blk.cdAdd < ExtraCooldown - 0.01f) slowed.Remove(id);
                if (slowed.Contains(id)) continue;
                // Each enemy is slowed once, by 1.5 s.
                blk.cdAdd += ExtraCooldown;
                slowed.Add(id);
            }
        }

        void OnDestroy() { GiveBack(); }

        // Neither leaving nor losing the round may leave the enemies
        // permanently slower: every slowed player gets the extra cooldown back.
        void GiveBack()
        {
            // Both the Retired path and OnDestroy call this; the flag keeps the refund to once.
            if (gaveBack) return;
            gaveBack = true;
            try
            {
                foreach (int id in slowed)
                {
                    Player q = ZenUtil.GetPlayer(id);
                    Block blk = q != null && q.data != null ? q.data.block : null;
                    // Cooldown is only taken back when cdAdd still holds at least the extra, so a
                    // wiped value does not go below its reset level.
                    if (blk != null && blk.cdAdd >= ExtraCooldown - 0.01f) blk.cdAdd -= ExtraCooldown;
                }
            }
            catch { }
            // After the refund no enemy counts as slowed.
            slowed.Clear();
        }

        // Clears the extra blocks of every player on another team.
        internal static void WipeEnemyBlocks(Player owner)
        {
            if (owner == null || PlayerManager.instance == null) return;
            foreach (Player q in PlayerManager.instance.players)
            {
                if (q == null || q == owner || q.teamID == owner.teamID ||
                    q.data == null || q.data.block == null) continue;
                // Extra blocks are set to zero outright, not reduced by any amount.
                q.data.block.additionalBlocks = 0;
            }
        }
    }
}
