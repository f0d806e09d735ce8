/*
 * An orb object built by its spawner through Init, which creates four sprites (haze, two rings,
 * black core) as children and ties the orb to map resets. Each frame Update ages it, derives a
 * fade envelope from that age, and the envelope drives the sprite sizes, whether the orb chases
 * the owner's closest enemy, and whether it burns. Damage runs only on the owner's client, in
 * fixed 0.25 s ticks, and the orb bursts and destroys itself at Life or when its owner is gone.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A Black Sun: rises above the blocker, then hunts the nearest
    /// enemy at 6 u/s and burns everything within 3.5 u at
    /// 10%×Stacks MaxHP/s. Lives 6s (fade-out at the end); burns only its
    /// owner's enemies. Corona + black core + soft red haze, all pulsing.
    /// </summary>
    public class BlackSunOrb : MonoBehaviour
    {
        public const float Life = 6f;
        public const float Speed = 6f;
        public const float BurnRadius = 3.5f;
        public const float BurnPerSecond = 0.1f; // per Stack (10%)
        public const float Tick = 0.25f;
        public const float Size = 1.4f; // world units

        private Player owner;
        private int stacks;
        private float age;
        private float t;
        private SpriteRenderer haze;
        private SpriteRenderer corona;
        private SpriteRenderer corona2;
        private SpriteRenderer core;

        private static readonly Color Orange = new Color(1f, 0.5f, 0.12f, 1f);
        private static readonly Color Gold = new Color(1f, 0.82f, 0.35f, 1f);

        public void Init(Player o, int s)
        {
            this.owner = o;
            // Clamped to at least 1, so a zero or negative stack count still burns at the
            // one-stack rate.
            this.stacks = Mathf.Max(1, s);
            Vector2 c = this.transform.position;
            this.haze = ZenSprites.MakeSprite("Zen_BSHaze", ZenSprites.Circle, c,
                new Color(1f, 0.35f, 0.05f, 0.18f), 14);
            this.corona = ZenSprites.MakeSprite("Zen_BSCorona", ZenSprites.Load("Spr_ZenRing.png", 1f), c, Orange, 15);
            this.corona2 = ZenSprites.MakeSprite("Zen_BSCorona2", ZenSprites.Load("Spr_ZenRing.png", 1f), c, Gold, 15);
            this.core = ZenSprites.MakeSprite("Zen_BSCore", ZenSprites.Circle, c,
                new Color(0.02f, 0.01f, 0.01f, 1f), 16);
            foreach (SpriteRenderer sr in new[] { this.haze, this.corona, this.corona2, this.core })
            {
                // worldPositionStays is true, so each sprite keeps its spawn position, and
                // destroying the orb also destroys all four sprites.
                sr.transform.SetParent(this.transform, true);
            }
            // The reset subscription is made only in Init and removed in OnDestroy.
            ZenCleanup.OnReset += this.Kill; // match / map reset
        }

        private void Kill()
        {
            // This uses Unity's overloaded null check, so a reset that reaches an already
            // destroyed orb does nothing.
            if (this != null)
            {
                Destroy(this.gameObject);
            }
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= this.Kill;
        }

        private void Update()
        {
            if (this.owner == null)
            {
                Destroy(this.gameObject);
                return;
            }
            float dt = Time.deltaTime;
            this.age += dt;
            if (this.age >= Life)
            {
                ZenFx.Burst(this.transform.position, new Color(Orange.r, Orange.g, Orange.b, 0.7f), 7f, 0.3f, 0.35f);
                Destroy(this.gameObject);
                return;
            }
            // Ramps from 0 to 1 over the first 0.4 s and back to 0 over the last 0.4 s. For
            // example, age 0.2 gives 0.5, age 3 gives 1, and age 5.8 gives 0.5.
            float fade = Mathf.Clamp01(this.age / 0.4f) * Mathf.Clamp01((Life - this.age) / 0.4f);
            Vector2 pos = this.transform.position;
            Player target = Placement.ClosestEnemy(this.owner, pos);
            // With the 0.4 s ramps, fade exceeds 0.9 only between ages 0.36 and 5.64, so the orb
            // holds still while it grows and shrinks.
            if (target != null && fade > 0.9f) // doesn't hunt while fading
            {
                Vector2 to = (Vector2)target.transform.position - pos;
                if (to.magnitude > 0.3f) // don't jitter on the target
                {
                    // At 60 fps this moves about 0.1 u per frame.
                    pos += to.normalized * Speed * dt;
                }
                this.transform.position = pos;
            }
            float pulse = 1f + 0.05f * Mathf.Sin(this.age * 12f);
            float coreSize = Size * fade * pulse;
            foreach (SpriteRenderer sr in new[] { this.haze, this.corona, this.corona2, this.core })
            {
                sr.transform.position = pos; // explicit follow
            }
            // At full fade the haze diameter is 7 u, which matches the burn area.
            this.haze.transform.localScale = Vector3.one * BurnRadius * 2f * fade;
            this.corona.transform.localScale = Vector3.one * coreSize * 1.7f;
            this.corona2.transform.localScale = Vector3.one * coreSize * 1.35f;
            this.core.transform.localScale = Vector3.one * coreSize;
            this.corona.transform.Rotate(0f, 0f, 120f * dt);   // out of phase with the core for a flare
            this.corona2.transform.Rotate(0f, 0f, -200f * dt);

            if (Random.value < 0.7f)
            {
                Vector2 d = Random.insideUnitCircle.normalized;
                ZenFx.Puff(pos + d * coreSize * 0.8f, new Color(1f, Random.Range(0.35f, 0.7f), 0.1f, 0.8f),
                    1, 2.5f, Random.Range(0.08f, 0.16f), 0.4f);
            }
            // Other clients only draw the orb. Burning also stops while fade is under 0.5, which
            // is the first and last 0.2 s of its life.
            if (!this.owner.IsMine() || fade < 0.5f)
            {
                return;
            }
            this.t += dt;
            if (this.t < Tick)
            {
                return;
            }
            // The timer is set to zero rather than reduced by Tick, so any frame time past 0.25 s
            // is dropped.
            this.t = 0f;
            // The query radius is widened by 2 u to catch enemies whose hitbox reaches in. The
            // exact test follows.
            foreach (Player e in this.owner.Enemies(pos, BurnRadius + 2f))
            {
                if (Vector2.Distance(pos, e.transform.position) > BurnRadius + e.HitRadius() * 0.5f) // hitbox-inclusive touch
                {
                    continue;
                }
                // With maxHealth 100 and 2 stacks, each tick deals 100 × 0.1 × 2 × 0.25 = 5, which
                // is 20 per second.
                float dmg = e.data.maxHealth * BurnPerSecond * this.stacks * Tick;
                this.owner.Damage(e, dmg, (Vector2)e.transform.position - pos);
                ZenFx.Puff(e.transform.position, new Color(1f, 0.45f, 0.1f, 0.8f), 3, 2f, 0.12f, 0.3f);
            }
        }
    }
}
