/*
 * A card whose behaviour comes from the base BulletModCard, with BowledRound as its type argument.
 * This class only supplies display data: the title, description, Uncommon rarity, brown theme and
 * two stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class BowledOverCard : BulletModCard<BowledRound>
{
    protected override string GetTitle() => "Bowled Over";
    /// <summary>
    /// The 1.5 seconds here is plain text and does not follow the effect's timing.
    /// </summary>
    protected override string GetDescription() => "Your hits knock the enemy off their feet and send them rolling for 1.5 seconds.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;

    /// <summary>
    /// Display text only; keep it in step with Bowled.Duration and Bowled.Lockout.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Rolling", "1.5s"),
        Stat(false, "Cooldown", "3s"),
    };
}
