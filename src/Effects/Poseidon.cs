/*
 * Poseidon is a key ability. When the owner activates it, it takes the first enemy that
 * ZenUtil.Enemies returns. It then broadcasts an RPC with the owner, the target, the target's
 * position and a size scale, and every client spawns its own PoseidonWater there. The water lives
 * Poseidon.Life seconds and eases its center toward the target. An axis-aligned W by H box around
 * that center counts as the water. Enemy players inside have their movement speed and jump
 * multiplied down. The soaked set tracks them, so each change is undone exactly once when they
 * leave or the water is destroyed. Players this client controls also have their fall capped, and
 * enemy bullets inside are slowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // X: dump a lake on the nearest enemy. The lake follows them, soaking players caught in it
    // (slower, lower jump) and slowing the bullets flying through it. Lake lasts 3 seconds
    public class Poseidon : KeyAbility
    {
        public const float CooldownSeconds = 6f;
        public const float Width = 6f;
        public const float Height = 4.3f;
        public const float Life = 3f;
        internal static readonly Color Sea = new Color(0.25f, 0.6f, 1f, 1f);

        protected override KeyCode Key => Plugin.PoseidonKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Sea;

        protected override bool OnActivateOwner()
        {
            // Only the first match is used, with 99999 passed as the range. If there is no enemy,
            // the method returns false and sends nothing.
            Player target = ZenUtil.Enemies(player, player.transform.position, 99999f, false).FirstOrDefault();
            if (target == null) return false;
            Vector2 p = target.transform.position;
            // The position goes as two floats. Scale is 2 with two or more stacks, which doubles
            // both water dimensions, and 1 otherwise.
            NetworkingManager.RPC(typeof(Poseidon), nameof(RPCA_Water), new object[]
            {
                player.playerID, target.playerID, p.x, p.y, Stacks >= 2 ? 2f : 1f
            });
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Water(int ownerId, int targetId, float x, float y, float scale)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            var go = new GameObject("Zen_PoseidonWater");
            go.transform.SetParent(ZenSprites.Root, false);
            // If the target is null, Update skips following and the water stays at its spawn
            // point.
            go.AddComponent<PoseidonWater>().Init(owner, ZenUtil.GetPlayer(targetId), new Vector2(x, y), scale);
        }
    }

    public class PoseidonWater : MonoBehaviour
    {
        public const float MoveSpeedMult = 0.2f;
        public const float JumpMult = 0.4f;
        public const float SinkSpeed = 1.5f;
        public const float BulletDrag = 18f;
        public const float BulletMinSpeed = 2f;
        public const float Follow = 9f;

        private readonly List<MoveTransform> bullets = new List<MoveTransform>();
        private readonly HashSet<Player> soaked = new HashSet<Player>();
        private Player owner, target;
        private Vector2 center;
        private float age, scan;
        /// <summary>
        /// These start as the unscaled size until Init multiplies them, e.g. 6 × 4.3 becomes 12 ×
        /// 8.6 at scale 2.
        /// </summary>
        private float W = Poseidon.Width, H = Poseidon.Height;
        private SpriteRenderer sr;

        public void Init(Player o, Player t, Vector2 at, float scale)
        {
            owner = o;
            target = t;
            center = at;
            W = Poseidon.Width * scale;
            H = Poseidon.Height * scale;
            // The sprite starts fully transparent and Update fades it in.
            sr = ZenSprites.MakeSprite("Zen_WaterBody", ZenSprites.Load("Spr_Water.png", W), at, new Color(1, 1, 1, 0f), 15);
            sr.transform.SetParent(transform, worldPositionStays: true);
            ZenFx.Puff(at + Vector2.up * H * 0.5f, new Color(0.6f, 0.85f, 1f), 14, 6f, 0.25f, 0.5f);
            // The subscription lets a cleanup reset destroy the water early, and OnDestroy removes
            // it.
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy()
        {
            // Destroying the water, whether by timeout or by reset, restores every soaked player.
            // soaked is copied with ToList because Dry removes entries from the set during the
            // loop.
            ZenCleanup.OnReset -= Kill;
            // give back soaked players
            foreach (Player player in soaked.ToList()) Dry(player);
        }

        private void Kill()
        {
            // Unity's overloaded null check makes this a no-op if the component is already
            // destroyed.
            if (this != null) Destroy(gameObject);
        }

        /// <summary>
        /// Edges count as inside. At scale 1, a point is in the water when it is within 3 units
        /// horizontally and 2.15 vertically of center.
        /// </summary>
        private bool Inside(Vector2 p) =>
            Mathf.Abs(p.x - center.x) <= W * 0.5f && Mathf.Abs(p.y - center.y) <= H * 0.5f;

        private void Soak(Player player)
        {
            // Add returns false for a player who is already soaked, so the multipliers apply once
            // however long they stay. For example, speed 1 becomes 0.2, and Dry divides it back to
            // 1.
            if (!soaked.Add(player)) return;
            player.data.stats.movementSpeed *= MoveSpeedMult;
            player.data.stats.jump *= JumpMult;
            ZenFx.Puff(player.transform.position, new Color(0.7f, 0.9f, 1f), 8, 4f, 0.18f, JumpMult);
        }

        private void Dry(Player player)
        {
            // Removal comes first, so a null player still leaves the set, but only a live one has
            // stats divided back. Players never soaked return at once, so Update can call Dry
            // freely.
            if (!soaked.Remove(player) || player == null) return;
            player.data.stats.movementSpeed /= MoveSpeedMult;
            player.data.stats.jump /= JumpMult;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Age advances before this check, so the water goes on the first frame past 3 seconds,
            // or at once if the owner is gone.
            if (owner == null || age > Poseidon.Life)
            {
                Destroy(gameObject);
                return;
            }

            // Following uses Lerp with t = Follow·dt, e.g. 9 × 0.0167 ≈ 0.15 at 60 fps, which
            // closes about 15% of the gap each frame. Clamp01 prevents overshoot on long frames.
            float dt = Time.deltaTime;
            // lake follows its target
            if (target != null && ZenUtil.IsActive(target))
                center = Vector2.Lerp(center, target.transform.position, Mathf.Clamp01(Follow * dt));

            // The water fades in over the first 0.25 s and out over the last 0.4 s, where 0.4 is
            // JumpMult. For example, at age 2.8 the second term is 0.2 / 0.4 = 0.5, giving alpha
            // 0.375.
            float fade = Mathf.Min(Mathf.Clamp01(age / 0.25f), Mathf.Clamp01((Poseidon.Life - age) / JumpMult));
            sr.color = new Color(1, 1, 1, 0.75f * fade);
            sr.transform.position = center + Vector2.up * Mathf.Sin(age * 4f) * 0.05f;
            if (UnityEngine.Random.value < 0.3f)
                ZenFx.Puff(center + new Vector2(UnityEngine.Random.Range(-1f, 1f) * W * 0.45f, UnityEngine.Random.Range(-1f, 0.6f) * H * 0.5f),
                    new Color(0.8f, 0.95f, 1f, 0.8f), 1, 1.2f, 0.08f, 0.6f);

            foreach (Player player in PlayerManager.instance.players)
            {
                // Players on the owner's team, including the owner, are never soaked.
                if (player == null || player.teamID == owner.teamID) continue;
                bool inIt = ZenUtil.IsActive(player) && Inside(player.transform.position);
                // Soak and Dry run every frame, and the soaked set turns the repeats into no-ops.
                if (inIt) Soak(player);
                else Dry(player);

                // Every client runs this loop, so only the client that controls a player changes
                // that player's velocity.
                if (!inIt || !ZenUtil.IsMine(player)) continue;
                // sinks
                Vector2 v = Traverse.Create(player.data.playerVel).Field("velocity").GetValue<Vector2>();
                // Only falls faster than 1.5 are eased toward -1.5. From -10 with t = 12 × 0.0167
                // ≈ 0.2, y becomes -10 + 8.5 × 0.2 = -8.3.
                if (v.y < -SinkSpeed)
                    ZenUtil.SetVelocity(player, new Vector2(v.x, Mathf.Lerp(v.y, -SinkSpeed, 12f * dt)));
                if (UnityEngine.Random.value < 0.15f)
                    ZenFx.Puff(player.transform.position + Vector3.up * 0.6f, new Color(0.85f, 0.95f, 1f, 0.8f), 1,
                        SinkSpeed, 0.07f, 0.5f);
            }

            // bullets wading through it
            scan -= dt;
            if (scan <= 0f)
            {
                // FindObjectsOfType runs at most every 0.05 s, and frames in between reuse the
                // cached list. Destroyed bullets are skipped by the null check below.
                scan = 0.05f;
                bullets.Clear();
                foreach (ProjectileHit hit in FindObjectsOfType<ProjectileHit>())
                {
                    // Only bullets fired by players on a team other than the owner's are
                    // collected, so the owner's side shoots through unslowed.
                    if (hit == null || hit.ownPlayer == null || hit.ownPlayer.teamID == owner.teamID) continue;
                    MoveTransform mover = hit.GetComponent<MoveTransform>();
                    if (mover != null) bullets.Add(mover);
                }
            }
            foreach (MoveTransform mover in bullets)
            {
                if (mover == null || !Inside(mover.transform.position)) continue;
                float speed = mover.velocity.magnitude;
                // Skipping bullets at or below 2 also means speed is never zero when it is divided
                // below.
                if (speed <= BulletMinSpeed) continue;
                // Each frame, speed is scaled by 1 − 18·dt, e.g. 50 × 0.7 = 35 at 60 fps. If dt
                // reaches 1/18, the factor hits 0 and the floor of 2 applies.
                float next = Mathf.Max(BulletMinSpeed, speed * Mathf.Max(0f, 1f - BulletDrag * dt));
                // Dividing by speed keeps the direction and changes only the magnitude.
                mover.velocity = mover.velocity / speed * next;
                if (UnityEngine.Random.value < MoveSpeedMult)
                    ZenFx.Puff(mover.transform.position, new Color(0.85f, 0.95f, 1f, 0.8f), 1, 1f, 0.06f, JumpMult);
            }
        }
    }
}
