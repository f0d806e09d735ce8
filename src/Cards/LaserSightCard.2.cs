/*
 * Single-copy card granting the LaserSight ability, which by its description draws where shots
 * land including bounces; setup changes no stats.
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
    public class LaserSightCard : EffectCard<LaserSight>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Laser Sight";
        protected override string GetDescription() => "Shows exactly where your bullets will land, bounces included.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        /// <summary>
        /// The one stat row uses a single space for both label and value, so the card shows a row
        /// without visible text.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, " ", " "),
        };
    }
}
