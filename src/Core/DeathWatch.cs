using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace EvtaLix.Core
{
    // The game has no death event we can subscribe to, so watch for the dead flag flipping on and
    // act in LateUpdate. Reports where the player died and the last player who hurt them.

    public class DeathWatch : MonoBehaviour, IZenPersistent
    {
        public static event Action<Player, Vector2, Player> OnDied;

        static readonly Dictionary<int, bool> wasDead = new Dictionary<int, bool>();
        static readonly Dictionary<int, Vector2> lastPos = new Dictionary<int, Vector2>();
        internal static readonly Dictionary<int, int> lastAttacker = new Dictionary<int, int>();
        static DeathWatch instance;

        /// <summary>
        /// Keeps a single watcher; a destroyed one is recreated on the next call.
        /// </summary>
        public static void Ensure()
        {
            if (instance != null) return;
            var go = new GameObject("Zen_DeathWatch");
            go.transform.SetParent(ZenSprites.Root, false);
            instance = go.AddComponent<DeathWatch>();
        }

        // Each point starts with no attackers on record.
        void Start() { ZenCleanup.OnReset += lastAttacker.Clear; }
        void OnDestroy() { ZenCleanup.OnReset -= lastAttacker.Clear; }

        void LateUpdate()
        {
            if (PlayerManager.instance == null) return;
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null || p.data == null) continue;
                bool dead = p.data.dead;
                // Recorded only while alive, so the reported spot is the last live one; a player
                // never seen alive reports (0,0).
                if (!dead) lastPos[p.playerID] = p.transform.position;
                // A missing entry reads false, so a player already dead when first seen fires
                // once.
                wasDead.TryGetValue(p.playerID, out bool was);
                // A revived player starts a new life with no attacker on record.
                if (!dead && was) lastAttacker.Remove(p.playerID);
                wasDead[p.playerID] = dead;
                if (dead && !was)
                {
                    lastPos.TryGetValue(p.playerID, out var at);
                    Player killer = null;
                    // Killer is null when nobody else has hurt the player.
                    if (lastAttacker.TryGetValue(p.playerID, out int id)) killer = ZenUtil.GetPlayer(id);
                    // A throwing handler is logged, and the remaining players are still checked.
                    try { OnDied?.Invoke(p, at, killer); }
                    catch (Exception e) { Debug.LogError($"[EvtaLix] death hook: {e}"); }
                }
            }
        }
    }

    // Records who hurt whom: DoDamage receives the attacker as its fifth argument.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new Type[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    internal static class LastAttackerPatch
    {
        // Runs after DoDamage. Self-damage is ignored, so it never replaces another attacker, and
        // errors are swallowed.
        static void Postfix(HealthHandler __instance, object[] __args)
        {
            try
            {
                var attacker = __args[4] as Player;
                var victim = __instance.GetComponentInParent<Player>();
                if (attacker != null && victim != null && attacker != victim)
                    DeathWatch.lastAttacker[victim.playerID] = attacker.playerID;
            }
            catch { }
        }
    }
}
