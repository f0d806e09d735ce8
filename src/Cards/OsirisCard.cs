/*
 * Defines the stackable Osiris card, a plain stat card that adds a revive and extra health at the
 * cost of move speed and reload time.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class OsirisCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // respawns 1 is the +1 revive row in GetStats; since allowMultiple is true, each copy
            // taken carries its own +1.
            statModifiers.respawns = 1;
            statModifiers.health = 1.5f;
            statModifiers.movementSpeed = 0.65f;
            // reloadTime 1.3 acts as a multiplier and appears as +30% reload time. Health 1.5 and
            // movementSpeed 0.65 appear as +50% and -35%.
            gun.reloadTime = 1.3f;
        }

        protected override string GetTitle()
        {
            return "Osiris";
        }
        protected override string GetDescription()
        {
            return "Lord of the dead. Death is more of a suggestion.";
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Revive", "+1"),
                Stat(true, "Health", "+50%"),
                Stat(false, "Move speed", "-35%"),
                Stat(false, "Reload time", "+30%")
            };
        }
    }
}
