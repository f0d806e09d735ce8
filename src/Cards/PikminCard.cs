/*
 * Defines a non-stackable Rare card bound to the Pikmin effect type that slows block cooldown by
 * 15%. The buddy count and latched damage shown on it are text, not values set in this class.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Five little buddies. Latch on. Fling them with block.
    public class PikminCard : EffectCard<Pikmin>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;

            // 1.15 is the "+15%" block cooldown line. The description ties blocking to throwing a
            // buddy, so a longer cooldown means fewer throws.
            block.cdMultiplier = 1.15f;
        }

        protected override string GetTitle() => "Pikmin";

        protected override string GetDescription() => "5 little buddies follow you. Block to throw one at the closest enemy.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Buddies", "5"),
                Stat(true, "Latched dmg/s", "10% max HP"),
                Stat(false, "Block cooldown", "+15%"),
            };
        }
    }
}
