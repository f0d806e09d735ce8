using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModdingUtils.Utils;
using Photon.Pun;
using UnboundLib.GameModes;
using UnityEngine;
using EvtaLix.Cards;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Double Jeopardy: for each Double Jeopardy card a player gains, the next
    /// other card they take is given to them a second time at the end of the pick.
    /// Only the master client (or offline play) adds the copy.
    /// </summary>
    public static class DoubleJeopardy
    {
        /// <summary>
        /// seen: Double Jeopardy cards held at the last check; pending: copies still owed; count:
        /// hand size already handled.
        /// </summary>
        private class State { public int seen, pending, count; }
        private static readonly Dictionary<int, State> states = new Dictionary<int, State>();
        private static bool registered;

        public static void Register()
        {
            if (registered) return;
            registered = true;
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, AfterPick);
            GameModeManager.AddHook(GameModeHooks.HookGameStart, gm => { states.Clear(); return Empty(); });
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, gm => { states.Clear(); return Empty(); });
        }

        private static IEnumerator Empty() { yield break; }

        /// <summary>
        /// Does nothing; copies are worked out from hand contents after each pick.
        /// </summary>
        public static void Picked(Player player) { }

        public static bool IsDoubleJeopardy(CardInfo c) { return c != null && c.GetComponent<DoubleJeopardyCard>() != null; }

        private static IEnumerator AfterPick(IGameModeHandler gm)
        {
            foreach (var p in PlayerManager.instance.players.ToArray())
            {
                var hand = p != null ? p.data.currentCards : null;
                if (hand == null) continue;
                if (!states.TryGetValue(p.playerID, out var st))
                    states[p.playerID] = st = new State { count = hand.Count };
                int seenNow = hand.Count(IsDoubleJeopardy);
                // Only newly gained Double Jeopardy cards add to pending, and the handled count
                // resets so that the card itself isn't taken as the pick.
                if (seenNow > st.seen) { st.pending += seenNow - st.seen; st.count = hand.Count; }
                st.seen = seenNow;
                if (st.pending <= 0) { st.count = hand.Count; continue; }
                // With nothing new in the hand since the last check, there is nothing to copy.
                if (hand.Count <= st.count) continue;
                // The most recently added card counts as this pick's card.
                var drawn = hand[hand.Count - 1];
                st.count = hand.Count;
                if (IsDoubleJeopardy(drawn)) continue; // another Double Jeopardy stays pending
                st.pending--;
                // Set one above the present size ahead of time, because the copy added below grows
                // the hand and the next check must not treat it as a pick.
                st.count = hand.Count + 1; // our own add must not count as a new pick
                // only the master client adds the card; the add is synced to everyone
                if (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)
                {
                    ModdingUtils.Utils.Cards.instance.AddCardToPlayer(p, drawn, false);
                    CardBarUtils.instance.ShowAtEndOfPhase(p, drawn);
                }
            }
            yield break;
        }
    }
}
