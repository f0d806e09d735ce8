/*
 * Defines a single-copy effect card keyed to Weatherman whose only setup marks it as not allowed
 * more than once. The rest returns the title, the mouse-driven usage text, rarity, blue theme and
 * a 10s cooldown stat line.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class WeathermanCard : EffectCard<Weatherman>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  ) =>
    cardInfo.allowMultiple = false;


  // Z

  protected override string GetTitle() => "Weatherman";
  protected override string GetDescription() => "Move your mouse to the bottom of the screen. Select a weather phenomena. Then select an enemy.";
  protected override Rarity GetRarity() => ExtraRarity("Legendary", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.ColdBlue;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(false, "Cooldown", "10s")
  ];
}
