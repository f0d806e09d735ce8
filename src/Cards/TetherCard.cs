using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// A hit marks an enemy; the next other enemy hit is chained to them.
public class TetherCard : BulletModCard<TetherRound>
{
    protected override string GetTitle() => "Tether";
    protected override string GetDescription() => "Hit an enemy to mark them. Hit another enemy within 8 seconds to chain the two: they are yanked into each other and stunned.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

    /// <summary>
    /// Display text only; keep it in step with Tether.MarkTime and Tether.Stun.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Mark", "8s"),
        Stat(true, "Stun", "1s"),
    };
}
