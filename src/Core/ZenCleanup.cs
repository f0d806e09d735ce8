using System.Collections;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;

namespace EvtaLix.Core
{
    public static class ZenCleanup
    {
        public static event System.Action OnReset; // full reset: new game / ClearAll

        // Per-round state that must die between rounds.
        public static event System.Action OnRoundReset;

        public static void Register()
        {
            // ClearAll is hooked on five phases, so it can run several times per round. OnReset
            // handlers must tolerate repeat calls.
            GameModeManager.AddHook("PointEnd", Hook);
            GameModeManager.AddHook("RoundEnd", Hook);
            GameModeManager.AddHook("PickStart", Hook);
            GameModeManager.AddHook("GameEnd", Hook);
            GameModeManager.AddHook("PointStart", Hook);
            GameModeManager.AddHook("RoundEnd", RoundHook);
            GameModeManager.AddHook("GameEnd", RoundHook);
        }

        private static IEnumerator Hook(IGameModeHandler gm)
        {
            ClearAll();
            yield break;
        }

        private static System.Collections.IEnumerator RoundHook(IGameModeHandler gm)
        {
            // Each handler runs in its own try, so one throwing handler doesn't skip the rest.
            if (OnRoundReset != null)
                foreach (System.Action a in OnRoundReset.GetInvocationList())
                {
                    try { a(); } catch (System.Exception ex) { Debug.LogError($"[{EvtaLix.Plugin.ModName}] round reset: {ex}"); }
                }
            yield break;
        }

        public static void ClearAll()
        {
            if (OnReset != null)
                foreach (System.Action a in OnReset.GetInvocationList())
                {
                    try { a(); } catch (System.Exception ex) { Debug.LogError($"[{EvtaLix.Plugin.ModName}] cleanup: {ex}"); }
                }
            Transform root = ZenSprites.Root;
            // Walks from the end so removals don't disturb the remaining indices. Idle pooled
            // particles under Root are destroyed too, and ZenFx.Take skips those dead pool
            // entries.
            for (int i = root.childCount - 1; i >= 0; i--)
            {
                GameObject child = root.GetChild(i).gameObject;
                // Cooldown pips live for the whole run; everything else in Zen_FX
                // is a per-fight effect.
                if (child.GetComponent<CooldownPip>() != null) continue;
                // Objects flagged IZenPersistent own their lifetime themselves and
                // must survive a match reset.
                if (child.GetComponent<IZenPersistent>() != null) continue;
                Object.Destroy(child);
            }
        }
    }

    // Marker: objects under ZenSprites.Root that carry it survive the sweep above.
    public interface IZenPersistent { }
}
