/*
 * Defines a card bound to BlackHoleRound through its base type argument. Its one gameplay setting
 * makes gun.attackSpeed 1.25. Every other override returns display data: title, description,
 * rarity, purple theme and three stat lines.
 */
using System.Runtime.CompilerServices;
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class BlackHoleRoundsCard : BulletModCard<BlackHoleRound>
{
  protected override void SetupGun(Gun gun, CharacterStatModifiers stats)
  {
    gun.attackSpeed = 1.25f;
  }

  // Z

  protected override string GetTitle() => "Black Hole Rounds";
  protected override string GetDescription() =>
    "Where a bullet lands, a black hole sucks nearby enemies in for 2s. One every 3s.";
  protected override Rarity GetRarity() => Rarity.Rare;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.EvilPurple;
  /// <summary>
  /// Only the attack-speed line reflects a value set in this class. The Black hole and Cooldown
  /// entries are plain text that must stay in step with the description.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true,  "Black hole",   "2s"),
    Stat(false, "Cooldown", "3s"),
    Stat(false, "Attack speed", "-25%")
  ];
}
