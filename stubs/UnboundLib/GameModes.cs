// Stand-in for UnboundLib.GameModes: hook registry keyed by phase name, run by the game runner.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnboundLib.GameModes
{
    /// <summary>
    /// Declares only GetRoundWinners, while the library's handler interface has many more members.
    /// </summary>
    public interface IGameModeHandler
    {
        int[] GetRoundWinners();
    }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookPlayerPickStart = "PlayerPickStart";
        public const string HookPickStart = "PickStart";
        public const string HookPickEnd = "PickEnd";
        public const string HookPlayerPickEnd = "PlayerPickEnd";
        public const string HookPointStart = "PointStart";
        public const string HookRoundStart = "RoundStart";
        public const string HookBattleStart = "BattleStart";
        public const string HookPointEnd = "PointEnd";
        public const string HookRoundEnd = "RoundEnd";
        public const string HookGameEnd = "GameEnd";
    }

    public static class GameModeManager
    {
        public static IGameModeHandler CurrentHandler { get; set; }
        // Key (lower case) -> hooks in the order added.
        public static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (key == null || action == null) return;
            key = key.ToLowerInvariant();
            if (!hooks.TryGetValue(key, out var list)) hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        public static void RemoveHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (key != null && hooks.TryGetValue(key.ToLowerInvariant(), out var list)) list.Remove(action);
        }

        // Runs each hook of the key in turn, passing on what it yields; a failing hook is logged and skipped.
        public static IEnumerator TriggerHook(string key)
        {
            if (key == null || !hooks.TryGetValue(key.ToLowerInvariant(), out var list)) yield break;
            foreach (var hook in list.ToArray())
            {
                IEnumerator e = null;
                try { e = hook(CurrentHandler); }
                catch (Exception ex) { Debug.LogError("[Unbound] hook " + key + " failed: " + ex); }
                while (e != null)
                {
                    object current;
                    try
                    {
                        if (!e.MoveNext()) break;
                        current = e.Current;
                    }
                    catch (Exception ex) { Debug.LogError("[Unbound] hook " + key + " failed: " + ex); break; }
                    yield return current;
                }
            }
        }
    }
}
