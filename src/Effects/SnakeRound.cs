/*
 * Replaces the bullet with a snake. It reads the bullet's damage and aim, removes the bullet and
 * spawns SnakeFx there, clamping speed to 22–60 and then scaling it by 0.8, so 80 becomes 48.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class SnakeRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            float damage = hit != null ? hit.damage : ZenUtil.BulletDamage(shooter);
            Vector2 dir = CrosshairDirection();
            SnapToLine(dir);
            Vector2 spawn = bullet.transform.position;
            float speed = Mathf.Clamp(startSpeed, 22f, 60f) * 0.8f;

            Kill();
            SnakeFx.Spawn(shooter, spawn, dir, speed, damage, Copies >= 2);
        }
    }
}
