/*
 * Stackable card that multiplies reload time by 0.6 and move speed by 0.7.
 */
using UnityEngine;
using Photon.Pun;
using Sonigon;
using Sonigon.Internal;
using UnboundLib; 
using UnboundLib.Cards;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class TortoiseCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Stacking compounds both multipliers: two copies give reload ×0.36 and move speed
            // ×0.49.
            cardInfo.allowMultiple = true;
            // 0.6 shortens reload, so a 2s reload becomes 1.2s.
            gun.reloadTime = 0.6f;
            statModifiers.movementSpeed = 0.7f;
        }
    
        protected override string GetTitle() => "Tortoise";
        protected override string GetDescription() => "Slow and steady...";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        /// <summary>
        /// The reload row is marked positive, in line with the shorter reload time set above.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Reload speed", "-40%"),
            ZenCard.Stat(false, "Move speed", "-30%"),
        };
    }
}
