/*
 * Draws a pulsing red ring around the player each frame, sized by the player's horizontal scale.
 * On the owner's client it damages enemies inside the ring every 0.5 s in proportion to stacks.
 * When at least one enemy is hit, it broadcasts an RPC so the ring flashes on every client. The
 * ring is created on demand and destroyed with the effect.
 */
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Keep Your Distance — a harsh red ring around the player; enemies
    /// INSIDE it take a small DOT that grows with stacks — shown by the ring
    /// flashing with every AOE tick. The ring scales with the player's size.
    /// </summary>
    public class PersonalSpace : StackingEffect
    {
        public const float Radius = 4.5f;
        public const float Tick = 0.5f;
        public const float PerSecond = 0.05f; // 1×MaxHP over 20s

        internal static readonly Color Col = new Color(1f, 0.35f, 0.3f, 1f);

        private Player player;
        private float t;
        /// <summary>
        /// Seconds of flash left. It decays with frame time and brightens the ring's alpha.
        /// </summary>
        private float flash;
        private SpriteRenderer ring;

        private void Start()
        {
            player = GetComponentInParent<Player>();
            if (player == null)
            {
                Destroy(gameObject);
                return;
            }
        }

        private void OnDestroy()
        {
            if (ring != null)
            {
                Destroy(ring.gameObject);
            }
        }

        /// <summary>
        /// Scale 1.2 gives 4.5. Scale 2.4 is capped at 2×, giving 9. Scale 0.6 is raised to 0.7×,
        /// giving 3.15.
        /// </summary>
        private float R => Radius * Mathf.Clamp(this.player.transform.localScale.x / 1.2f, 0.7f, 2f);

        private void Update()
        {
            if (player == null)
            {
                return;
            }
            bool active = player.IsActive();
            // Created on demand, so a ring destroyed by other code is rebuilt on the next frame.
            if (ring == null)
            {
                ring = ZenSprites.MakeSprite("Zen_SpaceRing",
                    ZenSprites.Load("Spr_ZenRing.png", 1f),
                    player.transform.position, Col, 11);
            }
            Vector2 my = player.transform.position;
            float r = R;
            flash = Mathf.Max(0f, flash - Time.deltaTime);
            ring.transform.position = my;
            // Diameter is 2r with a ±2% pulse.
            ring.transform.localScale = Vector3.one * r * 2f * (1f + 0.02f * Mathf.Sin(Time.time * 6f));
            ring.transform.Rotate(0f, 0f, 30f * Time.deltaTime);
            // A fresh flash of 0.2 raises alpha from 0.35 to 0.65. While the player is inactive
            // the ring stays but is invisible.
            ring.color = new Color(Col.r, Col.g, Col.b, active ? 0.35f + flash * 1.5f : 0f);
            // Damage is applied only by the owner's client. Others only draw the ring.
            if (!active || !player.IsMine())
            {
                return;
            }
            t += Time.deltaTime;
            if (t < Tick)
            {
                return;
            }
            // The timer is set to zero, so leftover frame time is dropped.
            t = 0f;
            bool any = false;
            // The query radius is widened by 2 u. The exact test, which adds half the enemy's hit
            // radius, comes next.
            foreach (Player e in player.Enemies(my, r + 2f))
            {
                if (Vector2.Distance(my, e.transform.position) > r + e.HitRadius() * 0.5f) // hitbox-inclusive
                {
                    continue;
                }
                // With maxHealth 100 and 2 stacks, each tick deals 5, which is 10/s.
                float dmg = e.data.maxHealth * PerSecond * this.Stacks * Tick;
                player.Damage(e, dmg, (Vector2)e.transform.position - my);
                any = true;
            }
            if (any)
            {
                // One RPC per tick, however many enemies were hit.
                NetworkingManager.RPC(typeof(PersonalSpace), nameof(RPCA_Flash), player.playerID);
            }
        }

        [UnboundRPC]
        private static void RPCA_Flash(int id)
        {
            PersonalSpace ps = StackingEffect.Live<PersonalSpace>(id.GetPlayer());
            if (ps != null)
            {
                ps.flash = 0.2f;
            }
        }
    }
}
