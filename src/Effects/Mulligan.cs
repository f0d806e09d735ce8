/*
 * Keeps a per-player queue of extra picks and plays them out after each pick phase: Add appends an
 * entry, optionally holding a rarity, and the pick-end hook takes each player's entries in order,
 * sets the rarity restriction when one is given, runs a single pick for that player, and fires the
 * pick start and end hooks around it. Register must run before any of this takes effect, and a new
 * game drops anything still queued.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib.GameModes;
using UnityEngine;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Mulligan: queues extra picks per player, optionally restricted to one
    /// rarity. Queued picks run at the end of each pick phase, and the queue is
    /// cleared when a game starts.
    /// </summary>
    public static class Mulligan
    {
        // per playerID: queued extra picks, each with an optional rarity filter
        private static readonly Dictionary<int, List<CardInfo.Rarity?>> pending = new Dictionary<int, List<CardInfo.Rarity?>>();
        private static bool registered;

        public static void Register()
        {
            if (registered) return;
            registered = true;
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, _ => ExtraPicks());
            GameModeManager.AddHook(GameModeHooks.HookGameStart, _ => { pending.Clear(); return ExtraPicksNone(); });
        }

        private static IEnumerator ExtraPicksNone() { yield break; }

        public static void Add(Player player, CardInfo.Rarity? only = null)
        {
            // A null entry means an unrestricted pick; repeated calls queue repeated picks.
            if (!pending.TryGetValue(player.playerID, out var l)) pending[player.playerID] = l = new List<CardInfo.Rarity?>();
            l.Add(only);
        }

        private static IEnumerator ExtraPicks()
        {
            foreach (var player in PlayerManager.instance.players.ToArray())
            {
                // The dictionary is read again on every pass, so an Add for the same player made
                // while this pick runs is played in this same loop.
                while (pending.TryGetValue(player.playerID, out var l) && l.Count > 0)
                {
                    var only = l[0];
                    l.RemoveAt(0);
                    if (only != null)
                    {
                        GoodPickSync.AddValidator();
                        GoodPickSync.restrictRarity = only.Value;
                        GoodPickSync.restrictPlayer = player.playerID;
                    }
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
                    // DoPick takes a playerID, but the choice visuals take the player's position
                    // in the players list, found here.
                    var idx = Enumerable.Range(0, PlayerManager.instance.players.Count)
                        .First(i => PlayerManager.instance.players[i].playerID == player.playerID);
                    CardChoiceVisuals.instance.Show(idx, true);
                    yield return CardChoice.instance.DoPick(1, player.playerID, PickerType.Player);
                    yield return new WaitForSecondsRealtime(0.1f);
                    if (only != null) GoodPickSync.restrictPlayer = -1;
                    // Firing the pick-end hook lets handlers registered on it treat the extra pick
                    // like a normal one.
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd);
                    yield return new WaitForSecondsRealtime(0.1f);
                }
            }
        }
    }
}
