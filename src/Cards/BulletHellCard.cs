/*
 * Defines an effect card keyed to BulletHell whose stat setup only sets gun.attackSpeed to 1.15.
 * The remaining overrides supply the title, description, rarity, red theme and a single stat line.
 */
using System.Runtime.CompilerServices;
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class BulletHellCard : EffectCard<BulletHell>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    gun.attackSpeed = 1.15f;
  }

  // Z

  protected override string GetTitle() => "Bullet Hell";

  protected override string GetDescription() =>
    "Every 3rd shot also fires a ring of 8 bullets all around you at half damage.";

  protected override Rarity GetRarity() => Rarity.Rare;
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.DestructiveRed;

  /// <summary>
  /// The -15% shown here corresponds to the 1.15 attackSpeed factor. The ring of bullets in the
  /// description has no stat line of its own.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(false, "Attack speed", "-15%")
  ];
}
