/*
 * Single-copy card granting the ZenState ability, with half again as much health and one extra
 * respawn.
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
    public class ZenStateCard : EffectCard<ZenState>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // Multiplies max health: 100 becomes 150.
            statModifiers.health = 1.5f;
            // respawns adds lives, so a player with none gets one revive; the single-copy limit
            // keeps this at one.
            statModifiers.respawns = 1;
        }

        protected override string GetTitle() => "Zen State";
        protected override string GetDescription() => "Stand still for 1.5s to find your inner peace and heal. Come back from death lighter and faster.";
        /// <summary>
        /// Same ExtraRarity call as KamehamehaCard, with Rare as the second argument.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => ZenCard.ExtraRarity("Legendary", CardInfo.Rarity.Rare);
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "Health", "+50%"),
            ZenCard.Stat(true,  "Revive", "+1"),
        };
    }
}
