/*
 * Defines an effect card keyed to GrappleArm whose stat setup raises block cooldown with a 1.2
 * multiplier and scales gun damage to 0.85. The rest returns the title, the middle-mouse grapple
 * description, rarity, yellow theme and three stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class GrappleArmCard : EffectCard<GrappleArm>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    block.cdMultiplier = 1.2f;
    gun.damage = 0.85f;
  }


  // Z

  protected override string GetTitle() => "Grapple Arm";
  protected override string GetDescription() =>
    "Middle-mouse click to launch an arm and grab your target. You deal 20% more damage to them for 5 seconds after they're pulled to you.";
  protected override Rarity GetRarity() => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.FirepowerYellow;
  /// <summary>
  /// Only the block cooldown and damage lines match values set in SetupStats; the 10s/5s cooldown
  /// is display text.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(false, "Cooldown", "10s hit / 5s miss"),
    Stat(false, "Block cooldown", "+20%"),
    Stat(false, "Damage", "-15%")
  ];
}
