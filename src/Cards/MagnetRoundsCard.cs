/*
 * Defines a bullet-modifier card keyed to MagnetRound whose gun setup slows projectiles to 0.8 and
 * scales damage to 0.9. The remaining overrides return display text, rarity, theme and three stat
 * lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class MagnetRoundsCard : BulletModCard<MagnetRound>
{
  protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
  {
    gun.projectileSpeed = 0.8f;
    gun.damage          = 0.9f;
  }

  protected override string GetTitle() => "Magnet Rounds";
  protected override string GetDescription() => "Bullets curve toward enemies. Magnetic pulses on bullet landing.";
  protected override Rarity GetRarity() => Rarity.Rare;
  protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
  /// <summary>
  /// The Magnetic line names the behaviour; the other two restate the 0.8 and 0.9 factors.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true,  "Bullets",      "Magnetic"),
    Stat(false, "Bullet speed", "-20%"),
    Stat(false, "Damage",       "-10%")
  ];
}
