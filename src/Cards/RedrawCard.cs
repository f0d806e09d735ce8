/*
 * Defines the stackable Redraw card, which on pick asks CardGifts for one random card defined in
 * this mod's own assembly.
 */
using System;
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using Photon.Pun;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // proper Redraw: when you pick it, gives you a random card from this mod's own cards
    public class RedrawCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        /// <summary>
        /// IsZen accepts a card only when the type of its CustomCard component lives in the same
        /// assembly as Plugin. Excluding Redraw by name keeps the gift from being another Redraw
        /// that would trigger again. Give does the host-only check and the NoRandom skip, so this
        /// can be called on every client.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // pick from the EvtaLix pool itself, minus Redraw
            CardGifts.Give(player, 1, c => CardGifts.IsZen(c) && c.cardName != "Redraw");
        }

        protected override string GetTitle()
        {
            return "Redraw";
        }
        protected override string GetDescription()
        {
            return "Gives you a random Zen card";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Random Card", "+1")
            };
        }
    }
}
