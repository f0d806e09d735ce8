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

        // The player the border handler is running for while it is immune (DemigodBorderPatch).
        internal static CharacterData oobData;
        // How many external force sources (thruster, explosion, saw, beam) are running right now.
        internal static int externalForce;

        // The re-picks below skip immune players; null when nobody else qualifies.
        internal static Player Closest(Vector2 pos, bool needSight)
            => Nearest(pos, p => !needSight || PlayerManager.instance.CanSeePlayer(pos, p).canSee);

        internal static Player ClosestForward(Vector2 pos, Vector2 forward)
            => Nearest(pos, p => Vector2.Dot((Vector2)p.transform.position - pos, forward) > 0f);

        // leechDone is passed through from the game's call; the re-pick does not use it.
        internal static Player ClosestInTeam(Vector2 pos, int team, bool leechDone)
            => Nearest(pos, p => p.teamID == team);

        private static Player Nearest(Vector2 pos, System.Func<Player, bool> ok)
        {
            Player best = null;
            float bestD = float.MaxValue;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!ZenUtil.IsActive(p) || Immunity.Immune(p) || !ok(p)) continue;
                float d = ((Vector2)p.transform.position - pos).sqrMagnitude;
                if (d < bestD) { bestD = d; best = p; }
            }
            return best;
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
