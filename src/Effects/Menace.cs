/*
 * Runs one vote per newly gained menace card and resets the chosen stat on opposing players.
 * Register creates a single persistent object and installs game-mode hooks. AfterPick compares
 * each player's current count of cards carrying MenaceCard with the count already handled in
 * `used`, and runs Choose once for each new copy, one after another. Choose opens a vote through
 * shared static flags and waits until RPCA_Chosen ends it. OnGUI shows the buttons only on the
 * owner's own client. RPCA_Chosen runs Apply on every player outside the owner's team.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.GameModes;
using EvtaLix.Core;
using EvtaLix.Cards;
namespace EvtaLix.Effects
{
    // After the picks, every new copy of the card opens a vote for its holder: the chosen option
    // resets that stat on every opponent of the holder. Each vote is capped at 30s, after which the
    // host picks an option at random.
    public class Menace : MonoBehaviour, IZenPersistent
    {
        /// <summary>
        /// Clicks and the fallback send the index of an option, and Apply switches on the string.
        /// Renaming an entry therefore needs the matching case label in Apply.
        /// </summary>
        internal static readonly string[] Options = new[] {
            "Reset Blocks", "Reset Bounces", "Reset Decay", "Reset Lifesteal",
            "Reset Regen", "Reset Revives", "Reset Size" };

        /// <summary>
        /// These flags are shared by the one open vote. waiting marks it open, done ends Choose's
        /// loop, applied stops a second RPC from resetting again, and sent hides the buttons once
        /// the local owner has clicked.
        /// </summary>
        private static bool registered, waiting, done, applied, sent;
        /// <summary>
        /// Maps each playerID to the number of menace copies already voted on. It is cleared at
        /// game start and end, so a new game counts from zero.
        /// </summary>
        private static readonly Dictionary<int, int> used = new Dictionary<int, int>();
        private static int ownerId = -1;
        private static Menace instance;

        public const float TimeLimit = 30f;
        private float timeLeft;
        private GUIStyle title, button, small;

        /// <summary>
        /// Guarded so that repeated calls create neither a second host object nor duplicate hooks.
        /// </summary>
        public static void Register()
        {
            if (registered) { return; }
            registered = true;
            var go = new GameObject("Zen_Menace");
            // The object survives scene loads. The static AfterPick needs `instance` to run the
            // Choose coroutine, and OnGUI runs on this same component.
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<Menace>();
            GameModeManager.AddHook("PlayerPickEnd", AfterPick);
            GameModeManager.AddHook("GameStart", gm => { used.Clear(); return None(); });
            // GameEnd also clears waiting, so the panel of an interrupted vote closes.
            GameModeManager.AddHook("GameEnd", gm => { used.Clear(); waiting = false; return None(); });
        }

        /// <summary>
        /// An empty coroutine for hooks that must return an IEnumerator but do nothing after
        /// clearing state.
        /// </summary>
        private static IEnumerator None() { yield break; }

        internal static bool IsMenace(CardInfo c) => c != null && c.GetComponent<MenaceCard>() != null;

        /// <summary>
        /// Example: a player with used=1 who now holds 3 menace cards gets used set to 2 and a
        /// vote, then used set to 3 and a second vote. If the count drops, used is lowered without
        /// a vote, so a re-added copy votes again.
        /// </summary>
        private static IEnumerator AfterPick(IGameModeHandler gm)
        {
            foreach (var p in PlayerManager.instance.players.ToArray())
            {
                var cards = p != null ? p.data.currentCards : null;
                if (cards == null) { continue; }
                int have = cards.Count(IsMenace), u;
                // A player missing from the dictionary reads as 0 handled copies.
                used.TryGetValue(p.playerID, out u);
                if (have < u) { used[p.playerID] = have; continue; }
                // The count is raised before voting, so a copy is marked handled even if Choose
                // skips it. Each yield waits for the previous vote to finish.
                while (have > u) { used[p.playerID] = ++u; yield return instance.Choose(p); }
            }
        }

        private IEnumerator Choose(Player owner)
        {
            // With no player on another team there is nothing to reset, and the vote is skipped.
            if (owner == null || !PlayerManager.instance.players.Any(x => x != null && x.teamID != owner.teamID))
            { yield break; }
            waiting = true; done = false; applied = false; sent = false;
            ownerId = owner.playerID;
            timeLeft = TimeLimit;
            while (!done)
            {
                // Unscaled time keeps the countdown running even when Time.timeScale is 0.
                timeLeft -= Time.unscaledDeltaTime;
                if (timeLeft <= 0f && (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient))
                {
                    // Pushing timeLeft far above zero stops the fallback RPC from being re-sent
                    // every frame while it is in flight.
                    timeLeft = 999f; // host/offline applies the fallback, also if the owner stalls
                    // The integer Random.Range excludes its upper bound, so the result is a valid
                    // index from 0 to Options.Length-1.
                    NetworkingManager.RPC(typeof(Menace), nameof(RPCA_Chosen), owner.playerID, Random.Range(0, Options.Length));
                }
                if (ZenUtil.GetPlayer(ownerId) == null) { break; } // owner left: close without applying
                yield return null;
            }
            waiting = false;
            // A short realtime pause before the next queued vote resets the shared flags.
            yield return new WaitForSecondsRealtime(0.3f);
        }

        void OnGUI()
        {
            // sent hides the panel right after a click, before the RPC has come back.
            if (!waiting || done || sent) { return; }
            var owner = ZenUtil.GetPlayer(ownerId);
            // Every other peer only waits in Choose; only the peer that controls the owner draws
            // the panel.
            if (owner == null || !ZenUtil.IsMine(owner)) { return; }
            // The styles are built lazily inside OnGUI because GUI.skin can only be read during
            // GUI calls.
            if (title == null)
            {
                title = new GUIStyle(GUI.skin.label) { fontSize = 22, alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
                title.normal.textColor = new Color(0.95f, 0.85f, 0.85f, 1f);
                small = new GUIStyle(GUI.skin.label) { fontSize = 14, alignment = TextAnchor.MiddleCenter };
                small.normal.textColor = new Color(0.8f, 0.8f, 0.85f, 1f);
                button = new GUIStyle(GUI.skin.button) { fontSize = 18 };
            }
            // A very low depth draws this panel above other OnGUI output with a higher depth.
            GUI.depth = -1000;
            float w = 360, h = 40, gap = 6;
            // The height is a 96px header plus one row of h+gap per option. With 7 options that is
            // 96 + 7*46 = 418px.
            float height = 96 + Options.Length * (h + gap);
            var bg = new Rect((Screen.width - w) * 0.5f, (Screen.height - height) * 0.5f, w, height);
            GUI.backgroundColor = new Color(0.25f, 0.08f, 0.1f, 1f);
            GUI.Box(bg, "");
            GUI.Box(bg, ""); // second pass darkens the panel
            GUI.backgroundColor = Color.white;
            GUI.Label(new Rect(bg.x, bg.y + 8, w, 32), "MENACE", title);
            GUI.Label(new Rect(bg.x, bg.y + 40, w, 22),
                "Pick a stat to reset for every enemy (" + Mathf.CeilToInt(Mathf.Max(0f, timeLeft)) + "s)", small);
            for (int i = 0; i < Options.Length; i++)
            {
                // Row i sits at bg.y + 76 + i*46, directly under the two header labels.
                if (GUI.Button(new Rect(bg.x + 20, bg.y + 76 + i * (h + gap), w - 40, h), Options[i], button))
                {
                    // sent is set before the RPC so that no second click is sent. RPCA_Chosen
                    // still rejects duplicates.
                    sent = true;
                    NetworkingManager.RPC(typeof(Menace), nameof(RPCA_Chosen), ownerId, i);
                }
            }
        }

        /// <summary>
        /// Every peer that handles this applies the reset to its own copy of the players. The
        /// static flags let only the first matching call act.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Chosen(int owner, int option)
        {
            if (!waiting || applied || owner != ownerId) { return; } // stale or duplicate: ignored
            // done is set before validation, so a vanished owner or an out-of-range option still
            // ends the vote without resetting anything.
            applied = true; done = true;
            var o = ZenUtil.GetPlayer(owner);
            if (o == null || option < 0 || option >= Options.Length) { return; }
            foreach (var e in PlayerManager.instance.players.ToArray())
            {
                // The owner's teammates, including the owner, are never reset.
                if (e == null || e.teamID == o.teamID) { continue; }
                // Each player is wrapped separately, so one failure does not stop the reset for
                // the remaining players.
                try { Apply(e, option); }
                catch (System.Exception ex)
                { Debug.LogWarning(string.Format("[{0}] Menace reset failed on player {1}: {2}", "EvtaLix", e.playerID, ex.Message)); }
            }
        }

        private static void Apply(Player e, int option)
        {
            var d = e.data;
            switch (Options[option])
            {
                case "Reset Blocks":
                    if (d.block != null) { d.block.additionalBlocks = 0; }
                    break;
                case "Reset Bounces":
                    var g = d.weaponHandler != null ? d.weaponHandler.gun : null;
                    if (g != null)
                    {
                        g.reflects = 0;
                        var t = Traverse.Create(g);
                        // These two fields are set by name through Traverse, so the assigned value
                        // must match each field's type.
                        t.Field("smartBounce").SetValue(0);
                        t.Field("randomBounces").SetValue(0);
                    }
                    break;
                case "Reset Decay":
                    d.stats.secondsToTakeDamageOver = 0f;
                    break;
                case "Reset Lifesteal":
                    d.stats.lifeSteal = 0f;
                    break;
                case "Reset Regen":
                    d.stats.regen = 0f;
                    // Regen is cleared both in the stat and in the health handler's live
                    // regeneration value.
                    if (d.healthHandler != null) { d.healthHandler.regeneration = 0f; }
                    break;
                case "Reset Revives":
                    d.stats.respawns = 0;
                    // Both the respawn total and the respawns still left this round are zeroed.
                    d.stats.remainingRespawns = 0;
                    break;
                case "Reset Size":
                    d.stats.sizeMultiplier = 1f;
                    // After restoring the multiplier, ConfigureMassAndSize is invoked by name so
                    // that size and mass are recomputed from the stats.
                    Traverse.Create(d.stats).Method("ConfigureMassAndSize").GetValue();
                    break;
            }
        }
    }
}
