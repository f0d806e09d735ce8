/*
 * Implements a round projectile. Fire builds a circle sprite with a fading trail and attaches a
 * ZenBolt that holds the owner, velocity, damage and a hit radius. Each frame, Update ages the
 * bolt and may steer it toward homeOn. It then raycasts the frame's step against ground and stops
 * there, moves, and tests nearby enemies of the owner. The first enemy in reach ends the bolt with
 * a burst, but takes damage only if it is not blocking and ZenUtil.IsMine(owner) holds.
 */
using System.Collections.Generic;
using UnityEngine;
namespace EvtaLix.Core
{
    public class ZenBolt : MonoBehaviour
    {
        public Player owner;
        public Vector2 velocity;
        public float damage = 20f;
        public float life = 3f;
        public float radius = 0.25f;
        public Player homeOn;
        public float homing;
        public bool stopAtWalls = true;

        private SpriteRenderer sr;
        /// <summary>
        /// Player IDs already struck; any ID in the set is skipped.
        /// </summary>
        private readonly HashSet<int> hit = new HashSet<int>();
        /// <summary>
        /// Example: the default size 0.45 gives a sprite scale of 0.45, a trail start width of 0.36
        /// and a hit radius of 0.225.
        /// </summary>
        public static ZenBolt Fire(Player owner, Vector2 from, Vector2 velocity, float damage, Color color, float size = 0.45f)
        {
            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Bolt", ZenSprites.Circle, from, color, 15);
            sr.transform.localScale = Vector3.one * size;
            // trail so bolts read as moving, not as sprites
            var trail = sr.gameObject.AddComponent<TrailRenderer>();
            trail.material = ZenSprites.LineMaterial;
            trail.time = 0.15f;
            trail.startWidth = size * 0.8f;
            trail.endWidth = 0f;
            trail.startColor = new Color(color.r, color.g, color.b, 0.7f);
            trail.endColor = new Color(color.r, color.g, color.b, 0f);
            trail.sortingLayerName = "MostFront";
            trail.sortingOrder = 14;

            ZenBolt b = sr.gameObject.AddComponent<ZenBolt>();
            b.owner = owner;
            b.velocity = velocity;
            b.damage = damage;
            b.radius = size * 0.5f;
            b.sr = sr;
            return b;
        }

        private void Update()
        {
            // A bolt whose owner is gone removes itself without hitting anything.
            if (owner == null) { Destroy(gameObject); return; }
            life -= Time.deltaTime;
            if (life <= 0f) { Destroy(gameObject); return; }

            if (homeOn != null && homing > 0f && ZenUtil.IsActive(homeOn))
            {
                // Target direction scaled to the current speed, so homing turns the bolt rather
                // than speeding it up.
                Vector2 toward = ((Vector2)homeOn.transform.position - (Vector2)transform.position).normalized * velocity.magnitude;
                // The blend per frame is homing times frame time, capped at 1. With homing 2 at 60
                // fps that is about 0.033, and with homing*deltaTime at or above 1 the velocity
                // snaps straight to the target.
                velocity = Vector2.Lerp(velocity, toward, Mathf.Clamp01(homing * Time.deltaTime));
            }

            Vector2 before = transform.position;
            Vector2 after = before + velocity * Time.deltaTime;
            if (stopAtWalls)
            {
                // Casting along the whole step for this frame catches walls that a fast bolt would
                // otherwise jump past between frames.
                RaycastHit2D wall = Physics2D.Raycast(before, velocity.normalized, Vector2.Distance(before, after), ZenUtil.GroundMask);
                if (wall.collider != null)
                {
                    ZenFx.Puff(wall.point, sr != null ? sr.color : Color.white, 5, 3f, 0.12f, 0.3f);
                    Destroy(gameObject);
                    return;
                }
            }
            transform.position = after;

            // A cheap 3-unit search around the new position; the exact distance test follows.
            foreach (Player p in ZenUtil.Enemies(owner, after, 3f, false))
            {
                if (hit.Contains(p.playerID)) continue;
                // A player counts as hit when the centre distance is at most their hit radius plus
                // the bolt radius.
                if (Vector2.Distance(after, p.transform.position) > ZenUtil.HitRadius(p) + radius) continue;
                hit.Add(p.playerID);
                // A blocking player takes no damage, but still uses up the bolt below.
                if (!(p.data.block != null && p.data.block.IsBlocking()) && ZenUtil.IsMine(owner))
                    ZenUtil.Damage(owner, p, damage, velocity);
                ZenFx.Burst(after, sr != null ? sr.color : Color.white, 0.2f, 1.2f, 0.2f);
                Destroy(gameObject);
                return;
            }
        }
    }
}
