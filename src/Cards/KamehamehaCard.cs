/*
 * Single-copy card granting the Kamehameha ability, with its rarity taken from ZenCard.ExtraRarity
 * rather than a built-in value.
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
    public class KamehamehaCard : EffectCard<Kamehameha>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy per player; no stats are changed.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Kamehameha";
        protected override string GetDescription() => "KAME KAMEEEE";
        /// <summary>
        /// Asks ZenCard.ExtraRarity for the rarity named "Legendary", passing Rare as the second
        /// argument; ZenStateCard makes the same call.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => ZenCard.ExtraRarity("Legendary", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        /// <summary>
        /// The first argument of each row marks it positive or negative: the C key row is positive,
        /// charge-up and cooldown are negative.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "with C", "Activate"),
            ZenCard.Stat(false, "Charge-up", "1.5s"),
            ZenCard.Stat(false, "Cooldown", "20s"),
        };
    }
}
