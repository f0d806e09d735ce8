/*
 * Defines a stackable card whose SetupCard grants one additional block, lowers block cooldown with
 * a 0.75 multiplier and scales movement speed to 0.8. The other overrides supply display text,
 * rarity, blue theme and stats.
 */
using EvtaLix.Core;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class IronWallCard : ZenCard
{
  public override void SetupCard(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    // allowMultiple lets the card be picked again, so its extra block and shorter cooldown can be
    // taken more than once.
    cardInfo.allowMultiple = true;

    block.additionalBlocks = 1;
    block.cdMultiplier = 0.75f;

    statModifiers.movementSpeed = 0.8f;
  }


  // Z

  protected override string GetTitle() => "Iron Wall";
  protected override string GetDescription() => "Nothing gets through. You block more, and more often.";
  protected override Rarity GetRarity() => Rarity.Rare;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.DefensiveBlue;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Block", "+1"),
    Stat(true, "Block cooldown", "-25%"),
    Stat(false, "Movement speed", "-20%")
  ];
}
