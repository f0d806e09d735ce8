/*
 * Gives extra picks after a round through three hooks: GameStart, RoundEnd and PickEnd. RoundEnd
 * sets a flag so that only the PickEnd after a round adds picks. Each player on a winning team
 * gets one extra pick per Good Boy or Good Girl they hold, so holding both gives two picks. Before
 * each pick, restrictPlayer and restrictRarity are set so that the card validator offers that
 * player only that rarity; restrictPlayer is set back to -1 after the pick. Clients sync before
 * the first pick and after every pick through a request/response RPC pair.
 */
using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using Photon.Pun;
using ModdingUtils.Utils;
using System;
using UnityEngine;
using ModdingUtils.GameModes;
using EvtaLix.Core;
using Sonigon;
using static ModdingUtils.Utils.Cards;

namespace EvtaLix.Effects
{
    // Round winners holding Good Boy / Good Girl take one extra card pick after the normal PickEnd, and that offer is
    // restricted to the matching rarity through a card validation function.
    public class GoodPickSync : MonoBehaviour, IZenPersistent
    {
        private static GoodPickSync instance;
        /// <summary>
        /// Set by RoundEnd and cleared by ExtraPicks, so a PickEnd without a RoundEnd before it
        /// adds no picks.
        /// </summary>
        private static bool roundJustEnded;
        /// <summary>
        /// The validator is added once; AddValidator runs again at GameStart and PickEnd in case
        /// Cards.instance was still null earlier.
        /// </summary>
        private static bool validatorAdded;

        // Who is currently restricted, and to which rarity.
        internal static CardInfo.Rarity restrictRarity;
        /// <summary>
        /// The value -1 turns the restriction off for everyone.
        /// </summary>
        internal static int restrictPlayer = -1;

        public static void Register()
        {
            if (instance == null)
            {
                var go = new GameObject("Zen_GoodPickSync");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<GoodPickSync>();
            }

            GameModeManager.AddHook("GameStart", OnGameStart);
            GameModeManager.AddHook("RoundEnd", OnRoundEnd);
            GameModeManager.AddHook("PickEnd", ExtraPicks);
        }

        internal static void AddValidator()
        {
            if (validatorAdded || ModdingUtils.Utils.Cards.instance == null) { return; }
            validatorAdded = true;
            ModdingUtils.Utils.Cards.instance.AddCardValidationFunction(delegate (Player player, CardInfo card)
            {
                // Accepts every card unless a restriction is active, both arguments are set and
                // the player is the restricted one; then only the matching rarity passes. For
                // example, with player 2 restricted to Common, an Uncommon offered to player 2
                // fails, while player 1 sees any card.
                return restrictPlayer < 0 || player == null || card == null
                    || player.playerID != restrictPlayer || card.rarity == restrictRarity;
            });
        }

        private static IEnumerator OnGameStart(IGameModeHandler gm)
        {
            roundJustEnded = false;
            restrictPlayer = -1;
            AddValidator();
            yield break;
        }

        private static IEnumerator OnRoundEnd(IGameModeHandler gm)
        {
            roundJustEnded = true;
            yield break;
        }

        private static IEnumerator ExtraPicks(IGameModeHandler gm)
        {
            if (!roundJustEnded) { yield break; }
            roundJustEnded = false;
            AddValidator();
            int[] winners = null;
            // An exception from GetRoundWinners is treated the same as having no winners.
            try { winners = gm.GetRoundWinners(); } catch { }
            if (winners == null || winners.Length == 0) { yield break; }

            var picks = new List<KeyValuePair<int, CardInfo.Rarity>>();
            // Picks run in playerID order, so their order does not depend on the order of the
            // players list.
            foreach (Player player in PlayerManager.instance.players.Where(p => p != null).OrderBy(p => p.playerID))
            {
                // winners holds team IDs, so every player on a winning team qualifies.
                if (!winners.Contains(player.teamID)) { continue; }
                if (player.GetComponentInChildren<GoodBoy>() != null) { picks.Add(new KeyValuePair<int, CardInfo.Rarity>(player.playerID, CardInfo.Rarity.Common)); }
                if (player.GetComponentInChildren<GoodGirl>() != null) { picks.Add(new KeyValuePair<int, CardInfo.Rarity>(player.playerID, CardInfo.Rarity.Uncommon)); }
            }
            if (picks.Count == 0) { yield break; }

            yield return WaitForSync();
            foreach (var pick in picks)
            {
                restrictPlayer = pick.Key;
                restrictRarity = pick.Value;
                List<int> queue = PickNCardsQueue();
                // Records whether the player was already queued, so that afterwards only an entry
                // added during this pick is removed.
                bool wasQueued = queue != null && queue.Contains(pick.Key);
                yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
                CardChoiceVisuals.instance.Show(pick.Key, true);
                // Offers one card to this player; the validator enforces the rarity set just
                // above.
                yield return CardChoice.instance.DoPick(1, pick.Key, PickerType.Player);
                yield return new WaitForSecondsRealtime(0.1f);
                yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd);
                if (queue != null && !wasQueued) { queue.Remove(pick.Key); }
                // The restriction is lifted before syncing, so the offers that follow are
                // unrestricted.
                restrictPlayer = -1;
                yield return WaitForSync();
            }

            CardChoiceVisuals.instance.Hide();
        }

        private static List<int> PickNCardsQueue()
        {
            try
            {
                // Type.GetType returns null when that assembly is not loaded, and ?. passes the
                // null through, so the method yields null.
                Type type = Type.GetType("PickNCards.PickNCards, PickNCards");
                FieldInfo field = type?.GetField("playerIDsToPick", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
                return field?.GetValue(null) as List<int>;
            }
            catch
            {
                return null;
            }
        }

        private static IEnumerator WaitForSync()
        {
            if (PhotonNetwork.OfflineMode || instance == null) { yield break; }
            // Sends the sync request and waits until the pending responses, cleared by
            // RPC_GoodSyncResponse, have all come in.
            yield return instance.SyncMethod(nameof(RPC_GoodSyncRequest), (int[])null, PhotonNetwork.LocalPlayer.ActorNumber);
        }

        [UnboundRPC]
        public static void RPC_GoodSyncRequest(int requester)
        {
            // Each client answers by broadcasting the requester's actor number together with its
            // own.
            NetworkingManager.RPC(typeof(GoodPickSync), nameof(RPC_GoodSyncResponse), requester, PhotonNetwork.LocalPlayer.ActorNumber);
        }

        [UnboundRPC]
        public static void RPC_GoodSyncResponse(int requester, int ready)
        {
            // Only the requesting client removes the responder from its pending list.
            if (PhotonNetwork.LocalPlayer.ActorNumber == requester && instance != null)
            {
                instance.RemovePendingRequest(ready, nameof(RPC_GoodSyncRequest));
            }
        }
    }
}
