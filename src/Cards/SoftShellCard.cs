/*
 * Defines an effect card keyed to SoftShell whose stat setup grants two additional blocks, raises
 * block cooldown with a 1.2 multiplier and scales health to 0.85. The rest returns display data
 * and four stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class SoftShellCard : EffectCard<SoftShell>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    block.additionalBlocks = 2;
    block.cdMultiplier = 1.2f;

    statModifiers.health = 0.85f;
  }


  // Z

  protected override string GetTitle() => "Soft Shell";
  protected override string GetDescription() => "Soft but still prickly";
  protected override Rarity GetRarity() => Rarity.Rare;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.DefensiveBlue;
  /// <summary>
  /// The Thorns line is display text; no thorns value is set in this class.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Blocks", "+2"),
    Stat(true, "Thorns", "15%"),
    Stat(false, "Health", "-15%"),
    Stat(false, "Block cooldown", "+20%")
  ];
}
