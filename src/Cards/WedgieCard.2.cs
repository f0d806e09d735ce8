/*
 * Supplies the display data for a card whose behaviour comes from the Wedgie type given to
 * EffectCard: its title, description, rarity, theme and stat lines.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class WedgieCard : EffectCard<Wedgie>
    {
        protected override string GetTitle()
        {
            return "Wedgie";
        }

        protected override string GetDescription()
        {
            return "Block to summon an atomic wedgie on the closest enemy.";
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }

        /// <summary>
        /// The amounts are fixed display text, and this method does not compute the 20% damage or
        /// the 9s cooldown, so editing them changes only what the card shows.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(positive: true, title: "Snap damage", amount: "20% of their max HP"),
                Stat(positive: false, title: "Cooldown", amount: "9s")
            };
        }
    }
}
