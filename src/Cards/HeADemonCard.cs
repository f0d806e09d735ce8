/*
 * Defines the stackable Demon Mode card, a plain stat card that trades move speed for lifesteal,
 * extra health and damage spread over a longer time.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using ModdingUtils.Utils;
using UnityEngine.UI;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class HeADemonCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // allowMultiple true lets a player take the card again, and each copy carries the same
            // modifiers.
            cardInfo.allowMultiple = true;
            // Health and movementSpeed act as multipliers, so 1.3 and 0.7 appear in GetStats as
            // +30% and -30%. LifeSteal 0.3 appears as +30%, and secondsToTakeDamageOver 2 as +2s
            // of decay.
            statModifiers.lifeSteal = 0.3f;
            statModifiers.health = 1.3f;
            statModifiers.movementSpeed = 0.7f;
            statModifiers.secondsToTakeDamageOver = 2;
        }

        protected override string GetTitle()
        {
            return "Demon Mode";
        }
        protected override string GetDescription()
        {
            return "He on demon mode now";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Lifesteal", "+30%"),
                Stat(true, "Health", "+30%"),
                Stat(false, "Move speed", "-30%"),
                Stat(true, "Decay", "+2s")
            };
        }
    }
}
