/*
 * Applies a timed movement slow to a player, with one instance per player kept in a static map
 * keyed by playerID. Give either extends the existing instance or creates a new object that halves
 * movementSpeed. Update counts down and sheds goo puffs, and End or OnDestroy divides the speed
 * back. The applied flag makes that division happen once, whichever of the two runs first.
 */
using System;
using System.Collections.Generic;
using ModdingUtils.Extensions;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class SlugSlow : MonoBehaviour
    {
        public const float Duration = 2f;
        public const float Factor = 0.5f;

        /// <summary>
        /// Guarantees at most one slow per player, so stacked hits never halve the speed twice.
        /// </summary>
        private static readonly Dictionary<int, SlugSlow> active = new Dictionary<int, SlugSlow>();

        private Player p;
        private float left;
        private Color color = SluggishRound.Slime;
        private bool applied;

        public static void Give(Player p, float time)
        {
            Give(p, time, SluggishRound.Slime);
        }

        public static void Give(Player p, float time, Color goo)
        {
            if (active.TryGetValue(p.playerID, out SlugSlow existing) && existing != null)
            {
                // Keeps the longer of the remaining and new times: 0.5 s left plus Give(2) gives
                // 2, while 3 s left stays 3. The speed is not touched again.
                existing.left = Mathf.Max(existing.left, time);
                existing.color = goo;
                return;
            }
            var go = new GameObject("Zen_SlugSlow");
            // Parented under the sprite root rather than the player, so it survives independently
            // and follows the player only through p.
            go.transform.SetParent(ZenSprites.Root, false);
            var s = go.AddComponent<SlugSlow>();
            s.p = p;
            s.left = time;
            s.color = goo;
            // A speed of 1 becomes 0.5, and dividing by Factor later brings it back to 1.
            p.data.stats.movementSpeed *= Factor;
            s.applied = true;
            active[p.playerID] = s;
            ZenCleanup.OnReset += s.End;
            ZenFx.Puff(p.transform.position, goo, 8, 3f, 0.15f, 0.5f);
        }

        private void Update()
        {
            if (p == null || !ZenUtil.IsActive(p))
            {
                End();
                return;
            }
            left -= Time.deltaTime;

            // A 25% chance per frame, so the puff rate grows with frame rate, about 15 per second
            // at 60 fps.
            if (UnityEngine.Random.value < 0.25f)
            {
                ZenFx.Puff((Vector2)p.transform.position + new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f), -0.4f),
                    color, 1, 0.8f, 0.12f, 0.6f);
            }

            if (left <= 0f)
            {
                End();
            }
        }

        // Undo the slow and despawn; OnReset routes here too.
        private void End()
        {
            if (applied && p != null)
            {
                p.data.stats.movementSpeed /= Factor;
            }
            applied = false;
            // Removes the map entry only if it belongs to this instance, so a newer slow for the
            // same player is not evicted.
            if (p != null && active.TryGetValue(p.playerID, out SlugSlow s) && s == this)
            {
                active.Remove(p.playerID);
            }
            // Unity's null checks keep End harmless if it runs on an object that is already
            // destroyed.
            if (this != null && gameObject != null)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= End;
            if (applied && p != null)
            {
                p.data.stats.movementSpeed /= Factor;
            }
            applied = false;
            if (p != null && active.TryGetValue(p.playerID, out SlugSlow s) && s == this)
            {
                active.Remove(p.playerID);
            }
        }
    }
}
