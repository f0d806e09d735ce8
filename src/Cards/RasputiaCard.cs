/*
 * Defines a stackable Uncommon card that slows movement, tints bullets pink and grants a flat 200
 * health instead of a health factor. OnAddCard raises both max and current health by FlatHealth.
 * OnRemoveCard subtracts it from max health and caps current health, so the two stay consistent.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Cards
{
    // Big, slow and pink.
    public class RasputiaCard : ZenCard
    {
        public const float FlatHealth = 200f;

        /// <summary>
        /// Opaque pink as RGBA (1, 0.35, 0.75, 1), used by both SetupCard and OnAddCard.
        /// </summary>
        internal static readonly Color Pink = new Color(1f, 0.35f, 0.75f, 1f);

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            statModifiers.movementSpeed = 0.8f;

            // Set on the setup gun here, and again on the player's gun in OnAddCard.
            gun.projectileColor = Pink;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            data.maxHealth += FlatHealth;
            data.health += FlatHealth;

            gun.projectileColor = Pink;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Max health never drops below 1: 300 becomes 100, but 150 would give -50 and is
            // clamped to 1.
            data.maxHealth = Mathf.Max(1f, data.maxHealth - FlatHealth);
            // Current health is capped at the new maximum, so 250 of 300 becomes 100 of 100.
            data.health = Mathf.Min(data.health, data.maxHealth);
        }

        protected override string GetTitle() => "Rasputia";

        protected override string GetDescription() => "How you dern?";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "HP", "+200"),
                Stat(true, "Bullets", "Pink"),
                Stat(false, "Movement speed", "-20%"),
            };
        }
    }
}
