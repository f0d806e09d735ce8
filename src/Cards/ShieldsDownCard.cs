/*
 * Defines a single-copy effect card keyed to ShieldsDown that makes the gun unblockable and scales
 * health to 0.85. When added, it also calls ShieldsDown.WipeEnemyBlocks for the player, but only
 * if the add is not a re-add.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class ShieldsDownCard : EffectCard<ShieldsDown>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    cardInfo.allowMultiple = false;
    gun.unblockable = true;
    statModifiers.health = 0.85f;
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
    // IsReAdd is read before the base call, so the check below uses the value from before
    // base.OnAddCard runs.
    var reAdd = IsReAdd();
    base.OnAddCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
    if (!reAdd)
      ShieldsDown.WipeEnemyBlocks(player);
  }


  // Z

  protected override string GetTitle() => "Shields Down";
  protected override string GetDescription() => "Blocks? Your bullets go through blocks.";
  protected override Rarity GetRarity() => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Bullets", "Piercing"),
    Stat(true, "Enemy Blocks", "Reset"),
    Stat(true, "Enemy block cooldown", "+1.5s"),
    Stat(false, "Health", "-15%")
  ];
}
