/*
 * Card that, on being added, gives the player three extra cards: one Common, one Uncommon and one
 * Rare, each drawn by CardGifts with a rarity filter.
 */
using UnityEngine;
using Photon.Pun;
using Sonigon;
using Sonigon.Internal;
using UnboundLib; 
using UnboundLib.Cards;
using ModdingUtils.Extensions;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class GachaAddictCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // canBeReassigned false keeps ModdingUtils from moving this card to another player;
            // the empty catch lets setup finish even if the extension lookup throws.
            try {
                cardInfo.GetAdditionalData().canBeReassigned = false;
            } catch {
            }
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Each call asks for one card matching its predicate, so the gifts come in order
            // Common, Uncommon, Rare.
            CardGifts.Give(player, 1, c => c.rarity == CardInfo.Rarity.Common);
            CardGifts.Give(player, 1, c => c.rarity == CardInfo.Rarity.Uncommon);
            // The extra check stops the Rare gift from being another Gacha Addict, which is itself
            // Rare and would give three more cards on being added, and so on.
            CardGifts.Give(player, 1, c => c.rarity == CardInfo.Rarity.Rare && c.GetComponent<GachaAddictCard>() == null);
        }

        protected override string GetTitle() => "Gacha Addict";
        protected override string GetDescription() => "One more pull. Just one more. Gives you a random Common, Uncommon and Rare card.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Common", "+1"),
            ZenCard.Stat(true, "Uncommon", "+1"),
            ZenCard.Stat(true, "Rare", "+1"),
        };
    }
}
