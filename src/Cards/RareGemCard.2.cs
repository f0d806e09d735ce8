/*
 * Stackable rare card that, on being added, registers the player with Mulligan for the Rare
 * rarity; it changes no stats.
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
    public class RareGemCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // Marks the card as not reassignable through ModdingUtils; the empty catch lets setup
            // complete if that lookup throws.
            try {
                cardInfo.GetAdditionalData().canBeReassigned = false;
            } catch {
            }
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Runs once per copy added, handing Mulligan the player and Rare; this method does
            // nothing else.
            Mulligan.Add(player, CardInfo.Rarity.Rare);
        }

        protected override string GetTitle() => "Rare Gem";
        protected override string GetDescription() => "Shuffle the deck. Your new hand is nothing but Rare cards.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Shuffle", "Rare"),
        };
    }
}
