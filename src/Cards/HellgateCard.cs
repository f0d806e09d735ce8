/*
 * Card granting the Hellgate ability with no setup override, so it changes no stats; the
 * block-triggered portal comes from the Hellgate effect type.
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
    public class HellgateCard : EffectCard<Hellgate>
    {
        protected override string GetTitle() => "Hellgate";
        protected override string GetDescription() => "Blocking opens a portal to hell under the closest enemy.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        /// <summary>
        /// Damage per second, portal time and cooldown appear here only as display strings.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Dmg/s", "30"),
            ZenCard.Stat(true, "Portal", "4s"),
            ZenCard.Stat(false, "Cooldown", "12s"),
        };
    }
}
