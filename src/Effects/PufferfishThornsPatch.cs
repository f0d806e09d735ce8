/*
 * Adds a thorns reaction to the eight-parameter HealthHandler.DoDamage overload. Prefix stores the
 * victim's health before the hit in __state, and Postfix subtracts the health after it to find how
 * much was lost. When the victim is alive, passes ZenUtil.IsMine, holds a live Pufferfish whose
 * ready time has passed, and was hurt by another active player, 20% of the loss is dealt back to
 * the attacker. A 1.5 second cooldown is then set on the effect, and RPCA_Spines is broadcast to
 * show spines around the victim.
 */
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new System.Type[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    internal static class PufferfishThornsPatch
    {
        private static void Prefix(HealthHandler __instance, out float __state)
        {
            CharacterData d = __instance.GetComponent<CharacterData>();
            // Without CharacterData the stored value is 0, but Postfix then returns before using
            // it.
            __state = d != null ? d.health : 0f;
        }

        private static void Postfix(HealthHandler __instance, Player damagingPlayer, float __state)
        {
            try
            {
                if (damagingPlayer == null)
                {
                    return;
                }
                CharacterData d = __instance.GetComponent<CharacterData>();
                // Self-damage and hits on a dead player never reflect.
                if (d == null || d.player == null || damagingPlayer == d.player || d.dead)
                {
                    return;
                }
                if (!ZenUtil.IsMine(d.player))
                {
                    return;
                }
                Pufferfish pf = StackingEffect.Live<Pufferfish>(d.player, null);
                if (pf == null || Time.time < pf.ready)
                {
                    return;
                }
                // shot is the health lost to this hit. For example, 50 lost returns 10 damage,
                // while losses under 1 are ignored.
                float shot = __state - d.health;
                if (shot < 1f || !ZenUtil.IsActive(damagingPlayer))
                {
                    return;
                }
                // The cooldown is set before damage is returned, so another hit within 1.5 seconds
                // finds pf.ready still in the future and is skipped.
                pf.ready = Time.time + 1.5f;
                Vector2 dir = (Vector2)damagingPlayer.transform.position - (Vector2)d.player.transform.position;
                ZenUtil.Damage(d.player, damagingPlayer, shot * 0.2f, dir);
                NetworkingManager.RPC(typeof(PufferfishThornsPatch), nameof(RPCA_Spines), d.player.playerID);
            }
            catch
            {
                // never let thorns break the hit
            }
        }

        [UnboundRPC]
        private static void RPCA_Spines(int id)
        {
            Player p = ZenUtil.GetPlayer(id);
            if (p == null)
            {
                return;
            }
            Vector2 at = p.transform.position;
            // Scale is floored at 0.7, so the 2.6-times-scale burst argument never drops below
            // 1.82.
            float s = Mathf.Max(0.7f, p.transform.localScale.x);
            ZenFx.Burst(at, new Color(0.85f, 0.75f, 0.35f, 0.55f), 0.4f, 2.6f * s, 0.2f);
            ZenFx.Puff(at, new Color(0.9f, 0.85f, 0.55f, 1f), 10, 5f, 0.06f, 0.3f);
        }
    }
}
