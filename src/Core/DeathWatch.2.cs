using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>
    /// One alive→dead transition, fired for every player, with the position at death and the last
    /// known attacker. Cards that react to a death subscribe here instead of each polling the dead flag.
    /// </summary>
    public class DeathWatch : MonoBehaviour, IZenPersistent
    {
        private static DeathWatch instance;

        public static event System.Action<Player, Vector2, Player> OnDied;   // victim, position at death, killer (null if unknown)
        /// <summary>
        /// Keyed by playerID; entries are never cleared, so a reused ID inherits the previous dead
        /// state and attacker.
        /// </summary>
        private static readonly Dictionary<int, bool> wasDead = new Dictionary<int, bool>();
        private static readonly Dictionary<int, Vector2> lastPos = new Dictionary<int, Vector2>();
        internal static readonly Dictionary<int, int> lastAttacker = new Dictionary<int, int>();   // victimId → attackerId

        /// <summary>Idempotent — call from any card's Start.</summary>
        public static void Ensure()
        {
            if (instance != null) { return; }
            GameObject go = new GameObject("Zen_DeathWatch");
            go.transform.SetParent(ZenSprites.Root, false);
            instance = go.AddComponent<DeathWatch>();
        }

        // Each point starts with no attackers on record.
        private void Start() { ZenCleanup.OnReset += lastAttacker.Clear; }
        private void OnDestroy() { ZenCleanup.OnReset -= lastAttacker.Clear; }

        private void LateUpdate()
        {
            if (PlayerManager.instance == null) { return; }
            foreach (Player player in PlayerManager.instance.players)
            {
                if (player == null || player.data == null) { continue; }
                bool dead = player.data.dead;
                // Only updated while alive, so after death it still holds the last living
                // position.
                if (!dead) { lastPos[player.playerID] = player.transform.position; }
                bool wasDeadBefore;
                // A player not yet seen counts as not dead before, so one already dead on first
                // sight fires once.
                wasDead.TryGetValue(player.playerID, out wasDeadBefore);
                // A revived player starts a new life with no attacker on record.
                if (!dead && wasDeadBefore) { lastAttacker.Remove(player.playerID); }
                wasDead[player.playerID] = dead;
                if (dead && !wasDeadBefore)
                {
                    Vector2 pos;
                    lastPos.TryGetValue(player.playerID, out pos);
                    Player killer = null;
                    int attackerId;
                    if (lastAttacker.TryGetValue(player.playerID, out attackerId)) { killer = ZenUtil.GetPlayer(attackerId); }
                    // Guarded so one failing subscriber does not stop the loop for other players
                    // this frame.
                    try { OnDied?.Invoke(player, pos, killer); }
                    catch (System.Exception e) { Debug.LogError("[EvtaLix] death hook: " + e); }
                }
            }
        }
    }

    /// <summary>Records who last damaged whom, so OnDied can name a killer.</summary>
    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new Type[]
    {
        typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject),
        typeof(Player), typeof(bool), typeof(bool), typeof(bool)
    })]
    internal static class LastAttackerPatch
    {
        private static void Postfix(HealthHandler __instance, object[] __args)
        {
            try
            {
                // Argument 4 of the matched overload is the damaging Player.
                Player attacker = __args[4] as Player;
                Player victim = __instance.GetComponentInParent<Player>();
                // Self-damage is not recorded, so the earlier attacker stays the named killer.
                if (attacker != null && victim != null && attacker != victim)
                {
                    DeathWatch.lastAttacker[victim.playerID] = attacker.playerID;
                }
            }
            catch { }
        }
    }
}
