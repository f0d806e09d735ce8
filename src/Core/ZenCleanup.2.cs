using System;
using System.Collections;
using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>
    /// Resets shared effect state whenever a point starts or ends and when a round, pick phase
    /// or game changes, so no effect can carry over.
    /// </summary>
    public static class ZenCleanup
    {
        public static event Action OnReset;
        /// <summary>Fired only when a round or game ends, to clear one-round markers.</summary>
        public static event Action OnRoundReset;

        /// <summary>
        /// Call once; every call registers the hooks again and reset runs several times per event.
        /// </summary>
        public static void Register()
        {
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookPointEnd, Hook);
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookRoundEnd, Hook);
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookPickStart, Hook);
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookGameEnd, Hook);
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookPointStart, Hook);
            // Round and game end run both handlers: the full reset and the round reset.
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookRoundEnd, RoundHook);
            UnboundLib.GameModes.GameModeManager.AddHook(UnboundLib.GameModes.GameModeHooks.HookGameEnd, RoundHook);
        }

        private static IEnumerator Hook(UnboundLib.GameModes.IGameModeHandler gm)
        {
            ClearAll();
            yield break;
        }

        private static IEnumerator RoundHook(UnboundLib.GameModes.IGameModeHandler gm)
        {
            // An exception in a subscriber is logged so the hook coroutine still ends and the game
            // mode continues.
            try { OnRoundReset?.Invoke(); }
            catch (Exception e) { Debug.LogError($"[EvtaLix] round reset: {e}"); }
            yield break;
        }

        public static void ClearAll()
        {
            // Subscribers run before the sprites are destroyed, and a failing one still lets the
            // sweep below run.
            try { OnReset?.Invoke(); }
            catch (Exception e) { Debug.LogError($"[EvtaLix] cleanup: {e}"); }

            var root = ZenSprites.Root;
            // Walks backwards because Destroy is deferred and the loop reads children by index;
            // cooldown pips and IZenPersistent objects are kept.
            for (int i = root.childCount - 1; i >= 0; i--)
            {
                var child = root.GetChild(i).gameObject;
                if (child.GetComponent<CooldownPip>() != null) continue;       // stat display pips
                if (child.GetComponent<IZenPersistent>() != null) continue;    // scripts we keep
                UnityEngine.Object.Destroy(child);
            }
        }
    }
}
