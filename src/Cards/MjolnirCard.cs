/*
 * Registers the Mjolnir card, a Rare card whose throw-and-teleport behaviour comes from the
 * Mjolnir effect type. It overrides no setup method, so it keeps whatever the base class sets.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using Photon.Pun;
using ModdingUtils.Utils;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class MjolnirCard : EffectCard<EvtaLix.Effects.Mjolnir>
    {
        protected override string GetTitle()
        {
            return "Mjolnir";
        }
        protected override string GetDescription()
        {
            return "Middle mouse to throw the hammer. Middle mouse again to teleport to it.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
        protected override CardInfoStat[] GetStats()
        {
            // Display text only: the 0.5s stun and 5s cooldown are not set in this class.
            return new CardInfoStat[]
            {
                Stat(true, "", "Are you worthy?"),
                Stat(true, "Teleport strike", "0.5s stun"),
                Stat(false, "Cooldown", "5s")
            };
        }
    }
}
