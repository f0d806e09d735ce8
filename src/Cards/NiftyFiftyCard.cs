/*
 * Adds flat damage and health when the card is added and takes them off when it is removed.
 * SetupCard only marks the card as stackable. Each copy adds the same amounts, so OnRemoveCard
 * must subtract exactly what OnAddCard added.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class NiftyFiftyCard : ZenCard
{
  public const float Flat = 50f;

  public override void SetupCard(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    cardInfo.allowMultiple = true;
  }

  public override void OnAddCard(
    Player player,
    Gun gun,
    GunAmmo gunAmmo,
    CharacterData data,
    HealthHandler health,
    Gravity gravity,
    Block block,
    CharacterStatModifiers characterStats
  )
  {
    gun.damage += 0.90909094f;
    data.maxHealth += Flat;
    data.health += Flat;
  }

  public override void OnRemoveCard(
    Player player,
    Gun gun,
    GunAmmo gunAmmo,
    CharacterData data,
    HealthHandler health,
    Gravity gravity,
    Block block,
    CharacterStatModifiers characterStats
  )
  {
    // The removal clamps keep values in range. With maxHealth 120 and health 100, losing 50 leaves
    // maxHealth 70 and health cut to 70. With maxHealth 40, maxHealth stops at 1, and damage never
    // drops below 0.05.
    gun.damage = Mathf.Max(0.05f, gun.damage - 0.90909094f);
    data.maxHealth = Mathf.Max(1f, data.maxHealth - Flat);
    data.health = Mathf.Min(data.health, data.maxHealth);
  }

  // Z

  protected override string GetTitle() => "Nifty Fifty";
  protected override string GetDescription() => "Fifty of dis, fifty of dat.";
  protected override Rarity GetRarity() => Rarity.Common;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.TechWhite;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Damage", "+50"),
    Stat(true, "HP", "+50")
  ];
}
