using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// MOMO: a little runner chases the first enemy found, grabs them and holds them spinning above its
    /// head, then after a second flings them toward the nearest side wall. 10s cooldown; with two or
    /// more stacks Momo is twice the size. If it can't reach the target in time it gives up and leaves.
    /// </summary>
    public class Momo : BlockAbility
    {
        public const float CooldownSeconds = 10f;
        public const float RunSpeed = 15f;
        public const float GrabRange = 1.7f;
        public const float MaxRunTime = 6f;
        public const float WindupTime = 1f;
        public const float ThrowSpeed = 450f;
        public const float Height = 2.4f;
        public const float Gravity = 50f;
        public const float HopSpeed = 7f;
        public const float JumpSpeed = 24f;
        public const float BodyRadius = 0.7f;
        public const string SoundFile = "Sfx_Momo.wav";
        internal static readonly Color Banana = new Color(1f, 0.85f, 0.25f);

        internal static readonly Dictionary<int, MomoRunner> Live = new Dictionary<int, MomoRunner>();

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(0.6f, 0.4f, 0.22f);

        protected override bool OnBlockOwner()
        {
            // first living enemy found within a huge range
            Player target = null;
            // Enemies is only enumerated far enough to take its first result; no distance or
            // health ordering is applied here, so "first" is whatever order Enemies yields.
            foreach (Player p in ZenUtil.Enemies(player, player.transform.position, 999f, false))
            {
                target = p;
                break;
            }
            if (target == null) return false;

            // The id keys Live on every client, so every later phase RPC finds the same runner; it
            // is drawn once by the owner and sent, never rolled per client.
            int id = UnityEngine.Random.Range(1, int.MaxValue);
            Vector2 at = player.transform.position;
            // Stack counts above two give no further growth: the size is either 1 or 2, and it
            // scales the body radius, sprite lift, jump clearance and hold height.
            float size = Stacks >= 2 ? 2f : 1f;
            // The summon position and size are sent rather than recomputed so all clients start
            // the runner from the same spot at the same scale.
            NetworkingManager.RPC(typeof(Momo), nameof(RPCA_Summon), id, player.playerID, target.playerID, at.x, at.y, size);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Summon(int id, int ownerId, int targetId, float x, float y, float size)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            Player target = ZenUtil.GetPlayer(targetId);
            // A client that can't resolve either player creates no runner; later Grab, Throw or
            // GiveUp RPCs for this id then find nothing in Live and do nothing.
            if (owner == null || target == null) return;

            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Momo", MomoRunner.Frame("Spr_Momo1.png"),
                                                      new Vector3(x, y, 0f), Color.white, 15);
            MomoRunner runner = sr.gameObject.AddComponent<MomoRunner>();
            runner.Init(id, owner, target, sr, size);
            // Indexer assignment, not Add, so a repeated id replaces the stale entry instead of
            // throwing.
            Live[id] = runner;

            ZenFx.Puff(new Vector2(x, y), new Color(0.6f, 0.4f, 0.22f), count: 10, speed: 6f, life: 0.25f, size: 0.5f);
            ZenAudio.Play(SoundFile, volume: 0.5f, pitch: UnityEngine.Random.Range(0.95f, 1.1f));
        }

        // ----- the three RPC->runner dispatches, one per phase ------

        [UnboundRPC]
        private static void RPCA_Grab(int id, float x, float y)
        {
            // The null check covers a runner whose GameObject was destroyed before OnDestroy
            // removed its entry, since Unity's null test is true for destroyed objects.
            if (Live.TryGetValue(id, out MomoRunner r) && r != null) r.Grab(new Vector2(x, y));
        }

        [UnboundRPC]
        private static void RPCA_Throw(int id, float dx, float dy)
        {
            if (Live.TryGetValue(id, out MomoRunner r) && r != null) r.Throw(new Vector2(dx, dy));
        }

        [UnboundRPC]
        private static void RPCA_GiveUp(int id)
        {
            if (Live.TryGetValue(id, out MomoRunner r) && r != null) r.GiveUp();
        }

        internal static void SendGrab(int id, Vector2 at)
        {
            NetworkingManager.RPC(typeof(Momo), nameof(RPCA_Grab), id, at.x, at.y);
        }

        internal static void SendThrow(int id, Vector2 dir)
        {
            NetworkingManager.RPC(typeof(Momo), nameof(RPCA_Throw), id, dir.x, dir.y);
        }

        internal static void SendGiveUp(int id)
        {
            NetworkingManager.RPC(typeof(Momo), nameof(RPCA_GiveUp), id);
        }
    }

    /// <summary>
    /// The little runner's full cycle. Run: toward the target, jumping at walls and when the target is
    /// above. Hold: the target spins in small circles above Momo's head while Momo shakes; after a second
    /// the owner's instance throws them toward the nearest side wall. Then Momo cheers and vanishes.
    /// The owner's instance decides grab, throw and give-up; every instance runs the visuals.
    /// </summary>
    public class MomoRunner : MonoBehaviour
    {
        private enum Phase { Run, Hold, Cheer, Leave }
        private int id;
        private Player owner;
        private Player target;
        private SpriteRenderer sr;
        private Phase phase = Phase.Run;

        private Vector2 pos;
        private Vector2 vel;
        private bool grounded;
        private bool blockedX;
        private float facing = 1f;
        private float phaseTime;
        private float animTimer;
        private bool frameB;
        private bool sentGrab;
        private bool sentThrow;
        private float sz = 1f;

        private Vector2 throwDir;
        private int throwFrames;

        // sprite sits a bit above the collider center so the feet rest on the ground
        private const float SpriteLift = 0.33f;

        internal static Sprite Frame(string file)
        {
            const float targetHeight = 2.3040001f;
            return ZenSprites.Load(file, targetHeight);
        }

        public void Init(int momoId, Player o, Player t, SpriteRenderer renderer, float size)
        {
            id = momoId;
            owner = o;
            target = t;
            sr = renderer;
            sz = size;
            pos = transform.position;
        }

        private void OnDestroy()
        {
            // Removes the entry only if it still points at this runner, so a newer runner
            // registered under the same id is not dropped.
            if (Momo.Live.TryGetValue(id, out MomoRunner r) && r == this) Momo.Live.Remove(id);
        }

        /// <summary>
        /// The owner's instance is the only one that sends grab, throw and give-up; the others wait
        /// for those RPCs.
        /// </summary>
        private bool Mine => owner != null && ZenUtil.IsMine(owner);
        private bool TargetOk => target != null && ZenUtil.IsActive(target);

        private Vector2 SpritePos => pos + Vector2.up * SpriteLift * sz;

        private void Update()
        {
            // With the owner gone no instance can make the decisions, so every copy of the runner
            // removes itself.
            if (owner == null) { Destroy(gameObject); return; }

            phaseTime += Time.deltaTime;
            switch (phase)
            {
                case Phase.Run: RunUpdate(); break;
                case Phase.Hold: HoldUpdate(); break;
                case Phase.Cheer: CheerUpdate(); break;
                case Phase.Leave: LeaveUpdate(); break;
            }
        }

        /// <summary>move + gravity + wall/ground collisions against the map geometry</summary>
        private void Move(float dt)
        {
            // Caps the step at 0.05s so a long frame can't carry the body through thin geometry in
            // one cast.
            dt = Mathf.Min(dt, 0.05f);
            vel.y = Mathf.Max(vel.y - Momo.Gravity * dt, -45f);

            float br = Momo.BodyRadius * sz;
            int mask = ZenUtil.GroundMask;
            // When the body already sits inside geometry both casts are skipped and it moves
            // freely, which lets it work its way out instead of being pinned at distance 0.
            bool overlapping = Physics2D.OverlapCircleAll(pos, br * 0.4f, mask) != null && Physics2D.OverlapCircleAll(pos, br * 0.4f, mask).Length > 0;

            blockedX = false;
            float dx = vel.x * dt;
            if (Mathf.Abs(dx) > 0.0001f)
            {
                // Casting at 0.9 of the radius with 0.02 of extra reach stops the body 0.02 short
                // of the surface, so the next frame's cast doesn't start in contact.
                RaycastHit2D rx = overlapping ? default : Physics2D.CircleCast(pos, br * 0.9f, new Vector2(Mathf.Sign(dx), 0f), Mathf.Abs(dx) + 0.02f, mask);
                if (rx.collider != null)
                {
                    pos.x += Mathf.Sign(dx) * Mathf.Max(0f, rx.distance - 0.02f);
                    blockedX = true;
                }
                else pos.x += dx;
            }

            grounded = false;
            float dy = vel.y * dt;
            float dir = dy <= 0f ? -1f : 1f;
            // Any vertical hit, floor or ceiling, zeroes vel.y; only a downward hit counts as
            // grounded.
            RaycastHit2D ry = overlapping ? default : Physics2D.CircleCast(pos, br * 0.9f, new Vector2(0f, dir), Mathf.Abs(dy) + 0.02f, mask);
            if (ry.collider != null)
            {
                pos.y += dir * Mathf.Max(0f, ry.distance - 0.02f);
                if (dir < 0f) grounded = true;
                vel.y = 0f;
            }
            else pos.y += dy;
        }

        private bool FellOffMap()
        {
            // Only falls below the bottom edge count, 4 units past it; when no screen bounds are
            // available this never reports a fall.
            return ZenUtil.ScreenBounds(out Vector2 lo, out _) && pos.y < lo.y - 4f;
        }

        // ----------------------------------------------------------------- phases ----

        private void RunUpdate()
        {
            // give up if the target's gone, Momo fell off the map, or time's up (other instances wait
            // a little longer for the owner's decision)
            if (!TargetOk || FellOffMap() || phaseTime > Momo.MaxRunTime + (Mine ? 0f : 2f))
            {
                // The owner's copy doesn't act locally; it changes phase when its own RPC comes
                // back, like every other client.
                if (Mine) Momo.SendGiveUp(id);
                else GiveUp();
                return;
            }

            Vector2 toTarget = (Vector2)target.transform.position - pos;
            // Within 0.3 units horizontally Momo stops instead of flipping direction every frame
            // around the target.
            float dirX = Mathf.Abs(toTarget.x) > 0.3f ? Mathf.Sign(toTarget.x) : 0f;
            if (dirX != 0f) facing = dirX;

            vel.x = dirX * Momo.RunSpeed;
            if (grounded)
            {
                // A full jump when a wall blocks the run or the target is more than 1.5 above;
                // otherwise each landing starts a small hop.
                if (blockedX || toTarget.y > 1.5f) vel.y = Momo.JumpSpeed;
                else vel.y = Momo.HopSpeed;
            }

            Move(Time.deltaTime);

            // running legs
            animTimer += Time.deltaTime;
            if (animTimer >= 0.09f) { animTimer = 0f; frameB = !frameB; sr.sprite = Frame(frameB ? "Spr_Momo2.png" : "Spr_Momo1.png"); }

            // vel.y over JumpSpeed maps to -0.6..1, e.g. a 12 upward speed is 0.5, giving width
            // 0.95 and height 1.06 before facing and size.
            float airStretch = Mathf.Clamp(vel.y / Momo.JumpSpeed, -0.6f, 1f);
            transform.position = SpritePos;
            transform.localScale = new Vector3(facing * (1f - airStretch * 0.1f), 1f + airStretch * 0.12f, 1f) * sz;
            transform.rotation = Quaternion.Euler(0f, 0f, -facing * 12f + Mathf.Sin(phaseTime * 22f) * 8f); // leaned into the run

            // sentGrab makes the grab go out once; the range grows with half the target's hit
            // radius, e.g. radius 1 gives 2.2.
            if (Mine && !sentGrab &&
                toTarget.magnitude <= Momo.GrabRange + ZenUtil.HitRadius(target) * 0.5f)
            {
                sentGrab = true;
                // The owner's position is sent so every copy snaps to the same grab spot.
                Momo.SendGrab(id, pos);
            }
        }

        public void Grab(Vector2 at)
        {
            // A Grab arriving after a local GiveUp or a second Grab is ignored; the phase only
            // moves forward.
            if (phase != Phase.Run) return;
            phase = Phase.Hold;
            phaseTime = 0f;
            pos = at;
            vel = Vector2.zero;
            sr.sprite = Frame("Spr_MomoHold.png");
            transform.rotation = Quaternion.identity; // holding it dead straight
            ZenFx.Burst(SpritePos + Vector2.up * 2.4f * sz * 0.5f, new Color(1f, 1f, 1f, 0.6f), life: 0.3f, startSize: 2.4f, endSize: 2.4f * 0.2f);
        }

        private void HoldUpdate()
        {
            // If the target dies or leaves mid-hold, Momo goes straight to cheering without a
            // throw.
            if (!TargetOk) { Release(); return; }

            vel.x = 0f;
            Move(Time.deltaTime); // Momo bounces against walls / sits on the ground while holding

            // strain goes from 0 to 1 over WindupTime and stays at 1, so all the hold effects stop
            // growing after one second.
            float strain = Mathf.Clamp01(phaseTime / Momo.WindupTime); // gets stronger the longer Momo holds
            // the whole body shakes — jitter and rock get rough over the hold
            float jitterAmp = 0.06f + strain * 0.12f;
            transform.position = SpritePos + new Vector2(UnityEngine.Random.Range(-jitterAmp, jitterAmp),
                                                                UnityEngine.Random.Range(-jitterAmp, jitterAmp));
            // jelly wobble: width and height squash against each other
            float wob = 1f + Mathf.Sin(phaseTime * 30f) * 0.06f;
            // Height uses 2 - wob so when width grows by 6% height shrinks by 6%, roughly keeping
            // the area.
            transform.localScale = new Vector3(wob * (1f + strain * 0.15f), (2f - wob) * (1f - strain * 0.08f), 1f) * sz;
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(phaseTime * 25f) * (4f + strain * 10f)); // roughly upright rock

            // the target spins in small circles right above Momo's head, faster and wider as the hold goes on
            float angle = phaseTime * (6f + strain * 18f); // angular speed (rad/s), starts 6, reaches 24 at 1s
            float radius = 0.4f + strain * 0.5f; // tight start, wider as the hold goes on
            // hold point = right above the head, clamped under the ceiling
            float headY = Momo.Height * sz * 0.55f + ZenUtil.HitRadius(target);
            // The ceiling check looks one extra hit radius up so the clamp leaves room for the
            // held target's body.
            RaycastHit2D up = Physics2D.Raycast(SpritePos, Vector2.up, headY + ZenUtil.HitRadius(target), ZenUtil.GroundMask);
            // Player colliders on the ground mask are skipped so another player overhead doesn't
            // press the hold point down.
            if (up.collider != null && up.collider.GetComponentInParent<Player>() == null)
                headY = Mathf.Max(0.2f, up.distance - ZenUtil.HitRadius(target) - 0.1f);
            Vector2 hover = SpritePos + Vector2.up * headY;
            // The vertical part is scaled by 0.35, so the circle is a flat ellipse: at full strain
            // 0.9 wide and about 0.32 tall.
            Vector2 target_offset = new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius * 0.35f);
            // Every client teleports the target each frame, so all of them show it circling the
            // same hover point.
            ZenUtil.Teleport(target, hover + target_offset);

            if (Mine && !sentThrow && phaseTime >= Momo.WindupTime)
            {
                // throws toward the nearest side wall, slightly upward
                sentThrow = true;
                // Direction comes from NearestSideWall with a fixed 0.2 upward part, normalized so
                // the speed doesn't depend on its size.
                Vector2 throwDir = new Vector2(ZenUtil.NearestSideWall((Vector2)target.transform.position), 0.2f).normalized;
                Momo.SendThrow(id, throwDir);
            }
            else if (!Mine && phaseTime >= Momo.WindupTime + 1.5f)
            {
                Release(); // the owner's throw never arrived
            }
        }

        public void Throw(Vector2 dir)
        {
            // Only valid from Hold: a throw arriving after a local timeout release is dropped, so
            // the target isn't flung on that client.
            if (phase != Phase.Hold) return;
            throwDir = dir.normalized;
            throwFrames = 4;
            if (TargetOk)
            {
                // Launch runs on every client, but MomoFlight only moves the victim on the
                // victim's own instance.
                MomoFlight.Launch(target, throwDir);
                ZenFx.Puff(target.transform.position, Color.white, count: 10, speed: 10f, life: 0.25f, size: 0.4f);
            }
            ZenAudio.Play(Momo.SoundFile, volume: 0.5f, pitch: UnityEngine.Random.Range(1.05f, 1.2f));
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
            if (grounded) vel.y = Momo.HopSpeed; // a little victory hop on the spot
            Move(Time.deltaTime);

            transform.position = SpritePos;
            transform.localScale = new Vector3(phaseTime % 0.3f < 0.15f ? 1f : -1f, 1f, 1f) * sz; // quick happy flip
            transform.rotation = Quaternion.identity;
            if (phaseTime > 1f) Poof();
        }

        private void LeaveUpdate()
        {
            vel.x = 0f;
            Move(Time.deltaTime);
            transform.position = SpritePos;
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(phaseTime * 6f) * 10f); // waddling off, annoyed
            if (phaseTime > 0.6f) Poof();
        }

        private void Poof()
        {
            ZenFx.Puff(SpritePos, new Color(0.6f, 0.4f, 0.22f), count: 12, speed: 7f, life: 0.3f, size: 0.5f);
            ZenFx.Puff(SpritePos, Momo.Banana, count: 4, speed: 5f, life: 0.2f, size: 0.6f);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// A Momo-thrown target: flown in a straight line for a short time. Anything solid that isn't a
    /// player stops them with a small push off it; otherwise, once time's up or they leave the screen,
    /// they're launched at the full throw speed. The victim's own instance drives the flight.
    /// </summary>
    public class MomoFlight : MonoBehaviour
    {
        public const float FlySpeed = 110f;
        public const float MaxTime = 0.8f;

        private Player victim;
        private Vector2 dirUnit;
        private float age;

        /// <summary>flies the victim in a straight line, replacing any active flight</summary>
        public static void Launch(Player victim, Vector2 dir)
        {
            // Only one flight at a time: an earlier throw's flight is removed before the new one
            // starts.
            MomoFlight old = victim.GetComponentInChildren<MomoFlight>();
            if (old != null) Destroy(old.gameObject);
            GameObject go = new GameObject("Zen_MomoFlight");
            // Parented to the victim so the flight goes away with the victim's object.
            go.transform.SetParent(victim.transform, false);
            MomoFlight f = go.AddComponent<MomoFlight>();
            f.victim = victim;
            f.dirUnit = dir.normalized;
        }

        private void Update()
        {
            // A victim who dies mid-flight stops being carried.
            if (victim == null || !ZenUtil.IsActive(victim)) { Destroy(gameObject); return; }
            age += Time.deltaTime;
            if (!ZenUtil.IsMine(victim))
            {
                // Other clients don't move the victim; they drop their copy after MaxTime.
                if (age > MaxTime) Destroy(gameObject); // the victim's own instance drives
                return;
            }

            Vector2 before = victim.transform.position;
            // The cast radius is the hit radius times MaxTime (0.8), so a radius of 1 casts a
            // 0.8-wide circle.
            float reach = ZenUtil.HitRadius(victim) * MaxTime;
            float dist = FlySpeed * Time.deltaTime;

            RaycastHit2D wall = default;
            foreach (RaycastHit2D h in Physics2D.CircleCastAll(before, reach, dirUnit, dist, ZenUtil.GroundMask))
            {
                // Other players in the cast are passed over; only non-player geometry ends the
                // flight.
                if (h.collider != null && h.collider.GetComponentInParent<Player>() == null)
                {
                    wall = h;
                    break;
                }
            }
            if (wall.collider != null)
            {
                Vector2 at = before + dirUnit * Mathf.Max(0f, wall.distance - 0.05f);
                victim.transform.position = new Vector3(at.x, at.y, victim.transform.position.z);
                // The push off the surface follows the hit normal at 8, so the victim bounces away
                // from the wall instead of sticking.
                ZenUtil.SetVelocity(victim, wall.normal * 8f);
                ZenFx.Puff(at, Color.white, count: 8, speed: 6f, life: 0.2f, size: 0.4f);
                Destroy(gameObject);
                return;
            }

            Vector2 end = before + dirUnit * dist;
            victim.transform.position = new Vector3(end.x, end.y, victim.transform.position.z);
            // During flight the position is set directly; the velocity is set to 30 so the game's
            // own motion keeps going the same way.
            ZenUtil.SetVelocity(victim, dirUnit * 30f);
            if (age >= MaxTime || OutsideScreen(end))
            {
                // flung into nothing: launch them at the full throw speed for the rest of the trip
                ZenUtil.SetVelocity(victim, dirUnit * Momo.ThrowSpeed);
                Destroy(gameObject);
            }
        }

        private static bool OutsideScreen(Vector2 p)
        {
            return ZenUtil.ScreenBounds(out Vector2 lo, out Vector2 hi) &&
                   (p.x < lo.x || p.x > hi.x || p.y < lo.y || p.y > hi.y);
        }
    }
}
