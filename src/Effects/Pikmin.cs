using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Pikmin: a band of sprouts that walk along with the owner. Blocking throws the
    /// lowest-numbered idle sprout at an enemy in range; it latches on and chips a few HP
    /// every tick until it drops off and walks back.
    ///
    /// The sprouts move their own bodies on Time.deltaTime, with their own gravity and
    /// collision casts.
    /// </summary>
    public class Pikmin : BlockAbility
    {
        public const int Count = 5;
        public const float LatchTime = 4f;
        public const float TickDamage = 3f;
        public const float Tick = 0.5f;
        public const float FlightTime = 0.55f;
        internal readonly List<Sprout> sprouts = new List<Sprout>();

        protected override float BaseCooldown { get { return 0f; } }
        protected override bool ShowPip { get { return false; } } // nothing to count down to

        protected override void Update()
        {
            base.Update();
            if (player == null) return;

            // drop sprouts that have been destroyed
            sprouts.RemoveAll(s => s == null);

            if (ZenUtil.IsActive(player))
                while (sprouts.Count < Count * Mathf.Max(1, Stacks))
                    Spawn(sprouts.Count);
        }

        private void Spawn(int index)
        {
            var go = ZenSprites.MakeSprite("Zen_Sprout", ZenSprites.Load("Spr_Sprout.png", FlightTime),
                player.transform.position + Vector3.down * 0.4f, Color.white, 12);
            var s = go.gameObject.AddComponent<Sprout>();
            s.Init(player, this, index);
            sprouts.Add(s);
        }

        protected override bool OnBlockOwner()
        {
            // the lowest-numbered sprout that is idle — never one already flying or latched
            var sprout = sprouts.Where(s => s != null && s.Idle).OrderBy(s => s.index).FirstOrDefault();
            // Returning false when no sprout is idle, or no enemy is in range, lets the base class
            // treat the block as having done nothing.
            if (sprout == null) return false;

            // first enemy in range, for the sprout to head for
            Player target = null;
            // Only the first enemy the query yields is used; which one that is depends entirely on
            // the order ZenUtil.Enemies returns them in.
            foreach (var e in ZenUtil.Enemies(player, player.transform.position, 60f, false))
            {
                target = e; break;
            }
            if (target == null) return false;

            // The choice is made on the owner's side and sent to every client, so all of them
            // throw the same sprout at the same victim.
            NetworkingManager.RPC(typeof(Pikmin), nameof(RPCA_Throw), player.playerID, sprout.index, target.playerID);
            return true;
        }

        protected override void ResetSpawns()
        {
            foreach (var s in sprouts)
                if (s != null) UnityEngine.Object.Destroy(s.gameObject);
            sprouts.Clear();
        }

        [UnboundRPC]
        private static void RPCA_Throw(int ownerId, int index, int targetId)
        {
            var p = ZenUtil.GetEffect<Pikmin>(ZenUtil.GetPlayer(ownerId));
            var target = ZenUtil.GetPlayer(targetId);
            if (p == null || target == null) return;
            // Sprouts are matched by index, not list position, because nulls can be dropped from
            // the list between the throw and this call.
            var s = p.sprouts.FirstOrDefault(x => x != null && x.index == index);
            if (s != null) s.Throw(target);
        }

        internal static readonly Color Leaf = new Color(0.30f, 0.55f, 0.25f, 1f);
    }

    /// <summary>
    /// One sprout. Walks along behind its owner, flies at a target when thrown, latches on
    /// and damages it for a while, then drops off and walks back.
    ///
    /// It casts a circle against the ground itself rather than carrying a collider, and is
    /// driven by its own state machine from Update on Time.deltaTime.
    /// </summary>
    public class Sprout : MonoBehaviour
    {
        public const float Gravity = 30f;
        public const float Radius = 0.2f;
        public const float WalkSpeed = 9f;
        public const float HopSpeed = 11f;

        /// <summary>Volume of the throw sound.</summary>
        public const float SfxVolume = 0.12f;

        internal int index;
        private Player owner;
        private Pikmin ability;

        private enum State { Follow, Fly, Latched, Fall }
        private State state = State.Follow;
        private Player target;
        private Vector2 vel, latchOffset;
        private float t, tick, hop, stuck;
        private float facing = 1f;
        private float hurry = 1f; // catch-up speed multiplier, reset once home
        private bool grounded;
        private SpriteRenderer sr;

        internal bool Idle { get { return state == State.Follow; } }

        public void Init(Player o, Pikmin p, int i)
        {
            owner = o; ability = p; index = i;
            sr = GetComponent<SpriteRenderer>();
            hop = i * 0.37f; // out of step with each other, or they all bob as one
            ZenFx.Puff(transform.position, new Color(0.45f, 0.35f, 0.25f, 0.7f), 4, 2f, 0.07f, 0.30f);
        }

        internal void Throw(Player victim)
        {
            target = victim;
            state = State.Fly;
            t = 0f;
            ZenAudio.Play("Sfx_Sprout.wav", SfxVolume, UnityEngine.Random.Range(1.1f, 1.35f));
        }

        // --- the body ---------------------------------------------------------

        private static bool Solid(Collider2D c)
        {
            // anything that isn't part of a player counts as a surface
            return c != null && c.GetComponentInParent<Player>() == null;
        }

        /// <summary>
        /// Moves by step, sliding along whatever is in the way; returns whether anything was
        /// hit, and settles vel against it.
        /// </summary>
        private bool Move(ref Vector2 pos, Vector2 step)
        {
            grounded = false;
            bool hit = false;
            // At most two passes: one to reach the surface, one to slide the leftover step along
            // it. Anything still left is dropped for this frame.
            for (int pass = 0; pass < 2 && step.sqrMagnitude > 0.00000001f; pass++)
            {
                // the first solid collider along the cast, skipping players
                RaycastHit2D hit2d = default(RaycastHit2D);
                foreach (var h in Physics2D.CircleCastAll(pos, Radius, step.normalized, step.magnitude, ZenUtil.GroundMask))
                {
                    if (Solid(h.collider)) { hit2d = h; break; }
                }
                if (hit2d.collider == null)
                {
                    pos += step;
                    break;
                }
                hit = true;

                // right up against the surface: the skin keeps the next cast from starting inside it
                pos = hit2d.centroid + hit2d.normal * 0.01f;

                // Normals steeper than about 60 degrees count as floor, ceiling or wall; slopes in
                // between leave the velocity alone.
                if (hit2d.normal.y > 0.5f)
                {
                    grounded = true;
                    if (vel.y < 0f) vel.y = 0f;
                }
                if (hit2d.normal.y < -0.5f && vel.y > 0f) vel.y = 0f;
                if (Mathf.Abs(hit2d.normal.x) > 0.5f) vel.x = 0f;

                // Example: a 1.0 step that hits at 0.3 keeps 0.7 of it, and the part of that going
                // into the surface is then removed.
                float frac = hit2d.distance / Mathf.Max(0.0001f, step.magnitude);
                step *= 1f - frac;
                step -= Vector2.Dot(step, hit2d.normal) * hit2d.normal; // slide it along the surface
            }

            // standing just above a floor counts as grounded too
            if (!grounded)
            {
                foreach (var h in Physics2D.CircleCastAll(pos, Radius * 0.9f, Vector2.down, 0.05f, ZenUtil.GroundMask))
                {
                    if (Solid(h.collider) && h.normal.y > 0.5f) { grounded = true; break; }
                }
            }
            return hit;
        }

        private void Update()
        {
            // the owner or his ability going away takes them all with him —
            // otherwise they sit frozen on the map for the whole match
            if (owner == null || ability == null)
            {
                Destroy(gameObject);
                return;
            }

            // Frame time is capped at 0.05 s, so after a long hitch a sprout moves at most one
            // capped step and can't tunnel through thin ground in one cast.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            t += dt;
            hop += dt;

            switch (state)
            {
                case State.Follow: Follow(dt); break;
                case State.Fly: Fly(dt); break;
                case State.Latched: Latched(dt); break;
                case State.Fall: Fall(dt); break;
            }

            if (sr != null) sr.flipX = facing < 0f;
        }

        // --- states -----------------------------------------------------------

        /// <summary>
        /// Where it wants to be: behind the owner while he moves (alternating sides while he
        /// stands still), staggered by index and scaled with him.
        /// </summary>
        private Vector2 Slot()
        {
            Vector2 home = owner.transform.position;
            Vector2 vel = ZenUtil.GetVelocity(owner);
            // Moving owners push the sprouts behind them; a standing owner splits them by index,
            // even indices to the left and odd to the right.
            float back = Mathf.Abs(vel.x) > 0.5f ? -Mathf.Sign(vel.x) : (index % 2 == 0 ? -1f : 1f);
            float ts = Mathf.Max(0.7f, Mathf.Abs(owner.transform.localScale.x));
            // Distance grows by one step per pair, so index 0 and 1 sit 1.13 out, 2 and 3 sit
            // 1.51, 4 sit 1.89, all times the owner's scale (at least 0.7).
            return home + new Vector2(back * (0.75f + 0.38f * (index / 2 + 1)) * ts, -0.3f * ts);
        }

        /// <summary>
        /// Puts a sprout that has fallen hopelessly behind straight back at its owner.
        /// </summary>
        private void Whistle(Vector2 slot)
        {
            Vector2 home = owner.transform.position;
            ZenFx.Puff(transform.position, new Color(0.45f, 0.35f, 0.25f, 0.6f), 4, 2f, 0.07f, 0.25f);
            transform.position = home;
            vel = Vector2.zero;
            stuck = 0f;
            hurry = 1f;
            ZenFx.Puff(home, new Color(0.45f, 0.35f, 0.25f, 0.6f), 4, 2f, 0.07f, 0.25f);
        }

        private void Follow(float dt)
        {
            Vector2 pos = transform.position;
            Vector2 slot = Slot();
            Vector2 to = slot - pos;
            float dx = Mathf.Abs(to.x);

            // Beyond 20 units it gives up walking at once.
            if (to.magnitude > 20f) { Whistle(slot); return; }

            // Being far off counts up at 1 per second and recovers at 2 per second, so only a
            // sustained 2.5 s of being stuck teleports it home.
            stuck = (dx > 3f || to.y > 5f) ? stuck + dt : Mathf.Max(0f, stuck - dt * 2f);
            if (stuck > 2.5f) { Whistle(slot); return; }

            // Speed is proportional to distance (6 per unit) up to the walk cap, which the hurry
            // multiplier raises after a throw.
            float want = Mathf.Clamp(to.x * 6f, -WalkSpeed * hurry, WalkSpeed * hurry);
            vel.x = Mathf.MoveTowards(vel.x, want, 60f * dt);
            if (Mathf.Abs(to.x) > 0.05f) facing = Mathf.Sign(to.x);

            vel.y -= Gravity * dt;

            // hop over a wall in the way, or up to a slot that sits higher
            if (grounded)
            {
                bool wall = false;
                if (Mathf.Abs(vel.x) > 0.5f)
                {
                    foreach (var h in Physics2D.RaycastAll(pos, new Vector2(Mathf.Sign(vel.x), 0f), 0.55f, ZenUtil.GroundMask))
                    {
                        if (Solid(h.collider)) { wall = true; break; }
                    }
                }

                // It only hops for a higher slot when fairly close sideways, so a far ledge
                // doesn't make it bounce along the whole way.
                if (wall || (to.y > 1.2f && dx < 3f)) vel.y = HopSpeed;
            }

            Move(ref pos, vel * dt);
            transform.position = pos;

            // a waddle while walking, legs tucked while airborne
            float speed = Mathf.Abs(vel.x);
            float legs = grounded ? Mathf.Sin(hop * (speed > 1f ? 14f : 4f)) * (speed > 1f ? 10f : 3f)
                                  : vel.x * -2f; // tuck the legs while it's tumbling
            transform.rotation = Quaternion.Euler(0f, 0f, legs);

            // Hurry is set to 1.8 on landing from a throw and stays on until the sprout is within
            // 0.6 of its slot.
            if (dx < 0.6f) hurry = 1f; // home again, back to a steady jog
        }

        private void Fly(float dt)
        {
            // the target has gone — drop rather than fly at nothing
            if (target == null || !ZenUtil.IsActive(target)) { state = State.Fall; return; }

            Vector2 pos = transform.position;
            Vector2 goal = target.transform.position;

            // close on it within the flight time, arriving with a little upward momentum
            float launch = Mathf.Max(0.12f, 0.55f - t);
            // Each frame this re-aims at the target's current spot, so it homes in. Example: 3
            // units away with 0.3 s left gives 10 per second, plus an upward 4.5.
            vel = (goal - pos) / launch + new Vector2(0f, 15f * launch);
            vel.y -= Gravity * dt;

            // Any solid contact mid-flight ends the throw; it never latches through a wall.
            if (Move(ref pos, vel * dt))
            {
                transform.position = pos;
                state = State.Fall;
                return;
            }
            transform.position = pos;
            transform.Rotate(0f, 0f, -900f * dt);

            if (Vector2.Distance(pos, goal) <= ZenUtil.HitRadius(target) * 0.9f)
            {
                var b = target.data.block;
                if (b != null && b.IsBlocking())
                {
                    // a raised shield bounces the sprout off
                    ZenFx.Puff(pos, new Color(0.60f, 0.75f, 0.50f, 0.8f), 5, 3f, 0.08f, 0.3f);
                    vel = new Vector2(-Mathf.Sign(goal.x - pos.x) * 4f, 6f);
                    state = State.Fall;
                    return;
                }

                state = State.Latched;
                // t is reused as the latch clock, compared against LatchTime; tick at zero means
                // the first hit lands on the next frame.
                t = 0f; tick = 0f;

                // Latch onto the body it hit, not its centre, so they don't all stack on one point.
                float orbit = ZenUtil.HitRadius(target) * 0.55f;
                float ang = UnityEngine.Random.Range(0f, 360f);
                latchOffset = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad)) * orbit;

                ZenAudio.Play("Sfx_Sprout.wav", 0.102f, 0.9f);
                return;
            }

            // Fall back after the flight time plus 0.4 s of grace.
            if (t > 0.55f + 0.4f) state = State.Fall; // it missed, or its target got away
        }

        private void Fall(float dt)
        {
            Vector2 pos = transform.position;
            vel.x = Mathf.MoveTowards(vel.x, 0f, 8f * dt);
            vel.y -= Gravity * dt;
            Move(ref pos, vel * dt);
            transform.position = pos;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, dt * 10f);

            // Landing hands it back to following. Stuck time is cleared so the walk home doesn't
            // immediately count against it.
            if (grounded) { state = State.Follow; hurry = 1.8f; stuck = 0f; return; }
            // fell out of the map: back to the owner
            if (pos.y < -25f) Whistle(Slot());
        }

        private void Latched(float dt)
        {
            // the victim going away, or the latch running out, drops the sprout off
            if (target == null || !ZenUtil.IsActive(target) || t >= Pikmin.LatchTime)
            {
                vel = new Vector2(UnityEngine.Random.Range(-3f, 3f), 5f);
                state = State.Fall;
                return;
            }

            Vector2 pos = (Vector2)target.transform.position + latchOffset;
            transform.position = pos;
            // wiggle about the angle it clings at
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(t * 30f) * 25f + Mathf.Atan2(latchOffset.y, latchOffset.x) * Mathf.Rad2Deg - 90f);

            // Only the owner's client deals damage, so each tick is applied once rather than once
            // per client.
            if (!ZenUtil.IsMine(owner)) return;

            tick -= dt;
            if (tick > 0f) return;

            // Tick is reset before the shield check, so a blocked tick is still used up; blocking
            // skips damage but doesn't delay the next one.
            tick = Pikmin.Tick;
            var b = target.data.block;
            if (b != null && b.IsBlocking()) return; // a shield stops a sprout

            // The push direction points inward, from the sprout toward the victim's centre.
            ZenUtil.Damage(owner, target, Pikmin.TickDamage, -latchOffset);
        }
    }
}
