/*
 * Defines a bullet-modifier card keyed to RepulsorRound whose gun setup scales damage to 0.8 and
 * attack speed to 1.5. The remaining overrides return title, shockwave description, rarity, blue
 * theme and two stat lines showing those factors as -20% and -50%.
 */
using System.Runtime.CompilerServices;
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class RepulsorRoundsCard : BulletModCard<RepulsorRound>
{
  protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
  {
    gun.damage = 0.8f;
    gun.attackSpeed = 1.5f;
  }

  // Z

  protected override string GetTitle() => "Repulsor Rounds";
  protected override string GetDescription() =>
    "Bullets produce a Shockwave where they land.";
  protected override Rarity GetRarity() => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.ColdBlue;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(false, "Damage",       "-20%"),
    Stat(false, "Attack speed", "-50%")
  ];
}
