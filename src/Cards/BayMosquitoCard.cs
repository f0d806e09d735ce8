/*
 * Defines a card that attaches the BayMosquito effect through EffectCard and lowers the holder's
 * damage and size to 80%; the stats shown on the card match those multipliers.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class BayMosquitoCard : EffectCard<BayMosquito>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun,
            ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            gun.damage = 0.8f;
            statModifiers.sizeMultiplier = 0.8f;
        }

        protected override string GetTitle() => "Bay Mosquito";
        protected override string GetDescription() =>
            "Block to summon a mosquito that annoys an enemy. It stuns when it dies and has 20% of your max health.";
        protected override CardInfo.Rarity GetRarity() =>
            ZenCard.ExtraRarity("Exotic", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.NatureBrown;

        /// <summary>
        /// The cooldown text is built from BayMosquito.Cooldown cast to int, so 10f shows as "10s"
        /// and any change to that constant carries over to the card.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(false, "Cooldown", $"{(int)BayMosquito.Cooldown}s"),
            ZenCard.Stat(true, "Size", "-20%"),
            ZenCard.Stat(false, "Damage", "-20%"),
        };
    }
}
