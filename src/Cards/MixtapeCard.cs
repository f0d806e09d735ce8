/*
 * Defines a bullet-modifier card keyed to MixtapeRound that scales gun damage to 0.85. Otherwise
 * it returns its title, the five-effect loop description, uncommon rarity, pink theme and stat
 * lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class MixtapeCard : BulletModCard<MixtapeRound>
{
  protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
  {
    gun.damage = 0.85f;
  }

  // Z

  protected override string GetTitle() => "Mixtape";

  protected override string GetDescription() =>
    "Your bullets play on a loop: slow, knockback, force jump, stun, explode.";

  protected override Rarity GetRarity() => Rarity.Uncommon;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.MagicPink;

  /// <summary>
  /// Tracks is 5 to match the five effects named in the description.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Tracks", "5"),
    Stat(false, "Damage", "-15%")
  ];
}
