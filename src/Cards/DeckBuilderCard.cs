using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

// One extra block for every six cards held.
public class DeckBuilderCard : EffectCard<DeckBuilder>
{
    protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // The effect counts cards, not copies, so a second copy would add nothing.
        cardInfo.allowMultiple = false;
    }

    protected override string GetTitle() => "Deck Builder";
    protected override string GetDescription() => "The bigger your deck, the more you block: one extra block for every 6 cards you hold.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Blocks", "+1 per " + DeckBuilder.CardsPerBlock + " cards"),
    };
}
