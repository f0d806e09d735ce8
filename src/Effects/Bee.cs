/*
 * A summoned bee that chases the first enemy ZenUtil.Enemies yields within 25 units of it, or
 * circles its owner when there is none, and steers around ground geometry with circle casts. On
 * reaching the enemy it stings and removes itself. Otherwise it fades out and is destroyed at five
 * seconds. Init must run before the first Update, because Update reads owner and sr every frame.
 */
using UnityEngine;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    public class Bee : MonoBehaviour
    {
        private Player owner;
        private SpriteRenderer sr;
        private int index;
        private float age;
        private float stingTimer;
        private Vector2 velocity;
        /// <summary>
        /// Current dodge direction for Steer: +1 rotates the heading counterclockwise, -1
        /// clockwise. sideTimer controls when it falls back to the bee's default.
        /// </summary>
        private float side = 1f;
        private float sideTimer;
        /// <summary>
        /// The random starting velocity of up to 4 units/s spreads out bees spawned together before
        /// steering takes over.
        /// </summary>
        public void Init(Player o, int i, SpriteRenderer renderer)
        {
            owner = o;
            index = i;
            sr = renderer;
            velocity = Random.insideUnitCircle * 4f;
        }
        /// <summary>The bee's own wall problem: steer around what it's about to hit.</summary>
        private Vector2 Steer(Vector2 pos, Vector2 want)
        {
            // Looks 1.4 units ahead along the wanted heading. A clear path is returned unchanged.
            if (!Blocked(pos, want, 1.4f)) return want;
            sideTimer -= Time.deltaTime;
            // Every 0.8 s the preferred side resets to the parity of index, so even and odd bees
            // favour opposite sides.
            if (sideTimer <= 0f) { sideTimer = 0.8f; side = index % 2 == 0 ? 1f : -1f; }
            // Tries 28°, 56° and so on up to 168°, each first on the preferred side and then on
            // the other. The first clear heading wins and becomes the preferred side. If all
            // twelve are blocked, the bee reverses.
            for (int i = 1; i <= 6; i++)
                foreach (float d in new[] { side, -side })
                {
                    Vector2 t = Rotate(want, d * i * 28f);
                    if (!Blocked(pos, t, 1.4f)) { side = d; return t; }
                }
            return -want;
        }
        private static bool Blocked(Vector2 pos, Vector2 dir, float dist)
        {
            RaycastHit2D h = Physics2D.CircleCast(pos, 0.15f, dir, dist, ZenUtil.GroundMask);
            // Hits on anything under a Player are ignored, so bees never steer away from players.
            return h.collider != null && h.collider.GetComponentInParent<Player>() == null;
        }
        private static Vector2 Rotate(Vector2 v, float deg)
        {
            float r = deg * Mathf.Deg2Rad;
            float cos = Mathf.Cos(r), sin = Mathf.Sin(r);
            // Standard 2D rotation matrix. It keeps the vector's length, so a unit heading stays a
            // unit heading.
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }
        private void Update()
        {
            if (owner == null || !ZenUtil.IsActive(owner)) { Destroy(gameObject); return; }
            age += Time.deltaTime;
            stingTimer -= Time.deltaTime;
            Player target = null;
            foreach (Player p in ZenUtil.Enemies(owner, transform.position, 25f)) { target = p; break; }

            Vector2 pos = transform.position;
            // The goal wobbles around the target with radius 0.7, or around the owner with radius
            // 1.5. The index sets the phase so bees in a swarm don't stack.
            Vector2 goal = target != null
                ? (Vector2)target.transform.position + new Vector2(Mathf.Sin(age * 7f + index), Mathf.Cos(age * 9f + index * 2f)) * 0.7f
                : (Vector2)owner.transform.position + new Vector2(Mathf.Sin(age * 3f + index), Mathf.Cos(age * 3f + index)) * 1.5f;
            Vector2 desired = Steer(pos, (goal - pos).normalized) * 9f;
            // A blend factor of 4·dt gives inertia; at 60 fps the velocity moves about 6.7% toward
            // the desired one each frame.
            velocity = Vector2.Lerp(velocity, desired, 4f * Time.deltaTime);

            Vector2 delta = velocity * Time.deltaTime;
            // Casts exactly this frame's step plus 0.05. On a hit the bee stays put this frame and
            // bounces at 60% speed.
            RaycastHit2D h = Physics2D.CircleCast(pos, 0.12f, delta.normalized, delta.magnitude + 0.05f, ZenUtil.GroundMask);
            if (h.collider != null && h.collider.GetComponentInParent<Player>() == null)
                velocity = Vector2.Reflect(velocity, h.normal) * 0.6f;
            else
                pos += delta;
            transform.position = pos;
            transform.localScale = new Vector3(velocity.x < 0f ? -1f : 1f, 1f, 1f);
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 30f + index) * 12f);

            if (target != null && Vector2.Distance(pos, target.transform.position) <= ZenUtil.HitRadius(target) + 0.35f)
            {
                // Every client runs the contact check, but only the IsMine(owner) side deals 15%
                // of the owner's bullet damage. Every client shows the puff and removes the bee.
                if (ZenUtil.IsMine(owner))
                {
                    ZenUtil.Damage(owner, target, ZenUtil.BulletDamage(owner) * 0.15f, velocity);
                    NotTheBees.StingFx(target);
                }
                ZenFx.Puff(pos, new Color(1f, 0.85f, 0.1f), 3, 2f, 0.1f, 0.3f);
                Destroy(gameObject);
                return;
            }

            // Alpha is 1 until age 4 and then falls linearly: at age 4.5 it is 0.5, and at 5 the
            // bee is destroyed.
            float fade = Mathf.Clamp01(5f - age);
            sr.color = new Color(1f, 1f, 1f, fade);
            if (age >= 5f) Destroy(gameObject);
        }
    }
}
