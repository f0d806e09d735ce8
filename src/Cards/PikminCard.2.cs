/*
 * Single-copy card granting the Pikmin buddies ability, paid for with a longer block cooldown.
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
    public class PikminCard : EffectCard<Pikmin>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // cdMultiplier scales block cooldown, so 1.15 turns a 4s cooldown into 4.6s; with one
            // copy allowed it is applied once.
            block.cdMultiplier = 1.15f;
        }

        protected override string GetTitle() => "Pikmin";
        protected override string GetDescription() => "5 little buddies follow you. Block to throw one at the closest enemy.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
        /// <summary>
        /// The buddy count and latched damage rows are strings for the card face, not values set
        /// here.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Buddies", "5"),
            ZenCard.Stat(true, "Latched dmg/s", "6"),
            ZenCard.Stat(false, "Block cooldown", "+15%"),
        };
    }
}
