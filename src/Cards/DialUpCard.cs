using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Bullets crawl out while they connect, then put their foot down.
public class DialUpCard : BulletModCard<DialUpRound>
{
    protected override string GetTitle() => "Dial Up";
    protected override string GetDescription() => "Your bullets crawl out of the barrel for a second while they connect, then blast off down your aim line.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

    /// <summary>
    /// Display text only; keep it in step with DialUpRound.ConnectTime, FastFactor and SlowFactor.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Shots", "Straight"),
        Stat(true, "Bullet speed after 1s", "x2.5"),
        Stat(false, "Bullet speed before", "x0.18"),
    };
}
