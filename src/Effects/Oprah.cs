/*
 * A block ability that drops a car on enemies. The owner's block broadcasts RPCA_Car once for each
 * enemy that ZenUtil.Enemies yields within 999 units, along with a paint index, so every client
 * spawns the same coloured car with an OprahCar component. Each car follows its target's x
 * position for TrackTime, then accelerates downward and lands on ground found by a box cast. Only
 * on the IsMine(owner) client, players caught in the car's column take damage once each. That
 * client then broadcasts RPCA_Crush through Crush, so the downward knock and stun run everywhere.
 * Landing, fading and cleanup happen on each client from its own casts.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    public class Oprah : BlockAbility
    {
        public const float CooldownSeconds = 8f;
        public const float DropHeight = 8f;
        public const float TrackTime = 0.5f;
        /// <summary>
        /// Starting fall speed in units/s. It stays at this value during tracking and grows by
        /// Gravity (units/s²) afterwards.
        /// </summary>
        public const float StartFall = 4f;
        public const float Gravity = 90f;
        public const float Damage = 30f;
        public const float StunSeconds = 1.5f;
        public const float CarWidth = 6.4f;
        /// <summary>
        /// Seconds a landed car rests before its 0.4 s fade begins.
        /// </summary>
        public const float LieTime = 1.2f;

        /// <summary>
        /// The owner picks the palette index once and sends it in the RPC, so every client draws
        /// the car in the same colour.
        /// </summary>
        internal static readonly Color[] Paint = new Color[]
        {
            new Color(0.9f, 0.15f, 0.15f),
            new Color(0.2f, 0.45f, 0.95f),
            new Color(1f, 0.85f, 0.15f),
            new Color(0.2f, 0.8f, 0.35f),
            new Color(0.95f, 0.95f, 0.95f),
            new Color(0.75f, 0.3f, 0.9f),
            new Color(1f, 0.55f, 0.1f),
            new Color(0.3f, 0.3f, 0.32f)
        };

        protected override float BaseCooldown { get { return CooldownSeconds; } }
        protected override Color PipColor { get { return new Color(1f, 0.85f, 0.15f, 1f); } }
        protected override bool OnBlockOwner()
        {
            bool sent = false;
            // Gigantic: no enemy is out of range by surprise.
            foreach (Player enemy in ZenUtil.Enemies(player, ((Component)player).transform.position, 999f))
            {
                NetworkingManager.RPC(typeof(Oprah), "RPCA_Car", player.playerID, enemy.playerID, Random.Range(0, Paint.Length));
                sent = true;
            }
            // The result is false when no enemy was found and no car was sent.
            return sent;
        }
        [UnboundRPC]
        private static void RPCA_Car(int ownerId, int targetId, int paint)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player target = ZenUtil.GetPlayer(targetId);
            // If either ID does not resolve on this client, no car is spawned here.
            if (owner == null || target == null) return;
            Vector3 pos = target.transform.position + Vector3.up * DropHeight;
            // The clamp keeps an out-of-range index from the network inside the palette.
            Color colour = Paint[Mathf.Clamp(paint, 0, Paint.Length - 1)];
            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_OprahCar", ZenSprites.Load("Spr_Car.png", CarWidth), pos, colour, 16);
            sr.gameObject.AddComponent<OprahCar>().Init(owner, target);
        }
        [UnboundRPC]
        private static void RPCA_Crush(int victimId)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            // Runs on every client: forces the victim straight down at 25 units/s and adds
            // StunSeconds of stun when a stun handler exists.
            ZenUtil.SetVelocity(victim, Vector2.down * 25f);
            if (victim.data.stunHandler != null) victim.data.stunHandler.AddStun(StunSeconds);
            ZenFx.Burst(victim.transform.position, new Color(1f, 0.85f, 0.2f, 0.8f), 0.4f, 3f, 0.25f);
        }
        internal static void Crush(Player victim)
        {
            // Called from OprahCar on the owner's client after it applies damage, so the knock and
            // stun reach all clients.
            NetworkingManager.RPC(typeof(Oprah), "RPCA_Crush", victim.playerID);
        }
    }

    /// <summary>One falling car: straight down, crushes, landing shockwave.</summary>
    public class OprahCar : MonoBehaviour
    {
        /// <summary>
        /// Half of CarWidth, 3.2. It sets the horizontal reach of the crush column.
        /// </summary>
        private const float HalfW = Oprah.CarWidth * 0.5f;

        private Player owner;
        private Player target;
        private SpriteRenderer sr;
        private SpriteRenderer shadow;
        private float age;
        private bool landed;
        private float landedAt;
        /// <summary>
        /// Player IDs this car has already crushed. Each victim is damaged once, even though they
        /// stay in the column for several frames.
        /// </summary>
        private readonly HashSet<int> crushed = new HashSet<int>();

        /// <summary>
        /// Must be called right after AddComponent on an object that already carries a
        /// SpriteRenderer. The shadow is a separate object, so OnDestroy removes it. The random
        /// tilt of up to 12° straightens out during the fall.
        /// </summary>
        public void Init(Player o, Player t)
        {
            owner = o;
            target = t;
            sr = GetComponent<SpriteRenderer>();
            // Ground shadow: without one a car falling toward an unseen player is a surprise kill.
            shadow = ZenSprites.MakeSprite("Zen_CarShadow", ZenSprites.Circle, transform.position, new Color(0f, 0f, 0f, 0.15f), 7);
            shadow.transform.localScale = new Vector3(3.84f, 0.3f, 1f);
            transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(-12f, 12f));
        }
        private void OnDestroy()
        {
            if (shadow != null) Destroy(shadow.gameObject);
        }

        private float fallSpeed = Oprah.StartFall;

        private void Update()
        {
            // A car whose owner is gone is removed at once.
            if (owner == null) { Destroy(gameObject); return; }
            age += Time.deltaTime;

            if (landed)
            {
                // Hold on the ground for a beat, then fade.
                float fade = 1f - Mathf.Clamp01((age - landedAt - Oprah.LieTime) / 0.4f);
                Color c = sr.color; c.a = fade;
                sr.color = c;
                if (fade <= 0f) Destroy(gameObject);
                return;
            }
            // A car that has not landed after five seconds is removed.
            if (age > 5f) { Destroy(gameObject); return; }

            Vector3 pos = transform.position;
            // For the first moments the car follows the target's column; after that the
            // column is committed and the car accelerates straight down.
            if (age < Oprah.TrackTime && target != null && ZenUtil.IsActive(target))
                pos.x = Mathf.Lerp(pos.x, target.transform.position.x, 12f * Time.deltaTime);
            else
                fallSpeed += Oprah.Gravity * Time.deltaTime;
            // During tracking the car drops at only 4 units/s, about 2 units over 0.5 s. Half a
            // second after tracking ends, the speed is already 4 + 45 = 49.
            float drop = fallSpeed * Time.deltaTime;

            // The chassis lands on the ground and crushes whoever is under it. Collision is
            // column-based (a wide bumper) rather than a raycast dart. While the car is still
            // above the target, ground is ignored so it keeps dropping toward them.
            float halfW = HalfW;
            // Distance from the car's centre down to its underside.
            float bumperH = 1.408f;
            // While the underside is still above the top of the target's hit radius, no ground
            // cast is made, so floors between the car and the target are passed through.
            bool reachTarget = target != null && ZenUtil.IsActive(target)
                && pos.y - bumperH > target.transform.position.y + ZenUtil.HitRadius(target);
            RaycastHit2D hit = reachTarget
                ? default(RaycastHit2D)
                : Physics2D.BoxCast(pos, new Vector2(5.12f, 0.2f), 0f, Vector2.down, drop + bumperH, ZenUtil.GroundMask);
            // Player colliders do not count as ground. The 0.15 s grace period stops a car from
            // landing on geometry right at its spawn. The car is snapped so its underside rests on
            // the hit point; for example, a hit at y 0 places its centre at 1.408.
            if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null && age > 0.15f)
            {
                pos.y = hit.point.y + bumperH;
                transform.position = pos;
                Land(hit.point);
                return;
            }
            pos.y -= drop;
            transform.position = pos;
            // Straighten up while falling; the ground shadow darkens as the car nears it.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, 3f * Time.deltaTime);
            if (shadow != null)
            {
                Vector2 g = ZenUtil.GroundBelow(pos);
                shadow.transform.position = g;
                // h is 0 at 8 or more units above the ground and 1 at ground level. At 4 units it
                // is 0.5, which gives a shadow alpha of 0.375.
                float h = Mathf.Clamp01(1f - (pos.y - g.y) / 8f);
                shadow.color = new Color(0f, 0f, 0f, Mathf.Lerp(0.15f, 0.6f, h));
            }

            // The column it's dropping: everyone in it goes down with it.
            if (!ZenUtil.IsMine(owner) || age < 0.5f) return;
            // Crushing is checked only on the owner's client and only from age 0.5, which matches
            // TrackTime. Enemies are gathered within 8.4 units of the car's centre.
            foreach (Player enemy in ZenUtil.Enemies(owner, pos, 8.4f))
            {
                if (crushed.Contains(enemy.playerID)) continue;
                float r = ZenUtil.HitRadius(enemy);
                Vector2 rel = (Vector2)enemy.transform.position - (Vector2)pos;
                // The column spans halfW + r/2 to each side and runs from 0.2 above the centre
                // down to bumperH + 1.2r below it. With r = 1, that is |x| ≤ 3.7 and y between
                // -2.608 and 0.2.
                if (Mathf.Abs(rel.x) <= halfW + r * 0.5f && rel.y <= 0.2f && rel.y >= -(bumperH + r * 1.2f))
                {
                    crushed.Add(enemy.playerID);
                    ZenUtil.Damage(owner, enemy, Oprah.Damage, Vector2.down);
                    Oprah.Crush(enemy);
                }
            }
        }
        /// <summary>
        /// Runs on each client when its own cast finds ground. landedAt starts the rest-then-fade
        /// timer in Update, the shadow is removed, and the dust puff and shockwave burst play at
        /// the contact point.
        /// </summary>
        private void Land(Vector2 at)
        {
            landed = true;
            landedAt = age;
            transform.rotation = Quaternion.identity;
            if (shadow != null) Destroy(shadow.gameObject);
            ZenFx.Puff(at, new Color(0.75f, 0.7f, 0.65f), 14, 8f, 0.25f, 0.6f);
            ZenFx.Burst(at, new Color(1f, 1f, 1f, 0.35f), 0.4f, 8.96f, 0.25f);
        }
    }
}
