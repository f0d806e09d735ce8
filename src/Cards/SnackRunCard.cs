using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to deliver a 25%-max-HP snack to your teammate. No teammate? Toss
/// it up and eat it yourself.
/// </summary>
public class SnackRunCard : EffectCard<SnackRun>
{
    /// <summary>
    /// Targeting, the solo toss and the heal are done in the effect type.
    /// </summary>
    protected override string GetTitle() => "Snack Run";

    protected override string GetDescription()
        => "Block to lob a snack at your teammate. It heals 25% of their max " +
           "health on delivery. No teammate? Toss it up and eat it yourself.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.NatureBrown;

    /// <summary>
    /// Heal and cooldown are text only, kept in step by hand.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Heal", "25%"),
        Stat(false, "Cooldown", "8s"),
    };
}
