/*
 * Declares an uncommon effect card that carries the NotTheBees effect. It changes no gun or player
 * stats and only supplies the card's title, description, rarity, theme and three display stats.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to unleash a swarm of <see cref="NotTheBees"/> that chase the
/// nearest enemy.
/// </summary>
public class NotTheBeesCard : EffectCard<NotTheBees>
{
    protected override string GetTitle() => "Not The Bees!";

    protected override string GetDescription()
        => "Block to release 6 angry bees that chase the nearest enemy for 5 " +
           "seconds.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.FirepowerYellow;

    /// <summary>
    /// The bee count and its per-copy growth are text only and are not computed in this class.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true,  "Bees",     "6 (+4 per copy)"),
        Stat(true,  "Sting",    "15% of gun + stun"),
        Stat(false, "Cooldown", "8s"),
    };
}
