/*
 * Fire builds a bolt from a tinted circle sprite, a fading trail and this component. Each frame,
 * Update ages the bolt and optionally turns its velocity toward homeOn. It then raycasts the
 * frame's step against the ground so the bolt stops at walls, and moves it and checks nearby
 * enemies. The first enemy within reach ends the bolt with a burst and takes damage unless
 * blocking. A missing owner or an expired life also removes the bolt.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>
    /// A straight glowing projectile that damages enemies it touches. Damage is applied only
    /// on the client that owns the firing player.
    /// </summary>
    public class ZenBolt : MonoBehaviour
    {
        public Player owner;
        public Vector2 velocity;
        public float damage = 20f;
        public float life = 3f;
        public float radius = 0.25f;
        /// <summary>Smoothly steer toward this target; null for a straight bolt.</summary>
        public Player homeOn;
        public float homing;
        public bool stopAtWalls = true;
        /// <summary>
        /// Player IDs already struck; the bolt is destroyed on its first hit, so this never holds
        /// more than one.
        /// </summary>
        private readonly HashSet<int> hit = new HashSet<int>();
        private SpriteRenderer sr;

        public static ZenBolt Fire(Player owner, Vector2 from, Vector2 velocity, float damage, Color color, float size = 0.45f)
        {
            var sr = ZenSprites.MakeSprite("Zen_Bolt", ZenSprites.Circle, from, color, 15);
            sr.transform.localScale = Vector3.one * size;

            // Comet trail, rendered in world space on top of the wall sprites.
            var trail = sr.gameObject.AddComponent<TrailRenderer>();
            trail.material = ZenSprites.LineMaterial;
            trail.time = 0.15f;
            trail.startWidth = size * 0.8f;
            trail.endWidth = 0f;
            trail.startColor = new Color(color.r, color.g, color.b, 0.7f);
            trail.endColor = new Color(color.r, color.g, color.b, 0f);
            trail.sortingLayerName = "MostFront";
            trail.sortingOrder = 14;

            var bolt = sr.gameObject.AddComponent<ZenBolt>();
            bolt.owner = owner;
            bolt.velocity = velocity;
            bolt.damage = damage;
            // The circle sprite is one unit wide at scale 1, so half the size is the hit radius:
            // size 0.45 gives 0.225.
            bolt.radius = size * 0.5f;
            bolt.sr = sr;
            return bolt;
        }

        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            life -= Time.deltaTime;
            if (life <= 0f) { Destroy(gameObject); return; }

            // Optional smooth homing: steer toward the target, change direction continuously.
            if (homeOn != null && homing > 0f && ZenUtil.IsActive(homeOn))
            {
                Vector2 wanted = (((Vector2)homeOn.transform.position) - (Vector2)transform.position).normalized
                                 * velocity.magnitude;
                // The Lerp factor is homing × dt, so homing 6 at 60 fps moves the velocity 10%
                // toward the wanted direction each frame. A blend of two equal-length vectors can
                // be shorter than either, so the bolt slows slightly while turning.
                velocity = Vector2.Lerp(velocity, wanted, Mathf.Clamp01(homing * Time.deltaTime));
            }

            Vector2 from = (Vector2)transform.position;
            Vector2 to = from + velocity * Time.deltaTime;
            if (stopAtWalls)
            {
                // The ray spans exactly this frame's step, so a fast bolt can't skip over a thin
                // wall between frames.
                var hitWall = Physics2D.Raycast(from, velocity.normalized,
                    Vector2.Distance(from, to), ZenUtil.GroundMask);
                if (hitWall.collider != null)
                {
                    ZenFx.Puff(hitWall.point, sr != null ? sr.color : Color.white, 5, 3f, 0.12f, 0.3f);
                    Destroy(gameObject);
                    return;
                }
            }
            transform.position = to;

            foreach (var player in ZenUtil.Enemies(owner, to, 3f, false))
            {
                if (hit.Contains(player.playerID)) continue;
                // The 3-unit search is only a coarse filter; this is the real test, using the
                // player's hit radius plus the bolt radius.
                if (Vector2.Distance(to, player.transform.position) > ZenUtil.HitRadius(player) + radius) continue;

                hit.Add(player.playerID);
                if (player.data.block == null || !player.data.block.IsBlocking())
                    if (ZenUtil.IsMine(owner)) ZenUtil.Damage(owner, player, damage, velocity);
                ZenFx.Burst(to, sr != null ? sr.color : Color.white, 0.2f, 1.2f, 0.2f);
                Destroy(gameObject);
                return;
            }
        }
    }
}
