/*
 * Card granting the Snowball ability with no setup override, so it changes no stats.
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
    public class SnowballCard : EffectCard<Snowball>
    {
        protected override string GetTitle() => "Snowball";
        protected override string GetDescription() => "Hold block to roll a snowball above your head. Let go to throw it.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        /// <summary>
        /// "20-75" is a text range for the card face; no damage is computed in this class.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Snowball damage", "20-75"),
            ZenCard.Stat(false, "Cooldown", "5s"),
        };
    }
}
