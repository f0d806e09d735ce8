/*
 * Runs one card choice for each newly gained Pickpocket or Prestige card once the pick phase ends,
 * holding the phase until that choice is resolved. The pick-end hook counts chooser cards per
 * player and per mode and runs Choose once for each card not yet counted. Choose sets static
 * shared state, adds click handlers to card-bar squares for the local owner, and waits for done.
 * Clicks, Escape or the host's timeout all send RPCA_Done. Every client then sets done, and only
 * the host or an offline game applies the result, using card names to re-check the indices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using ModdingUtils.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using EvtaLix.Core;
using EvtaLix.Cards;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Pickpocket and Prestige: at the end of the pick phase the owner makes a real card choice.
    ///   Pickpocket - takes a copy of ONE card from the bar of an opposing player.
    ///   Prestige   - chooses TWO cards from their OWN bar (not the chooser cards); both are removed first, THEN the
    ///                owner draws one legendary card (rare fallback).
    /// </summary>
    public class BarChoice : MonoBehaviour, IZenPersistent
    {
        public enum Mode { Pickpocket, Prestige }

        internal static readonly Color PickpocketColor = new Color(0.25f, 0.65f, 0.30f, 1f);
        internal static readonly Color PrestigeColor = new Color(0.85f, 0.65f, 0.15f, 1f);
        /// <summary>
        /// Key "playerID:mode" maps to how many chooser cards of that mode have already had a
        /// choice; it is cleared at game start.
        /// </summary>
        private static readonly Dictionary<string, int> used = new Dictionary<string, int>();
        private static bool registered;
        private static bool waiting;
        private static bool done;
        private static int ownerId = -1;
        private static Mode mode;
        private static BarChoice instance;

        /// <summary>
        /// Seconds of unscaled time before the host resolves the choice on the owner's behalf.
        /// </summary>
        public const float TimeLimit = 45f;
        private readonly List<GameObject> clickers = new List<GameObject>();
        /// <summary>
        /// Original bar colours saved by StartPicking, so StopPicking can restore them.
        /// </summary>
        private readonly Dictionary<int, Color> barColors = new Dictionary<int, Color>();
        /// <summary>
        /// Prestige selection as bar indices, in click order; pickedSquare maps each index to the
        /// enlarged square.
        /// </summary>
        private readonly List<int> picked = new List<int>();
        private readonly Dictionary<int, GameObject> pickedSquare = new Dictionary<int, GameObject>();

        public static void Register()
        {
            // Repeat calls are ignored, so only one hidden object and one set of hooks ever exist.
            if (registered) return;
            registered = true;
            var go = new GameObject("Zen_BarChoice");
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<BarChoice>();

            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, AfterPick);
            // The hook must return an IEnumerator, so None supplies an empty one.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, gm => { used.Clear(); return None(); });
        }

        private static IEnumerator None()
        {
            yield break;
        }

        // Chooser cards (Pickpocket, Prestige, Shredder) can never be picked by either mode.
        internal static bool IsPickpocket(CardInfo c) { return c != null && c.GetComponent<PickpocketCard>() != null; }
        internal static bool IsPrestige(CardInfo c) { return c != null && c.GetComponent<PrestigeCard>() != null; }
        internal static bool IsChooser(CardInfo c) { return IsPickpocket(c) || IsPrestige(c) || Shredder.IsShredder(c); }

        private static IEnumerator AfterPick(IGameModeHandler gm)
        {
            foreach (var p in PlayerManager.instance.players.ToArray())
            {
                if (p == null || p.data.currentCards == null) continue;
                foreach (Mode m in new[] { Mode.Pickpocket, Mode.Prestige })
                {
                    // For example, player 2 in Prestige mode gives the key "2:1".
                    string key = p.playerID + ":" + (int)m;
                    int have = p.data.currentCards.Count(c => (m == Mode.Pickpocket) ? IsPickpocket(c) : IsPrestige(c));
                    used.TryGetValue(key, out int u);
                    // The player lost chooser cards, so the count drops to match and no choice
                    // runs.
                    if (have < u) { used[key] = have; continue; }
                    // One choice per uncounted card: with have=2 and u=0 the loop runs Choose for
                    // u=1 and u=2, then stops. The count is stored before each choice.
                    while (have > u++) { used[key] = u; yield return instance.Choose(p, m); }
                }
            }
            yield break;
        }

        // Only Prestige has eligible indices: the owner's own non-chooser cards.
        private static List<int> Eligible(Player owner, Mode m, out Player bar)
        {
            // The out bar is always the owner, and Pickpocket always gets an empty list; its
            // targets come from AnyEnemyCards.
            bar = owner;
            var list = new List<int>();
            if (m == Mode.Prestige)
            {
                var cards = owner.data.currentCards;
                for (int i = 0; i < cards.Count; i++)
                    if (cards[i] != null && !IsChooser(cards[i])) list.Add(i);
            }
            return list;
        }

        private static bool AnyEnemyCards(Player owner)
        {
            return PlayerManager.instance.players.Any(x => x != null && x.teamID != owner.teamID
                && x.data.currentCards != null && x.data.currentCards.Any(c => c != null && !IsChooser(c)));
        }

        private IEnumerator Choose(Player owner, Mode m)
        {
            // With nothing to choose from, the choice is skipped, but the card still counts as
            // used in AfterPick.
            if (m == Mode.Pickpocket && !AnyEnemyCards(owner)) yield break;
            if (m == Mode.Prestige && Eligible(owner, m, out _).Count < 2) yield break;

            waiting = true; done = false;
            ownerId = owner.playerID;
            mode = m;
            picked.Clear(); pickedSquare.Clear();
            // Only the owner's own client gets clickable squares; other clients just wait in the
            // loop below for the RPC.
            if (owner.IsMine()) StartPicking(owner);

            float t = 0f;
            while (!done)
            {
                t += Time.unscaledDeltaTime;
                // Only the host or an offline game times out. It keeps calling TimeUp each frame
                // until the RPC sets done, and RPCA_Done ignores every call after the first.
                if (t > TimeLimit && (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)) TimeUp(owner);
                yield return null;
            }
            StopPicking();
            waiting = false;
            // A short real-time pause before the next queued choice starts.
            yield return new WaitForSecondsRealtime(0.3f);
        }

        // Host stand-in when the owner walks off, so the phase can always finish.
        private static void TimeUp(Player owner)
        {
            // A timed-out Pickpocket takes nothing: barId -1 tells RPCA_Done to only finish.
            if (mode == Mode.Pickpocket)
            {
                NetworkingManager.RPC(typeof(BarChoice), nameof(RPCA_Done),
                    owner.playerID, (int)mode, -1, -1, -1, "", "");
                return;
            }

            Player bar;
            var eligible = Eligible(owner, Mode.Prestige, out bar);
            var rng = new System.Random();
            // Orders the eligible indices by random keys, which shuffles them, and then takes two
            // at random.
            var pick = eligible.OrderBy(_ => rng.Next()).Take(2).ToList();
            if (pick.Count < 2)
            {
                NetworkingManager.RPC(typeof(BarChoice), nameof(RPCA_Done),
                    owner.playerID, (int)mode, -1, -1, -1, "", "");
                return;
            }
            var cards = owner.data.currentCards;
            NetworkingManager.RPC(typeof(BarChoice), nameof(RPCA_Done),
                owner.playerID, (int)mode, owner.playerID, pick[0], pick[1], cards[pick[0]].cardName, cards[pick[1]].cardName);
        }

        // Pickpocket makes the whole enemy bars clickable.
        // Prestige only makes the OWNER's OWN bar clickable, and recolours that one bar only.
        private void StartPicking(Player owner)
        {
            // Pickpocket uses every player on another team, so a bar with only chooser cards still
            // glows.
            List<Player> bars;
            if (mode == Mode.Pickpocket)
                bars = PlayerManager.instance.players.Where(x => x != null && x.teamID != owner.teamID).ToList();
            else
                bars = new List<Player> { owner };
            Color glow = (mode == Mode.Pickpocket) ? PickpocketColor : PrestigeColor;

            foreach (var other in bars)
            {
                GameObject[] squares = null;
                // A player whose squares cannot be read is skipped and keeps their colour.
                try { squares = CardBarUtils.instance.GetCardBarSquares(other.playerID); } catch { }
                if (squares == null) continue;
                try
                {
                    barColors[other.playerID] = CardBarUtils.instance.GetPlayersBarColor(other.playerID);
                    CardBarUtils.instance.ChangePlayersBarColor(other.playerID, glow);
                }
                catch { }

                foreach (var sq in squares)
                {
                    // Only squares with a CardBarButton get a handler, because BarChoiceClick
                    // reads its card from that component.
                    if (sq == null || sq.GetComponent<CardBarButton>() == null) continue;
                    var c = sq.AddComponent<BarChoiceClick>();
                    c.owner = other;
                    clickers.Add(sq);
                }
            }
        }

        private void StopPicking()
        {
            foreach (var sq in clickers)
            {
                if (sq == null) continue;
                var c = sq.GetComponent<BarChoiceClick>();
                if (c != null) UnityEngine.Object.Destroy(c);
            }
            clickers.Clear();
            foreach (var kv in pickedSquare)
                if (kv.Value != null) kv.Value.transform.localScale = Vector3.one;
            pickedSquare.Clear();
            picked.Clear();
            // Puts back each bar colour that StartPicking changed.
            foreach (var kv in barColors)
            {
                try { CardBarUtils.instance.ChangePlayersBarColor(kv.Key, kv.Value); } catch { }
            }
            barColors.Clear();
        }

        // Escape backs out of a Pickpocket choice without taking a card.
        private void Update()
        {
            // Update is polled every frame but only acts while a Pickpocket choice is open. Only
            // the owner's client sends the empty result.
            if (!waiting || done || mode != Mode.Pickpocket) return;
            var owner = ZenUtil.GetPlayer(ownerId);
            if (owner != null && owner.IsMine() && Input.GetKeyDown(KeyCode.Escape))
                NetworkingManager.RPC(typeof(BarChoice), nameof(RPCA_Done), ownerId, (int)mode, -1, -1, -1, "", "");
        }

        private static int IndexOf(Player who, CardInfo card)
        {
            var all = who.data.currentCards;
            // An exact reference match is tried first, and the last one wins. Next comes a match
            // by name, also searched from the end. The result is -1 if neither matches.
            for (int i = all.Count - 1; i >= 0; i--) if (all[i] == card) return i;
            for (int i = all.Count - 1; i >= 0; i--) if (all[i] != null && all[i].cardName == card.cardName) return i;
            return -1;
        }

        // Called by BarChoiceClick when the local player clicks a card square.
        internal static void Clicked(Player barOwner, CardInfo card, GameObject square)
        {
            // Clicks after the choice is finished, or with no card read from the square, are
            // ignored.
            if (!waiting || done || barOwner == null || card == null || instance == null) return;
            if (IsChooser(card)) return;
            int idx = IndexOf(barOwner, card);
            if (idx < 0) return;

            if (mode == Mode.Pickpocket)
            {
                // Pickpocket cannot take from the owner's own bar. Clicking sends the result at
                // once, with the card name so the host can re-check the index.
                if (barOwner.playerID == ownerId) return;
                NetworkingManager.RPC(typeof(BarChoice), nameof(RPCA_Done),
                    ownerId, (int)mode, barOwner.playerID, idx, -1, card.cardName, "");
                return;
            }

            // Prestige: the owner picks exactly two cards out of their OWN bar.
            if (barOwner.playerID != ownerId) return;
            // A square that is already marked keeps its own index; another copy of the same card
            // takes an unmarked index holding that card.
            var hit = instance.pickedSquare.FirstOrDefault(kv => kv.Value == square);
            // Two copies of a card can resolve to the same index, e.g. copies at 2 and 5 both give
            // 5. The first click marks 5. A click on the other square finds 5 taken and walks down
            // to 2, so both copies can be chosen.
            if (hit.Value != null) idx = hit.Key;
            else if (instance.picked.Contains(idx))
            {
                var own = barOwner.data.currentCards;
                for (int i = own.Count - 1; i >= 0; i--)
                    if (!instance.picked.Contains(i) && own[i] != null && own[i].cardName == card.cardName) { idx = i; break; }
            }
            // Clicking a square that is already marked unmarks it and shrinks it back to normal
            // size.
            if (instance.picked.Contains(idx))
            {
                instance.picked.Remove(idx);
                if (instance.pickedSquare.TryGetValue(idx, out var old) && old != null) old.transform.localScale = Vector3.one;
                instance.pickedSquare.Remove(idx);
                return;
            }
            instance.picked.Add(idx);
            instance.pickedSquare[idx] = square;
            if (square != null) square.transform.localScale = Vector3.one * 1.35f;
            // The RPC is only sent once two distinct indices are marked.
            if (instance.picked.Count < 2) return;

            var cards = barOwner.data.currentCards;
            int a = instance.picked[0], b = instance.picked[1];
            NetworkingManager.RPC(typeof(BarChoice), nameof(RPCA_Done),
                ownerId, (int)mode, ownerId, a, b, cards[a].cardName, cards[b].cardName);
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Done(int owner, int m, int barId, int idxA, int idxB, string nameA, string nameB)
        {
            if (done) return;
            done = true;
            // Every client marks the choice as done, so its wait loop ends; only the host or an
            // offline game changes cards.
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient) return;

            Player who = ZenUtil.GetPlayer(owner);
            Player bar = barId >= 0 ? ZenUtil.GetPlayer(barId) : null;
            // barId -1 or idxA -1 means the choice ended without a card, whether by Escape or by
            // timeout.
            if (who == null || bar == null || idxA < 0) return;
            var cards = bar.data.currentCards;

            if (m == (int)Mode.Pickpocket)
            {
                int i = Fix(cards, idxA, nameA);
                if (i < 0) return;
                var card = cards[i];
                // The stolen card is a copy added to the owner; the other player's bar is not
                // changed.
                ModdingUtils.Utils.Cards.instance.AddCardToPlayer(who, card, false, "", 0f, 0f, true);
                CardBarUtils.instance.ShowAtEndOfPhase(who, card);
                return;
            }

            // Both indices are resolved first; the two cards are removed before the gift is drawn.
            int a = Fix(cards, idxA, nameA), b = Fix(cards, idxB, nameB);
            // The two indices must resolve to different cards, and neither may be a chooser card,
            // or nothing happens.
            if (a < 0 || b < 0 || a == b) return;
            if (IsChooser(cards[a]) || IsChooser(cards[b])) return;
            // Both cards are removed in a single call before the gift, so the legendary draw
            // happens after they are gone.
            ModdingUtils.Utils.Cards.instance.RemoveCardsFromPlayer(bar, new int[] { a, b });
            var legendary = LegendaryGift.Legendary();
            // Gives one card of the legendary rarity when LegendaryGift returns a value, and
            // otherwise one Rare card, never a chooser card.
            CardGifts.Give(who, 1, c => !IsChooser(c) && (legendary.HasValue ? c.rarity == legendary.Value : c.rarity == CardInfo.Rarity.Rare));
        }

        /// <summary>
        /// Keeps idx when that slot still holds the named card. Otherwise it takes the last slot
        /// with that name, which covers bars that changed between the click and the host applying
        /// it. The result is -1 if the name is gone.
        /// </summary>
        private static int Fix(List<CardInfo> cards, int idx, string name)
        {
            if (idx >= 0 && idx < cards.Count && cards[idx] != null && cards[idx].cardName == name) return idx;
            for (int i = cards.Count - 1; i >= 0; i--)
                if (cards[i] != null && cards[i].cardName == name) return i;
            return -1;
        }
    }

    public class BarChoiceClick : MonoBehaviour, IPointerClickHandler
    {
        internal Player owner;

        public void OnPointerClick(PointerEventData eventData)
        {
            var cbb = GetComponent<CardBarButton>();
            if (cbb == null) return;
            // The card is read through Harmony from the button's field named "card".
            CardInfo card = HarmonyLib.Traverse.Create(cbb).Field("card").GetValue<CardInfo>();
            BarChoice.Clicked(owner, card, gameObject);
        }
    }
}
