/*
 * Declares an uncommon, yellow-themed effect card for the Honk effect. It changes no stats itself
 * and only supplies the card's title, description, rarity, theme and two display stats.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to HONK, blasting enemies into the closest barrier.
/// </summary>
public class HonkCard : EffectCard<Honk>
{
    protected override string GetTitle() => "HONK";

    protected override string GetDescription()
        => "HONK (blasts enemy into closest barrier)";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.FirepowerYellow;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Damage",   "25% of gun"),
        Stat(false, "Cooldown", "6s"),
    };
}
