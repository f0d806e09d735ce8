using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Hands a pending SixthSense press to GeneralInput after its own Update,
    // once per request.
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class SixthSenseInputPatch
    {
        static void Postfix(GeneralInput __instance)
        {
            // An empty set returns before any component lookup.
            if (SixthSense.press.Count == 0) return;
            CharacterData d = __instance.GetComponent<CharacterData>();
            if (d == null || d.player == null || !ZenUtil.IsMine(d.player)) return;
            int id = d.player.playerID;
            // Only the owner's input takes the press, and removing the id makes each request fire
            // once.
            if (SixthSense.press.Remove(id)) __instance.shieldWasPressed = true;
        }
    }
}
