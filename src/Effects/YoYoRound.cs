using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Yo-Yo Round: the bullet swings back and forth along the crosshair line,
    /// its velocity following a cosine with a forward bias, for three cycles of
    /// 0.55s; then the projectile dies.
    /// </summary>
    public class YoYoRound : BulletMod
    {
        public const int Swings = 3;
        public const float Period = 0.55f; // cycle, s

        private Vector2 dir;

        protected override void OnBulletStart()
        {
            dir = CrosshairDirection();
            SnapToLine(dir);
            move.gravity = 0f;
            // Kept alive by this mod so its lifetime comes from the swing count and not from
            // normal expiry.
            KeepAlive();
            MakeUnbreakable();
        }

        protected override void OnBulletUpdate()
        {
            // Ends after 3 × 0.55 = 1.65s.
            if (age > Swings * Period) { Kill(); return; }
            if (age < 0.1f) MakeUnbreakable();
            // speed along the line oscillates, biased forward
            float x = Mathf.Cos(age / Period * Mathf.PI * 2f) + 0.35f;
            move.velocity = (Vector3)(dir * startSpeed * x);
        }
    }
}
