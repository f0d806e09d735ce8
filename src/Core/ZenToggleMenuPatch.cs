/*
 * Harmony postfixes on the card-toggle menu handler: after its Start, the Zen sub-category build
 * begins, and after each ActiveOnSearch, Zen cards outside the open group are hidden.
 */
using HarmonyLib;
using UnboundLib.Utils.UI;
using EvtaLix.Core;

namespace EvtaLix.Core
{
    [HarmonyPatch(typeof(ToggleCardsMenuHandler), "Start")]
    internal static class ZenToggleMenuStartPatch
    {
        private static void Postfix(ToggleCardsMenuHandler __instance)
        {
            // Never let the menu break RWF's own Start.
            try { ZenToggleMenu.Begin(__instance); } catch { }
        }
    }

    // Narrows the handler's search result to the open sub-category.
    [HarmonyPatch(typeof(ToggleCardsMenuHandler), "ActiveOnSearch")]
    internal static class ZenToggleMenuSearchPatch
    {
        private static void Postfix(ToggleCardsMenuHandler __instance, string cardName, ref bool __result)
        {
            // A result that is already false stays false, and with no group open the handler's own
            // search result stands unchanged.
            if (!__result || ZenToggleMenu.filter == null) return;
            try
            {
                if (!ZenToggleMenu.Shows(__instance, cardName)) __result = false;
            }
            catch { }
        }
    }
}
