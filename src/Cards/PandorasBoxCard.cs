/*
 * Defines the stackable Pandora's Box card, which costs 25% health and, on pick, asks CardGifts
 * for two random Rare cards.
 */
using System;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using ModdingUtils.Utils;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // Pandora's Box (Rare): +2 random Rare cards, -25% HP
    public class PandorasBoxCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // A 0.75 health multiplier is the -25% health row in GetStats.
            statModifiers.health = 0.75f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The filter keeps Rare cards other than Pandora's Box itself, so a gift cannot chain
            // into further gifts. Give runs only on the host and skips NoRandom cards. It also
            // stops at the first draw that finds nothing, so fewer than two cards can arrive.
            CardGifts.Give(player, 2, c => c.rarity == CardInfo.Rarity.Rare && c.cardName != "Pandora's Box");
        }

        protected override string GetTitle()
        {
            return "Pandora's Box";
        }
        protected override string GetDescription()
        {
            return "What's the worst that could happen?";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Random rare cards", "+2"),
                Stat(false, "Health", "-25%")
            };
        }
    }
}
