/*
 * A card tied to the Wedgie effect type through EffectCard, with no stat changes of its own. The
 * block-triggered attack it describes is not implemented in this class.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class WedgieCard : EffectCard<Wedgie>
    {
        protected override string GetTitle() => "Wedgie";
        protected override string GetDescription() => "Block to summon an atomic wedgie on the closest enemy.";
        /// <summary>
        /// The rarity is whatever ExtraRarity returns when given the name Exotic and
        /// CardInfo.Rarity.Rare.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => ExtraRarity("Exotic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Snap damage", "20% of their max HP"),
                Stat(false, "Cooldown", "9s"),
            };
        }
    }
}
