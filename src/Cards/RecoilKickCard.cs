/*
 * Defines a bullet-modifier card keyed to RecoilKickRound whose gun setup scales damage to 0.85
 * and attack speed to 1.1. The other overrides return the title, recoil description, rarity,
 * yellow theme and four stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class RecoilKickCard : BulletModCard<RecoilKickRound>
{
  protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
  {
    gun.damage = 0.85f;
    gun.attackSpeed = 1.1f;
  }


  // Z

  protected override string GetTitle() => "Recoil Kick";

  protected override string GetDescription() =>
    "Your hits give the enemy's gun huge recoil for 3s. Every shot they fire launches them backwards.";

  protected override Rarity GetRarity() => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.FirepowerYellow;

  /// <summary>
  /// Only the last two lines mirror values set in SetupGun; the 3s entries are display text.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true,  "Enemy recoil", "3s"),
    Stat(true,  "Cooldown",     "3s"),
    Stat(false, "Damage",       "-15%"),
    Stat(false, "Attack speed", "-10%")
  ];
}
