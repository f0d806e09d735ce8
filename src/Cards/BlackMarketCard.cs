/*
 * Defines a stackable Rare card that cuts health to 31% and, on a first add, hands a
 * Legendary-or-Rare rarity to Mulligan.Add for the player. SetupCard registers the card for
 * re-adds. OnAddCard checks IsReAdd first, so the hand is queued once per real pick.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Naught but Legendaries.
    public class BlackMarketCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // The factor 0.31 matches the "-69%" stat line, since 1 - 0.31 = 0.69.
            statModifiers.health = 0.31f;

            AllowReAdd(cardInfo);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (IsReAdd())
            {
                return;
            }

            // Legendary() returns a nullable rarity. When it yields null, the ?? below passes Rare
            // instead, so the extra hand is still added.
            CardInfo.Rarity? legendary = LegendaryGift.Legendary();

            Mulligan.Add(player, legendary ?? CardInfo.Rarity.Rare);
        }

        protected override string GetTitle() => "Black Market";

        protected override string GetDescription() => "No questions asked. Pick from a hand of nothing but <color=#FFF885>Legendary</color> cards.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "<color=#FFF885>Legendary</color> hand", "+1"),
                Stat(false, "Health", "-69%"),
            };
        }
    }
}
