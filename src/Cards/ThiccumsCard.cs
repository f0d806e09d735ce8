/*
 * A stackable card that changes only stat modifiers, trading speed and size for a large health
 * increase.
 */
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    public class ThiccumsCard : ZenCard
    {
        public override void SetupCard(
            CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // These values match GetStats. 3 is shown as +200% max health, 0.7 as -30% move speed
            // and 1.3 as +30% size. A value of 1 would mean no change, so each line shows its
            // difference from 1 as a percentage.
            statModifiers.health = 3f;
            statModifiers.movementSpeed = 0.7f;
            statModifiers.sizeMultiplier = 1.3f;
        }

        protected override string GetTitle() => "Thiccums";

        protected override string GetDescription() =>
            "Dummy thicc. The clapping is deafening.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.DefensiveWhite;

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Stat(true, "Max health", "+200%"),
                Stat(false, "Move speed", "-30%"),
                Stat(false, "Size", "+30%")
            };
        }
    }
}
