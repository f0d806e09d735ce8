using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to throw a Nokia. It bounces off walls and the screen edges
/// 15 times, dealing damage and knockback to enemies it hits.
/// </summary>
public class NokiaCard : EffectCard<Nokia>
{
    /// <summary>
    /// The 15 bounces and knockback are implemented by the effect; only the text mentions them.
    /// </summary>
    protected override string GetTitle() => "Nokia";

    protected override string GetDescription()
        => "This card can't break. It bounces off walls and the screen edges " +
           "15 times, smacking enemies.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.ColdBlue;

    /// <summary>
    /// These strings duplicate effect tuning by hand, so change both together.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Damage per hit", "25% of gun"),
        Stat(true,  "Knockback",      "+650%"),
        Stat(false, "Cooldown",       "6s"),
    };
}
