/*
 * Card granting the CtrlZ ability; it overrides no setup method, so it changes no stats, and its
 * rewind, health-return and cooldown figures exist here only as display strings.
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
    public class CtrlZCard : EffectCard<CtrlZ>
    {
        protected override string GetTitle() => "Ctrl+Z";
        protected override string GetDescription() => "Let me get a do-over, coach!";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        /// <summary>
        /// These rows are plain strings built for the card face.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Rewind", "3s"),
            ZenCard.Stat(true, "Lost health back", "70%"),
            ZenCard.Stat(false, "Cooldown", "10s"),
        };
    }
}
