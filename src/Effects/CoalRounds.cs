using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // ===== Coal rounds =====
    //   Each bullet carries a spinning coal sprite.  When it reaches solid
    //   ground it breaks into two bits, one rolling left and one right; each
    //   bit hits every enemy it touches once for 30% bullet damage and fades
    //   out after 1.5s.

    public class CoeRound : BulletMod
    {
        internal static readonly Color Blue = new Color(0.2f, 0.42f, 0.85f, 1f);
        public const float Size = 1.08f;
        private Transform coal;
        private bool grown;

        protected override void OnBulletStart()
        {
            var sr = ZenSprites.MakeSprite("Zen_Coal",
                ZenSprites.Load("Spr_Coal.png", Size),
                bullet.transform.position, Color.white, 15);
            coal = sr.transform;
            coal.SetParent(transform, true);
            HideDefaultVisuals(coal);
        }

        protected override void OnBulletUpdate()
        {
            // Widen the hit trail once, on the first update.
            if (!grown)
            {
                grown = true;
                var ray = bullet.GetComponentInChildren<RayCastTrail>();
                // Sets a minimum trail width of 1.08 × 0.45 = 0.486; a wider trail is kept.
                if (ray != null) ray.size = Mathf.Max(ray.size, Size * 0.45f);
            }
            if (coal != null)
            {
                coal.position = bullet.transform.position;
                coal.Rotate(0f, 0f, -540f * Time.deltaTime);
            }
            var vel = (Vector2)move.velocity;
            // Below 0.1 units/s no sweep is made.
            if (vel.sqrMagnitude < 0.01f) return;  // not moving: no break
            // Sweep ahead for solid ground so the break happens where the
            // sprite reaches it.
            var pos = (Vector2)bullet.transform.position;
            // One and a half frames of travel plus half the sprite. For example, 60 units/s at
            // 1/60 s gives 1.5 + 0.54 = 2.04.
            float reach = vel.magnitude * Time.deltaTime * 1.5f + Size / 2f;
            var hit = Physics2D.Raycast(pos, vel.normalized, reach,
                ZenUtil.GroundMask);
            // Player colliders on the ground mask do not break the coal.
            if (hit.collider == null || hit.collider.GetComponentInParent<Player>() != null)
                return;
            // Pushed 0.288 along the surface normal so the bits do not start inside the ground.
            var at = hit.point + hit.normal * CoalBit.Radius * 1.2f;  // just off the surface
            foreach (float dir in new float[] { -1f, 1f })
            {
                var go = new GameObject("Zen_CoalBit");
                go.transform.SetParent(ZenSprites.Root, false);
                var bit = go.AddComponent<CoalBit>();
                // The two bits start 0.3 apart, one each side of the break point.
                bit.Init(shooter, at + new Vector2(dir * 0.15f, 0f), dir);
            }
            ZenFx.Puff(hit.point, new Color(0.15f, 0.2f, 0.35f, 0.9f), 8, 5f, 0.12f, 0.4f);
            Kill();
        }
    }

    /// <summary>One coal bit: pops up, then rolls sideways and falls to the
    /// ground, turning back at walls.  It hits each enemy it touches once and
    /// fades out at the end of its life.</summary>
    public class CoalBit : MonoBehaviour
    {
        public const float Radius = 0.24f;
        public const float Speed = 7f;
        public const float Life = 1.5f;
        public const float DamageFactor = 0.3f;
        private Player owner;
        private float dirX, age, vy, damage;
        private SpriteRenderer sr;
        private readonly HashSet<int> hit = new HashSet<int>();

        public void Init(Player o, Vector2 at, float dx)
        {
            owner = o;
            dirX = dx;
            transform.position = at;
            damage = ZenUtil.BulletDamage(o) * DamageFactor;
            // With gravity 30, a 6 units/s pop peaks after 0.2 s, 0.6 units up.
            vy = 6f;  // the initial pop; gravity takes over after
            sr = ZenSprites.MakeSprite("Zen_CoalBitSprite",
                ZenSprites.Load("Spr_Coal.png", Radius * 2.2f), at, Color.white, 14);
            sr.transform.SetParent(transform, true);
        }

        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;
            if (age > Life)
            {
                ZenFx.Puff(transform.position, new Color(0.15f, 0.2f, 0.35f, 0.8f), 4, 2f, 0.08f, 0.3f);
                Destroy(gameObject);
                return;
            }
            var pos = (Vector2)transform.position;
            // Turn back at a wall in the travel direction.
            if (Physics2D.Raycast(pos, new Vector2(dirX, 0f),
                Radius + Speed * dt + 0.03f, ZenUtil.GroundMask).collider != null)
                dirX = -dirX;
            // The factor stays 1 until age 0.45 s, then falls to 0.3 at 1.5 s; at age 0.75 it is
            // 0.8.
            pos.x += dirX * Speed * dt * Mathf.Clamp01(1.3f - age / Life);  // glide to a stop
            // Land on the ground once falling, otherwise fall.
            var ground = Physics2D.Raycast(pos + Vector2.up * 0.4f,
                Vector2.down, Radius + 0.6f, ZenUtil.GroundMask);
            // Snapping only while not rising keeps the pop from being cancelled on the first
            // frame.
            if (ground.collider != null && vy <= 0f)
            {
                pos.y = ground.point.y + Radius;
                vy = 0f;
            }
            else
            {
                vy -= 30f * dt;
                pos.y += vy * dt;
            }
            transform.position = pos;
            if (sr != null)
            {
                sr.transform.position = pos;
                // The spin matches rolling at full Speed: 7 / 0.24 ≈ 29.2 rad/s, about 1670°/s.
                sr.transform.Rotate(0f, 0f, -dirX * Speed / Radius * Mathf.Rad2Deg * dt);
                // Fully opaque until the last 0.25 s of life.
                sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01((Life - age) * 4f));
            }
            // Damage is dealt only on the owner's client.
            if (!ZenUtil.IsMine(owner)) return;
            // A 2-unit search gives candidates; the exact hit test uses each enemy's hit radius.
            foreach (var e in ZenUtil.Enemies(owner, pos, 2f, false))
            {
                // Each bit hits a given enemy once.
                if (hit.Contains(e.playerID)) continue;
                if (Vector2.Distance(pos, e.transform.position)
                    > ZenUtil.HitRadius(e) + Radius) continue;
                hit.Add(e.playerID);
                ZenUtil.Damage(owner, e, damage, new Vector2(dirX, DamageFactor));  // shove follows the travel direction
            }
        }
    }
}
