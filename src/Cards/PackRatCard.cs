using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// A shotgun built out of cards: every 5 cards held add a projectile.
public class PackRatCard : EffectCard<PackRat>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // The effect counts cards, not copies, so a second copy would add nothing.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Pack Rat";
    protected override string GetDescription() => "A shotgun built out of cards. Every 5 cards you hold add another bullet to each shot.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;

    /// <summary>
    /// Display text only; keep it in step with PackRat.SpreadPer and DamageKeep.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Bullets", "+1 per " + PackRat.CardsPerProjectile + " cards"),
        Stat(false, "Damage", "-10% per extra bullet"),
        Stat(false, "Spread", "+6% per extra bullet"),
    };
}
