/*
 * Card granting the Kirby bullet-inhaling ability, limited to one copy, with no stat changes in
 * setup.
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
    public class KirbyCard : EffectCard<Kirby>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The only setup step; damage per bullet, inhale limit and cooldown are not set in
            // this method.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Kirby";
        protected override string GetDescription() => "Hold block to inhale enemy bullets. Let go to spit them out as a star.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        /// <summary>
        /// These rows are text for the card face: "15 dmg", "Max 3s" and "6s" are strings, not
        /// values read by this class.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "per bullet", "15 dmg"),
            ZenCard.Stat(false, "Inhale", "Max 3s"),
            ZenCard.Stat(false, "Cooldown", "6s"),
        };
    }
}
