/*
 * Limits the damage of one hit to a share of max HP that shrinks with each extra copy, through a
 * prefix on HealthHandler.TakeDamage that rescales the damage vector.
 */
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Caps any single hit at a fraction of max HP; each extra copy lowers the cap.
    /// </summary>
    public class PlotArmor : StackingEffect
    {
        public const float MaxHitFrac = 0.3f;
        public const float PerExtraCopy = 0.05f;
        public const float MinHitFrac = 0.05f;

        /// <summary>
        /// Time of the last capped-hit effect, used to throttle it per armor instance.
        /// </summary>
        private float lastGlint;

        internal static float Cap(Player p, float amount)
        {
            var armor = p != null ? p.GetComponentInChildren<PlotArmor>() : null;
            if (armor == null) return amount;

            // With 1 stack the fraction is 0.3, and with 3 stacks it is 0.3 - 0.1 = 0.2. From 7
            // stacks it would fall to 0 or below, so it is held at 0.05. With 100 max HP and 2
            // stacks, a 40 hit becomes 25.
            float cap = p.data.maxHealth * Mathf.Max(MinHitFrac, MaxHitFrac - PerExtraCopy * (armor.Stacks - 1));
            if (amount <= cap) return amount;

            // Golden glint when a hit is capped, at most every 0.2s.
            if (Time.time - armor.lastGlint > 0.2f)
            {
                armor.lastGlint = Time.time;
                Vector2 at = p.transform.position;
                ZenFx.Burst(at, new Color(1f, 0.85f, 0.35f, 0.6f), 0.5f, 3.2f, 0.25f);
                ZenFx.Puff(at, new Color(1f, 0.92f, 0.6f, 1f), 8, 4f, 0.07f, 0.35f);
            }
            return cap;
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "TakeDamage", new[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool) })]
    internal static class PlotArmorPatch
    {
        private static void Prefix(HealthHandler __instance, ref Vector2 damage)
        {
            // Any exception leaves the damage unchanged.
            try
            {
                float amount = damage.magnitude;
                // Near-zero hits are ignored, which also keeps the division below away from zero.
                if (amount < 0.01f) return;
                float capped = PlotArmor.Cap(__instance.GetComponent<Player>(), amount);
                // Scales the vector to the capped length and keeps its direction: (30, 40) with a
                // cap of 30 becomes (18, 24).
                if (capped < amount) damage = damage / amount * capped;
            }
            catch { }
        }
    }
}
