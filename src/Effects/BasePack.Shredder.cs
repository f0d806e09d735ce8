/*
 * After each player's pick ends, every Shredder card a player has gained since the last check lets
 * that player remove one card from an enemy. Register hooks AfterPick to pick end, and AfterPick
 * runs Choose once per new copy, in turn, on one persistent host object. On the owner's client,
 * Choose recolors the enemies' card bars and adds ShredClick handlers to their squares. A click,
 * Escape or the time limit each end in the RPCA_Done RPC. The static waiting, done and ownerId
 * fields carry the open pick between these steps, and only the master client or offline play
 * removes the card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.EventSystems;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // =====================================================================
    // 3. Shredder — the owner picks an enemy card to remove.
    // =====================================================================

    /// <summary>
    /// Global bookkeeping for the Shredder pick: triggers it after every
    /// PickEnd, sets up the card-bar pick, and takes the answer over RPC.
    /// </summary>
    public class Shredder : MonoBehaviour, IZenPersistent
    {
        /// <summary>
        /// Enemy card bars show this color while they can be picked from; StopPicking restores the
        /// colors it saved.
        /// </summary>
        internal static readonly Color Pick = new Color(0.85f, 0.25f, 0.25f, 1f);

        public const float TimeLimit = 45f;

        /// <summary>
        /// waiting is true from the start of a pick until StopPicking. done turns true on the first
        /// RPCA_Done of a pick and blocks any later one. ownerId is the player who is picking, or
        /// -1 before the first pick.
        /// </summary>
        private static bool registered;
        private static bool waiting;
        private static bool done;
        private static int ownerId = -1;

        /// <summary>
        /// Maps a player ID to how many of that player's Shredders have already been turned into
        /// picks.
        /// </summary>
        private static readonly Dictionary<int, int> used = new Dictionary<int, int>();

        /// <summary>
        /// The host object's component, which lets the static AfterPick start Choose as a
        /// coroutine.
        /// </summary>
        private static Shredder instance;

        private readonly List<GameObject> clickers = new List<GameObject>();
        private readonly Dictionary<int, Color> barColors = new Dictionary<int, Color>();

        // ---------------------------------------------------------------

        public static void Register()
        {
            if (registered) { return; }
            registered = true;

            // A small object outside any round, to run the pick coroutines on.
            GameObject host = new GameObject("Zen_Shredder");
            DontDestroyOnLoad(host);
            instance = host.AddComponent<Shredder>();

            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, AfterPick);
            GameModeManager.AddHook(GameModeHooks.HookGameStart, gm =>
            {
                used.Clear();
                return None();
            });
        }

        /// <summary>
        /// The game-start hook has to return an IEnumerator, so after clearing used it returns this
        /// empty one.
        /// </summary>
        private static System.Collections.IEnumerator None()
        {
            yield break;
        }

        public static bool IsShredder(CardInfo c)
        {
            return c != null && c.GetComponent<EvtaLix.Cards.ShredderCard>() != null;
        }

        /// <summary>
        /// Whenever a player holds more Shredders than have already been
        /// triggered, one pick runs per extra Shredder, one after the other.
        /// Holding fewer lowers the count.
        /// </summary>
        private static System.Collections.IEnumerator AfterPick(IGameModeHandler gm)
        {
            foreach (Player p in PlayerManager.instance.players.ToArray())
            {
                if (p == null || p.data.currentCards == null) { continue; }

                // Example: used holds 1 and the player now has 3 Shredders, so the loop below runs
                // two picks and leaves used at 3. A player who drops to 0 Shredders resets used to
                // 0, so a Shredder gained later triggers again.
                int have = p.data.currentCards.Count(IsShredder);
                int u;
                used.TryGetValue(p.playerID, out u);

                if (have <= u)
                {
                    used[p.playerID] = have;
                    continue;
                }

                while (have > u)
                {
                    // The count goes up before the pick, so a pick that is skipped or cancelled
                    // still uses up its Shredder.
                    used[p.playerID] = ++u;
                    yield return instance.Choose(p);
                }
            }
        }

        private System.Collections.IEnumerator Choose(Player owner)
        {
            // Nobody to take a card from: consumed silently.
            if (!PlayerManager.instance.players.Any(
                    x => x != null && x.teamID != owner.teamID &&
                         x.data.currentCards != null && x.data.currentCards.Count > 0))
            {
                yield break;
            }

            // These are set on every client, so each client runs the wait loop below and takes the
            // RPCA_Done for this owner.
            waiting = true;
            done = false;
            ownerId = owner.playerID;

            if (ZenUtil.IsMine(owner))
            {
                StartPicking(owner);
            }

            float t = 0f;
            while (!done)
            {
                // Unscaled time keeps the limit running even when the game's time scale is slowed
                // or zero.
                t += Time.unscaledDeltaTime;
                if (t > TimeLimit)
                {
                    // Took too long: cancel. Master client only, so one client sends it.
                    if (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)
                    {
                        // A victim and an index of -1 make RPCA_Done end the pick without removing
                        // anything.
                        NetworkingManager.RPC(
                            typeof(Shredder),
                            nameof(RPCA_Done),
                            new object[] { owner.playerID, -1, -1 });
                    }
                }
                yield return null;
            }

            StopPicking();
            waiting = false;

            // The card bar takes a moment to settle back after a pick.
            yield return new WaitForSecondsRealtime(0.3f);
        }

        // --------------------------------------------------------------
        // Card-bar picking
        // --------------------------------------------------------------

        private void StartPicking(Player owner)
        {
            // Any player on another team is an enemy. An enemy whose bar squares cannot be fetched
            // is skipped, and errors from the card-bar calls are swallowed.
            foreach (Player enemy in PlayerManager.instance.players
                .Where(x => x != null && x.teamID != owner.teamID))
            {
                GameObject[] squares = null;
                try { squares = ModdingUtils.Utils.CardBarUtils.instance.GetCardBarSquares(enemy.playerID); }
                catch { }

                if (squares == null) { continue; }

                try
                {
                    barColors[enemy.playerID] = ModdingUtils.Utils.CardBarUtils.instance.GetPlayersBarColor(enemy.playerID);
                    ModdingUtils.Utils.CardBarUtils.instance.ChangePlayersBarColor(enemy.playerID, Pick);
                }
                catch { }

                foreach (GameObject sq in squares)
                {
                    if (sq == null || sq.GetComponent<CardBarButton>() == null) { continue; }

                    ShredClick click = sq.AddComponent<ShredClick>();
                    click.victim = enemy;
                    clickers.Add(sq);
                }
            }
        }

        private void StopPicking()
        {
            foreach (GameObject go in clickers)
            {
                if (go == null) { continue; }
                ShredClick c = go.GetComponent<ShredClick>();
                if (c != null) { Destroy(c); }
            }
            clickers.Clear();

            foreach (KeyValuePair<int, Color> kv in barColors)
            {
                try { ModdingUtils.Utils.CardBarUtils.instance.ChangePlayersBarColor(kv.Key, kv.Value); }
                catch { }
            }
            barColors.Clear();
        }

        private void Update()
        {
            // Escape cancels only while a pick is open and only on the owner's client, sending the
            // same cancel as the timeout.
            if (!waiting || done) { return; }

            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner != null && ZenUtil.IsMine(owner) && Input.GetKeyDown(KeyCode.Escape))
            {
                NetworkingManager.RPC(
                    typeof(Shredder),
                    nameof(RPCA_Done),
                    new object[] { ownerId, -1, -1 });
            }
        }

        /// <summary>A click on the card bar. Replicated, so the look is the same everywhere.</summary>
        internal static void Clicked(Player victim, CardInfo card)
        {
            if (!waiting || done || victim == null || card == null) { return; }

            List<CardInfo> cards = victim.data.currentCards;

            // The exact card shown, else any card of the same name.
            int idx = -1;
            // Both searches run from the end, so among duplicates the last copy is taken. For
            // cards [A, B, A], where both A entries are the card shown, idx becomes 2.
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                if (cards[i] == card) { idx = i; break; }
            }
            if (idx < 0)
            {
                for (int i = cards.Count - 1; i >= 0; i--)
                {
                    if (cards[i] != null && cards[i].cardName == card.cardName) { idx = i; break; }
                }
            }
            if (idx < 0) { return; }

            // Only the index is sent; the master client checks it against its own list of the
            // victim's cards.
            NetworkingManager.RPC(
                typeof(Shredder),
                nameof(RPCA_Done),
                new object[] { ownerId, victim.playerID, idx });
        }

        [UnboundRPC]
        private static void RPCA_Done(int owner, int victimId, int idx)
        {
            // On every client the first RPC of a pick wins, and later clicks or repeated cancels
            // are dropped until Choose resets done.
            if (done) { return; }
            done = true;

            Player vic = victimId >= 0 ? ZenUtil.GetPlayer(victimId) : null;
            // A cancel (victim or index of -1) or a player that cannot be found ends the pick with
            // nothing removed.
            if (vic == null || idx < 0) { return; }

            // Removal is networked by ModdingUtils — one client decides.
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.IsMasterClient) { return; }

            if (idx < vic.data.currentCards.Count)
            {
                ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(vic, idx);
            }
        }
    }

    /// <summary>Makes a card-bar square pickable: a click picks its card.</summary>
    public class ShredClick : MonoBehaviour, IPointerClickHandler
    {
        internal Player victim;

        public void OnPointerClick(PointerEventData eventData)
        {
            CardBarButton butt = GetComponent<CardBarButton>();
            if (butt == null) { return; }

            // CardBarButton keeps its card in a non-public field named card, which is read through
            // Harmony's Traverse. If the result is null, Clicked ignores the click.
            CardInfo card = HarmonyLib.Traverse.Create(butt)
                .Field("card").GetValue<CardInfo>();

            Shredder.Clicked(victim, card);
        }
    }

    // =====================================================================
    // 4. Legendary rarity lookup.
    // =====================================================================

    /// <summary>RarityLib's Legendary rarity, or null when it cannot be found.</summary>
    public static class LegendaryGift
    {
        internal static CardInfo.Rarity? Legendary()
        {
            try
            {
                // RarityLib is optional, so it is reached through reflection.
                Type t = Type.GetType("RarityLib.Utils.RarityUtils, RarityLib");
                // If RarityLib is not loaded, Type.GetType gives null and so does the method
                // lookup. A failed invoke is caught, so callers get null instead of an exception.
                MethodInfo mi = t?.GetMethod("GetRarity", new[] { typeof(string) });
                if (mi != null)
                {
                    return (CardInfo.Rarity)mi.Invoke(null, new object[] { "Legendary" });
                }
            }
            catch { }
            return null;
        }
    }
}
