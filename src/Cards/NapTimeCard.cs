/*
 * Defines a stackable card whose SetupCard sets regen to 15, health to 1.15, attackSpeed to 1.2
 * and movementSpeed to 0.9. The other overrides return display text, rarity, theme and four stat
 * lines.
 */
using EvtaLix.Core;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class NapTimeCard : ZenCard
{
  public override void SetupCard(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    cardInfo.allowMultiple = true;
    statModifiers.regen           = 15f;
    statModifiers.health          = 1.15f;
    // attackSpeed sits on the gun rather than on statModifiers, and the stat list shows its 1.2 as
    // -20% attack speed.
    gun.attackSpeed               = 1.2f;
    statModifiers.movementSpeed   = 0.9f;
  }


  // Z

  protected override string GetTitle() => "Nap Time";
  protected override string GetDescription() => "Night night, blankie time.";
  protected override Rarity GetRarity() => Rarity.Uncommon;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.ColdBlue;

  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true,  "Regen",        "+15 HP/s"),
    Stat(true,  "Health",       "+15%"),
    Stat(false, "Attack speed", "-20%"),
    Stat(false, "Move speed",  "-10%")
  ];
}
