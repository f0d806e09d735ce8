/*
 * Stackable common card giving more ammo and a faster reload for less health.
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
    public class RaccoonCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Copies stack: ammo adds (+3 each, so two picks give +6) while reload and health
            // multiply (0.85² ≈ 0.72, 0.9² = 0.81).
            cardInfo.allowMultiple = true;
            gun.ammo = 3;
            // 0.85 shortens reload time, so a 2s reload becomes 1.7s.
            gun.reloadTime = 0.85f;
            statModifiers.health = 0.9f;
        }
    
        protected override string GetTitle() => "Raccoon";
        protected override string GetDescription() => "A trash panda digs extra ammo out of the garbage.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Ammo", "+3"),
            ZenCard.Stat(true, "Reload time", "-15%"),
            ZenCard.Stat(false, "Health", "-10%")
    };
    }
}
