/*
 * Defines a plain card that changes only player stats in SetupCard: regen 15, lifesteal 0.15, and
 * factors of 1.15 on health and 0.8 on movement speed. The remaining overrides return its title,
 * description, rarity, theme and four stat lines.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class HealthPotionCard : ZenCard
{
  public override void SetupCard(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    // regen and lifeSteal are shown as +15 HP/s and +15%, while the health and movementSpeed
    // factors are shown as +15% and -20%.
    statModifiers.regen       = 15f;
    statModifiers.lifeSteal   = 0.15f;
    statModifiers.health      = 1.15f;
    statModifiers.movementSpeed = 0.8f;
  }

  // Z

  protected override string GetTitle() => "Health Potion";
  protected override string GetDescription() => "Glug glug glug.";
  protected override Rarity GetRarity() => Rarity.Uncommon;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.DestructiveRed;

  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true,  "Regen",         "+15 HP/s"),
    Stat(true,  "Lifesteal",     "+15%"),
    Stat(true,  "Health",        "+15%"),
    Stat(false, "Movement speed", "-20%")
  ];
}
