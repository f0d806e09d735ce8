using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Homes a bullet toward the shooter's lock-on target, turning smoothly
    /// while it travels (3s life — it can't orbit forever). Takes a pending
    /// lock shot when the bullet starts.
    /// </summary>
    public class LockOnRound : BulletMod
    {
        public const float TurnRate = 900f; // deg/sec
        public const float HomeLife = 3f;

        private Player target;

        protected override void OnBulletStart()
        {
            LockOn lo = StackingEffect.Live<LockOn>(this.shooter);
            // Use is called once per bullet at start. Bullets fired in the same frame share one
            // target and one shot.
            this.target = lo != null ? lo.Use() : null;
            if (this.target != null)
            {
                // Gravity is zeroed only for bullets that actually got a target.
                this.move.gravity = 0f; // straight flight lets it track properly
            }
        }

        protected override void OnBulletUpdate()
        {
            // No steering in the first 0.03s of flight or after 3s.
            if (this.target == null || this.age > HomeLife || this.age < 0.03f)
            {
                return;
            }
            if (!this.target.IsActive()) // dead/despawned target: keep flying
            {
                this.target = null;
                return;
            }
            Vector2 vel = this.move.velocity;
            Vector2 toT = this.target.transform.position - this.bullet.transform.position;
            float curA = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
            float wantA = Mathf.Atan2(toT.y, toT.x) * Mathf.Rad2Deg;
            // Turning is capped at 900°/s, which is 15° per frame at 60 fps.
            float newA = Mathf.MoveTowardsAngle(curA, wantA, TurnRate * Time.deltaTime) * Mathf.Deg2Rad;
            // Homing never slows the bullet below its starting speed.
            float spd = Mathf.Max(vel.magnitude, this.startSpeed);
            this.move.velocity = new Vector3(Mathf.Cos(newA), Mathf.Sin(newA), 0f) * spd;
            if (Random.value < 0.4f)
            {
                ZenFx.Puff(this.bullet.transform.position,
                    new Color(LockOn.Col.r, LockOn.Col.g, LockOn.Col.b, 0.6f), 1, 0.3f, 0.1f, 0.2f);
            }
        }
    }
}
