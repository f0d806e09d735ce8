/*
 * Defines a card that scales gun damage to 0.8 in SetupGun. Its other overrides only return the
 * title, player-facing text, rarity, colour theme and stat lines. The card's bullet behaviour is
 * named only through the AutocorrectRound type argument.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class AutocorrectCard : BulletModCard<AutocorrectRound>
{
  protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
   => gun.damage = 0.8f;


  // Z

  protected override string GetTitle() => "Autocorrect";
  protected override string GetDescription() =>
    "Bullets that are about to miss have a 33% chance to turn once toward the nearest enemy.";
  protected override Rarity GetRarity() => ExtraRarity("Epic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.TechWhite;
  /// <summary>
  /// The Damage line's -20% mirrors the 0.8 factor set in SetupGun, so change both together.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Chance", "33%"),
    Stat(false, "Damage", "-20%")
  ];
}
