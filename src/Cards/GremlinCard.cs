/*
 * Defines a stackable Uncommon card that shrinks the player and speeds up movement and blocking,
 * using only stat factors.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // Tiny and fast. Don't get it wet.
    public class GremlinCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            // 0.7 is the size factor behind the "Size -30%" line.
            statModifiers.sizeMultiplier = 0.7f;

            statModifiers.movementSpeed = 1.2f;
            // 0.75 shortens block cooldown to three quarters, which the stat line lists as a
            // positive "-25%".
            block.cdMultiplier = 0.75f;
        }

        protected override string GetTitle() => "Gremlin";

        protected override string GetDescription() => "Rule #1: don't get it wet. Rule #2: never feed it after midnight. Rule #3: too late.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Movement speed", "+20%"),
                Stat(true, "Block cooldown", "-25%"),
                Stat(true, "Size", "-30%"),
            };
        }
    }
}
