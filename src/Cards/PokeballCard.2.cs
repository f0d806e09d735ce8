/*
 * Single-copy card granting the Pokeball throwing ability; setup changes no stats.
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
    public class PokeballCard : EffectCard<Pokeball>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only setup step: keeps further copies away from a player who holds one.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Pokeball";
        protected override string GetDescription() => "Throw it at an enemy. Gotta catch 'em all.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        /// <summary>
        /// The catch and escape rows read 10% and 90%, summing to 100%; the "with F" row names the
        /// throw key.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "with F", "Throw"),
            ZenCard.Stat(true, "Catch", "10%"),
            ZenCard.Stat(true, "Escape", "90%"),
        };
    }
}
