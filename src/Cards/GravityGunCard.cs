/*
 * Defines the Gravity Gun card's stat changes and card text; the pick-up-and-throw behaviour comes
 * from the GravityGun type passed to EffectCard.
 */
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    /// <summary>
    /// Gravity Gun: middle mouse picks up the enemy or object under the cursor. Middle mouse or
    /// left click throws it; while held, no shooting.
    /// </summary>
    public class GravityGunCard : EffectCard<GravityGun>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Marks the card as not allowed in multiples.
            cardInfo.allowMultiple = false;
            // These values are multipliers: 1.25 is listed as +25% Health and 0.85 as -15% block
            // cooldown in GetStats.
            statModifiers.health = 1.25f;
            block.cdMultiplier = 0.85f;
            // GetStats lists this 1.15 as a drawback, -15% attack speed.
            gun.attackSpeed = 1.15f;
        }

        protected override string GetTitle() => "Gravity Gun";
        protected override string GetDescription() => "Middle mouse picks up the enemy or object under your cursor. Middle mouse or left click throws it. No shooting while holding - and held enemies can't shoot. They block to break free.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        /// <summary>
        /// Lines passed true are the buffs and the line passed false is the drawback, matching the
        /// SetupStats values above.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(true, "Health", "+25%"),
            ZenCard.Stat(true, "Block cooldown", "-15%"),
            ZenCard.Stat(false, "Attack speed", "-15%"),
        };
    }
}
