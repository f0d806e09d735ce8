/*
 * A single-copy card that trades projectile speed, damage and reload time for homing bullets.
 * SetupCard sets the stat multipliers. OnAddCard adds the "homing" entry to the holder's gun
 * through VanillaBullets, and OnRemoveCard takes it back.
 */
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class DeadshotDaiquiriCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // GetStats lists each multiplier as a percent change: 0.75 as -25% projectile speed
            // and -25% damage, and reload time 1.25 as -25% reload speed.
            gun.projectileSpeed = 0.75f;
            gun.damage = 0.75f;
            gun.reloadTime = 1.25f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            VanillaBullets.Add(gun, "homing");
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Uses the same gun and the same "homing" key as OnAddCard, so the add and the remove
            // stay paired.
            VanillaBullets.Remove(gun, "homing");
        }

        protected override string GetTitle() => "Deadshot Daiquiri";
        protected override string GetDescription() => " ";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Bullets", "Homing"),
                Stat(false, "Projectile speed", "-25%"),
                Stat(false, "Damage", "-25%"),
                Stat(false, "Reload speed", "-25%"),
            };
        }
    }
}
