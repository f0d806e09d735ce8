/*
 * Scales a player up for each hit taken by keeping one hidden child object on that player, and
 * restores the size when the object is destroyed. Hit finds or creates it, and Add refreshes a
 * two-second timer and grows the stack count. Update destroys the object once the timer lapses or
 * the player dies, and OnDestroy unhooks the reset handler and sets the size factor back to 1.
 */
using UnityEngine;
using EvtaLix.Core;
using HarmonyLib;

namespace EvtaLix.Effects
{
    /// <summary>Each hit you take puffs you up (1.2x size per stack, up to 8 stacks),
    /// wearing off 2s after the last hit.</summary>
    public class PuffedUp : MonoBehaviour
    {
        /// <summary>
        /// Factor currently multiplied into sizeMultiplier; starting at 1 makes the first Set
        /// divide by 1.
        /// </summary>
        private float applied = 1f;
        private Player player;
        private int stacks;
        private float until;

        /// <summary>Hit the player's PuffedUp component (creating it on first use).</summary>
        internal static void Hit(Player victim)
        {
            if (victim == null) return;
            var p = victim.GetComponentInChildren<PuffedUp>();
            if (p == null)
            {
                var go = new GameObject("Zen_PuffedUp");
                go.transform.SetParent(victim.transform, false);
                p = go.AddComponent<PuffedUp>();
                p.player = victim;
                ZenCleanup.OnReset += p.Kill;
            }

            p.Add();
        }

        private void Add()
        {
            until = Time.time + 2f;
            // At 8 stacks a hit only extends the timer, with no growth, burst or sound.
            if (stacks >= 8) return;
            stacks++;
            Set(Mathf.Pow(1.2f, stacks));
            ZenFx.Burst(player.transform.position, new Color(0.85f, 0.75f, 0.35f, 0.8f),
                0.4f, 2.5f * applied, 0.25f);
            ZenAudio.Play("Sfx_Pop.wav", 0.25f, Mathf.Max(0.5f, 1.1f - stacks * 0.07f));
        }

        private void Set(float mult)
        {
            if (player == null) return;
            // Dividing out the old factor keeps other size changes, e.g. 1.8 holding 1.2 becomes
            // 1.8 / 1.2 * 1.44 = 2.16.
            player.data.stats.sizeMultiplier = player.data.stats.sizeMultiplier / applied * mult;
            applied = mult;
            try { Traverse.Create(player.data.stats).Method("ConfigureMassAndSize").GetValue(); }
            catch { }
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (player == null) { Destroy(gameObject); return; }
            if (Time.time > until || player.data.dead)
            {
                ZenFx.Puff(player.transform.position, new Color(0.85f, 0.75f, 0.35f, 0.7f),
                    6, 3f, 0.12f, 0.3f);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            Set(1f);
        }
    }
}
