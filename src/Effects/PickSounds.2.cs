using System.Collections.Generic;
using UnboundLib.Cards;
using UnityEngine;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Plays a card's pickup sound when a player gains the card.
    ///
    /// Every 50 ms this always-on behaviour counts, per player, the held
    /// cards that carry each sound card's component: a count that grows
    /// means a card was picked. Right after a game start or end the counts
    /// are only resynced, without sound. An empty hand forgets the player's
    /// counts, so picking the card again plays again.
    ///
    /// If several sound cards are new in the same 50 ms frame, none plays.
    /// </summary>
    public class PickSounds : MonoBehaviour, IZenPersistent
    {
        /// <summary>One volume for every pickup sound in the mod.</summary>
        public const float Volume = 0.7f;

        /// <summary>Card type -> its .wav. Only cards with a pickup sound.</summary>
        private static readonly Dictionary<System.Type, string> sounds = new Dictionary<System.Type, string> {
            { typeof(ClappingCheeksCard), "Sfx_Get_ClappingCheeks.wav" },
            { typeof(CoeCard),            "Sfx_Get_Coe.wav" },
            { typeof(CreamyCard),         "Sfx_Get_Creamy.wav" },
            { typeof(EmotionalDamageCard),"Sfx_Get_EmotionalDamage.wav" },
            { typeof(MaximusCard),        "Sfx_Get_Maximus.wav" },
            { typeof(PatrickCard),        "Sfx_Get_Patrick.wav" },
            { typeof(PokeballCard),       "Sfx_Get_Pokeball.wav" },
            { typeof(RubberDuckyRoundsCard), "Sfx_Get_RubberDucky.wav" },
            { typeof(SnakeShotCard),      "Sfx_Get_SnakeShot.wav" },
        };

        /// <summary>
        /// Guards Register so the GameObject and the GameStart and GameEnd hooks are created only
        /// once, however many times it is called.
        /// </summary>
        private static bool registered;

        /// <summary>How many owned cards of each card type a player has right now</summary>
        private readonly Dictionary<string, int> now = new Dictionary<string, int>();

        /// <summary>The highest count seen for each (player, card type).</summary>
        private static readonly Dictionary<string, int> best = new Dictionary<string, int>();
        /// <summary>
        /// Starts true, so the first pass after load only records the counts and plays nothing.
        /// </summary>
        private static bool resync = true;

        /// <summary>
        /// Keys of this player whose count rose this pass. It is reused across players and passes
        /// to avoid allocating.
        /// </summary>
        private readonly List<string> fresh = new List<string>();

        private float timer;

        public static void Register()
        {
            if (registered) return;
            registered = true;
            GameObject go = new GameObject("Zen_PickSounds");
            DontDestroyOnLoad(go);
            go.AddComponent<PickSounds>();

            // A new match starts with (possibly) a new deck.
            UnboundLib.GameModes.GameModeManager.AddHook("GameStart",
                gm => { resync = true; return None(); });
            UnboundLib.GameModes.GameModeManager.AddHook("GameEnd",
                gm => { resync = true; return None(); });
        }

        private static System.Collections.IEnumerator None()
        {
            yield break;
        }

        private void Update()
        {
            timer -= Time.unscaledDeltaTime;
            if (timer > 0f) return;
            // Polls every 50 ms of unscaled time, so pickups are still detected while time scale
            // is zero.
            timer = 0.05f;
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return;

            // Read and clear the flag once per pass, so every player in this pass is resynced
            // silently together.
            bool first = resync;
            resync = false;

            foreach (Player pl in PlayerManager.instance.players)
            {
                List<CardInfo> cards = pl != null && pl.data != null ? pl.data.currentCards : null;
                if (cards == null) continue;

                // what the cards in hand say - right now
                now.Clear();
                foreach (CardInfo card in cards)
                {
                    if (card == null) continue;
                    foreach (KeyValuePair<System.Type, string> kv in sounds)
                    {
                        // the card type is recognised by its component on the card
                        if (card.GetComponent(kv.Key) == null) continue;
                        // Key is "playerID:wav". The sound file name doubles as the card-type id,
                        // and the playback below takes it from after the first ':'.
                        string key = pl.playerID + ":" + kv.Value;
                        now.TryGetValue(key, out int c);
                        // Two copies of one card give a count of 2, so a third copy still reads as
                        // new.
                        now[key] = c + 1; // duplicates count up
                    }
                }

                string prefix = pl.playerID + ":";
                // Forgetting sets counts to zero rather than removing them. Either way, any later
                // count of 1 or more reads as new.
                if (cards.Count == 0)
                {
                    // empty hand (run reset): forget, so re-picking counts again
                    foreach (string key in new List<string>(best.Keys))
                        if (key.StartsWith(prefix)) best[key] = 0;
                    continue;
                }

                fresh.Clear();
                foreach (KeyValuePair<string, int> kv in now)
                {
                    best.TryGetValue(kv.Key, out int seen);
                    // Compares against the highest count seen, not the last one. Losing a copy and
                    // regaining it stays silent until the old highest count is exceeded.
                    if (kv.Value > seen) fresh.Add(kv.Key);
                }
                if (fresh.Count == 0) continue;
                // The highest counts are stored even when silent, so a resync pass still sets the
                // baseline.
                foreach (string key in fresh) best[key] = now[key]; // duplicates included

                if (first) continue;                 // right after a resync: silent
                if (fresh.Count > 1) continue;       // several new in one frame: silent
                // Strips the "playerID:" prefix. For "3:Sfx_Get_Coe.wav" this gives
                // "Sfx_Get_Coe.wav".
                string suffix = fresh[0].Substring(fresh[0].IndexOf(':') + 1);
                ZenAudio.Play(suffix, Volume, 1f);
            }
        }
    }
}
