/*
 * Implements a block ability that summons a monkey to chase, lift and throw an enemy. On block,
 * the owning client picks a target and broadcasts RPCA_Summon. Every client handles it by building
 * a sprite with a MomoRunner and registering it in Live under a shared random id. Each client
 * simulates movement locally, but only the owner's runner sends the grab, throw and give-up RPCs,
 * which are looked up by id and applied to every copy. A runner goes from Run to Hold and Cheer,
 * or from Run to Leave, and removes itself from Live when destroyed.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ModdingUtils.RoundsEffects;
using UnboundLib;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Momo the monkey. On block she appears and runs for the nearest enemy.
    /// Reach them, they're grabbed and held overhead for a second, then thrown
    /// toward the nearest side wall. If she can't reach them in time, or they
    /// fall off the map, she gives up and leaves.
    /// </summary>
    public class Momo : BlockAbility
    {
        public const float CooldownSeconds = 10f;
        public const float RunSpeed = 15f;
        public const float GrabRange = 1.7f;
        public const float MaxRunTime = 6f;
        public const float WindupTime = 1f;
        public const float ThrowSpeed = 450f;
        public const float Height = 2.4f;   // overhead hold height
        public const float Gravity = 50f;
        public const float HopSpeed = 7f;
        public const float JumpSpeed = 24f;
        public const float BodyRadius = 0.7f;
        public const string SoundFile = "Sfx_Momo.wav";
        internal static readonly Color Banana = new Color(1f, 0.85f, 0.25f, 1f);
        /// <summary>
        /// Maps summon ids to this client's runners. RPCA_Summon fills it and MomoRunner.OnDestroy
        /// clears it, so a late RPC for a vanished runner finds nothing.
        /// </summary>
        internal static readonly Dictionary<int, MomoRunner> Live = new Dictionary<int, MomoRunner>();

        protected override float BaseCooldown { get { return CooldownSeconds; } }
        protected override Color PipColor { get { return new Color(0.6f, 0.4f, 0.22f, 1f); } }

        protected override bool OnBlockOwner()
        {
            // pick the first target
            Player target = null;
            // Takes only the first player that ZenUtil.Targets yields within range 999.
            foreach (Player pl in ZenUtil.Targets(player, player.transform.position, 999f, false))
            {
                target = pl;
                break;
            }
            if (target == null) return false;  // nothing to chase, keep the charge
            // The id travels in the RPC arguments so every client keys its runner the same way; a
            // repeated id overwrites the older entry in Live.
            int id = UnityEngine.Random.Range(1, int.MaxValue);
            Vector2 at = player.transform.position;
            // With two or more stacks the monkey is double size; body radius, sprite lift and
            // scale all multiply by this.
            float size = Stacks >= 2 ? 2f : 1f;
            NetworkingManager.RPC(typeof(Momo), nameof(RPCA_Summon), id, player.playerID, target.playerID, at.x, at.y, size);
            return true;
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Summon(int id, int ownerId, int targetId, float x, float y, float size)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player target = ZenUtil.GetPlayer(targetId);
            // If either player is unknown on this client, no runner is created, and later RPCs for
            // this id are ignored here.
            if (owner == null || target == null) return;
            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Momo", MomoRunner.Frame("Spr_Momo1.png"), new Vector3(x, y, 0f), Color.white, 15);
            MomoRunner r = sr.gameObject.AddComponent<MomoRunner>();
            r.Init(id, owner, target, sr, size);
            Live[id] = r;
            ZenFx.Puff(new Vector2(x, y), new Color(0.6f, 0.4f, 0.22f), 10, 6f, 0.25f, 0.5f);
            ZenAudio.Play(SoundFile, 0.5f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Grab(int id, float x, float y)
        {
            MomoRunner r;
            // The extra null test skips a runner whose GameObject Unity has already destroyed.
            if (Live.TryGetValue(id, out r) && r != null) r.Grab(new Vector2(x, y));
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Throw(int id, float dx, float dy)
        {
            MomoRunner r;
            if (Live.TryGetValue(id, out r) && r != null) r.Throw(new Vector2(dx, dy));
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_GiveUp(int id)
        {
            MomoRunner r;
            if (Live.TryGetValue(id, out r) && r != null) r.GiveUp();
        }

        /// <summary>
        /// The owner's runner never applies a grab, throw or give-up directly and relies on these
        /// RPCs reaching it as well.
        /// </summary>
        internal static void SendGrab(int id, Vector2 at) { NetworkingManager.RPC(typeof(Momo), nameof(RPCA_Grab), id, at.x, at.y); }
        internal static void SendThrow(int id, Vector2 dir) { NetworkingManager.RPC(typeof(Momo), nameof(RPCA_Throw), id, dir.x, dir.y); }
        internal static void SendGiveUp(int id) { NetworkingManager.RPC(typeof(Momo), nameof(RPCA_GiveUp), id); }
    }

    /// <summary>
    /// The runner itself. Every client simulates her; the owner's client
    /// decides when she grabs, throws or gives up.
    /// </summary>
    public class MomoRunner : MonoBehaviour
    {
        private enum Phase
        {
            Run,
            Hold,
            Cheer,
            Leave
        }

        /// <summary>
        /// The sprite is drawn 0.33 units, scaled by size, above the physics point pos.
        /// </summary>
        private const float SpriteLift = 0.33f;

        private int id;
        private Player owner;
        private Player target;
        private SpriteRenderer sr;
        private Phase phase;
        private Vector2 pos;
        private Vector2 vel;
        private bool grounded;
        private bool blockedX;
        private float phaseTime;
        private float animTimer;
        private bool frameB;
        /// <summary>
        /// These flags make the owner send each RPC once, although its trigger condition holds over
        /// many frames.
        /// </summary>
        private bool sentGrab;
        private bool sentThrow;
        private Vector2 throwDir;
        private float facing = 1f;
        private float sz = 1f;

        internal static Sprite Frame(string file)
        {
            return ZenSprites.Load(file, 2.304f);
        }

        public void Init(int momoId, Player o, Player t, SpriteRenderer renderer, float size)
        {
            id = momoId;
            owner = o;
            target = t;
            sr = renderer;
            sz = size;
            // From here on pos drives movement, and the transform is set from it on each update.
            pos = transform.position;
        }

        private void OnDestroy()
        {
            MomoRunner r;
            // Removes the entry only if it still points to this runner, so a newer runner under
            // the same id stays listed.
            if (Momo.Live.TryGetValue(id, out r) && r == this) Momo.Live.Remove(id);
        }

        private bool Mine { get { return owner != null && ZenUtil.IsMine(owner); } }

        private bool TargetOk { get { return target != null && ZenUtil.IsActive(target); } }

        private Vector2 SpritePos { get { return pos + Vector2.up * SpriteLift * sz; } }

        private void Update()
        {
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }
            // phaseTime counts seconds since the current phase began; each phase change resets it.
            phaseTime += Time.deltaTime;
            switch (phase)
            {
                case Phase.Run: RunUpdate(); break;
                case Phase.Hold: HoldUpdate(); break;
                case Phase.Cheer: CheerUpdate(); break;
                case Phase.Leave: LeaveUpdate(); break;
            }
        }

        private void Move(float dt)
        {
            // Steps are capped at 0.05 s and fall speed at 45.
            dt = Mathf.Min(dt, 0.05f);
            vel.y = Mathf.Max(vel.y - Momo.Gravity * dt, -45f);
            float radius = Momo.BodyRadius * sz * 0.9f;
            int mask = ZenUtil.GroundMask;
            // When the inner 40% of the body already overlaps ground, both casts are skipped;
            // default hits have no collider, so she moves freely until clear.
            Collider2D[] inside = Physics2D.OverlapCircleAll(pos, Momo.BodyRadius * sz * 0.4f, mask);
            bool stuck = inside != null && inside.Length != 0;

            blockedX = false;
            float dx = vel.x * dt;
            if (Mathf.Abs(dx) > 0.0001f)
            {
                // The horizontal sweep uses 90% of the body radius and stops 0.02 short of a hit.
                // A hit sets blockedX, which makes RunUpdate jump.
                RaycastHit2D side = stuck ? default(RaycastHit2D) : Physics2D.CircleCast(pos, radius, new Vector2(Mathf.Sign(dx), 0f), Mathf.Abs(dx) + 0.02f, mask);
                if (side.collider != null)
                {
                    pos.x += Mathf.Sign(dx) * Mathf.Max(0f, side.distance - 0.02f);
                    blockedX = true;
                }
                else pos.x += dx;
            }

            grounded = false;
            float dy = vel.y * dt;
            float sign = dy <= 0f ? -1f : 1f;
            // Any vertical hit zeroes vel.y, a ceiling included, but only a downward hit sets
            // grounded.
            RaycastHit2D vert = stuck ? default(RaycastHit2D) : Physics2D.CircleCast(pos, radius, new Vector2(0f, sign), Mathf.Abs(dy) + 0.02f, mask);
            if (vert.collider != null)
            {
                pos.y += sign * Mathf.Max(0f, vert.distance - 0.02f);
                if (sign < 0f) grounded = true;
                vel.y = 0f;
                return;
            }
            pos.y += dy;
        }

        private bool FellOffMap()
        {
            Vector2 min, max;
            // Counts as fallen only when screen bounds are available and pos is more than 4 units
            // below the bottom.
            return ZenUtil.ScreenBounds(out min, out max) && pos.y < min.y - 4f;
        }

        private void RunUpdate()
        {
            // Non-owners give up on their own after 8 s instead of 6, so the owner's grab or
            // give-up RPC normally arrives first.
            if (!TargetOk || FellOffMap() || phaseTime > Momo.MaxRunTime + (Mine ? 0f : 2f))
            {
                if (Mine) Momo.SendGiveUp(id);
                else GiveUp();
                return;
            }

            Vector2 to = (Vector2)target.transform.position - pos;
            // Within 0.3 units horizontally she stops running but keeps her last facing.
            float dir = Mathf.Abs(to.x) > 0.3f ? Mathf.Sign(to.x) : 0f;
            if (dir != 0f) facing = dir;
            vel.x = dir * Momo.RunSpeed;
            // Every ground contact starts a hop of 7; a wall or a target more than 1.5 units
            // higher triggers the full 24 jump.
            if (grounded) vel.y = blockedX || to.y > 1.5f ? Momo.JumpSpeed : Momo.HopSpeed;
            Move(Time.deltaTime);

            animTimer += Time.deltaTime;
            if (animTimer >= 0.09f)
            {
                animTimer = 0f;
                frameB = !frameB;
                sr.sprite = Frame(frameB ? "Spr_Momo2.png" : "Spr_Momo1.png");
            }
            // Rising at jump speed gives stretch 1, which scales x to 0.9 and y to 1.12. Falling
            // clamps stretch at -0.6, which scales x to 1.06 and y to 0.928.
            float stretch = Mathf.Clamp(vel.y / Momo.JumpSpeed, -0.6f, 1f);
            transform.position = SpritePos;
            transform.localScale = new Vector3(facing * (1f - stretch * 0.1f), 1f + stretch * 0.12f, 1f) * sz;
            transform.rotation = Quaternion.Euler(0f, 0f, -facing * 12f + Mathf.Sin(phaseTime * 22f) * 8f);

            // Reach is GrabRange plus half the target's hit radius, measured from pos to the
            // target's position.
            if (Mine && !sentGrab && to.magnitude <= Momo.GrabRange + ZenUtil.HitRadius(target) * 0.5f)
            {
                sentGrab = true;
                Momo.SendGrab(id, pos);
            }
        }

        public void Grab(Vector2 at)
        {
            // A grab outside Run does nothing, so repeated or late RPCs have no effect. Snapping
            // to the owner's reported position makes every client hold from the same spot.
            if (phase != Phase.Run) return;
            phase = Phase.Hold;
            phaseTime = 0f;
            pos = at;
            vel = Vector2.zero;
            sr.sprite = Frame("Spr_MomoHold.png");
            transform.rotation = Quaternion.identity;
            ZenFx.Burst(SpritePos + Vector2.up * Momo.Height * sz * 0.5f, new Color(1f, 1f, 1f, 0.6f), 0.3f, 2.4f, 0.2f);
        }

        private void HoldUpdate()
        {
            if (!TargetOk)
            {
                Release();
                return;
            }
            vel.x = 0f;
            Move(Time.deltaTime);

            // windup goes from 0 to 1 over WindupTime and scales the shake, squash, tilt, spin and
            // wobble.
            float windup = Mathf.Clamp01(phaseTime / Momo.WindupTime);
            float shake = 0.06f + windup * 0.12f;
            transform.position = SpritePos + new Vector2(UnityEngine.Random.Range(-shake, shake), UnityEngine.Random.Range(-shake, shake));
            float squash = 1f + Mathf.Sin(phaseTime * 30f) * 0.06f;
            transform.localScale = new Vector3(squash * (1f + windup * 0.15f), (2f - squash) * (1f - windup * 0.08f), 1f) * sz;
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(phaseTime * 25f) * (4f + windup * 10f));

            float spin = phaseTime * (6f + windup * 18f);
            float wobble = 0.4f + windup * 0.5f;
            // A ceiling that is not a player lowers the hold height so the target fits beneath it,
            // with a minimum of 0.2.
            float lift = Momo.Height * sz * 0.55f + ZenUtil.HitRadius(target);
            RaycastHit2D ceiling = Physics2D.Raycast(SpritePos, Vector2.up, lift + ZenUtil.HitRadius(target), ZenUtil.GroundMask);
            if (ceiling.collider != null && ceiling.collider.GetComponentInParent<Player>() == null)
                lift = Mathf.Max(0.2f, ceiling.distance - ZenUtil.HitRadius(target) - 0.1f);
            Vector2 over = SpritePos + Vector2.up * lift;
            // The target is warped every frame along a flattened orbit around the hold point.
            ZenUtil.Warp(target, over + new Vector2(Mathf.Cos(spin) * wobble, Mathf.Sin(spin) * wobble * 0.35f));

            if (Mine && !sentThrow && phaseTime >= Momo.WindupTime)
            {
                sentThrow = true;
                // Points sideways by NearestSideWall's result and slightly upward; for 1 this
                // normalizes (1, 0.2) to about (0.981, 0.196).
                Vector2 dir = new Vector2(ZenUtil.NearestSideWall(target.transform.position), 0.2f).normalized;
                Momo.SendThrow(id, dir);
                return;
            }
            // If no throw RPC has arrived after 2.5 s, a non-owner lets go without launching.
            if (!Mine && phaseTime >= 2.5f) Release();
        }

        public void Throw(Vector2 dir)
        {
            // A throw applies only during Hold, and the launch only if the target is still active;
            // the sound and the cheer happen regardless.
            if (phase != Phase.Hold) return;
            throwDir = dir.normalized;
            if (TargetOk)
            {
                MomoFlight.Launch(target, throwDir);
                ZenFx.Puff(target.transform.position, Color.white, 10, 10f, 0.25f, 0.4f);
            }
            ZenAudio.Play(Momo.SoundFile, 0.5f, UnityEngine.Random.Range(1.05f, 1.2f));
            Release();
        }

        private void Release()
        {
            phase = Phase.Cheer;
            phaseTime = 0f;
            sr.sprite = Frame("Spr_MomoCheer.png");
        }

        public void GiveUp()
        {
            if (phase != Phase.Run) return;
            phase = Phase.Leave;
            phaseTime = 0f;
            sr.sprite = Frame("Spr_MomoCheer.png");
        }

        private void CheerUpdate()
        {
            vel.x = 0f;
            if (grounded) vel.y = Momo.HopSpeed;
            Move(Time.deltaTime);
            transform.position = SpritePos;
            // Flips horizontally every 0.15 s and disappears after 1 s.
            transform.localScale = new Vector3(phaseTime % 0.3f < 0.15f ? 1f : -1f, 1f, 1f) * sz;
            transform.rotation = Quaternion.identity;
            if (phaseTime > 1f) Poof();
        }

        private void LeaveUpdate()
        {
            vel.x = 0f;
            Move(Time.deltaTime);
            transform.position = SpritePos;
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(phaseTime * 6f) * 10f);
            // Leaving lasts 0.6 s before the final puff.
            if (phaseTime > 0.6f) Poof();
        }

        private void Poof()
        {
            ZenFx.Puff(SpritePos, new Color(0.6f, 0.4f, 0.22f), 12, 7f, 0.3f, 0.5f);
            ZenFx.Puff(SpritePos, Momo.Banana, 4, 5f, 0.2f, 0.6f);
            Destroy(gameObject);
        }
    }
}
