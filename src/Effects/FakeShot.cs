/*
 * Spawns a purely visual projectile: Fire builds a glowing sprite with a fading trail and attaches
 * the mover, whose Update advances it by its fixed velocity each frame until it strikes ground,
 * comes within the victim's hit radius, or its 1.4-second lifetime runs out.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A local-only visual shot: flies straight with a short trail and dies in
    /// terrain or when it reaches the given player.
    /// </summary>
    public class FakeShot : MonoBehaviour
    {
        /// <summary>
        /// Seconds left before the shot removes itself even if it hit nothing.
        /// </summary>
        private float life = 1.4f;
        private Vector2 vel;
        private Player victim;

        public static void Fire(Vector2 from, Vector2 velocity, Player victim)
        {
            var go = ZenSprites.MakeSprite("Zen_FakeShot", ZenSprites.Circle, from,
                new Color(1f, 0.9f, 0.55f, 1f), 15);
            go.transform.localScale = Vector3.one * 0.35f;
            var trail = go.gameObject.AddComponent<TrailRenderer>();
            trail.material = ZenSprites.LineMaterial;
            trail.time = 0.08f; trail.startWidth = 0.30f; trail.endWidth = 0f;
            trail.startColor = new Color(1f, 0.9f, 0.6f, 0.7f);
            trail.endColor = new Color(1f, 0.9f, 0.6f, 0f);
            trail.sortingLayerName = "MostFront"; trail.sortingOrder = 14;
            var fs = go.gameObject.AddComponent<FakeShot>();
            fs.vel = velocity;
            fs.victim = victim;
        }

        void Update()
        {
            life -= Time.deltaTime;
            if (life <= 0f) { Destroy(gameObject); return; }
            Vector2 from = transform.position;
            Vector2 to = from + vel * Time.deltaTime;
            // dies on terrain (not on players), or on reaching the victim
            var hit = Physics2D.Linecast(from, to, ZenUtil.GroundMask);
            // Measured at the next position, so the shot is removed before it is ever drawn inside
            // the victim.
            bool playerHit = victim != null && Vector2.Distance(to, (Vector2)victim.transform.position)
                < ZenUtil.HitRadius(victim);
            // && binds tighter than ||, so a linecast hit ends the shot only when its collider has
            // no Player above it, while reaching the victim ends it whatever the linecast found.
            if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null
                || playerHit)
            {
                // The puff sits at the contact point for terrain, otherwise at the position the
                // shot would have moved to.
                ZenFx.Puff(hit.collider != null ? (Vector3)hit.point : (Vector3)to,
                    new Color(1f, 0.95f, 0.8f, 0.6f), 3, 3f, 0.1f, 0.2f);
                Destroy(gameObject);
                return;
            }
            transform.position = to;
        }
    }
}
