using HarmonyLib;
using UnityEngine;

namespace EvtaLix.Effects
{
    // Garlic Vow stops lifesteal and regeneration from healing whoever bears it. The two source
    // patches mark the health handler that is about to heal, and the Heal patch scales the amount.
    internal static class HealMods
    {
        /// <summary>
        /// Set only between a source patch's Prefix and its Finalizer. Heal calls outside that
        /// window find no target and pass through unscaled.
        /// </summary>
        internal static HealthHandler target;
        internal static float mult = 1f;

        // 1 is a full heal, 0 is none.
        internal static float Lifesteal(Player p) => Curse.Has<Garlicked>(p) ? 0f : 1f;
        internal static float Regen(Player p) => Curse.Has<Garlicked>(p) ? 0f : 1f;
    }

    // Lifesteal heals from within DealtDamage, so this scales the amount on the Heal call it makes,
    // for the bearer's strikes only.
    [HarmonyPatch(typeof(CharacterStatModifiers), "DealtDamage")]
    internal static class LifestealModPatch
    {
        private static void Prefix(CharacterStatModifiers __instance)
        {
            // With no lifesteal, DealtDamage makes no lifesteal heal, so there is nothing to mark.
            if (__instance.lifeSteal == 0f) return;
            CharacterData d = __instance.GetComponent<CharacterData>();
            if (d == null) return;
            float m = HealMods.Lifesteal(d.player);
            // At full strength the handler is left unmarked, and its heals run untouched.
            if (m == 1f) return;
            HealMods.target = d.healthHandler;
            HealMods.mult = m;
        }

        /// <summary>
        /// A Finalizer runs even when DealtDamage throws, so a mark never outlives the call and
        /// scales some unrelated heal.
        /// </summary>
        private static void Finalizer()
        {
            HealMods.target = null;
            HealMods.mult = 1f;
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "Update")]
    internal static class RegenModPatch
    {
        private static void Prefix(HealthHandler __instance)
        {
            // With no regeneration there is no regen heal to scale.
            if (__instance.regeneration <= 0f) return;
            CharacterData d = __instance.GetComponent<CharacterData>();
            if (d == null) return;
            float m = HealMods.Regen(d.player);
            if (m == 1f) return;
            HealMods.target = __instance;
            HealMods.mult = m;
        }

        private static void Finalizer()
        {
            HealMods.target = null;
            HealMods.mult = 1f;
        }
    }

    // The place a heal's amount enters the pipeline; only the handler marked above is scaled,
    // and a heal scaled down to nothing is skipped.
    [HarmonyPatch(typeof(HealthHandler), "Heal")]
    internal static class HealModPatch
    {
        private static bool Prefix(HealthHandler __instance, ref float healAmount)
        {
            if (HealMods.target == null || HealMods.target != __instance) return true;
            healAmount *= HealMods.mult;
            // Returning false skips the original Heal when the scaled amount is zero or less.
            return healAmount > 0f;
        }
    }
}
