using HarmonyLib;
using ModdingUtils.RoundsEffects;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Halves the knockback its holder takes; damage is untouched.
    public class ShockAbsorber : StackingEffect
    {
        public const float KnockTaken = 0.5f;

        internal static bool Has(Player p)
        {
            // Any live copy counts; extra copies do not change the factor.
            return p != null && StackingEffect.Live<ShockAbsorber>(p, null) != null;
        }
    }

    // Scales the force handed to HealthHandler.TakeForce for a holder.
    [HarmonyPatch(typeof(HealthHandler), "TakeForce")]
    internal static class ShockAbsorberKnockbackPatch
    {
        static void Prefix(HealthHandler __instance, ref Vector2 force)
        {
            try
            {
                // The force is halved however many copies are held. If this throws, the game's
                // TakeForce still runs with the original force.
                if (ShockAbsorber.Has(__instance.GetComponent<Player>())) force = force * ShockAbsorber.KnockTaken;
            }
            catch { }
        }
    }
}
