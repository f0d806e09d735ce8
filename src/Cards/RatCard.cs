/*
 * Defines the stackable Rat card. SetupCard applies speed, size and cooldown multipliers, and
 * OnAddCard removes one bounce directly from the gun when the card is added.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using ModdingUtils.Utils;
using UnityEngine.UI;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class RatCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            statModifiers.movementSpeed = 1.2f;  // rat is pretty fast 🐀🐀🐀
            // Time multipliers below 1 make actions faster. A shot delay of 5/6 gives 1 / (5/6) =
            // 1.2, the +20% attack speed in GetStats, and 3/4 cuts reload time and block cooldown
            // by 25%.
            gun.attackSpeed = 5 / 6f;  // it shoots faster
            gun.reloadTime = 3 / 4f;
            statModifiers.sizeMultiplier = 3 / 4f;  // any rat smaller than this would be invincible due to collision issues
            block.cdMultiplier = 3 / 4f;  // rats are tic tac
            statModifiers.health = 3 / 4f;  // rats are STINKY :(
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The bounce is taken off the live gun rather than through card stats, and only while
            // reflects is above zero. A player with no bounces therefore keeps reflects at 0
            // instead of going negative.
            if (gun.reflects > 0)
            {
                gun.reflects -= 1;  // bounces are for peasants
            }
        }

        protected override string GetTitle()
        {
            return "Rat";
        }
        protected override string GetDescription()
        {
            return "Stinky little shit.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.NatureBrown;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Move speed", "+20%"),
                Stat(true, "Attack speed", "+20%"),
                Stat(true, "Reload time", "-25%"),
                Stat(true, "Block cooldown", "-25%"),
                Stat(true, "Size", "-25%"),
                Stat(false, "Health", "-25%"),
                Stat(false, "Bounces", "-1"),
            };
        }
    }
}
