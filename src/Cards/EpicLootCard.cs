/*
 * Grants one gifted card on pickup, filtered by rarity. OnAddCard looks up the Epic rarity once
 * and logs a warning when it is absent. It then gives CardGifts.Give a predicate that accepts Epic
 * cards, or Rare ones when no Epic rarity was found.
 */
using UnboundLib.Cards;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Epic Loot: gives a random Epic card. Falls back to Rare if Epic rarity doesn't exist.
    public class EpicLootCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            AllowReAdd(cardInfo);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The early return keeps re-added copies from handing out another gift.
            if (IsReAdd()) return;
            var epic = EpicRarity.Get();
            if (epic == null) Debug.LogWarning("[EvtaLix] Epic Loot: Epic rarity not found, giving a Rare instead.");

            // Copies of this card are excluded from the pool. This matters under the Rare
            // fallback, because this card is itself Rare and could otherwise gift itself.
            CardGifts.Give(player, 1, c =>
                     c.GetComponent<EpicLootCard>() == null &&
                     (epic.HasValue ? c.rarity == epic.Value : c.rarity == CardInfo.Rarity.Rare),
                     "Epic Loot");
        }

        protected override string GetTitle() => "Epic Loot";
        protected override string GetDescription() => $"Crack open the chest. Gives you a random {EpicRarity.Tag} card.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override CardInfoStat[] GetStats() => new[] { Stat(true, EpicRarity.Tag, "+1") };
    }
}
