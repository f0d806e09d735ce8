/*
 * Defines an effect card keyed to SawShot that overrides no stat setup, so it only supplies its
 * title, description, rarity, red theme and a single stat line.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class SawShotCard : EffectCard<SawShot>
{
  // Z

  protected override string GetTitle() => "Saw Shot";

  protected override string GetDescription() =>
    "Every 7s your next shot becomes a homing saw blade.";

  protected override Rarity GetRarity() => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.DestructiveRed;

  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Saws", "Max of 2")
  ];
}
