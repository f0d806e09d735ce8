/*
 * Card whose setup only makes it stackable and keeps ModdingUtils from reassigning it; deleting
 * two cards and granting a Legendary, as its text says, is not done in this class.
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
    public class PrestigeCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // The try with an empty catch lets setup finish even if the additional-data lookup
            // throws, in which case the flag is not set.
            try {
                cardInfo.GetAdditionalData().canBeReassigned = false;
            } catch {
            }
        }

        protected override string GetTitle() => "Prestige";
        protected override string GetDescription() => "Click 2 of your own cards in your card bar. Both are deleted and you get a random Legendary.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Legendary", "+1"),
            ZenCard.Stat(false, "Cards", "-2"),
        };
    }
}
