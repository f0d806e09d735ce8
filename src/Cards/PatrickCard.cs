/*
 * Defines a non-stackable Uncommon card bound to the Patrick effect type that lowers damage and
 * movement speed by 15% each. Its description is a single space, so the three stat lines are its
 * only visible text.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Long-legged.
    public class PatrickCard : EffectCard<Patrick>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;

            // Both 0.85 factors map to the "-15%" lines. The "+500%" leg length line is not set by
            // anything in this class.
            gun.damage = 0.85f;
            statModifiers.movementSpeed = 0.85f;
        }

        protected override string GetTitle() => "Patrick";

        protected override string GetDescription() => " ";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Leg length", "+500%"),
                Stat(false, "Damage", "-15%"),
                Stat(false, "Move speed", "-15%"),
            };
        }
    }
}
