/*
 * Shows the Organ Donor effect as an uncommon card. The description and both stat lines are
 * formatted from OrganDonor's constants, so changing RegenPerSecond or Duration updates the card
 * text. For example, 0.2 × 100 with format "0" gives "20%".
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class OrganDonorCard : EffectCard<OrganDonor>
    {
        protected override string GetTitle() => "Organ Donor";

        protected override string GetDescription() =>
            $"When you die, your living teammates regenerate {OrganDonor.RegenPerSecond * 100f:0}% of their max health every second for {OrganDonor.Duration:0} seconds.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;

        /// <summary>
        /// The stat strings must stay in step with the description because both read the same
        /// constants.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(true, "Team regen", $"{OrganDonor.RegenPerSecond * 100f:0}%/s"),
            ZenCard.Stat(true, "Duration", $"{OrganDonor.Duration:0}s"),
        };
    }
}
