/*
 * Harmony patches keep players counted by Immunity from being chosen by homing and from being
 * pushed by forces. Homing postfixes replace an immune result with a re-pick from
 * DemigodPatchUtil. Force prefixes skip the original call for such players, except while
 * OutOfBoundsHandler.LateUpdate runs for one. During that call oobData is set, so the border can
 * still push them and their block reads as active. Plain TakeForce is only blocked while the
 * externalForce counter is above zero; it is raised around thrusters, explosions, saws and beams.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Homing never settles on an immune player: the result is re-picked through DemigodPatchUtil.
    [HarmonyPatch(typeof(PlayerManager), "GetClosestPlayer", new[] { typeof(Vector2), typeof(bool) })]
    internal static class DemigodHomingPatch
    {
        // __0 and __1 are the original arguments, passed on so the re-pick answers the same query;
        // any exception leaves no target rather than an immune one.
        private static void Postfix(ref Player __result, Vector2 __0, bool __1)
        {
            // Returns early when nobody is immune or the result is not immune, so the common path
            // costs one check.
            if (!Immunity.Any || __result == null || !Immunity.Immune(__result)) return;
            try { __result = DemigodPatchUtil.Closest(__0, __1); } catch { __result = null; }
        }
    }

    [HarmonyPatch(typeof(PlayerManager), "GetClosestPlayer", new[] { typeof(Vector2), typeof(Vector2) })]
    internal static class DemigodHomingForwardPatch
    {
        private static void Postfix(ref Player __result, Vector2 __0, Vector2 __1)
        {
            if (!Immunity.Any || __result == null || !Immunity.Immune(__result)) return;
            try { __result = DemigodPatchUtil.ClosestForward(__0, __1); } catch { __result = null; }
        }
    }

    [HarmonyPatch(typeof(PlayerManager), "GetClosestPlayerInTeam")]
    internal static class DemigodHomingTeamPatch
    {
        private static void Postfix(ref Player __result, object[] __args)
        {
            if (!Immunity.Any || __result == null || !Immunity.Immune(__result)) return;
            try
            {
                // The first argument may arrive as Vector3 or Vector2, so both are converted; a
                // third bool argument is read only if present, and otherwise counts as false.
                Vector2 pos = __args[0] is Vector3 v3 ? (Vector2)v3 : (Vector2)__args[0];
                int team = (int)__args[1];
                bool leechDone = __args.Length > 2 && __args[2] is bool b && b;
                __result = DemigodPatchUtil.ClosestInTeam(pos, team, leechDone);
            }
            catch { __result = null; }
        }
    }

    // While the border handler runs for an immune player, remember whose data it is.
    [HarmonyPatch(typeof(OutOfBoundsHandler), "LateUpdate")]
    internal static class DemigodBorderPatch
    {
        /// <summary>
        /// Cached accessor for the handler's private data field.
        /// </summary>
        private static readonly AccessTools.FieldRef<OutOfBoundsHandler, CharacterData> Data =
            AccessTools.FieldRefAccess<OutOfBoundsHandler, CharacterData>("data");

        private static void Prefix(OutOfBoundsHandler __instance)
        {
            // Cleared first so a value left by another handler's run never carries over.
            DemigodPatchUtil.oobData = null;
            if (!Immunity.Any) return;
            try
            {
                CharacterData data = Data(__instance);
                if (data != null && Immunity.Immune(data.player)) DemigodPatchUtil.oobData = data;
            }
            catch { }
        }

        /// <summary>
        /// Harmony finalizers run even when LateUpdate throws, so oobData cannot stay set and keep
        /// affecting IsBlocking and the force prefixes after the border check.
        /// </summary>
        private static void Finalizer() { DemigodPatchUtil.oobData = null; }
    }

    // The immune player's block counts as blocking while the border handler checks it.
    [HarmonyPatch(typeof(Block), "IsBlocking")]
    internal static class DemigodBorderBlockPatch
    {
        private static void Postfix(Block __instance, ref bool __result)
        {
            CharacterData data = DemigodPatchUtil.oobData;
            // Only turns false into true, and only for the block of the player whose border check
            // is running.
            if (__result || data == null) return;
            if (data.block == __instance) __result = true;
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "CallTakeForce")]
    internal static class DemigodCallForcePatch
    {
        private static bool Prefix(HealthHandler __instance)
        {
            // Inside the border check the force passes through, so an immune player is still
            // pushed back from the edge; otherwise returning false skips CallTakeForce whenever
            // Immunity.Blocks holds.
            if (!Immunity.Any || DemigodPatchUtil.oobData != null) return true;
            return !Immunity.Blocks(DemigodPatchUtil.Of(__instance));
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_SendTakeForce")]
    internal static class DemigodSendForcePatch
    {
        private static bool Prefix(HealthHandler __instance)
        {
            if (!Immunity.Any || DemigodPatchUtil.oobData != null) return true;
            // This RPC path tests Immune where CallTakeForce tests Blocks.
            return !Immunity.Immune(DemigodPatchUtil.Of(__instance));
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_SendForceOverTime")]
    internal static class DemigodForceOverTimePatch
    {
        /// <summary>
        /// The over-time force RPCs have no border exception: they are skipped whenever Blocks
        /// holds.
        /// </summary>
        private static bool Prefix(HealthHandler __instance)
            => !Immunity.Any || !Immunity.Blocks(DemigodPatchUtil.Of(__instance));
    }

    [HarmonyPatch(typeof(HealthHandler), "RPCA_SendForceTowardsPointOverTime")]
    internal static class DemigodForceToPointPatch
    {
        private static bool Prefix(HealthHandler __instance)
            => !Immunity.Any || !Immunity.Blocks(DemigodPatchUtil.Of(__instance));
    }

    // Direct TakeForce is only gated while an external force source (below) is running.
    [HarmonyPatch(typeof(HealthHandler), "TakeForce")]
    internal static class DemigodTakeForcePatch
    {
        private static bool Prefix(HealthHandler __instance)
        {
            // Outside an external-force source, TakeForce runs unchanged, so other callers still
            // reach it.
            if (DemigodPatchUtil.externalForce <= 0 || !Immunity.Any) return true;
            return !Immunity.Blocks(DemigodPatchUtil.Of(__instance));
        }
    }

    [HarmonyPatch(typeof(Thruster), "FixedUpdate")]
    internal static class DemigodThrusterContext
    {
        /// <summary>
        /// Each source adds one before its update and removes one after, so nested sources stack.
        /// The finalizer also runs when the update throws, and it clamps the counter at zero.
        /// </summary>
        private static void Prefix() { DemigodPatchUtil.externalForce++; }
        private static void Finalizer() { DemigodPatchUtil.externalForce = Mathf.Max(0, DemigodPatchUtil.externalForce - 1); }
    }

    [HarmonyPatch(typeof(Explosion), "DoExplosionEffects")]
    internal static class DemigodExplosionContext
    {
        private static void Prefix() { DemigodPatchUtil.externalForce++; }
        private static void Finalizer() { DemigodPatchUtil.externalForce = Mathf.Max(0, DemigodPatchUtil.externalForce - 1); }
    }

    [HarmonyPatch(typeof(Saw), "Update")]
    internal static class DemigodSawContext
    {
        private static void Prefix() { DemigodPatchUtil.externalForce++; }
        private static void Finalizer() { DemigodPatchUtil.externalForce = Mathf.Max(0, DemigodPatchUtil.externalForce - 1); }
    }

    [HarmonyPatch(typeof(BeamAttack), "Update")]
    internal static class DemigodBeamContext
    {
        private static void Prefix() { DemigodPatchUtil.externalForce++; }
        private static void Finalizer() { DemigodPatchUtil.externalForce = Mathf.Max(0, DemigodPatchUtil.externalForce - 1); }
    }

    [HarmonyPatch]
    internal static class DemigodBeamOverTimeContext
    {
        /// <summary>
        /// Patches the coroutine's MoveNext, so the counter is raised around each step of
        /// DoOverTimeEffects rather than only when the coroutine is created.
        /// </summary>
        private static MethodBase TargetMethod()
            => AccessTools.EnumeratorMoveNext(AccessTools.Method(typeof(BeamAttack), "DoOverTimeEffects"));

        private static void Prefix() { DemigodPatchUtil.externalForce++; }
        private static void Finalizer() { DemigodPatchUtil.externalForce = Mathf.Max(0, DemigodPatchUtil.externalForce - 1); }
    }
}
