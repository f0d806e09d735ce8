/*
 * Defines an effect card keyed to Demigod whose stat setup only marks the card as not allowed more
 * than once. The other overrides return its title, short description, rarity, yellow theme and two
 * immunity stat lines.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class DemigodCard : EffectCard<Demigod>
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
  }


  // Z

  protected override string GetTitle() => "Demigod";
  protected override string GetDescription() => "Untouchable by fate.";
  protected override Rarity GetRarity() => ExtraRarity("Legendary", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() =>
    CardThemeColor.CardThemeColorType.FirepowerYellow;

  /// <summary>
  /// The Slow and Stun immunities are listed for display; nothing in this class sets them.
  /// </summary>
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(true, "Immunity", "Slow"),
    Stat(true, "Immunity", "Stun")
  ];
}
