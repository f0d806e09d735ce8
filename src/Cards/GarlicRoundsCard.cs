using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Hits leave the victim Garlicked: no lifesteal or regeneration heals them (GarlicVow.cs).
public class GarlicRoundsCard : BulletModCard<GarlicRound>
{
    protected override string GetTitle() => "Garlic Rounds";
    protected override string GetDescription() => "Your hits reek of garlic. For 3 seconds the enemy can't heal from lifesteal or regeneration.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;

    /// <summary>
    /// Display text only; keep it in step with Garlic.Duration.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "No healing", "3s"),
    };
}
