/*
 * Defines the card for the StaticShock effect, with no stat changes of its own; the contact-damage
 * line reads StaticShock.Damage, so editing that constant updates the card text.
 */
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class StaticShockCard : EffectCard<StaticShock>
{
    /// <summary>
    /// Left empty, so picking the card changes no gun, block or character stats.
    /// </summary>
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }
    protected override string GetTitle() => "Static Shock";
    protected override string GetDescription() => "Enemies who touch you get zapped and blasted away.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    protected override CardInfoStat[] GetStats() => new[]
    {
        ZenCard.Stat(true, "Contact damage", StaticShock.Damage.ToString("0")),
        ZenCard.Stat(true, "Knockback", "+500%"),
    };
}
