/*
 * Defines a bullet-modifier card keyed to EchoRound that opts into being taken multiple times. In
 * gun setup it scales attack speed to 1.15 and damage to 0.8. The remaining overrides return its
 * display text, rarity, theme and stats.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class EchoDamageCard : BulletModCard<EchoRound>
{
  protected override bool AllowMultiple => true;

  protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
  {
    gun.attackSpeed = 1.15f;
    gun.damage      = 0.8f;
  }

  protected override string GetTitle()       => "Echo Damage";
  /// <summary>
  /// The 50% and 25% echoes and their 2s and 1s delays are stated only in this text.
  /// </summary>
  protected override string GetDescription() =>
    "Every hit lands again 2s later for 50% damage, then 1s after that for 25%.";
  protected override Rarity GetRarity()      => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.EvilPurple;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true,  "Damage",       "Echo"),
    Stat(false, "Damage",       "-20%"),
    Stat(false, "Attack speed", "-15%")
  ];
}
