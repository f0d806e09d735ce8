using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// THE ORIGINAL NOKIA CELL PHONE: thrown toward the aim point, it spins across the screen bouncing
    /// off walls, ground and the screen edges. Touching an enemy deals damage and a big knockback.
    /// 6s cooldown.
    /// </summary>
    public class Nokia : BlockAbility
    {
        public const float CooldownSeconds = 6f;
        public const float Speed = 76f;
        public const float Gravity = 8f;
        public const int Bounces = 15;
        public const float DamageFactor = 0.25f;
        public const float Knock = 300f;
        public const float RehitDelay = 0.4f; // won't smack the same victim again inside this
        public const float Lifetime = 8f;
        public const float Size = 1.8f;

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(0.4f, 0.55f, 0.75f);

        protected override bool OnBlockOwner()
        {
            // thrown from just above the player toward the aim point
            Vector2 from = (Vector2)player.transform.position + Vector2.up * 0.6f;
            Vector2 aim = ZenUtil.AimPoint(player) - from;
            // If the aim point is within 0.1 of the throw origin the aim direction is used, so
            // Normalize never gets a near-zero vector.
            if (aim.sqrMagnitude < 0.01f) aim = ZenUtil.AimDirection(player);
            aim.Normalize();
            NetworkingManager.RPC(typeof(Nokia), nameof(RPCA_Throw), player.playerID, from.x, from.y, aim.x, aim.y);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Throw(int ownerId, float x, float y, float dx, float dy)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;

            Vector2 dir = new Vector2(dx, dy);
            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Nokia", ZenSprites.Load("Spr_Nokia.png", Size),
                                                      new Vector3(x, y, 0f), Color.white, 15);
            // The speed is applied once here; every client then simulates the flight from the same
            // origin and velocity.
            sr.gameObject.AddComponent<NokiaProjectile>().Init(owner, dir * Speed);
        }

        /// <summary>big knockback plus a burst, applied on every client</summary>
        [UnboundRPC]
        private static void RPCA_Smack(int victimId, float dx, float dy)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            Vector2 dir = new Vector2(dx, dy).normalized;
            // The extra 10 upward is added on top of the knockback so the victim always gets some
            // lift.
            ZenUtil.AddVelocity(victim, dir * Knock + Vector2.up * 10f);
            ZenFx.Burst(victim.transform.position, new Color(0.6f, 0.8f, 1f, 0.8f), life: 0.3f, startSize: 1.6f, endSize: 1.6f * 0.2f);
        }

        internal static void Smack(Player victim, Vector2 dir)
        {
            NetworkingManager.RPC(typeof(Nokia), nameof(RPCA_Smack), victim.playerID, dir.x, dir.y);
        }
    }

    /// <summary>
    /// The thrown phone: falls under light gravity, bounces off the ground, walls and the screen edges,
    /// hits whoever it passes over (via Nokia.Smack), and flies on until the last bounce is spent or
    /// its lifetime runs out. The owner's instance deals the hits.
    /// </summary>
    public class NokiaProjectile : MonoBehaviour
    {
        private Player owner;
        private Vector2 velocity;
        private float age;
        /// <summary>
        /// 15 bounces means the 16th contact destroys the phone; ground and screen-edge bounces
        /// both count.
        /// </summary>
        private int bouncesLeft = Nokia.Bounces;
        private readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();

        public void Init(Player o, Vector2 v)
        {
            owner = o;
            velocity = v;
        }

        private void Update()
        {
            if (owner == null || !ZenUtil.IsActive(owner)) { Destroy(gameObject); return; }
            age += Time.deltaTime;
            if (age > Nokia.Lifetime) { Destroy(gameObject); return; }

            velocity += Vector2.down * Nokia.Gravity * Time.deltaTime;
            Vector2 origin = transform.position;
            float step = velocity.magnitude * Time.deltaTime;
            RaycastHit2D hit = Physics2D.CircleCast(origin, 0.4f * Nokia.Size, velocity.normalized, step,
                                                    ZenUtil.GroundMask);
            if (hit.collider != null)
            {
                // The 0.81 push-off equals 0.4 times Size (1.8), the cast radius, so after a
                // bounce the circle sits just clear of the surface.
                transform.position = hit.point + hit.normal * 0.80999994f;
                // Each bounce keeps 92% of speed, so after 15 bounces about 29% is left.
                velocity = Vector2.Reflect(velocity, hit.normal) * 0.92f; // bounciness
                ZenFx.Puff(hit.point, new Color(0.8f, 0.85f, 0.9f), count: 4, speed: 3f, life: 0.12f, size: 0.3f);
                bouncesLeft--;
                if (bouncesLeft < 0) { Destroy(gameObject); return; }
            }
            else transform.position = (Vector2)transform.position + velocity * Time.deltaTime;

            // also bounce off the edges of the visible screen
            if (ZenUtil.ScreenBounds(out Vector2 lo0, out Vector2 hi0))
            {
                Vector2 pos = transform.position;
                float rad = 0.4f * Nokia.Size;
                bool hitEdge = false;
                // Edge bounces happen only while moving outward, so a phone clamped inside the
                // edge doesn't flip back and forth.
                if (pos.x < lo0.x + rad && velocity.x < 0f) { velocity.x = -velocity.x; pos.x = lo0.x + rad; hitEdge = true; }
                if (pos.x > hi0.x - rad && velocity.x > 0f) { velocity.x = -velocity.x; pos.x = hi0.x - rad; hitEdge = true; }
                if (pos.y < lo0.y + rad && velocity.y < 0f) { velocity.y = -velocity.y; pos.y = lo0.y + rad; hitEdge = true; }
                if (pos.y > hi0.y - rad && velocity.y > 0f) { velocity.y = -velocity.y; pos.y = hi0.y - rad; hitEdge = true; }
                if (hitEdge)
                {
                    transform.position = pos;
                    velocity *= 0.92f;
                    ZenFx.Puff(pos, new Color(0.8f, 0.85f, 0.9f), count: 4, speed: 3f, life: 0.12f, size: 0.3f);
                    bouncesLeft--;
                    if (bouncesLeft < 0) { Destroy(gameObject); return; }
                }
            }

            transform.Rotate(0f, 0f, 720f * Time.deltaTime); // spins like a tossed phone

            if (!ZenUtil.IsMine(owner)) return; // only the owner's instance deals hits; knockback syncs via Smack
            Vector2 point = transform.position;
            foreach (Player victim in ZenUtil.Enemies(owner, point, 3f, false))
            {
                // Times are kept per victim on this projectile, so one phone can hit a given
                // player at most once every 0.4s.
                if (lastHit.TryGetValue(victim.playerID, out float prev) && age - prev < Nokia.RehitDelay) continue;
                // Enemies uses a wide 3-unit search; this is the actual contact test, hit radius
                // plus the phone's own radius.
                if (Vector2.Distance(point, victim.transform.position) > ZenUtil.HitRadius(victim) + 0.4f * Nokia.Size) continue;
                lastHit[victim.playerID] = age;
                // Damage scales with the owner's bullet damage at a quarter, and the current
                // velocity is passed as the hit direction.
                ZenUtil.Damage(owner, victim, ZenUtil.BulletDamage(owner) * Nokia.DamageFactor, velocity);
                Nokia.Smack(victim, velocity);
            }
        }
    }
}
