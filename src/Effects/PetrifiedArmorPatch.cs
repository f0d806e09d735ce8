using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Petrifaction armour: damage dealt to a petrified target is cancelled entirely.
    // Prefix at max priority so DoDamage never runs — no hit effects, no FX, no blood.
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage), new[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    internal static class PetrifiedArmorPatch
    {
        // Returning false from this prefix skips the original DoDamage for petrified players.
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(HealthHandler __instance)
        {
            // Any exception falls through to return true, so damage then runs as normal.
            try
            {
                var cd = __instance.GetComponent<CharacterData>();
                if (cd != null && cd.player != null && Petrified.Is(cd.player)) return false;
            }
            catch { }
            return true;
        }
    }
}
