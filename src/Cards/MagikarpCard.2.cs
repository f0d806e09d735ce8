/*
 * Single-copy card granting the Magikarp fish-throwing ability, trading health for a faster
 * reload.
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
    public class MagikarpCard : EffectCard<Magikarp>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // 0.85 shortens reload time by 15%: a 2s reload becomes 1.7s.
            gun.reloadTime = 0.85f;
            // Max health is multiplied by 0.85, so 100 becomes 85.
            statModifiers.health = 0.85f;
        }

        protected override string GetTitle() => "Fish";
        protected override string GetDescription() => "Throw fish. Fish flop. Then fish big.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        /// <summary>
        /// The card's title and texts say Fish while the class and effect are named Magikarp; the
        /// "with E" row names the throw key.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            ZenCard.Stat(true, "with E", "Throw"),
            ZenCard.Stat(true, "Reload speed", "+15%"),
            ZenCard.Stat(false, "Health", "-15%"),
            ZenCard.Stat(false, "Cooldown", "10s"),
        };
    }
}
