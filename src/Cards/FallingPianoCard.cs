/*
 * Declares a rare card tied to the FallingPiano effect. It sets no gun or player stats of its own
 * and only provides the card's title, description, rarity, theme colour and three display stats.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// Block to drop a grand piano onto the nearest enemy.
/// </summary>
public class FallingPianoCard : EffectCard<FallingPiano>
{
    protected override string GetTitle() => "Falling Piano";

    protected override string GetDescription()
        => "Block: a shadow grows under the nearest enemy. 0.8 seconds later, " +
           "a grand piano lands there. Move or get flattened.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.TechWhite;

    /// <summary>
    /// These are display strings only, since no timing, damage or cooldown value is read anywhere
    /// in this class.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Damage", "150% of bullet"),
        Stat(true, "Stun", "0.7s"),
        Stat(false, "Cooldown", "10s"),
    };
}
