using EvtaLix.Core;

namespace EvtaLix.Cards;

// Marker card: DoubleJeopardy (Effects/Specials.cs) counts these in each hand after every pick
// and gives the next other card picked a second time.
public class DoubleJeopardyCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        // Each copy held owes one more duplicate.
        cardInfo.allowMultiple = true;
    }

    protected override string GetTitle() => "Double Jeopardy";
    protected override string GetDescription() => "The next card you pick is given to you twice.";
    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Next card", "x2"),
    };
}
