/*
 * Defines a stackable Rare card with its own art file that, at setup, marks its card info as not
 * reassignable through the ModdingUtils extension data. The rest of the class only supplies title,
 * text, rarity, theme and one stat line.
 */
using ModdingUtils.Extensions;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Take two cards from your next hand.
    public class CardSharkCard : ZenCard
    {
        protected override string ArtName => "Card_CardShark.png";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // Any exception from getting or writing the extension data is swallowed, so card setup
            // still completes if the flag cannot be set.
            try { cardInfo.GetAdditionalData().canBeReassigned = false; }
            catch { }
        }

        protected override string GetTitle() => "Card Shark";

        protected override string GetDescription() => "Take 2 cards from your next hand.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { Stat(true, "Picks next hand", "+1") };
        }
    }
}
