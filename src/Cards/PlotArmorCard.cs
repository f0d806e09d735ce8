/*
 * Gives the Plot Armor card a damage penalty and its text; the per-hit cap comes from the
 * PlotArmor effect.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Plot Armor: no single hit takes more than 30% of max HP, 5% less per extra copy.
    /// </summary>
    public class PlotArmorCard : EffectCard<PlotArmor>
    {
        /// <summary>
        /// Unlike the other cards here, allowMultiple is not set to false, so extra copies can
        /// lower the cap through PlotArmor's stack count.
        /// </summary>
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A 0.75 multiplier, listed as -25% Damage.
            gun.damage = 0.75f;
        }

        protected override string GetTitle() => "Plot Armor";
        protected override string GetDescription() => "No single hit can take more than 30% of your max HP (-5% per extra copy).";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(false, "Damage", "-25%"),
        };
    }
}
