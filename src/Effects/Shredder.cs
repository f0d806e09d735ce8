/*
 * After each pick phase, compares every player's count of Shredder and Identity Theft cards with a
 * remembered count and runs one click-to-remove choice per newly gained copy, one after another.
 * Choose arms click handlers on enemy card-bar squares on the owner's client only; a click, Escape
 * or the timeout sends RPCA_Done to everyone, and the first one to arrive sets the shared static
 * done flag so only one outcome applies. The master (or an offline game) then wipes the victim's
 * cards, runs removal callbacks, re-adds the rest, optionally hands the removed card to the thief,
 * and broadcasts RPCA_Rebuilt to release every client's waiting loop. All state is static and
 * shared by the single instance Register creates, so Register has to run to make that instance and
 * add the hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ModdingUtils.Utils;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // ===== The Shredder / Identity Theft =====
    //   After each pick phase, every newly gained Shredder or Identity Theft
    //   card lets its owner click one card on an enemy's card bar:
    //     pick  = card-bar square clicks (ModdingUtils bar, tinted),
    //     wipe  = RemoveAllCardsFromPlayer + replay of every other card,
    //     loss  = the removal callbacks run for the removed card,
    //     theft = Identity Theft then gives the removed card to its owner.
    // Escape skips; after the time limit nothing is removed.

    public class Shredder : MonoBehaviour, IZenPersistent
    {
        /// <summary>
        /// Card-bar squares that received a ShredClick, kept so StopPicking can strip those
        /// components again.
        /// </summary>
        private readonly List<GameObject> clickers = new List<GameObject>();
        /// <summary>
        /// Each tinted victim's bar color from before the tint, keyed by player ID, put back by
        /// StopPicking.
        /// </summary>
        private readonly Dictionary<int, Color> barColors = new Dictionary<int, Color>();
        internal static readonly Color Pick = new Color(0.85f, 0.25f, 0.25f, 1f);  // victim bar
        internal static readonly Color StealPick = new Color(0.95f, 0.75f, 0.2f, 1f);  // victim bar when stealing
        public const float TimeLimit = 45f;
        /// <summary>
        /// Copies already handled per player and card kind, keyed playerID * 2 + kind; cleared at
        /// game start so the first pick counts every copy as new.
        /// </summary>
        private static readonly Dictionary<int, int> used = new Dictionary<int, int>();
        /// <summary>
        /// Set from the current choice and read later by RPCA_Done to decide whether the removed
        /// card goes to the owner.
        /// </summary>
        private static bool steal;
        private static int ownerId = -1;
        /// <summary>
        /// waiting spans a whole choice including its rebuild; done is set by the first RPCA_Done;
        /// rebuilding lasts from a real removal until RPCA_Rebuilt or the 30 s cap in Choose.
        /// </summary>
        private static bool registered, waiting, done, rebuilding;
        private static Shredder instance;

        public static void Register()
        {
            // Repeated calls return here, so hooks are added and the instance is created only
            // once.
            if (registered) return;
            registered = true;
            var go = new GameObject("Zen_Shredder");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<Shredder>();
            GameModeManager.AddHook("PlayerPickEnd", AfterPick);
            // The hook must return an IEnumerator, so None supplies one that ends at once.
            GameModeManager.AddHook("GameStart", _ => { used.Clear(); return None(); });
        }

        private static IEnumerator None() { yield break; }

        public static bool IsShredder(CardInfo c) => c != null
            && c.GetComponent<ShredderCard>() != null;

        public static bool IsThief(CardInfo c) => c != null
            && c.GetComponent<IdentityTheftCard>() != null;

        private static IEnumerator AfterPick(IGameModeHandler gm)
        {
            foreach (var p in PlayerManager.instance.players.ToArray())
            {
                var cards = p != null ? p.data.currentCards : null;
                if (cards == null) continue;
                for (int kind = 0; kind < 2; kind++)  // 0 = Shredder, 1 = Identity Theft
                {
                    // Example: player 3 with kind 1 gives key 7, so the two card kinds of one
                    // player never share a slot.
                    int key = p.playerID * 2 + kind;
                    int have = kind == 0
                        ? cards.Count(IsShredder) : cards.Count(IsThief);
                    int u;
                    used.TryGetValue(key, out u);
                    // Cards were lost since last time: the remembered count drops with no choice,
                    // so copies regained later count as new again.
                    if (have < u) { used[key] = have; continue; }
                    // Example: remembered 0 and holding 2 runs two choices; yielding Choose makes
                    // the hook wait for each to finish before the next.
                    while (have > u)
                    {
                        // The count rises before the choice runs, so a skipped, timed-out or empty
                        // choice still uses up that copy.
                        used[key] = ++u;
                        if (p == null) break;
                        yield return instance.Choose(p, take: kind == 1);
                    }
                }
            }
        }

        private IEnumerator Choose(Player owner, bool take)
        {
            // Nothing to pick unless some enemy holds a card.
            var ok = PlayerManager.instance.players.Any(x => x != null
                && x.teamID != owner.teamID && x.data.currentCards != null
                && x.data.currentCards.Count > 0);
            // No enemy holds a card, so this copy is spent with nothing to pick.
            if (!ok) yield break;
            waiting = true;
            done = false;
            rebuilding = false;
            ownerId = owner.playerID;
            steal = take;
            // Only the owner's own client gets clickable squares; other clients just wait here for
            // the RPC.
            if (ZenUtil.IsMine(owner)) StartPicking(owner);
            float t = 0f;
            while (!done)
            {
                t += Time.unscaledDeltaTime;
                // Only the master or an offline game sends the timeout; unscaled time keeps the
                // count going even when the time scale is zero.
                if (t > TimeLimit && (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient))
                    // Timed out → nothing goes.
                    NetworkingManager.RPC(typeof(Shredder), nameof(RPCA_Done),
                        owner.playerID, -1, -1);
                yield return null;
            }
            // Runs on every client; where nothing was armed the lists are empty and this does
            // nothing.
            StopPicking();
            t = 0f;
            // Waits for RPCA_Rebuilt, but at most 30 s, so a lost RPC ends the wait instead of
            // holding the pick phase.
            while (rebuilding && t < 30f)  // master is rebuilding cards everywhere
            {
                t += Time.unscaledDeltaTime;
                yield return null;
            }
            rebuilding = false;
            waiting = false;
            yield return new WaitForSecondsRealtime(0.3f);  // breathe before the next pick
        }

        // --- client-side click arming ---

        private void StartPicking(Player owner)
        {
            foreach (var p in PlayerManager.instance.players
                .Where(x => x != null && x.teamID != owner.teamID))
            {
                GameObject[] sq = null;
                // A player whose squares can't be fetched (the call throws or returns null) is
                // skipped and stays unclickable.
                try { sq = CardBarUtils.instance.GetCardBarSquares(p.playerID); }
                catch { }
                if (sq == null) continue;
                try
                {
                    barColors[p.playerID] = CardBarUtils.instance.GetPlayersBarColor(p.playerID);
                    // Gold tint when stealing, red otherwise, marks which bars can be clicked.
                    CardBarUtils.instance.ChangePlayersBarColor(p.playerID, steal ? StealPick : Pick);
                }
                catch { }
                for (int i = 0; i < sq.Length; i++)
                {
                    var s = sq[i];
                    // Only squares with a CardBarButton get a handler, since ShredClick reads the
                    // card from that button.
                    if (s == null || s.GetComponent<CardBarButton>() == null) continue;
                    var c = s.AddComponent<ShredClick>();
                    c.victim = p;
                    clickers.Add(s);
                }
            }
        }

        private void StopPicking()
        {
            foreach (var s in clickers)
            {
                if (s == null) continue;
                var c = s.GetComponent<ShredClick>();
                if (c != null) Destroy(c);
            }
            clickers.Clear();
            foreach (var kv in barColors)
            {
                try { CardBarUtils.instance.ChangePlayersBarColor(kv.Key, kv.Value); }
                catch { }
            }
            barColors.Clear();
        }

        private void Update()
        {
            // Escape only counts on the owner's client and only while a choice is open.
            if (!waiting || done) return;
            var me = ZenUtil.GetPlayer(ownerId);
            if (me != null && ZenUtil.IsMine(me) && Input.GetKeyDown(KeyCode.Escape))
                NetworkingManager.RPC(typeof(Shredder), nameof(RPCA_Done),
                    ownerId, -1, -1);  // skip: nothing goes
        }

        internal static void Clicked(Player victim, CardInfo card)
        {
            // Clicks outside an open choice, or after an outcome was chosen, are ignored.
            if (!waiting || done || victim == null || card == null) return;
            // Last copy of that card; identity match, falling back to name.
            var list = victim.data.currentCards;
            int idx = -1;
            // Searching from the end picks the last copy: in [A, B, A] clicking A gives index 2;
            // the name match covers a bar card that isn't the same object as the one in the list.
            for (int i = list.Count - 1; i >= 0; i--)
                if (list[i] == card) { idx = i; break; }
            if (idx < 0)
                for (int i = list.Count - 1; i >= 0; i--)
                    if (list[i] != null && list[i].cardName == card.cardName) { idx = i; break; }
            if (idx < 0) return;
            // The index is sent rather than the card so every client resolves the same slot.
            NetworkingManager.RPC(typeof(Shredder), nameof(RPCA_Done), ownerId, victim.playerID, idx);
        }

        [UnboundRPC]
        private static void RPCA_Done(int owner, int victimId, int idx)
        {
            if (done) return;
            done = true;  // exactly one outcome, whoever asks
            var victim = victimId >= 0 ? ZenUtil.GetPlayer(victimId) : null;
            // A skip or timeout arrives with -1, so rebuilding stays false and Choose ends right
            // after StopPicking.
            if (victim == null || idx < 0) return;
            rebuilding = true;  // everyone holds the pick phase until it lands
            // Non-master clients stop here and wait for RPCA_Rebuilt from the master.
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient) return;
            // An index past the end means the list shrank since the click, so nothing is removed
            // and everyone is released.
            if (idx < victim.data.currentCards.Count)
                instance.StartCoroutine(Rebuild(victim, idx,
                    steal ? ZenUtil.GetPlayer(owner) : null));
            else
                NetworkingManager.RPC(typeof(Shredder), nameof(RPCA_Rebuilt));  // nothing changed
        }

        [UnboundRPC]
        private static void RPCA_Rebuilt() => rebuilding = false;

        /// <summary>Master-side: wipe the victim's cards, run the removal
        /// callbacks for the removed card, then replay everything but the
        /// removed card.</summary>
        private static IEnumerator Rebuild(Player victim, int idx, Player thief = null)
        {
            var mu = ModdingUtils.Utils.Cards.instance;
            // The list is copied first so removed and keep stay valid after
            // RemoveAllCardsFromPlayer empties the player's cards.
            var cards = victim.data.currentCards.ToList();
            var removed = cards[idx];
            // Keeps the original order, dropping the removed slot and any null entries.
            var keep = cards.Where((c, i) => i != idx && c != null).ToList();
            try { mu.RemoveAllCardsFromPlayer(victim, true); }
            catch (Exception e) { Debug.LogWarning("[EvtaLix] Shredder wipe failed: " + e.Message); }
            try
            {
                // Reads ModdingUtils' private removalCallbacks list through Traverse and calls
                // each entry with the removed card and its former index; each call's exception is
                // swallowed so one failing callback doesn't stop the others.
                var cbs = Traverse.Create(mu).Field("removalCallbacks")
                    .GetValue<List<Action<Player, CardInfo, int>>>();
                if (cbs != null)
                    foreach (var cb in cbs.ToArray())
                        try { cb(victim, removed, idx); } catch { }
            }
            catch { }
            // One real second plus five frames pass before the bar is cleared and kept cards are
            // replayed.
            yield return new WaitForSecondsRealtime(1f);
            // Let a few frames pass, clear the bar, then replay the kept cards.
            for (int i = 0; i < 5; i++) yield return null;
            try { CardBarUtils.instance.ClearCardBar(victim); } catch { }
            foreach (var c in keep)
            {
                if (victim == null) break;
                // Kept cards are re-added one at a time with a short realtime gap; the loop stops
                // if the victim object is gone.
                try { mu.AddCardToPlayer(victim, c, true, ""); }
                catch (Exception e) { Debug.LogWarning("[EvtaLix] Shredder re-add of " + c.cardName + " failed: " + e.Message); }
                yield return new WaitForSecondsRealtime(GapBetweenCards);
            }
            if (thief != null && removed != null)  // the theft lands last, cleanly after the rebuild
            {
                // Only set when stealing; the removed card goes to the thief after every kept card
                // is back.
                try { mu.AddCardToPlayer(thief, removed, false, ""); }
                catch (Exception e) { Debug.LogWarning("[EvtaLix] Identity Theft give of " + removed.cardName + " failed: " + e.Message); }
                yield return new WaitForSecondsRealtime(GapBetweenCards);
            }
            yield return new WaitForSecondsRealtime(0.2f);
            NetworkingManager.RPC(typeof(Shredder), nameof(RPCA_Rebuilt));  // everyone may pick again
        }
        public const float SettleTime = 1f;
        public const float GapBetweenCards = 0.12f;
    }

    /// <summary>
    /// Added to enemy card-bar squares during a choice; on click it reads the button's private card
    /// field and passes it to Shredder.Clicked, which does all the checks.
    /// </summary>
    public class ShredClick : MonoBehaviour, IPointerClickHandler
    {
        internal Player victim;

        public void OnPointerClick(PointerEventData eventData)
        {
            var b = GetComponent<CardBarButton>();
            if (b == null) return;
            var card = Traverse.Create(b).Field("card").GetValue<CardInfo>();
            Shredder.Clicked(victim, card);
        }
    }

    public static class LegendaryGift
    {
        /// <summary>RarityLib's legendary rarity when the mod is present, else null.</summary>
        internal static CardInfo.Rarity? Legendary()
        {
            // Looks up RarityLib.Utils.RarityUtils by name and calls GetRarity("Legendary")
            // through reflection; a missing type or method, or any exception, ends in null.
            try
            {
                var t = Type.GetType("RarityLib.Utils.RarityUtils, RarityLib");
                var m = t?.GetMethod("GetRarity", new[] { typeof(string) });
                if (m != null) return (CardInfo.Rarity)m.Invoke(null, new object[] { "Legendary" });
            }
            catch { }
            return null;
        }
    }
}
