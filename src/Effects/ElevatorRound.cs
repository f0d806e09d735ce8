using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Elevator Round: the bullet flies straight along the crosshair line. The
    /// first enemy it passes directly above or below (within a horizontal window)
    /// turns it vertically toward that enemy at reduced speed.
    /// </summary>
    public class ElevatorRound : BulletMod, IStraightShot
    {
        public const float Window = 0.7f;
        /// <summary>
        /// After turning, the bullet flies at 67.5% of its starting speed.
        /// </summary>
        public const float ElevatorSpeed = 0.675f;

        private Vector2 dir;
        private bool turned;

        protected override void OnBulletStart()
        {
            dir = CrosshairDirection();
            SnapToLine(dir);
            move.gravity = 0f;
            MakeUnbreakable();
            move.velocity = (Vector3)(dir * startSpeed);
        }

        protected override void OnBulletUpdate()
        {
            // Made unbreakable again during the first 0.1s.
            if (age < 0.1f) MakeUnbreakable();
            move.velocity = (Vector3)(dir * (turned ? startSpeed * ElevatorSpeed : startSpeed));
            // Scanning waits 0.05s so the bullet doesn't turn immediately on an enemy next to the
            // shooter, and stops after the first turn.
            if (turned || age < 0.05f) return;
            var me = (Vector2)bullet.transform.position;
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null || p.teamID == shooter.teamID || !ZenUtil.IsActive(p)) continue;
                var pp = (Vector2)p.transform.position;
                // Only enemies within 0.7 units horizontally count as being directly above or
                // below.
                if (Mathf.Abs(pp.x - me.x) > Window) continue;
                if (Mathf.Abs(pp.y - me.y) < 1f) continue; // too close vertically to turn
                turned = true;
                // turn straight up or down toward the enemy
                dir = new Vector2(0f, Mathf.Sign(pp.y - me.y));
                StraightShot.Look(bullet, out Color col, out _);
                ZenFx.Burst(me, col, 0.2f, 1.4f, 0.2f);
                // Only the first qualifying enemy in player order sets the direction.
                return;
            }
        }
    }
}
