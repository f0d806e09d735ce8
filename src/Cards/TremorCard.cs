/*
 * Defines an effect card keyed to Tremor whose stat setup scales movement speed and gun damage to
 * 0.85 each. The other overrides return the forcefield description, rarity, brown theme and three
 * stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class TremorCard : EffectCard<Tremor>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    statModifiers.movementSpeed = 0.85f;
    gun.damage = 0.85f;
  }


  // Z

  protected override string GetTitle() => "Tremor";
  protected override string GetDescription() => "An invisible forcefield always surrounds you. Enemies who get too close get flung.";
  protected override Rarity GetRarity() => ExtraRarity("Legendary", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.NatureBrown;
  /// <summary>
  /// The +750% knockback aura is display text; only the move speed and damage lines match values
  /// set above.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Knockback Aura", "+750%"),
    Stat(false, "Move speed", "-15%"),
    Stat(false, "Damage", "-15%")
  ];
}
