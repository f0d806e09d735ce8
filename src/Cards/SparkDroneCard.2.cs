/*
 * Gives each copy of a stackable card its own drone. OnAddCard creates a child GameObject under
 * the player carrying a SparkDrone component and records it in objectsAddedToPlayer. OnRemoveCard
 * unregisters and destroys the last drone found under the player.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;
using EvtaLix.Effects;

namespace EvtaLix.Cards;

/// <summary>
/// One spark drone per copy, added as a child GameObject of the player.
/// Removing a copy destroys the most recently added drone.
/// </summary>
public class SparkDroneCard : ZenCard
{
    public override void SetupCard(CardInfo cardInfo, Gun gun,
        ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
    {
        cardInfo.allowMultiple = true;
    }

    public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo,
        CharacterData data, HealthHandler health, Gravity gravity,
        Block block, CharacterStatModifiers characterStats)
    {
        var go = new GameObject("Zen_SparkDrone");
        // Passing false keeps local coordinates, so the drone starts at the player's origin
        // instead of the world origin.
        go.transform.SetParent(player.transform, false);
        go.AddComponent<SparkDrone>();

        // Recording the drone here lets OnRemoveCard take the same object back out of the list
        // before destroying it.
        characterStats.objectsAddedToPlayer.Add(go);
    }

    public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo,
        CharacterData data, HealthHandler health, Gravity gravity,
        Block block, CharacterStatModifiers characterStats)
    {
        // Passing true includes inactive drones, so a disabled drone can still be removed.
        var drones = player.GetComponentsInChildren<SparkDrone>(true);

        if (drones.Length > 0)
        {
            // With no drones found, removal does nothing.
            var go = drones[drones.Length - 1].gameObject;
            characterStats.objectsAddedToPlayer.Remove(go);
            Object.Destroy(go);
        }
    }

    protected override string GetTitle() => "Spark Drone";

    protected override string GetDescription()
        => "A drone orbits you and zaps the nearest enemy it can see.";

    protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

    protected override CardThemeColor.CardThemeColorType GetTheme()
        => CardThemeColor.CardThemeColorType.TechWhite;

    /// <summary>
    /// 20f with "0" formats to "20", and 2f with "0.##" formats to "2", which shows as "2s".
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        Stat(true, "Drone",         "+1"),
        Stat(true, "Zap damage",    20f.ToString("0")),
        Stat(true, "Zap cooldown",  2f.ToString("0.##") + "s"),
    };
}
