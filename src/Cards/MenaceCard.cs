/*
 * Defines a stackable Uncommon card that overrides no add or remove handler. Beyond the stacking
 * flag, it supplies only a title, text, rarity, theme and one stat line.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class MenaceCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle() => "Menace";

        protected override string GetDescription() => "Pick a stat. Every enemy has it reset to default.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Enemy stat", "Reset"),
            };
        }
    }
}
