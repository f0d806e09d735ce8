/*
 * Gives round winners extra card picks. After each round, players on a winning team who hold
 * GoodBoy get one extra Common pick, and those who hold GoodGirl get one extra Uncommon pick, both
 * limited to vanilla cards. The round-end hook sets a flag that the next pick-end hook consumes,
 * so the extra picks run once per round. During each extra pick, the static restrict fields steer
 * a card validator registered with ModdingUtils. Clients are kept in step by an RPC request and
 * response round trip before and after every pick.
 */
using HarmonyLib;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnboundLib.Utils;
using UnityEngine;

namespace EvtaLix.Effects;

/// <summary>
/// Empty marker components; ExtraPicks only checks whether a player has one in their children.
/// </summary>
public class GoodBoy : Core.StackingEffect { }
public class GoodGirl : Core.StackingEffect { }

public class GoodPickSync : MonoBehaviour, Core.IZenPersistent
{
    private static GoodPickSync instance;
    private static bool roundJustEnded;
    private static bool validatorAdded;
    /// <summary>
    /// -1 turns off the validator's restriction; it is set only for the length of one extra pick.
    /// </summary>
    internal static int restrictPlayer = -1;
    internal static CardInfo.Rarity restrictRarity;
    internal static bool restrictVanilla;
    private static HashSet<CardInfo> vanilla;

    public static void Register()
    {
        if (instance == null)
        {
            GameObject go = new GameObject("Zen_GoodPickSync");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<GoodPickSync>();
        }
        GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
        GameModeManager.AddHook(GameModeHooks.HookRoundEnd, OnRoundEnd);
        GameModeManager.AddHook(GameModeHooks.HookPickEnd, ExtraPicks);
    }

    internal static void AddValidator()
    {
        if (validatorAdded || ModdingUtils.Utils.Cards.instance == null)
        {
            return;
        }
        // Registered once. The validator lets any card through unless the restriction names this
        // player; then the card needs the set rarity and, with restrictVanilla, must be vanilla.
        validatorAdded = true;
        ModdingUtils.Utils.Cards.instance.AddCardValidationFunction((Player player, CardInfo card) =>
            restrictPlayer < 0 || player == null || card == null || player.playerID != restrictPlayer ||
            (card.rarity == restrictRarity && (!restrictVanilla || IsVanilla(card))));
    }

    internal static bool IsVanilla(CardInfo card)
    {
        if (vanilla == null)
        {
            HashSet<CardInfo> found = new HashSet<CardInfo>();
            try
            {
                foreach (Card c in CardManager.cards.Values)
                {
                    if (c == null || c.cardInfo == null)
                    {
                        continue;
                    }
                    // Reads each card's category field by reflection, public or not, and keeps the
                    // cards whose value is the string Vanilla.
                    System.Reflection.FieldInfo f = c.GetType().GetField("category",
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (f != null && f.GetValue(c) as string == "Vanilla")
                    {
                        found.Add(c.cardInfo);
                    }
                }
            }
            catch { }
            // The set is cached only when non-empty, so an empty scan is tried again on the next
            // call.
            if (found.Count > 0)
            {
                vanilla = found;
            }
        }
        // Without a cache, a card with no CustomCard component counts as vanilla.
        return vanilla != null ? vanilla.Contains(card) : card.GetComponent<UnboundLib.Cards.CustomCard>() == null;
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
        if (!roundJustEnded)
        {
            yield break;
        }
        roundJustEnded = false;
        AddValidator();

        int[] winners = null;
        // Round winners are team IDs; if they cannot be fetched, there are no extra picks.
        try { winners = gm.GetRoundWinners(); } catch { }
        if (winners == null || winners.Length == 0)
        {
            yield break;
        }

        List<KeyValuePair<int, CardInfo.Rarity>> picks = new List<KeyValuePair<int, CardInfo.Rarity>>();
        // Players are visited in playerID order so the pick list comes out the same on every
        // client. A player holding both markers gets two picks, Common first.
        foreach (Player p in PlayerManager.instance.players.Where(p => p != null).OrderBy(p => p.playerID))
        {
            if (!winners.Contains(p.teamID))
            {
                continue;
            }
            if (p.GetComponentInChildren<GoodBoy>() != null)
            {
                picks.Add(new KeyValuePair<int, CardInfo.Rarity>(p.playerID, CardInfo.Rarity.Common));
            }
            if (p.GetComponentInChildren<GoodGirl>() != null)
            {
                picks.Add(new KeyValuePair<int, CardInfo.Rarity>(p.playerID, CardInfo.Rarity.Uncommon));
            }
        }
        if (picks.Count == 0)
        {
            yield break;
        }

        // Waits for every client before the first pick and again after each one, so picks do not
        // overlap.
        yield return WaitForSync();

        foreach (KeyValuePair<int, CardInfo.Rarity> pick in picks)
        {
            restrictPlayer = pick.Key;
            restrictRarity = pick.Value;
            restrictVanilla = true;

            List<int> queue = PickNCardsQueue();
            // Remembers whether the PickNCards list already held this player before the pick.
            bool wasQueued = queue != null && queue.Contains(pick.Key);

            yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
            CardChoiceVisuals.instance.Show(pick.Key, true);
            yield return CardChoice.instance.DoPick(1, pick.Key, PickerType.Player);
            yield return new WaitForSecondsRealtime(0.1f);
            yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd);

            // If the player was not in that list beforehand, their entry is removed after the
            // pick, so the list ends as it began for them.
            if (queue != null && !wasQueued)
            {
                queue.Remove(pick.Key);
            }
            restrictPlayer = -1;
            yield return WaitForSync();
        }

        CardChoiceVisuals.instance.Hide();
    }

    private static List<int> PickNCardsQueue()
    {
        try
        {
            // Looks up another mod's static playerIDsToPick list by name; returns null when that
            // type or field is absent or reflection throws.
            System.Type t = System.Type.GetType("PickNCards.PickNCards, PickNCards");
            System.Reflection.FieldInfo f = t?.GetField("playerIDsToPick",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            return f?.GetValue(null) as List<int>;
        }
        catch { return null; }
    }

    private static IEnumerator WaitForSync()
    {
        // Offline play, or a missing instance, skips the wait.
        if (PhotonNetwork.OfflineMode || instance == null)
        {
            yield break;
        }
        // SyncMethod sends RPC_GoodSyncRequest with this client's actor number; the coroutine
        // finishes once the responses clear the pending requests.
        yield return instance.SyncMethod(nameof(RPC_GoodSyncRequest), (int[])null, PhotonNetwork.LocalPlayer.ActorNumber);
    }

    [UnboundRPC]
    public static void RPC_GoodSyncRequest(int requester)
    {
        // Every receiver answers with its own actor number, broadcast with the requester's number
        // attached.
        NetworkingManager.RPC(typeof(GoodPickSync), nameof(RPC_GoodSyncResponse), requester, PhotonNetwork.LocalPlayer.ActorNumber);
    }

    [UnboundRPC]
    public static void RPC_GoodSyncResponse(int requester, int ready)
    {
        // Only the requesting client clears the pending entry for the responding actor.
        if (PhotonNetwork.LocalPlayer.ActorNumber == requester && instance != null)
        {
            instance.RemovePendingRequest(ready, nameof(RPC_GoodSyncRequest));
        }
    }
}
