using System.Collections.Generic;
using EvtaLix.Core;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Rips a boulder out of the ground under the player and throws it at the aim point.
    /// </summary>
    public class Bulber : KeyAbility
    {
        public const float CooldownSeconds = 5f;
        public const float Damage = 40f;
        public const float Knockback = 300f;
        public const float KnockUp = 70f;
        public const float Speed = 30f;
        public const float Gravity = 10f;
        public const float RiseTime = 0.35f;
        public const float Size = 4.2f;
        /// <summary>How far above the ground the player may be when the card is played.</summary>
        public const float MaxGroundDistance = 3f;
        /// <summary>How long a boulder that lands rolls along the ground before it shatters.</summary>
        public const float RollTime = 3f;

        /// <summary>
        /// The dirt colour of the boulder's dust and rock blows.
        /// </summary>
        internal static readonly Color Dirt = new Color(0.55f, 0.4f, 0.25f, 1f);

        protected override float BaseCooldown => CooldownSeconds;

        protected override Color PipColor => new Color(0.75f, 0.6f, 0.45f, 1f);

        protected override KeyCode Key => Plugin.BulberKey.Value;

        protected override bool OnActivateOwner()
        {
            // has to be standing on the ground
            RaycastHit2D ground = Physics2D.Raycast((Vector2)player.transform.position, Vector2.down, MaxGroundDistance, ZenUtil.GroundMask);
            if (ground.collider == null)
                return false;

            Vector2 aim = ZenUtil.AimPoint(player);
            // Two or more stacks double the boulder from 4.2 to 8.4. Size also scales its
            // collision radius and hit range.
            float size = Size * (Stacks >= 2 ? 2f : 1f);
            // The ground point and aim go into the RPC, so every client builds the boulder from
            // the same numbers.
            NetworkingManager.RPC(typeof(Bulber), nameof(RPCA_Rip), player.playerID, ground.point.x, ground.point.y, aim.x, aim.y, size);
            return true;
        }

        /// <summary>
        /// Pops the boulder up out of the ground, then sends it arcing towards the aim point.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Rip(int ownerId, float gx, float gy, float tx, float ty, float size)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            // A client that doesn't know the thrower shows no boulder.
            if (owner == null)
                return;
            Vector2 ground = new Vector2(gx, gy);
            SpriteRenderer r = ZenSprites.MakeSprite("Zen_Boulder", ZenSprites.Load("Spr_Boulder.png", size), ground, Color.white, 14);
            r.gameObject.AddComponent<BoulderProjectile>().Init(owner, ground, new Vector2(tx, ty), size);
            ZenFx.Puff(ground, Dirt, 10, 6f, 0.25f, 0.6f);
        }

        /// <summary>Knocks a player the boulder hit back and shows the rock blow.</summary>
        [UnboundRPC]
        private static void RPCA_Smack(int victimId, float dx, float dy)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null)
                return;
            // A boulder moving right pushes with (300, 70).
            ZenUtil.Knock(victim, new Vector2(dx, dy) * Knockback + Vector2.up * KnockUp);
            ZenFx.Burst(victim.transform.position, Dirt, 0.4f, 2.6f, 0.3f);
            ZenFx.Puff(victim.transform.position, new Color(0.5f, 0.5f, 0.5f), 8, 7f, 0.22f, 0.5f);
        }

        internal static void Smack(Player victim, Vector2 direction)
        {
            // Knockback and effects run on every client. Damage is dealt separately, on the
            // thrower's client only.
            NetworkingManager.RPC(typeof(Bulber), nameof(RPCA_Smack), victim.playerID, direction.x, direction.y);
        }
    }

    /// <summary>
    /// The boulder's flight and fall. Damage is only dealt on the thrower's own client and only
    /// to enemies, so it never hurts the thrower.
    /// </summary>
    public class BoulderProjectile : MonoBehaviour
    {
        /// <summary>
        /// Holds each player struck once. It is cleared on landing, so a player hit in flight can
        /// be hit again by the roll.
        /// </summary>
        private readonly HashSet<int> alreadyHit = new HashSet<int>();
        private Player owner;
        private Vector2 groundPoint;
        private Vector2 target;
        private Vector2 velocity;
        private float age;
        /// <summary>
        /// This stays at the base size until Init sets the size that came with the RPC.
        /// </summary>
        private float size = Bulber.Size;
        private bool launched;
        private bool rolling;
        private float rollAge;

        public void Init(Player thrower, Vector2 ground, Vector2 aim, float boulderSize)
        {
            size = boulderSize;
            owner = thrower;
            groundPoint = ground;
            target = aim;
        }

        private void Update()
        {
            // The boulder is removed as soon as its thrower is gone or inactive.
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                Destroy(gameObject);
                return;
            }
            age += Time.deltaTime;

            if (!launched)
            {
                // pops up out of the ground, slowing down as it rises above the thrower
                float t = Mathf.Clamp01(age / Bulber.RiseTime);
                Vector2 rise = (Vector2)owner.transform.position + Vector2.up * (1.3f + size * 0.5f);
                // This eases out: at half the rise time, the boulder has covered 75% of the way.
                // The end point follows the thrower, 1.3 + size / 2 above them, which is 3.4 for a
                // size of 4.2.
                transform.position = Vector2.Lerp(groundPoint, rise, 1f - (1f - t) * (1f - t));
                // The wobble fades to nothing by the end of the rise.
                transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 40f) * 6f * (1f - t));
                if (t >= 1f)
                {
                    launched = true;
                    // The aim is taken from where the boulder is at launch, not from the ground
                    // point. A target closer than 0.1 throws it to the right.
                    Vector2 aim = target - (Vector2)transform.position;
                    if (aim.sqrMagnitude < 0.01f)
                        aim = Vector2.right;
                    velocity = aim.normalized * Bulber.Speed;
                }
                // While rising, the boulder neither collides nor hits players.
                return;
            }

            if (rolling)
            {
                Roll();
                return;
            }

            Vector2 from = transform.position;
            velocity += Vector2.down * Bulber.Gravity * Time.deltaTime;
            Vector2 to = from + velocity * Time.deltaTime;
            transform.Rotate(0f, 0f, -velocity.x * 25f * Time.deltaTime);

            // The collision radius is 0.35 of the size, which is 1.47 for 4.2. The cast only
            // covers this frame's step.
            RaycastHit2D hit = Physics2D.CircleCast(from, size * 0.35f, velocity.normalized, Vector2.Distance(from, to), ZenUtil.GroundMask);
            // The rise takes 0.35 s, so ground hits are ignored for the first 0.05 s of flight.
            if (hit.collider != null && age > 0.4f)
            {
                // A normal.y above 0.55 is floor, about 57 degrees or flatter. Anything steeper
                // shatters the boulder.
                if (hit.normal.y > 0.55f)
                {
                    // landed on the ground, rolls along it until it stops and shatters
                    rolling = true;
                    // The boulder's centre is put where the cast stopped, lifted 0.02 so the next
                    // cast doesn't start inside the floor.
                    transform.position = hit.centroid + hit.normal * 0.02f;
                    // When the boulder drops almost straight down, it rolls towards the side the
                    // target was on.
                    float facing = Mathf.Abs(velocity.x) > 0.5f ? Mathf.Sign(velocity.x) : (target.x >= from.x ? 1f : -1f);
                    // The roll keeps 80% of the horizontal speed, but never less than 14. A speed
                    // of 25 gives 20, and 5 gives 14.
                    velocity = new Vector2(facing * Mathf.Max(Mathf.Abs(velocity.x) * 0.8f, 14f), 0f);
                    alreadyHit.Clear();
                    ZenFx.Puff(hit.point, Bulber.Dirt, 6, 5f, 0.2f, 0.5f);
                }
                else
                    Shatter(hit.point);
                return;
            }
            transform.position = to;
            HitPlayers(to);
            // Flight lasts at most 4 s from spawn, including the rise.
            if (age > 4f)
                Shatter(to);
        }

        /// <summary>Rolls along the ground, bouncing off walls, until the push runs out and it shatters.</summary>
        private void Roll()
        {
            float dt = Time.deltaTime;
            rollAge += dt;
            float radius = size * 0.35f;
            Vector2 at = transform.position;
            // This loses about 25% of the speed per second. Over the 3 s roll, that leaves roughly
            // half.
            velocity.x *= 1f - 0.25f * dt;
            float step = velocity.x * dt;
            if (Mathf.Abs(step) > 0.0001f)
            {
                RaycastHit2D wall = Physics2D.CircleCast(at, radius, new Vector2(Mathf.Sign(step), 0f), Mathf.Abs(step), ZenUtil.GroundMask);
                // A mostly sideways normal is a wall: the boulder bounces back at 60% speed and
                // doesn't move this frame. Shallower hits only nudge it out along the normal.
                if (wall.collider != null && Mathf.Abs(wall.normal.x) > 0.6f)
                {
                    velocity.x = -velocity.x * 0.6f;
                    step = 0f;
                }
                else if (wall.collider != null)
                    at += wall.normal * 0.05f;
            }
            at.x += step;

            // follows the floor down where it dips and falls where there is none
            velocity.y -= 40f * dt;
            float dy = velocity.y * dt;
            // The cast starts 0.1 up and reaches 0.15 past this frame's drop, so the floor is
            // found even when the drop is tiny. A normal.y above 0.3 still counts as floor.
            RaycastHit2D ground = Physics2D.CircleCast(at + Vector2.up * 0.1f, radius, Vector2.down, Mathf.Abs(dy) + 0.15f, ZenUtil.GroundMask);
            if (ground.collider != null && ground.normal.y > 0.3f)
            {
                at = ground.centroid + Vector2.up * 0.02f;
                velocity.y = 0f;
            }
            else
                at.y += dy;

            transform.position = at;
            // This turns as if rolling without slipping, v / r radians per second. At a speed of
            // 14 and radius 1.47, that is about 546 degrees per second.
            transform.Rotate(0f, 0f, -velocity.x / Mathf.Max(0.1f, radius) * Mathf.Rad2Deg * dt);
            HitPlayers(at);
            // The roll ends after 3 s of rolling, or 15 s after spawn, whichever comes first.
            if (rollAge > Bulber.RollTime || age > 15f)
                Shatter(at);
        }

        private void HitPlayers(Vector2 to)
        {
            // Hits are only checked on the thrower's client, so each hit is dealt once and not
            // once per client.
            if (!ZenUtil.IsMine(owner))
                return;
            foreach (Player candidate in ZenUtil.Enemies(owner, to, size + 2f, false))
            {
                if (alreadyHit.Contains(candidate.playerID))
                    continue;
                // The search radius above is wide. The real check is centre distance against half
                // the size plus the player's hit radius.
                if (Vector2.Distance(to, (Vector2)candidate.transform.position) > size * 0.5f + ZenUtil.HitRadius(candidate))
                    continue;
                // The player is recorded before damage, so they take it once per flight or roll.
                alreadyHit.Add(candidate.playerID);
                Vector2 dir = velocity.sqrMagnitude > 0.01f ? velocity.normalized : Vector2.right;
                ZenUtil.Damage(owner, candidate, Bulber.Damage, dir);
                Bulber.Smack(candidate, dir);
            }
        }

        private void Shatter(Vector2 at)
        {
            ZenFx.Puff(at, new Color(0.45f, 0.42f, 0.4f), 12, 8f, 0.3f, 0.7f);
            ZenFx.Puff(at, Bulber.Dirt, 6, 5f, 0.2f, 0.5f);
            Destroy(gameObject);
        }
    }
}
