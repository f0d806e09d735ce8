using HarmonyLib;
using ModdingUtils.RoundsEffects;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Registers its holder with Immunity for as long as the card is live.
    public class Demigod : StackingEffect
    {
        Player player;

        void Awake()
        {
            player = GetComponentInParent<Player>();
            // The holder is registered on Awake, before any later stun can arrive.
            Immunity.Register(this, player);
        }

        /// <summary>
        /// Unregistering on destroy ends immunity with the card.
        /// </summary>
        void OnDestroy() { Immunity.Unregister(this); }
    }

    internal static class DemigodPatchUtil
    {
        // The player a component belongs to, on its own object or a parent.
        internal static Player Of(Component c)
        {
            if (c == null) return null;
            Player p = c.GetComponent<Player>();
            // If the object has no Player, the parents are searched.
            return p != null ? p : c.GetComponentInParent<Player>();
        }
    }

    // A stun on a player that Immunity protects is swallowed before it is
    // queued.
    [HarmonyPatch(typeof(StunHandler), "AddStun")]
    internal static class DemigodStunPatch
    {
        static bool Prefix(StunHandler __instance)
        {
            // Returning false skips AddStun. The Any check avoids the lookup while no one is
            // registered.
            return !Immunity.Any || !Immunity.Blocks(DemigodPatchUtil.Of(__instance));
        }
    }
}
