/*
 * Defines an effect card keyed to DarkMatter whose expression-bodied stat setup sets gun.damage to
 * 0.9. Everything else returns display data, including one stat line that shows that 0.9 as -10%
 * damage.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class DarkMatterCard : EffectCard<DarkMatter>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  ) => gun.damage = 0.9f;


  // Z

  protected override string GetTitle() => "Dark Matter";
  protected override string GetDescription() =>
    "Every 5th shot is an orb of dark matter.";
  protected override Rarity GetRarity() => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.EvilPurple;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(false, "Damage", "-10%")
  ];
}
