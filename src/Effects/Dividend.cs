/*
 * Each Dividend adds itself to a shared static list on Start and removes itself on destroy, which
 * lets On find another player's own live instance. Update sums the three stats over every other
 * player, minus that player's own Dividend fields. It floors each sum at zero and scales it by
 * Share. The fields ls, decay and regen hold the amount this instance last added, so the stats can
 * be moved by the change alone.
 */
using System.Collections.Generic;
using ModdingUtils.Extensions;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Takes a share of the lifesteal, damage-over-time and regeneration that every other player has,
    // leaving out whatever their own Dividend added to it.
    // Evaluated every frame and corrected by the difference from what was given last time.
    public class Dividend : StackingEffect
    {
        public const float Share = 0.25f;

        /// <summary>
        /// Shared by every instance; null and retired entries are skipped by On rather than
        /// removed.
        /// </summary>
        internal static readonly List<Dividend> all = new List<Dividend>();

        private Player player;
        internal float ls, regen, decay;

        private void Start()
        {
            player = this.GetComponentInParent<Player>();
            all.Add(this);
        }

        private void OnDestroy() => all.Remove(this);

        /// <summary>
        /// Returns the first matching live instance, so only that one's contribution is subtracted
        /// for a player.
        /// </summary>
        private static Dividend On(Player p)
        {
            for (int i = 0; i < all.Count; i++)
                if (all[i] != null && !all[i].Retired && all[i].player == p) return all[i];
            return null;
        }

        private void Update()
        {
            if (Retired || player == null || PlayerManager.instance == null) return;

            float sumL = 0f, sumR = 0f, sumD = 0f;
            foreach (Player o in PlayerManager.instance.players)
            {
                // The bearer is skipped, so their own stats never feed their share.
                if (o == null || o == player || o.data == null || o.data.stats == null) continue;
                Dividend theirs = On(o);
                sumL += o.data.stats.lifeSteal - (theirs != null ? theirs.ls : 0f);
                sumD += o.data.stats.secondsToTakeDamageOver - (theirs != null ? theirs.decay : 0f);
                if (o.data.healthHandler != null) sumR += o.data.healthHandler.regeneration - (theirs != null ? theirs.regen : 0f);
            }

            // For example, two others with lifesteal 0.4 and 0.2, where the first has its own
            // Dividend at ls 0.1, give (0.3+0.2)*0.25 = 0.125.
            float wantL = Mathf.Max(0f, sumL) * Share;
            float wantR = Mathf.Max(0f, sumR) * Share;
            float wantD = Mathf.Max(0f, sumD) * Share;

            CharacterStatModifiers st = player.data.stats;
            // Approximately keeps float noise from rewriting the stat every frame.
            if (!Mathf.Approximately(wantL, this.ls))
            {
                st.lifeSteal += wantL - this.ls;
                this.ls = wantL;
            }
            if (!Mathf.Approximately(wantD, this.decay))
            {
                st.secondsToTakeDamageOver = Mathf.Max(0f, st.secondsToTakeDamageOver + wantD - this.decay);
                this.decay = wantD;
            }
            HealthHandler h = player.data.healthHandler;
            if (h != null && !Mathf.Approximately(wantR, this.regen))
            {
                h.regeneration = Mathf.Max(0f, h.regeneration + wantR - this.regen);
                this.regen = wantR;
            }
        }
    }
}
