using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Some of the bullets a card fires get this. As it passes close by an enemy
    /// it can't stop itself sliding over toward whoever it meant to hit.
    /// </summary>
    public class AutocorrectRound : EvtaLix.Core.BulletMod
    {
        public const float Chance = 0.33f;      // from a count, not a random roll mid-flight
        public const float NearMiss = 6f;       // it only corrects within this distance of its target

        // order bullets were fired in, per player, so the Nth bullet from a burst is
        // always the same one regardless of which machine asks
        private static readonly Dictionary<int, int> counter = new Dictionary<int, int>();
        /// <summary>
        /// Keeps the reset subscription below from being added again for every bullet.
        /// </summary>
        private static bool hooked;

        private bool lucky, used;
        private Player closest;
        private float lastDist = float.MaxValue;

        protected override void OnBulletStart()
        {
            if (!hooked)
            {
                hooked = true;
                ZenCleanup.OnReset += () => counter.Clear();
            }
            // n is the count before this bullet, so a player's first bullet uses n = 0.
            counter.TryGetValue(shooter.playerID, out int n);
            counter[shooter.playerID] = n + 1;
            // The multiplications wrap in C#'s default unchecked context. The result depends only
            // on player and shot index, so machines that counted the same shots agree.
            uint h = (uint)(shooter.playerID * 73856093 ^ n * 19349663);
            h ^= h >> 13;
            h *= 1540483477u;
            h ^= h >> 15;
            // 0.33 × 1000 = 330, so residues 0–329 are lucky, about a third of bullets.
            lucky = (h % 1000) < Chance * 1000;
        }

        protected override void OnBulletUpdate()
        {
            if (!lucky || used || age < 0.05f) return;
            Vector2 now = bullet.transform.position;
            if (closest == null || !closest.IsActive())
            {
                closest = null;
                // Takes the first enemy within 18 units and restarts distance tracking for it.
                foreach (Player p in ZenUtil.Enemies(shooter, now, 18f)) { closest = p; break; }
                lastDist = float.MaxValue;
                if (closest == null) return;
            }
            float d = Vector2.Distance(now, closest.transform.position);
            // once it stops getting closer it has passed its target: turn it toward them, once
            if (d > lastDist && d < NearMiss && d > ZenUtil.HitRadius(closest) * 0.6f)
            {
                used = true;
                Vector2 dir = ((Vector2)closest.transform.position - now).normalized;
                // Keeps the bullet's speed and only changes its direction.
                move.velocity = new Vector3(dir.x, dir.y, 0f) * ((Vector2)move.velocity).magnitude;
                ZenFx.Puff((Vector3)now, new Color(0.6f, 0.9f, 1f, 0.8f), 3, 2f, 0.06f, 0.25f);
            }
            lastDist = d;
        }
    }
}
