/*
 * A card with no stat setup of its own that attaches the ClamSlam effect through EffectCard and
 * supplies only its title, text, rarity, theme and a cooldown line.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class ClamSlamCard : EffectCard<ClamSlam>
    {
        protected override string GetTitle() => "Clam Slam";

        /// <summary>
        /// The description says damage is current health times fall distance, and the color tag
        /// tints the effect name.
        /// </summary>
        protected override string GetDescription() =>
            "Block in the air to <color=#FF6EB4>Clam Slam</color> " +
            "straight down. Damage = your current health x how far you fell.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new[] { Stat(false, "Cooldown", "4s") };
        }
    }
}
