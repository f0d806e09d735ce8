/*
 * Card granting the Bulber boulder ability through EffectCard<Bulber>, whose only stat change is a
 * slower rate of fire.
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
    public class BulberCard : EffectCard<Bulber>
    {
        /// <summary>
        /// Only the gun is adjusted here; the damage, knockback and cooldown rows below are not set
        /// in this method. 1f / 0.7f is about 1.43, and attackSpeed scales the delay between shots,
        /// so a 0.3s delay becomes about 0.43s and shots come at 70% of the old rate.
        /// </summary>
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // 30% slower attack speed = firing 30% less often.
            gun.attackSpeed = 1f / 0.7f;              
        }

        protected override string GetTitle() => "Bulber";
        protected override string GetDescription() => "Press Q to rip a boulder out of the ground and hurl it at your cursor.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Damage", "40"),
            ZenCard.Stat(true, "Knockback", "Absurd"),
            ZenCard.Stat(false, "Attack speed", "-30%"),
            ZenCard.Stat(false, "Cooldown", "5s"),
        };
    }
}
