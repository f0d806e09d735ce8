/*
 * Snaps the bullet onto the crosshair line with no gravity. It then fires three ZenBolts from the
 * shooter at the same speed: one backward and one along each perpendicular. Each bolt copies the
 * bullet's damage, tint, pierce and trail.
 */
using HarmonyLib;
using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Cross Round: the shot flies straight along the aim, and three extra bolts leave the shooter backwards and to both sides.
    public class CrossRound : BulletMod, IStraightShot
    {
        protected override void OnBulletStart()
        {
            Vector2 fwd = CrosshairDirection();
            SnapToLine(fwd);
            move.gravity = 0f;
            move.velocity = fwd * startSpeed;

            Vector2 from = shooter.transform.position;
            StraightShot.Look(bullet, out Color tint, out float pierce);
            ProjectileHit hit = bullet.GetComponentInChildren<ProjectileHit>();
            // Falls back to the shooter's bullet damage when the bullet has no ProjectileHit.
            float damage = hit != null ? hit.damage : shooter.BulletDamage();

            // This is fwd rotated 90° counterclockwise; for example, fwd (1,0) gives side (0,1).
            Vector2 side = new Vector2(-fwd.y, fwd.x);
            foreach (Vector2 dir in new[] { -fwd, side, -side })
            {
                // Each bolt starts 0.6 units from the shooter's center along its own direction and
                // lives for 4 s.
                ZenBolt clone = ZenBolt.Fire(shooter, from + dir * 0.6f, dir * startSpeed, damage, tint, pierce);
                clone.life = 4f;
                StraightShot.CopyTrail(bullet, clone.gameObject);
            }
        }
    }
}
