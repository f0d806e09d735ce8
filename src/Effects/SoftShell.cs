using System;
using HarmonyLib;
using ModdingUtils.RoundsEffects;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Brambles. Every hit I take comes back at whoever threw it, at 15% of
    // what they did to me for each copy held.
    public class SoftShell : StackingEffect
    {
        public const float Thorns = 0.15f;
    }

    // The hit is read from the defender's own HealthHandler, on the
    // defender's machine; damage a player does to themselves is skipped.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new Type[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    internal static class SoftShellThornsPatch
    {
        static void Prefix(HealthHandler __instance, out float __state)
        {
            CharacterData me = __instance.GetComponent<CharacterData>();
            // Health before the hit is recorded so Postfix can measure the real loss.
            __state = me != null ? me.health : 0f;
        }

        static void Postfix(HealthHandler __instance, Player damagingPlayer, float __state)
        {
            try
            {
                if (damagingPlayer == null) return;
                CharacterData me = __instance.GetComponent<CharacterData>();
                if (me == null || me.player == null || damagingPlayer == me.player || me.dead) return;
                // Only the defender's machine reflects, so each client does not send its own copy.
                if (!ZenUtil.IsMine(me.player)) return;
                SoftShell s = StackingEffect.Live<SoftShell>(me.player, null);
                if (s == null) return;
                float dealt = __state - me.health;
                // Drops under 1, such as blocked hits, reflect nothing, and nothing goes back to
                // an inactive attacker.
                if (dealt < 1f || !ZenUtil.IsActive(damagingPlayer)) return;
                Vector2 dir = (Vector2)damagingPlayer.transform.position - (Vector2)me.player.transform.position;
                // Reflection scales with copies held, e.g. 40 taken with two copies sends back 12.
                ZenUtil.Damage(me.player, damagingPlayer, dealt * SoftShell.Thorns * s.Stacks, dir);
            }
            catch { }
        }
    }
}
