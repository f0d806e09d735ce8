/*
 * Shows a mocking floating word above a player who takes a hit of at least 3 damage. A Harmony
 * postfix on HealthHandler.DoDamage finds the EmotionalDamage component and calls OnHit. OnHit
 * runs only on the owning client and throttles popups both overall and per hit player. It then
 * picks a word, a sideways offset and a tint, and sends them by RPC, so every client shows the
 * same popup.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class EmotionalDamage : StackingEffect
    {
        private static readonly string[] Lines =
        {
            "L - RATIO", "SKILL ISSUE", "NERD", "SKILL GAP", "WASHED", "TRASH", "BOT",
            "DOGWATER", "UNINSTALL", "BUM", "COOKED", "BENCHED", "AIM DIFF", "BOTTOM FRAG",
            "LOG OFF", "BRO IS LOST", "SIT", "DEFAULT SKIN", "YIKES"
        };

        /// <summary>
        /// This starts at -10 so the very first hit always passes the 0.35 s global throttle.
        /// </summary>
        private float lastPopup = -10f;
        /// <summary>
        /// This maps player IDs to the last time a popup appeared above that player, allowing at
        /// most one per player every 0.9 s.
        /// </summary>
        private readonly Dictionary<int, float> lastPerVictim = new Dictionary<int, float>();

        internal void OnHit(Player attacker, Player victim, float damage)
        {
            if (!ZenUtil.IsMine(attacker)) return;
            if (damage < 3f) return;
            if (Time.time - lastPopup < 0.35f) return;
            if (lastPerVictim.TryGetValue(victim.playerID, out float t) && Time.time - t < 0.9f) return;
            lastPopup = Time.time;
            lastPerVictim[victim.playerID] = Time.time;

            // The random choices are made once here and sent as arguments, so every client renders
            // the same word, offset and color.
            NetworkingManager.RPC(typeof(EmotionalDamage), nameof(RPCA_Roast),
                victim.playerID, Random.Range(0, Lines.Length), Random.Range(-0.6f, 0.6f), Random.value);
        }

        [UnboundRPC]
        private static void RPCA_Roast(int victimId, int line, float dx, float tint)
        {
            Player p = ZenUtil.GetPlayer(victimId);
            // An index outside Lines is ignored instead of throwing on the receiving side.
            if (p == null || line < 0 || line >= Lines.Length) return;
            Vector3 spot = p.transform.position + new Vector3(dx, 2.2f, 0f);
            // A tint of 0 gives yellow and 1 gives red; values in between blend the two.
            Color col = Color.Lerp(new Color(1f, 0.85f, 0.2f), new Color(1f, 0.25f, 0.25f), tint);
            ZenFx.FloatText(Lines[line], spot, col, 2.125f, 1.2f);
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "DoDamage", new System.Type[]
    {
        typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool)
    })]
    internal static class EmotionalDamagePatch
    {
        // The component is looked up on the player in DoDamage's fifth argument. The player owning
        // the patched HealthHandler is passed to OnHit as its victim, and hits between teammates
        // or on oneself are skipped. The length of the first argument (the damage vector) serves
        // as the damage amount, and any exception is swallowed so the damage call is unaffected.
        private static void Postfix(HealthHandler __instance, object[] __args)
        {
            try
            {
                Player victim = __args[4] as Player;
                if (victim == null) return;
                EmotionalDamage def = victim.GetComponentInChildren<EmotionalDamage>();
                if (def == null) return;
                Player attacker = __instance.GetComponentInParent<Player>();
                if (attacker == null || attacker == victim || attacker.teamID == victim.teamID) return;
                Vector2 knock = (Vector2)__args[0];
                def.OnHit(victim, attacker, knock.magnitude);
            }
            catch { }
        }
    }
}
