using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Hold block to charge a snowball above your head
// Let go to throw it
public class SnowballCard : EffectCard<Snowball>
{
    /// <summary>
    /// There is no SetupStats override, so there are no stat changes. The damage and cooldown shown
    /// are not set here.
    /// </summary>
    protected override string GetTitle() => "Snowball";
    protected override string GetDescription() => "Hold block to roll a snowball above your head. Let go to throw it.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Snowball damage", "20-75"),
        Stat(false, "Cooldown", "5s"),
    ];
}
