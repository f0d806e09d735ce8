/*
 * Card whose setup only makes it stackable and exempt from ModdingUtils reassignment; the
 * copy-a-card choice on its face is not handled in this class.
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
    public class PickpocketCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // Sets the ModdingUtils extra-data flag so this card is not reassigned; the empty
            // catch keeps setup going if reading that extra data throws.
            try {
                cardInfo.GetAdditionalData().canBeReassigned = false;
            } catch {
            }
        }

        protected override string GetTitle() => "Pickpocket";
        protected override string GetDescription() => "Right after you pick this, click any card in an enemy's card bar to get a copy of it.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Card", "Copied"),
        };
    }
}
