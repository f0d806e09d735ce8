/*
 * Maximus card: a single-copy EffectCard for the Maximus effect. Its text states a cap of 3
 * barbells, and the cost is a longer block cooldown.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

public class MaximusCard : EffectCard<Maximus>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = false;
        // cdMultiplier scales the block cooldown, so 1.25 matches the +25% block cooldown line.
        block.cdMultiplier = 1.25f;
    }

    protected override string GetTitle() => "Maximus";
    protected override string GetDescription() => "Do you even lift?";
    protected override CardInfo.Rarity GetRarity() => ExtraRarity("Exotic", CardInfo.Rarity.Rare);
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat( true , "Barbells" , "<color=#FFF885>Max</color> of 3" ),
        Stat( false , "Block cooldown" , "+25%" ),
    ];
}
