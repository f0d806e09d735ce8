using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Ferris Round: the bullet flies straight along the crosshair line and is the
    /// hub of a rotating ring of three bolts that deal reduced damage. When the
    /// bullet ends, the bolts fly on briefly with their last velocity.
    /// </summary>
    public class FerrisRound : BulletMod, IStraightShot
    {
        public const int Riders = 3;
        public const float Radius = 1.6f;
        /// <summary>
        /// At 420 deg/s the ring makes a full turn in about 0.86s.
        /// </summary>
        public const float Spin = 420f;            // deg/s
        public const float RiderDamage = 0.45f;

        readonly List<BoltSteer> riders = new();
        private Vector2 dir;

        protected override void OnBulletStart()
        {
            dir = CrosshairDirection();
            SnapToLine(dir);
            move.gravity = 0f;
            // Velocity is set again every update, so speed stays constant and gravity or other
            // changes can't bend the line.
            move.velocity = (Vector3)(dir * startSpeed);
            StraightShot.Look(bullet, out Color col, out float hum);
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            float dmg = (hit != null ? hit.damage : ZenUtil.BulletDamage(shooter)) * RiderDamage;
            for (int i = 0; i < Riders; i++)
            {
                // Riders are created at their seats already and begin at rest; BoltSteer moves
                // them from the first frame.
                var b = ZenBolt.Fire(shooter, Seat(i), Vector2.zero,
                    dmg, col, hum * 0.75f);
                b.stopAtWalls = false;
                b.life = 8f;
                StraightShot.CopyTrail(bullet, b.gameObject);
                var s = b.gameObject.AddComponent<BoltSteer>();
                s.bolt = b;
                s.target = Seat(i);
                riders.Add(s);
            }
        }

        Vector2 Seat(int i)
        {
            // seat angle advances with age, its sense signed by the travel direction
            float a = (age * -Spin * Mathf.Sign(dir.x == 0f ? 1f : dir.x) + i * 360f / Riders) * Mathf.Deg2Rad;
            // Seats sit on a 1.6-unit circle around the bullet's current position, so the ring
            // travels with the hub.
            return (Vector2)bullet.transform.position + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Radius;
        }

        protected override void OnBulletUpdate()
        {
            move.velocity = (Vector3)(dir * startSpeed);
            for (int i = 0; i < riders.Count; i++)
                if (riders[i] != null) riders[i].target = Seat(i);
        }

        void OnDestroy()
        {
            // the hub ends: riders fly on briefly and stop at walls
            foreach (var rs in riders)
            {
                if (rs == null || rs.bolt == null) continue;
                // Steering turns off, so each rider keeps the velocity it last received and drifts
                // for 0.6s.
                rs.active = false;
                rs.bolt.life = 0.6f;
                rs.bolt.stopAtWalls = true;
            }
        }
    }
}
