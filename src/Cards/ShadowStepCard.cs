/*
 * Defines the card that grants the ShadowStep block effect. It limits the player to one copy,
 * applies the damage and block-cooldown drawbacks, and supplies the title, description, rarity,
 * theme and stat rows shown on the card.
 */
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class ShadowStepCard : EffectCard<ShadowStep>
    {
        protected override void SetupStats(CardInfo cardInfo, Gun gun,
            ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;

            // Drawback: -20% damage, +20% block cooldown.
            gun.damage = 0.8f;
            block.cdMultiplier = 1.2f;
        }

        protected override string GetTitle() => "Shadow Step";

        protected override string GetDescription()
            => "Blocking teleports you far ahead. Block again within 3 seconds to snap back, even if block is on cooldown.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats() => new[]
        {
            ZenCard.Stat(true, "Teleport range", "1.5x"),
            ZenCard.Stat(true, "Snap back", ShadowStep.ReturnWindow + "s"),
            ZenCard.Stat(false, "Damage", "-20%"),
            ZenCard.Stat(false, "Block cooldown", "+20%"),
        };
    }
}
