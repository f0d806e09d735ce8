/*
 * Two Harmony patches on CardChoice. The SpawnUniqueCard pair counts nesting with a prefix. On the
 * outermost return, it either swaps the drawn card for the next card in ForcedHand's queue,
 * spawned through the plain Spawn method, or, when nothing is queued, redraws a card that
 * SummonList marks as a pet. Each swap destroys the card returned before it over Photon. The
 * second patch passes every end-of-pick call to CardShark.Record first, and logs its failures
 * instead of rethrowing, so the game's handler still runs.
 */
using HarmonyLib;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using EvtaLix.Cards;

namespace EvtaLix.Effects
{
    /// <summary>Hook on <c>CardChoice.SpawnUniqueCard</c> that hands out queued forced cards in place
    /// of the normal draw.  The postfix runs after all others and only on the outermost call.</summary>
    [HarmonyPatch(typeof(CardChoice), "SpawnUniqueCard")]
    internal static class ForcedHandPatch
    {
        /// <summary>
        /// Nesting count of SpawnUniqueCard calls. The prefix raises it and the postfix lowers it,
        /// so the postfix acts only when it drops back to zero; the Max keeps it from going
        /// negative.
        /// </summary>
        private static int depth;
        /// <summary>
        /// Reflected methods, looked up on first use and then cached.
        /// </summary>
        private static MethodInfo spawn;
        private static MethodInfo unique;
        /// <summary>
        /// Retries in progress. It is raised before a reroll and lowered in finally, so a reroll
        /// whose own call reaches this postfix at depth zero can nest at most 15 deep.
        /// </summary>
        private static int rerolls;

        [HarmonyPriority(Priority.First)]
        private static void Prefix()
        {
            ++depth;
        }

        [HarmonyPriority(Priority.Last)]
        private static void Postfix(CardChoice __instance, ref GameObject __result, Vector3 pos, Quaternion rot)
        {
            depth = Mathf.Max(0, depth - 1);
            if (depth > 0 || __instance == null)
                return;

            // Each outermost draw uses up one queued entry. Null means the queue is empty, and the
            // normal draw stands unless the pet check below replaces it.
            GameObject prefab = ForcedHand.Next();
            if (prefab == null)
            {
                // Reroll an unforced pet offer to an ordinary draw, a bounded number of times.
                if (rerolls < 15 && __result != null && SummonList.IsPet(__result.GetComponent<CardInfo>()))
                {
                    try
                    {
                        rerolls++;
                        if (unique == null)
                            unique = AccessTools.Method(typeof(CardChoice), "SpawnUniqueCard", null, null);
                        GameObject old = __result;
                        GameObject retry = unique.Invoke(__instance, new object[] { pos, rot }) as GameObject;
                        // The retry replaces the pet card only when it is non-null; otherwise the
                        // pet card is kept.
                        if (retry != null)
                        {
                            Photon.Pun.PhotonNetwork.Destroy(old);
                            __result = retry;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("[EvtaLix] pet reroll failed: " + e.Message);
                    }
                    finally
                    {
                        rerolls--;
                    }
                }
                return;
            }

            try
            {
                // plain Spawn, without the unique filter
                if (spawn == null)
                    spawn = AccessTools.Method(typeof(CardChoice), "Spawn", null, null);
                GameObject card = spawn.Invoke(__instance, new object[] { prefab, pos, rot }) as GameObject;
                // If Spawn yields nothing, the normal draw in __result is left as it was.
                if (card == null) return;

                CardInfo info = card.GetComponent<CardInfo>();
                // The spawned card's sourceCard is set to the queued prefab's CardInfo.
                if (info != null) info.sourceCard = prefab.GetComponent<CardInfo>();
                DamagableEvent old = card.GetComponentInChildren<DamagableEvent>();
                // Only the first DamagableEvent found under the spawned card is handled; its
                // Collider2D, if any, is switched off.
                if (old != null)
                {
                    Collider2D cc = old.GetComponent<Collider2D>();
                    if (cc != null) cc.enabled = false;
                }
                // The card from the normal draw is destroyed over the network before the forced
                // card takes its place.
                if (__result != null) Photon.Pun.PhotonNetwork.Destroy(__result);
                __result = card;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[EvtaLix] forced hand card failed: " + e.Message);
            }
        }
    }

    /// <summary>Records every pick before the game's own end-of-pick handler runs.</summary>
    [HarmonyPatch(typeof(CardChoice), "RPCA_DoEndPick")]
    internal static class PickRecorder
    {
        private static void Prefix(CardChoice __instance, int[] cardIDs, int targetCardID)
        {
            try { CardShark.Record(__instance, cardIDs, targetCardID); }
            catch (Exception e) { Debug.LogWarning("[EvtaLix] pick record failed: " + e.Message); }
        }
    }
}
