/*
 * Defines a common, red-themed effect card that pairs the EmotionalDamage effect with a damage
 * change on the card's gun stats. It also supplies the card's title, flavour text and two display
 * stat lines.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>+25 % damage.</summary>
public class EmotionalDamageCard : EffectCard<EmotionalDamage>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Read as a multiplier, so 1.25 matches the +25% damage line shown on the card.
        gun.damage = 1.25f;
    }

    protected override string GetTitle() => "Emotional Damage";

    protected override string GetDescription()
        => "Your bullets hurt their feelings too.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.DestructiveRed;

    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Damage", "+25%"),
        Stat(true, "Roasts", "Unlimited"),
    };
}
