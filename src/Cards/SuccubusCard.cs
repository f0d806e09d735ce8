/*
 * Defines a stackable Uncommon card made only of stat changes: more health, lifesteal, damage
 * spread over time and extra jumps. Its description is blank, so the stat lines carry its text.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    // Lifesteal, slower damage intake and extra jumps.
    public class SuccubusCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            statModifiers.health = 1.15f;
            statModifiers.lifeSteal = 0.25f;
            // 1.5 matches the "Decay +1.5s" line and numberOfJumps 3 the "Jumps +3" line. Health
            // 1.15 is "+15%" and lifeSteal 0.25 is "+25%".
            statModifiers.secondsToTakeDamageOver = 1.5f;
            statModifiers.numberOfJumps = 3;
        }

        protected override string GetTitle() => "Succubus";

        protected override string GetDescription() => " ";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Health", "+15%"),
                Stat(true, "Lifesteal", "+25%"),
                Stat(true, "Decay", "+1.5s"),
                Stat(true, "Jumps", "+3"),
            };
        }
    }
}
