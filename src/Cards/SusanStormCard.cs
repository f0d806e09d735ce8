/*
 * Defines the Susan Storm card. It ties the SusanStorm effect to a title, text, rarity and theme,
 * and its stat lines show the platform cap and platform lifetime from SusanStorm's constants.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class SusanStormCard : EffectCard<SusanStorm>
    {
        protected override string GetTitle() => "Susan Storm";
        protected override string GetDescription() => "Press E to create a platform under your feet like Susan Storm.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        /// <summary>
        /// With MaxPlatforms 3 and Life 3, the lines read "Up to 3" and "3s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(true, "Platforms", "Up to " + SusanStorm.MaxPlatforms),
            ZenCard.Stat(false, "Platforms", SusanStorm.Life.ToString("0") + "s"),
        };
    }
}
