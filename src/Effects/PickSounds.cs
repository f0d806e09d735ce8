using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib.GameModes;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Plays a card's pick-up sound once, when a player's copy count of that
    /// card rises. Counts are polled rather than taken from card adds.
    ///
    /// On GameStart and GameEnd a resync is flagged: the next poll only records
    /// the counts as the baseline and plays nothing.
    ///
    /// Throttled: a poll runs every 50 ms, and if more than one card rises in a
    /// single poll nothing is played.
    /// Some sounds are scaled down from the shared volume.
    /// </summary>
    public class PickSounds : MonoBehaviour, IZenPersistent
    {
        // One volume for every sound; some are scaled below.

        public const float Volume = 0.14f;

        // Cards that have a pick-up sound. Other cards play nothing.
        static readonly Dictionary<Type, string> sounds = new Dictionary<Type, string>
        {
            { typeof(BoomerangRoundsCard),   "Sfx_Get_BoomerangRounds.wav" },
            { typeof(ClappingCheeksCard),    "Sfx_Get_ClappingCheeks.wav" },
            { typeof(CoeCard),               "Sfx_Get_Coe.wav" },
            { typeof(CreamyCard),            "Sfx_Get_Creamy.wav" },
            { typeof(DoubleTapCard),         "Sfx_Get_DoubleTap.wav" },
            { typeof(ElectricCherryCard),    "Sfx_Get_ElectricCherry.wav" },
            { typeof(ExpelliarmusCard),      "Sfx_Get_Expelliarmus.wav" },
            { typeof(MagikarpCard),          "Sfx_Get_Fish.wav" },
            { typeof(RasputiaCard),          "Sfx_Get_Rasputia.wav" },
            { typeof(GremlinCard),           "Sfx_Get_Gremlin.wav" },
            { typeof(FlickCard),             "Sfx_Get_Flick.wav" },
            { typeof(GoldenTicketCard),      "Sfx_Get_GoldenTicket.wav" },
            { typeof(GoodBoyCard),           "Sfx_Get_GoodBoy.wav" },
            { typeof(GoodGirlCard),          "Sfx_Get_GoodGirl.wav" },
            { typeof(HonkCard),              "Sfx_Get_Honk.wav" },
            { typeof(KirbyCard),             "Sfx_Get_Kirby.wav" },
            { typeof(MaximusCard),           "Sfx_Get_Maximus.wav" },
            { typeof(MeatYeetCard),          "Sfx_Get_MeatYeet.wav" },
            { typeof(MethCard),              "Sfx_Get_Meth.wav" },
            { typeof(MjolnirCard),           "Sfx_Get_Mjolnir.wav" },
            { typeof(OzempicCard),           "Sfx_Get_Ozempic.wav" },
            { typeof(PatrickCard),           "Sfx_Get_Patrick.wav" },
            { typeof(PokeballCard),          "Sfx_Get_Pokeball.wav" },
            { typeof(QuickReviveCard),       "Sfx_Get_QuickRevive.wav" },
            { typeof(RareGemCard),           "Sfx_Get_RareGem.wav" },
            { typeof(RubberDuckyRoundsCard), "Sfx_Get_RubberDucky.wav" },
            { typeof(SuccubusCard),          "Sfx_Get_Succubus.wav" },
            { typeof(TortoiseCard),          "Sfx_Get_Tortoise.wav" },
        };

        // Volume scale on top of the shared volume: meth (0.3×) and expelliarmus (0.5×).
        static readonly Dictionary<string, float> volumeScale =
            new Dictionary<string, float>
            {
                { "Sfx_Get_Meth.wav", 0.3f },
                { "Sfx_Get_Expelliarmus.wav", 0.5f },
            };

        /// <summary>
        /// Keeps Register to one host object and one pair of hooks.
        /// </summary>
        static bool registered;

        // Copies of each card per player this tick, and the highest count seen.
        // A card counts as picked up only when its count RISES.
        readonly Dictionary<string, int> now = new Dictionary<string, int>();
        readonly List<string> fresh = new List<string>();
        /// <summary>
        /// Static and keyed by "playerID:sound", so the baseline survives for as long as the
        /// process runs.
        /// </summary>
        static readonly Dictionary<string, int> best = new Dictionary<string, int>();

        // The next tick after a resync only sets the baseline.
        static bool resync = true;
        float timer;

        public static void Register()
        {
            if (registered) return;
            registered = true;

            GameObject go = new GameObject("Zen_PickSounds");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<PickSounds>();

            // Hooks must return an IEnumerator, so an empty coroutine is returned.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, _ => { resync = true; return None(); });
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, _ => { resync = true; return None(); });
        }

        static IEnumerator None()
        {
            yield break;
        }

        void Update()
        {
            timer -= Time.unscaledDeltaTime;
            if (timer > 0f) return;
            // Unscaled time keeps polling while the game's time scale is 0.
            timer = 0.05f; // 20 polls a second

            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return;

            // After a resync this tick records counts but plays nothing.
            bool trust = resync;
            resync = false;

            foreach (Player p in PlayerManager.instance.players)
            {
                List<CardInfo> cards = p != null && p.data != null ? p.data.currentCards : null;
                if (cards == null) continue;

                now.Clear();
                foreach (CardInfo c in cards)
                {
                    if (c == null) continue;
                    foreach (KeyValuePair<Type, string> e in sounds)
                    {
                        // A card matching several sound types adds one to each of them.
                        if (c.GetComponent(e.Key) == null) continue;
                        // The key looks like "2:Sfx_Get_Honk.wav".
                        string k = p.playerID + ":" + e.Value;
                        now.TryGetValue(k, out int seen);
                        now[k] = seen + 1;
                    }
                }

                // Counts are kept per (player, sound), not per index: index 0
                // is a different card from one tick to the next once anyone
                // picks something up. An empty hand resets that player's counts.
                string prefix = p.playerID + ":";
                // An empty hand zeroes the baseline, so the next pick counts as a rise again.
                if (cards.Count == 0)
                {
                    foreach (string k in new List<string>(best.Keys))
                        if (k.StartsWith(prefix)) best[k] = 0;
                    continue;
                }

                fresh.Clear();
                foreach (KeyValuePair<string, int> e in now)
                {
                    best.TryGetValue(e.Key, out int prev);
                    // Only a rise above the highest count seen plays. If best is 2 and a copy is
                    // lost and regained, 2 is not above 2 and nothing plays.
                    if (e.Value > prev) fresh.Add(e.Key);
                }

                if (fresh.Count == 0) continue;
                // The baseline is updated even on silent ticks, so a skipped rise is not replayed
                // on the next poll.
                foreach (string k in fresh) best[k] = now[k];

                // Two cards rising within one 50 ms window means the whole
                // list arrived at once—resync on round start, not pick-ups.
                if (trust || fresh.Count > 1) continue;

                // The sound name is everything after the first ':'. A playerID has no colon.
                string sound = fresh[0].Substring(fresh[0].IndexOf(':') + 1);
                // A missing entry leaves scale at 0, which is treated as 1. Meth plays at 0.14 ×
                // 0.3 = 0.042.
                volumeScale.TryGetValue(sound, out float scale);
                ZenAudio.Play(sound, Volume * (scale > 0f ? scale : 1f));
            }
        }
    }
}
