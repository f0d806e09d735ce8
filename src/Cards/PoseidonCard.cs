/*
 * Defines the card that grants the Poseidon key ability. Its stats are built from Poseidon's
 * constants, so the card text matches the effect.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class PoseidonCard : EffectCard<Poseidon>
    {
        protected override string GetTitle() => "Poseidon";

        protected override string GetDescription() =>
            "Press X to dump water on the nearest enemy.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

        protected override CardInfoStat[] GetStats()
        {
            // The int casts truncate, so Life 3f and CooldownSeconds 6f show as 3s and 6s.
            return new[]
            {
                ZenCard.Stat(true, "Water lifetime", $"{(int)Poseidon.Life}s"),
                ZenCard.Stat(true, "Water", "Following"),
                ZenCard.Stat(false, "Cooldown", $"{(int)Poseidon.CooldownSeconds}s")
            };
        }
    }
}
