/*
 * Laser Sight card: an EffectCard for the LaserSight effect, which the text says shows bullet
 * paths including bounces. It changes no gun or character stats.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Shows where your bullets will land, bounces included
public class LaserSightCard : EffectCard<LaserSight>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // This is the only setup step: with allowMultiple false, a player who already holds the
        // card is not offered a second copy.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Laser Sight";
    protected override string GetDescription() => "Shows exactly where your bullets will land, bounces included.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, " ", " "),
    ];
}
