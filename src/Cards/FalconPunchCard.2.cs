/*
 * Card granting the FalconPunch ability; its setup changes no stats and only forbids more than one
 * copy.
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
    public class FalconPunchCard : EffectCard<FalconPunch>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Keeps the card out of later draws for a player who already has it, so one player
            // holds at most one copy.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Falcon Punch";
        protected override string GetDescription() => "Wind up a flaming punch, then rocket forward and send the first enemy you hit flying.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        /// <summary>
        /// "with V" is display text naming the key; no key binding is set in this class.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "with V", "Punch"),
            ZenCard.Stat(true, "Punch dmg", "90"),
            ZenCard.Stat(false, "Cooldown", "10s"),
        };
    }
}
