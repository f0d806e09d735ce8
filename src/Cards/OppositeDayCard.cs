/*
 * Opposite Day card: a single-copy EffectCard for the OppositeDay effect, which the text ties to
 * reversing nearby enemies' controls for 2.5s on each block. Its only stat cost is a longer block
 * cooldown.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// Every block flips the controls for every enemy near you
public class OppositeDayCard : EffectCard<OppositeDay>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Setting allowMultiple to false keeps a second copy of this card from being offered.
        cardInfo.allowMultiple = false;
        block.cdMultiplier = 1.2f; // 20% longer block cooldown
    }

    protected override string GetTitle() => "Opposite Day";
    protected override string GetDescription() => "Every block flips the controls for every enemy near you.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    protected override CardInfoStat[] GetStats() =>
    [
        Stat(true, "Reversed controls", "2.5s"),
        Stat(false, "Block cooldown", "+20%"),
    ];
}
