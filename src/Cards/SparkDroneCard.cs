/*
 * A stackable card that gives one SparkDrone per copy. Each add creates a child GameObject under
 * the player, adds a SparkDrone component to it and records it in objectsAddedToPlayer. Each
 * remove finds the drones in that list and destroys the last one found, so adds and removes pair
 * one to one.
 */
using System.Linq;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards
{
    public class SparkDroneCard : ZenCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            var holder = new GameObject("Zen_SparkDrone");
            // worldPositionStays false places the holder at the player's local origin, so it moves
            // with the player.
            holder.transform.SetParent(player.transform, false);
            holder.AddComponent<SparkDrone>();
            characterStats.objectsAddedToPlayer.Add(holder);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The true argument includes inactive children, and the Contains filter keeps only
            // drones that this player's list still holds. For example, two copies give two
            // holders, and removing one copy destroys only the last of them.
            var drones = player.GetComponentsInChildren<SparkDrone>(true)
                .Where(d => d != null && characterStats.objectsAddedToPlayer.Contains(d.gameObject))
                .ToArray();
            if (drones.Length == 0) return;

            var dying = drones[drones.Length - 1].gameObject;
            // Removing the holder from the list before Destroy keeps the list from referencing an
            // object that Unity destroys at the end of the frame.
            characterStats.objectsAddedToPlayer.Remove(dying);
            Object.Destroy(dying);
        }

        protected override string GetTitle() => "Spark Drone";
        protected override string GetDescription() => "A drone orbits you and zaps the nearest enemy it can see.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                Stat(true, "Drone", "+1"),
                Stat(true, "Zap damage", "10% current HP"),
                Stat(true, "Zap cooldown", 2f.ToString("0.##") + "s"),
            };
        }
    }
}
