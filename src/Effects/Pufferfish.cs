using System;
using HarmonyLib;
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Taking a significant hit puffs the player up — bigger hitbox for ~2s per hit —
    // and pops a bubble burst whenever the inflation ends.
    public class Pufferfish : StackingEffect
    {
        /// <summary>
        /// Size is multiplied on puff and divided by the same factor on deflate, so other size
        /// changes in between are kept.
        /// </summary>
        public const float PuffSize = 1.8f;
        public const float PuffTime = 2f;
        private Player player;
        private bool puffed;
        private float until = -1f;
        // Time from which the thorns (PufferfishThornsPatch) may fire again.
        internal float ready;

        private void Start()
        {
            player = GetComponentInParent<Player>();
            ZenCleanup.OnReset += Deflate;
        }
        /// <summary>
        /// Deflating on destroy restores the size if the effect is removed while puffed.
        /// </summary>
        private void OnDestroy() { ZenCleanup.OnReset -= Deflate; Deflate(); }

        // Called by the damage patch on a significant hit to this player.
        internal void Puff()
        {
            if (player == null) return;
            // Every qualifying hit extends the deadline, even while already puffed.
            until = Time.time + PuffTime;
            // The size is applied only once no matter how many hits land.
            if (puffed) return;
            puffed = true;
            player.data.stats.sizeMultiplier *= PuffSize;
            Resize();
            ZenFx.Burst(player.transform.position, new Color(0.85f, 0.75f, 0.35f, 0.8f), 0.4f, 3.2f, 0.25f);
            ZenAudio.Play("Sfx_Pop.wav", 0.3f, 0.7f);
        }

        private void Deflate()
        {
            if (!puffed || player == null) return;
            puffed = false;
            player.data.stats.sizeMultiplier /= PuffSize;
            Resize();
        }

        private void Resize()
        {
            // Recomputes mass and size from the changed multiplier; if the call fails, the
            // multiplier is still changed.
            try { Traverse.Create(player.data.stats).Method("ConfigureMassAndSize").GetValue(); }
            catch (Exception) { }   // cosmetic
        }

        private void Update()
        {
            if (puffed && Time.time > until)
            {
                Deflate();
                if (player != null)
                    ZenFx.Puff(player.transform.position, new Color(0.85f, 0.75f, 0.35f, 0.7f), 6, 3f, 0.12f, 0.3f);
            }
        }
    }

    // Triggered by any player's hit, acts on the victim's Pufferfish.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage",
        new Type[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool), typeof(bool) })]
    internal static class PufferfishPatch
    {
        private static void Postfix(HealthHandler __instance, Vector2 damage)
        {
            try
            {
                // Only hits with damage of at least 2 qualify.
                if (damage.magnitude < 2f) return;   // light hits don't puff
                Player p = __instance.GetComponent<Player>();
                // Searches the victim's children, so the effect must sit under the player object.
                Pufferfish f = p != null ? p.GetComponentInChildren<Pufferfish>() : null;
                if (f != null) f.Puff();
            }
            catch (Exception) { }
        }
    }
}
