/*
 * A card with no setup of its own that attaches the Seraph effect through EffectCard. The rise,
 * the charge, the five eyes and the cooldown are described only in text here.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class SeraphCard : EffectCard<Seraph>
    {
        protected override string GetTitle() => "Seraph";

        protected override string GetDescription() =>
            "Press E to rise to the middle of the map. " +
            "After 3 seconds, 5 eyes hunt down players.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardThemeColor.CardThemeColorType GetTheme() =>
            CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats()
        {
            // These stats are display text and match the description: 5 eyes, 3 s charge and 15 s
            // cooldown.
            return new[]
            {
                Stat(true, "Seeking eyes", "5"),
                Stat(false, "Charge time", "3s"),
                Stat(false, "Cooldown", "15s")
            };
        }
    }
}
