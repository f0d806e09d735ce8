/*
 * Turns a bullet's hit into a short chain of forced teleports of the enemy it struck.
 * DisplaceRound attaches a DisplaceHit to the bullet and adds it to the projectile's hit effects.
 * On an enemy hit, DisplaceHit moves the victim at once and schedules the remaining hops through
 * the plugin's delayed-call helper. Each hop searches near the victim for a clear spot, using a
 * random generator seeded from the seed point.
 */
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class DisplaceRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit == null)
                return;
            // An existing DisplaceHit is reused, and the Contains check below keeps it from being
            // registered twice.
            var effect = bullet.GetComponent<DisplaceHit>() ?? bullet.AddComponent<DisplaceHit>();
            effect.shooter = shooter;
            // Two hops normally, or three once the mod is stacked at least twice.
            effect.hops = Copies >= 2 ? 3 : 2;
            if (hit.effects != null && !hit.effects.Contains(effect))
                hit.effects.Add(effect);
        }
    }

    public class DisplaceHit : RayHitEffect
    {
        public const float MinDistance = 3f;
        public const float MaxDistance = 6.5f;
        public const float SecondHopDelay = 0.3f;
        public const float Cooldown = 2f;
        internal static readonly Color Warp = new Color(0.7f, 0.4f, 1f, 1f);

        public Player shooter;
        public int hops = 2;
        private int lastFrame = -1;
        private static readonly Dictionary<int, float> lastUsed = new Dictionary<int, float>();

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // The effect acts at most once per frame per component, so repeated hit reports in one
            // frame are ignored.
            if (lastFrame == Time.frameCount)
                return HasToReturn.canContinue;
            lastFrame = Time.frameCount;

            if (hit == null || hit.transform == null || shooter == null)
                return HasToReturn.canContinue;
            var victim = hit.transform.GetComponentInParent<Player>();
            if (victim == null || victim.teamID == shooter.teamID || !ZenUtil.IsActive(victim))
                return HasToReturn.canContinue;

            float last;
            // The table is static and keyed by shooter id, so the two-second cooldown covers all
            // of that shooter's bullets. The time is stored before hopping, so even a failed
            // search starts the cooldown.
            if (lastUsed.TryGetValue(shooter.playerID, out last) && Time.time - last < Cooldown)
                return HasToReturn.canContinue;
            lastUsed[shooter.playerID] = Time.time;

            Vector2 at;
            // The first hop is immediate, and the rest follow only if it lands. For example, hops
            // 3 gives further hops about 0.3 and 0.6 seconds later.
            if (Hop(victim, hit.point, out at))
                MoreHops(victim, at, hops - 1);
            return HasToReturn.canContinue;
        }

        /// <summary>
        /// Each scheduled hop rechecks the victim and ends the chain when the victim is gone or
        /// inactive, or when no spot is found.
        /// </summary>
        private static void MoreHops(Player victim, Vector2 last, int left)
        {
            if (left <= 0)
                return;
            Plugin.Instance.ExecuteAfterSeconds(SecondHopDelay, () =>
            {
                Vector2 at;
                if (victim != null && ZenUtil.IsActive(victim) && Hop(victim, last + Vector2.one * 0.37f, out at))
                    MoreHops(victim, at, left - 1);
            });
        }

        private static bool Hop(Player victim, Vector2 seedPoint, out Vector2 to)
        {
            // The start is read before the teleport so that the first burst marks where the victim
            // was.
            Vector2 from = victim.transform.position;
            if (!TryFindSpot(victim, seedPoint, out to))
                return false;
            ZenFx.Burst(from, Warp, 0.4f, 2.5f, SecondHopDelay);
            ZenUtil.Teleport(victim, to);
            ZenFx.Burst(to, Warp, 0.4f, 2.5f, SecondHopDelay);
            ZenFx.Puff(to, Warp, 8, 4f, 0.15f, 0.4f);
            return true;
        }

        private static bool TryFindSpot(Player victim, Vector2 hitPoint, out Vector2 spot)
        {
            Vector2 from = victim.transform.position;
            // The same seed point and victim give the same seed, and so the same order of
            // candidates.
            int seed = Mathf.RoundToInt(hitPoint.x * 97f) * 73856093 ^ Mathf.RoundToInt(hitPoint.y * 97f) * 19349663 ^ victim.playerID * 83492791;
            var rng = new System.Random(seed);
            float own = ZenUtil.HitRadius(victim) + 0.2f;
            // Tries up to 24 candidates on a ring 3 to 6.5 units around the victim. For example, a
            // distance draw of 0.5 gives 3 + 0.5 × 3.5 = 4.75.
            for (int i = 0; i < 24; i++)
            {
                float angle = (float)(rng.NextDouble() * Mathf.PI * 2.0);
                float dist = MinDistance + (float)rng.NextDouble() * (MaxDistance - MinDistance);
                Vector2 candidate = from + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * dist;
                Vector2 min, max;
                if (ZenUtil.ScreenBounds(out min, out max) &&
                    (candidate.x < min.x + 1f || candidate.x > max.x - 1f || candidate.y < min.y + 1f || candidate.y > max.y - 1f))
                    continue;
                Collider2D[] hits = Physics2D.OverlapCircleAll(candidate, own, ZenUtil.GroundMask);
                bool blocked = false;
                if (hits != null)
                {
                    foreach (Collider2D col in hits)
                    {
                        // Player colliders do not block a spot, but any other collider on the
                        // ground mask within the victim's radius plus 0.2 does.
                        if (col != null && col.GetComponentInParent<Player>() == null)
                        {
                            blocked = true;
                            break;
                        }
                    }
                }
                if (blocked)
                    continue;
                spot = candidate;
                return true;
            }
            // On failure the spot is the victim's current position and no teleport happens.
            spot = from;
            return false;
        }
    }
}
