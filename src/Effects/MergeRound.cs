/*
 * Fires the bullet straight along the crosshair with two half-damage side bolts that converge onto
 * it. It then folds them into one stronger, wider shot. OnBulletStart spawns the bolts.
 * OnBulletUpdate holds the main velocity, and once the bullet is MergeTime old it destroys the
 * bolts and applies the merged damage and size.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class MergeRound : BulletMod, IStraightShot
    {
        public const float MergeTime = 0.2f;
        public const float Spread = 0.9f;
        public const float SideDamage = 0.5f;
        public const float MergedDamage = 1.5f;
        public const float MergedSize = 1.7f;

        private Vector2 dir;
        private bool merged;
        private readonly List<ZenBolt> sides = new List<ZenBolt>();

        protected override void OnBulletStart()
        {
            dir = CrosshairDirection();
            SnapToLine(dir);
            move.gravity = 0f;
            move.velocity = dir * startSpeed;

            Vector2 side = new Vector2(-dir.y, dir.x);
            Vector2 origin = bullet.transform.position;
            Color color;
            float size;
            StraightShot.Look(bullet, out color, out size);
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            float mainDamage = hit != null ? hit.damage : ZenUtil.BulletDamage(shooter);
            float damage = mainDamage * SideDamage;

            foreach (float sign in new float[] { 1f, -1f })
            {
                Vector2 spawn = origin + side * Spread * sign;
                // Each bolt drifts inward at 4.5 units per second. Over the 0.2-second merge time
                // it covers 4.5 × 0.2 = 0.9, which equals Spread, so it reaches the main line as
                // the merge happens.
                Vector2 vel = dir * startSpeed - side * sign * 4.5f;
                var sb = ZenBolt.Fire(shooter, spawn, vel, damage, color, size * 0.8f);
                // The bolt lives just past the merge so it vanishes about when the main shot takes
                // over.
                sb.life = MergeTime + 0.05f;
                sb.stopAtWalls = false;
                StraightShot.CopyTrail(bullet, sb.gameObject);
                sides.Add(sb);
            }
        }

        protected override void OnBulletUpdate()
        {
            if (merged)
                return;
            // Velocity is reapplied every frame until the merge, so the shot keeps a straight line
            // at its start speed.
            move.velocity = dir * startSpeed;
            if (age < MergeTime)
                return;
            // The flag is set first, so the damage and width multipliers below run only once.
            merged = true;

            foreach (ZenBolt sb in sides)
            {
                if (sb != null)
                    Object.Destroy(sb.gameObject);
            }
            sides.Clear();

            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit != null)
                hit.damage *= MergedDamage;

            foreach (TrailRenderer trail in bullet.GetComponentsInChildren<TrailRenderer>(true))
            {
                trail.startWidth = trail.startWidth * MergedSize;
                trail.endWidth = trail.endWidth * MergedSize;
            }
            var trace = bullet.GetComponentInChildren<RayCastTrail>();
            if (trace != null)
                trace.size *= MergedSize;

            Color color;
            float size;
            StraightShot.Look(bullet, out color, out size);
            ZenFx.Burst(bullet.transform.position, color, 0.3f, 2.2f, 0.25f);
        }
    }
}
