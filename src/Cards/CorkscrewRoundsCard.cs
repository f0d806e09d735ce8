/*
 * A card built on BulletModCard with CorkscrewRound as its type argument. The class itself
 * supplies only the title, description, Uncommon rarity, cold blue theme and one stat line.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Bullets spiral down the aim line.
public class CorkscrewRoundsCard : BulletModCard<CorkscrewRound>
{
    protected override string GetTitle() => "Corkscrew Rounds";
    protected override string GetDescription() => "Your bullets corkscrew straight down your aim line.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Shots", "Straight"),
    };
}
