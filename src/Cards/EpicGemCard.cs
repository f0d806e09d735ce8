/*
 * Gives a one-time deck reshuffle toward a single rarity when the card is taken. SetupCard marks
 * the card as stackable and re-addable. OnAddCard then passes the chosen rarity to Mulligan.Add.
 */
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Epic Gem: shuffles the deck into a hand of Epic cards
    // (uses RarityLib's "Epic" rarity if present, falls back to Rare).
    public class EpicGemCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            AllowReAdd(cardInfo);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The early return when IsReAdd() is true keeps a re-added copy from triggering a
            // second reshuffle.
            if (IsReAdd()) return;
            Mulligan.Add(player, EpicRarity.Get() ?? CardInfo.Rarity.Rare);
        }

        protected override string GetTitle() => "Epic Gem";
        protected override string GetDescription() => $"Shuffle the deck. Your new hand is nothing but {EpicRarity.Tag} cards.";
        /// <summary>
        /// Rare is this card's own place in the draw pool, not the rarity of the hand it produces.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, "Shuffle", EpicRarity.Tag) };
    }
}
