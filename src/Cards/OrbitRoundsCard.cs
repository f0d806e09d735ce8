using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Bullets circle you, then launch at your aim.
public class OrbitRoundsCard : BulletModCard<OrbitRound>
{
    protected override string GetTitle() => "Orbit Rounds";
    protected override string GetDescription() => "Your bullets circle around you for 2 seconds, then launch at your aim.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

    /// <summary>
    /// Display text only; keep it in step with OrbitRound.OrbitTime and LaunchSpeedMult.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Launch speed", "+40%"),
        Stat(false, "Orbit delay", "2s"),
    };
}
