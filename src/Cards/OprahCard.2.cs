/*
 * Declares a rare, yellow-themed effect card bound to the Oprah effect. It sets no stats of its
 * own and only provides the card face: title, description, rarity, theme and three display stats.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to summon a squad of cars, one dropping onto every enemy's head.
/// </summary>
public class OprahCard : EffectCard<Oprah>
{
    protected override string GetTitle() => "Oprah";

    protected override string GetDescription()
        => "YOU get a car! And YOU get a car! A car drops out of the sky onto " +
           "every enemy's head, crushing and stunning them.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.FirepowerYellow;

    /// <summary>
    /// These are display strings only, since the fixed damage, stun and cooldown values are not
    /// applied by this class.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Damage",   "30"),
        Stat(true,  "Stun",     "1.5s"),
        Stat(false, "Cooldown", "8s"),
    };
}
