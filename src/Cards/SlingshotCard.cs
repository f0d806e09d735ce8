/*
 * Defines an effect card keyed to Slingshot whose only stat change, written as an expression body,
 * scales health to 0.85. The other overrides return the slingshot description, rarity, brown theme
 * and two stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class SlingshotCard : EffectCard<Slingshot>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  ) => statModifiers.health = 0.85f;


  // Z

  protected override string GetTitle() => "Slingshot";
  protected override string GetDescription() =>
    "Hold block to pull back, let go to fling yourself. Anyone you slam into takes damage and goes flying.";
  protected override Rarity GetRarity() => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.NatureBrown;
  /// <summary>
  /// The 3s cooldown is display text; only the health line matches a value set above.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(false, "Cooldown", "3s"),
    Stat(false, "Health", "-15%")
  ];
}
