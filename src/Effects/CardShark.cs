using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnboundLib.GameModes;
using UnityEngine;
using EvtaLix.Cards;
using EvtaLix.Utils;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Handles Card Shark: for every Card Shark a player holds, the cards they
    /// passed on in their last card choice are queued as a mulligan hand for them.
    /// </summary>
    public static class CardShark
    {
        private static bool registered;

        // Per player: how many Card Shark cards their hand showed the last time we
        // looked (`seen`), and how many still wait for a hand (`pending`).
        private class State
        {
            public int seen;
            public int pending;
        }
        private static readonly Dictionary<int, State> states = new Dictionary<int, State>();

        // Player id -> the card names they were offered on their most recent card
        // choice, minus the one they took.
        private static readonly Dictionary<int, List<string>> lastHand
            = new Dictionary<int, List<string>>();

        // Players whose last recorded choice has not been used for a hand yet.
        private static readonly HashSet<int> fresh = new HashSet<int>();

        /// <summary>
        /// Resets all state on entering and leaving a game.
        /// </summary>
        public static void Register()
        {
            // Guards against adding the hooks twice, which would reset twice per event.
            if (registered) return;
            registered = true;

            // Clearing on start and end keeps counts and choices from one game out of the next.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, gm => { Reset(); return None(); });
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, gm => { Reset(); return None(); });
        }

        private static void Reset()
        {
            states.Clear();
            lastHand.Clear();
            fresh.Clear();
        }

        private static IEnumerator None()
        {
            yield break;
        }

        // ------------------------------------------------------------- detection

        internal static bool IsCardShark(CardInfo c) =>
            c != null && c.GetComponent<Cards.CardSharkCard>() != null;

        // --------------------------------------------------------- the discard

        /// <summary>
        /// Records what a picker was offered and what they chose. cardIDs and
        /// targetCardID are PhotonView ids; the chosen card is removed from the
        /// offered names.
        /// </summary>
        internal static void Record(CardChoice cc, int[] cardIDs, int targetCardID)
        {
            if (cc == null || cardIDs == null) return;

            Player picker = Picker(cc);
            if (picker == null) return;

            List<string> names = new List<string>();
            foreach (int id in cardIDs)
            {
                PhotonView v = PhotonNetwork.GetPhotonView(id);
                CardInfo c = v != null ? v.GetComponent<CardInfo>() : null;
                // Ids with no view or no CardInfo are skipped, so the list can be shorter than
                // cardIDs.
                if (c != null) names.Add(c.cardName);
            }

            PhotonView targetView = PhotonNetwork.GetPhotonView(targetCardID);
            CardInfo target = targetView != null ? targetView.GetComponent<CardInfo>() : null;
            // Remove drops only the first matching name, so other offered copies of the chosen
            // card stay in the list.
            if (target != null) names.Remove(target.cardName);

            // Overwrites the earlier record, so only the most recent choice is kept.
            lastHand[picker.playerID] = names;
            fresh.Add(picker.playerID);
        }

        // Which player a card choice is for, read from its picker type and id.
        private static Player Picker(CardChoice cc)
        {
            List<Player> players = PlayerManager.instance.players;
            PickerType type = PickerType.Player;
            // If the field cannot be read, the picker is treated as a single player.
            try { type = Traverse.Create(cc).Field("pickerType").GetValue<PickerType>(); }
            catch { /* fall through to the common case below */ }
            int id = cc.pickrID;
            // For a team pick, the first player found on that team is taken.
            return type == PickerType.Team
                ? players.FirstOrDefault(p => p != null && p.teamID == id)
                : players.FirstOrDefault(p => p != null && p.playerID == id);
        }

        // ------------------------------------------------------ counting + reward

        /// <summary>
        /// Compares each player's Card Shark count with the last one seen and,
        /// for a held Card Shark with a fresh recorded choice, queues the passed-on
        /// cards as a mulligan hand.
        /// </summary>
        internal static void Check()
        {
            if (PlayerManager.instance == null) return;
            // Snapshot, so the list may change while we go through it.
            foreach (Player p in PlayerManager.instance.players.ToArray())
            {
                List<CardInfo> hand = p != null ? p.data.currentCards : null;
                if (hand == null) continue;

                if (!states.TryGetValue(p.playerID, out State s))
                    states[p.playerID] = s = new State();

                int count = hand.Count(IsCardShark);
                // A newly gained Card Shark only adds to pending and drops any fresh choice, so
                // the pick that brought the card is never turned into a hand; only a later
                // recorded choice is.
                if (count > s.seen)
                {
                    s.pending += count - s.seen;
                    s.seen = count;
                    fresh.Remove(p.playerID);
                    continue;
                }
                if (count < s.seen)
                {
                    s.seen = count;
                    // Losing cards caps pending at what is still held, e.g. seen 3 and pending 2,
                    // now 1 held: pending becomes 1.
                    s.pending = Mathf.Min(s.pending, count);
                }
                if (s.pending <= 0 || !fresh.Contains(p.playerID)) continue;
                // The fresh choice is used up here even when it gives no hand below, and then
                // pending stays as it is.
                fresh.Remove(p.playerID);
                if (!lastHand.TryGetValue(p.playerID, out List<string> names) || names.Count == 0)
                    continue;
                // Resolve the choice's names and keep what the picker is allowed.
                List<CardInfo> forced = names
                    .Select(ForcedHand.Prefab)
                    .Where(c => c != null && ForcedHand.Allowed(p, c))
                    .ToList();
                if (forced.Count == 0) continue;

                // Each queued hand takes exactly one pending Card Shark.
                s.pending--;
                Mulligan.AddHand(p, _ => forced);
            }
        }
    }
}
