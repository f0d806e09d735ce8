/*
 * Defines an effect card keyed to BunkerBuster. During stat setup it lengthens block cooldown with
 * a 1.35 multiplier and scales gun damage to 0.85. It then supplies the title, description,
 * rarity, theme and stat lines for display.
 */
using EvtaLix.Core;
using EvtaLix.Effects;
using EvtaLix.Util;

namespace EvtaLix.Cards;

public class BunkerBusterCard : EffectCard<BunkerBuster>
{
  protected override void SetupStats(
    CardInfo cardInfo,
    Gun gun,
    ApplyCardStats cardStats,
    CharacterStatModifiers statModifiers,
    Block block
  )
  {
    // 1.35 and 0.85 are the values the stat list presents as +35% block cooldown and -15% damage.
    block.cdMultiplier = 1.35f;
    gun.damage = 0.85f;
  }
  protected override string GetTitle() => "Bunker Buster";
  protected override string GetDescription() =>
    "Block drops a bunker buster above an enemy exploding for up to 200% of your bullet damage.";
  protected override Rarity GetRarity() => ExtraRarity("Exotic", Rarity.Rare);
  protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
  protected override CardInfoStat[] GetStats() =>
  [
    Stat(false, "Cooldown", "3s"),
    Stat(false, "Block cooldown", "+35%"),
    Stat(false, "Damage", "-15%")
  ];
}
