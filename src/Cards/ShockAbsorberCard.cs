/*
 * Defines a single-copy effect card keyed to ShockAbsorber whose stat setup sets
 * secondsToTakeDamageOver to 2 and health to 0.85. The rest returns display text, rarity, theme
 * and three stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class ShockAbsorberCard : EffectCard<ShockAbsorber>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    cardInfo.allowMultiple = false;
    // The 2.0 here is the value the Decay line shows as 2s; the knockback line has no matching
    // field set in this class.
    statModifiers.secondsToTakeDamageOver = 2.0f;
    statModifiers.health = 0.85f;
  }


  // Z

  protected override string GetTitle() => "Shock Absorber";
  protected override string GetDescription() => "Hits land softer. Damage you take is spread out.";
  protected override Rarity GetRarity() => Rarity.Uncommon;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.DefensiveBlue;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Decay", "2s"),
    Stat(true, "Knockback taken", "-50%"),
    Stat(false, "Health", "-15%")
  ];
}
