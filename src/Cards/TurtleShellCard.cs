using ModdingUtils;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// A card with no setup of its own that attaches the TurtleShell effect through EffectCard. It
    /// supplies only text, rarity, theme and stat lines.
    /// </summary>
    public class TurtleShellCard : EffectCard<TurtleShell>
    {
        protected override string GetTitle() => "Turtle Shell";
        protected override string GetDescription() =>
            "Turtle up for 5 seconds when you HOLD block.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.NatureBrown;

        protected override CardInfoStat[] GetStats()
        {
            // The first line uses rich-text colors on both label and value. The thorns and
            // cooldown figures are display text only.
            return new[]
            {
                Stat(true, "<color=#3FBF4F>Mode</color>", "<color=#3FBF4F>Turtle</color>"),
                Stat(true, "Thorns", "33%"),
                Stat(false, "Cooldown", "8s")
            };
        }
    }
}
