/*
 * On the attacker's own client, turns a hit of 3 damage or more on an enemy into a floating taunt
 * above the victim, rate-limited both globally and per victim. A Harmony postfix on
 * HealthHandler.DoDamage passes each hit to the attacking player's card. The card picks a line, an
 * offset and a tint and sends them by RPC, and RPCA_Roast draws the text on each receiving client.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // On your own hit: floating text pops over the victim's head
    // at a random offset ("L - RATIO", "SKILL ISSUE"...). Popups keep a
    // global 0.35s gap, and 0.9s per victim.
    public class EmotionalDamage : StackingEffect
    {
        float lastPopup = -10f;
        /// <summary>
        /// Holds the last popup time for each victim, keyed by playerID.
        /// </summary>
        readonly Dictionary<int, float> lastPerVictim = new Dictionary<int, float>();

        static readonly string[] Lines = new string[]
        {
            "L - RATIO", "SKILL ISSUE", "NERD", "SKILL GAP", "WASHED", "TRASH",
            "BOT", "DOGWATER", "UNINSTALL", "BUM", "COOKED", "BENCHED",
            "AIM DIFF", "BOTTOM FRAG", "LOG OFF", "BRO IS LOST", "SIT",
            "DEFAULT SKIN", "YIKES"
        };

        internal void OnHit(Player attacker, Player victim, float damage)
        {
            if (!ZenUtil.IsMine(attacker)) return; // text is replicated, owner decides
            if (damage < 3f) return; // ignore chip damage
            // Both limits are checked before either timestamp is updated, so a suppressed hit does
            // not extend the wait.
            if (Time.time - lastPopup < 0.35f) return;
            float t;
            if (lastPerVictim.TryGetValue(victim.playerID, out t)
                && Time.time - t < 0.9f) return;
            lastPopup = Time.time;
            lastPerVictim[victim.playerID] = Time.time;
            // The random choices are made once here and sent, so receivers show the same line,
            // offset and colour.
            NetworkingManager.RPC(typeof(EmotionalDamage), nameof(RPCA_Roast),
                victim.playerID, UnityEngine.Random.Range(0, Lines.Length),
                UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.value);
        }

        [UnboundRPC]
        static void RPCA_Roast(int victimId, int line, float dx, float tint)
        {
            Player p = ZenUtil.GetPlayer(victimId);
            // Rejects unknown players and out-of-range line indexes.
            if (p == null || line < 0 || line >= Lines.Length) return;
            Vector3 pos = p.transform.position + new Vector3(dx, 2.2f, 0f);
            // A tint of 0 gives yellow, 1 gives red, and values in between give a blend.
            Color col = Color.Lerp(new Color(1f, 0.85f, 0.2f), new Color(1f, 0.25f, 0.25f), tint);
            ZenFx.FloatText(Lines[line], pos, col, 2.125f, 1.2f);
        }
    }

    // Hands damage a player deals to enemies over to their EmotionalDamage card.
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage), new[] {
        typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject),
        typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    static class EmotionalDamagePatch
    {
        static void Postfix(HealthHandler __instance, object[] __args)
        {
            try
            {
                // Argument 4 is the Player passed to DoDamage. The damage amount is taken as the
                // length of argument 0.
                var owner = __args[4] as Player;
                if (owner == null) return;
                var card = owner.GetComponentInChildren<EmotionalDamage>();
                if (card == null) return;
                Player victim = __instance.GetComponentInParent<Player>();
                // Self-hits and hits on teammates get no popup.
                if (victim == null || victim == owner || victim.teamID == owner.teamID) return;
                card.OnHit(owner, victim, ((Vector2)__args[0]).magnitude);
            }
            catch { }
        }
    }
}
