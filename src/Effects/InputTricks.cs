/*
 * Holds per-player expiry times for two input debuffs and applies them through a Harmony postfix
 * that runs after GeneralInput.Update has read the controls. Reverse mirrors the horizontal aim;
 * swap exchanges the shoot and block presses. RPCs in other effects write the expiry times.
 * TrickIcon shows a marker above each affected player, one per kind and player, and reuses the
 * existing icon when a debuff is applied again.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Input debuffs, applied after each poll of GeneralInput.
    public static class InputTricks
    {
        /// <summary>
        /// Maps playerID to the Time.time at which the swap ends; expired entries stay until Clear.
        /// </summary>
        internal static readonly Dictionary<int, float> swapUntil = new Dictionary<int, float>();
        internal static readonly Dictionary<int, float> reverseUntil = new Dictionary<int, float>();

        internal static bool Swapped(int id) => swapUntil.TryGetValue(id, out float t) && Time.time < t;
        internal static bool Reversed(int id) => reverseUntil.TryGetValue(id, out float t) && Time.time < t;

        internal static void Clear()
        {
            swapUntil.Clear();
            reverseUntil.Clear();
        }
    }

    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class InputTricksPatch
    {
        private static void Postfix(GeneralInput __instance)
        {
            // Quick exit while no debuff has been set since the last Clear.
            if (InputTricks.swapUntil.Count == 0 && InputTricks.reverseUntil.Count == 0) return;
            var data = __instance.GetComponent<CharacterData>();
            if (data == null || data.player == null) return;
            int id = data.player.playerID;

            // Reverse: aim mirrored
            if (InputTricks.Reversed(id))
                __instance.direction = new Vector3(-__instance.direction.x, __instance.direction.y, __instance.direction.z);

            if (InputTricks.Swapped(id))
            {
                bool shoot = __instance.shootWasPressed;
                bool shield = __instance.shieldWasPressed;
                __instance.shieldWasPressed = shoot;
                __instance.shootWasPressed = shield;
                // Holding fire no longer counts as held; shooting happens only on the frame block
                // is pressed, and the release is suppressed.
                __instance.shootIsPressed = shield;
                __instance.shootWasReleased = false;
            }
        }
    }

    // Icon over a tricked player's head.
    public class TrickIcon : MonoBehaviour
    {
        private static readonly Dictionary<string, TrickIcon> live = new Dictionary<string, TrickIcon>();
        private Player p;
        private float until;
        private string key;
        private float spinSpeed, offset;

        internal static void Show(Player p, float seconds, Color color, string kind, float spin)
        {
            // The key combines kind and id, so swap and reverse on the same player each get their
            // own icon.
            string key = kind + p.playerID;
            if (live.TryGetValue(key, out TrickIcon cur) && cur != null)
            {
                // Re-applied: restart in place instead of stacking a fresh icon per hit
                cur.until = Time.time + seconds;
                return;
            }
            TrickIcon icon = ZenSprites.MakeSprite("Zen_TrickIcon", ZenSprites.Load("Spr_SwapArrows.png", 0.9f), p.transform.position, color, 18).gameObject.AddComponent<TrickIcon>();
            icon.p = p; icon.until = Time.time + seconds; icon.key = key; icon.spinSpeed = spin;
            // Swap sits left of the head and other kinds sit right, so both icons can show at
            // once.
            icon.offset = kind == "swap" ? -0.5f : 0.5f;
            live[key] = icon;
        }

        private void Start() => ZenCleanup.OnReset += Kill;
        /// <summary>
        /// Removes the registry entry only if it still points to this icon, leaving a newer one
        /// alone.
        /// </summary>
        private void OnDestroy() { ZenCleanup.OnReset -= Kill; if (live.TryGetValue(key, out TrickIcon cur) && cur == this) live.Remove(key); }
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void LateUpdate()
        {
            if (p == null || !ZenUtil.IsActive(p) || Time.time > until) { Destroy(gameObject); return; }
            // Height above the player grows with body scale, floored at 0.7.
            float hat = 1.9f * Mathf.Max(0.7f, p.transform.localScale.x);
            transform.position = p.transform.position + new Vector3(offset, hat, 0f);
            // With spin the icon rotates; without it, the icon flips horizontally each half cycle
            // of a sine at 6 radians per second, about every 0.52 seconds.
            if (spinSpeed != 0f) transform.Rotate(0f, 0f, spinSpeed * Time.deltaTime);
            else transform.localScale = new Vector3(Mathf.Sin(Time.time * 6f) >= 0f ? 1f : -1f, 1f, 1f);
        }
    }
}
