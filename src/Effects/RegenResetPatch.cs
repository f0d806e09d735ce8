using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// ResetStats() sets regeneration to 0. Afterwards this clears Dividend's
    /// record of its regeneration for that player and puts back the
    /// regeneration that healing Zen states are still applying.
    /// </summary>
    [HarmonyPatch(typeof(CharacterStatModifiers), "ResetStats")]
    internal static class RegenResetPatch
    {
        /// <summary>
        /// Harmony fills ___data from the instance's private field named data.
        /// </summary>
        static void Postfix(CharacterData ___data)
        {
            // Any exception is logged, so ResetStats itself never fails because of this patch.
            try
            {
                HealthHandler health = ___data != null ? ___data.healthHandler : null;
                if (health == null) return;

                // Regeneration is zeroed here so the healing states below are added to a known
                // zero.
                health.regeneration = 0f;

                Player owner = ___data.player;
                if (owner == null) return;

                // Zen's own accounting.
                foreach (Dividend d in Dividend.all)
                {
                    // Dividend's figure is zeroed to match the wiped regeneration, so its
                    // accounting stays consistent.
                    if (d != null && d.GetComponentInParent<Player>() == owner)
                        d.regen = 0f;
                }

                // Re-add what each healing state still applies.
                foreach (ZenState z in owner.GetComponentsInChildren<ZenState>(true))
                {
                    Traverse zen = Traverse.Create(z);
                    // Fields are read by name. Renaming "healing" or "applied" makes this throw,
                    // and the warning below logs it.
                    if (!zen.Field("healing").GetValue<bool>()) continue;
                    health.regeneration += zen.Field("applied").GetValue<float>();
                }
            }
            catch (System.Exception e) { Debug.LogWarning("[EvtaLix] Regen reset: " + e.Message); }
        }
    }
}
