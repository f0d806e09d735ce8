using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// The round and curse live in Effects/RubberBandCard.cs.
public class RubberBandCard : BulletModCard<RubberBandRound>
{
    protected override string GetTitle() => "Rubber Band";
    protected override string GetDescription() => "Your hits tie the enemy to the spot they stood on. The band pulls them back for 2 seconds, then snaps them home.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

    /// <summary>
    /// Display text only; keep it in step with RubberBand.Duration and RubberBand.Lockout.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Rubber band", "2s"),
        Stat(false, "Cooldown", "2s"),
    };
}
