/*
 * Spawns a short-lived chicken sprite that runs out from its owner for at most 1.2 seconds,
 * steering toward the first target ZenUtil.Targets returns, and ends in a feather poof. Make
 * builds it and hooks it to ZenCleanup.OnReset, and Update then drives a three-state machine each
 * frame. Run moves and animates it and, on the owner's client only, reports the first enemy in
 * reach to the owner's Chimken card, once. Peck plays a pecking animation over a victim, and Leave
 * arcs it up and away while it fades. Run ends on timeout, on entering a second wall, or through
 * Peck or Bonk, and both of those are ignored once Run is over.
 */
using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // The card's runner: a chicken that dashes out, steers toward the nearest
    // target, crosses one wall (the second one ends it) and pecks the first
    // enemy it reaches before hopping away.
    public class ChimkenRunner : MonoBehaviour
    {
        internal int id;
        Player owner;
        SpriteRenderer sr;
        Sprite run1, run2, peck;
        /// <summary>
        /// Logical position of the chicken. The sprite child is drawn here plus bob or peck
        /// offsets, while the root object stays at the origin.
        /// </summary>
        Vector2 pos;
        /// <summary>
        /// Direction of travel in degrees, counterclockwise from +x.
        /// </summary>
        float heading;
        /// <summary>
        /// age counts from spawn and drives the lifetime and the speed ramp. stateAge restarts at
        /// each state change and times Peck and Leave.
        /// </summary>
        float age, stateAge;
        float frameT;
        /// <summary>
        /// Counts wall entries. wasInWall makes a wall count once on the frame it is entered, not
        /// on every frame spent inside it.
        /// </summary>
        int walls;
        bool wasInWall, frameB;
        /// <summary>
        /// Set once the owner's client reports a hit, so one runner reports at most one enemy.
        /// </summary>
        bool hitSent;

        enum State { Run, Peck, Leave }
        State state = State.Run;
        Player victim;
        Vector2 leaveVel;

        internal Vector2 Pos { get { return pos; } }

        internal static ChimkenRunner Make(Player owner, int id, Vector2 dir)
        {
            // A near-zero direction falls back to facing right, so Normalize and Atan2 get a
            // usable vector.
            if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
            dir.Normalize();
            var go = new GameObject("Zen_Chimken");
            go.transform.SetParent(ZenSprites.Root, false);
            var c = go.AddComponent<ChimkenRunner>();
            c.owner = owner;
            c.id = id;
            // Starts 1.8 units out from the owner along dir.
            c.pos = (Vector2)owner.transform.position + dir * 1.8f;
            c.heading = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            c.run1 = ZenSprites.Load("Spr_Chimken1.png", 3.4f);
            c.run2 = ZenSprites.Load("Spr_Chimken2.png", 3.4f);
            c.peck = ZenSprites.Load("Spr_ChimkenPeck.png", 3.4f);
            c.sr = ZenSprites.MakeSprite("Zen_ChimkenBody", c.run1, c.pos, Color.white, 17);
            // Reparented keeping its world position, because the tick methods place this child
            // directly in world space.
            c.sr.transform.SetParent(go.transform, true);
            // Subscribed so that a reset removes the runner. OnDestroy unsubscribes it, so the
            // static event does not keep a destroyed runner.
            ZenCleanup.OnReset += c.Kill;
            ZenFx.Burst(c.pos, new Color(1f, 1f, 1f, 0.6f), 0.5f, 4f, 0.3f);
            c.Feathers(c.pos, 14, 6f);
            ZenAudio.Play("Sfx_Bawk.wav", 0.09f, Random.Range(0.95f, 1.08f));
            return c;
        }

        void Kill()
        {
            // Skips an object Unity has already destroyed, for which the overloaded == null
            // reports true.
            if (this != null) Destroy(gameObject);
        }
        void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
        }

        void Feathers(Vector2 at, int n, float speed)
        {
            // Two puffs are made: n feather-coloured ones, then half as many light grey ones at
            // 70% speed. With n = 14 that is 14 and 7.
            ZenFx.Puff(at, Chimken.Feather, n, speed, 0.12f, 0.7f);
            ZenFx.Puff(at, new Color(0.88f, 0.88f, 0.9f, 1f), n / 2, speed * 0.7f, 0.09f, 0.6f);
        }

        // wall = ground, but not any player's collider (shootTransform
        // sits inside everyone's group)
        static bool InWall(Vector2 p)
        {
            // Checks a 0.3-radius circle on the ground mask. Triggers and any collider under a
            // Player are skipped, so only non-trigger ground colliders outside players count.
            foreach (var c in Physics2D.OverlapCircleAll(p, 0.3f, ZenUtil.GroundMask))
            {
                if (c == null || c.isTrigger) continue;
                if (c.GetComponentInParent<Player>() != null) continue;
                return true;
            }
            return false;
        }

        internal void Peck(Player v)
        {
            // Only a running chicken can start pecking, so repeated or late calls do nothing.
            if (state != State.Run) return;
            victim = v;
            state = State.Peck;
            stateAge = 0f;
            // These effects are centred on the victim, not on the chicken.
            Vector2 at = v.transform.position;
            ZenFx.Burst(at, new Color(1f, 0.95f, 0.8f, 0.7f), 0.4f, 4.5f, 0.3f);
            Feathers(at, 22, 9f);
            for (int i = 0; i < 6; i++)
            {
                // Six flash lines are spaced 60 degrees apart with ±0.3 rad of jitter, and each is
                // 1.5 to 2.6 units long.
                float a = i * Mathf.PI / 3f + Random.Range(-0.3f, 0.3f);
                PetLine.Flash(at, at + new Vector2(Mathf.Cos(a), Mathf.Sin(a))
                    * Random.Range(1.5f, 2.6f), new Color(1f, 0.95f, 0.75f, 0.9f), 0.09f, 0.18f);
            }
            ZenAudio.Play("Sfx_Pop.wav", 0.08f, 0.8f);
            ZenAudio.Play("Sfx_Bawk.wav", 0.08f, 1.15f);
        }

        internal void Bonk()
        {
            if (state != State.Run) return;
            state = State.Leave;
            stateAge = 0f;
            // Hops backward, away from the way it faces, and LeaveTick then adds gravity.
            leaveVel = new Vector2(facingRight ? -9f : 9f, 14f);
            Feathers(pos, 10, 5f);
            ZenAudio.Play("Sfx_Clank.wav", 0.06f, 1.4f);
        }

        void Poof()
        {
            Feathers(pos, 26, 8f);
            ZenFx.Burst(pos, new Color(1f, 1f, 1f, 0.5f), 0.6f, 3.5f, 0.25f);
            Destroy(gameObject);
        }

        void Update()
        {
            // A runner whose owner is gone destroys itself before ticking.
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            age += dt;
            stateAge += dt;
            switch (state)
            {
                case State.Run: RunTick(dt); break;
                case State.Peck: PeckTick(); break;
                case State.Leave: LeaveTick(dt); break;
            }
            // Stops here when the runner or its sprite reads as destroyed.
            if (this == null || sr == null) return;

            // The root is pinned to the world origin, and all visible placement is done on the
            // sprite child in world coordinates.
            transform.position = Vector3.zero;
        }

        /// <summary>
        /// Updated only in Run, from the heading. Peck and Leave reuse the last value as their
        /// side.
        /// </summary>
        bool facingRight = true;

        void RunTick(float dt)
        {
            // short lifetime
            if (age > 1.2f)
            {
                Poof();
                return;
            }
            // Steering waits 0.12 s after spawn, then turns at most 240 degrees per second toward
            // the first target within 22 units. At 60 fps that is up to 4 degrees a frame.
            var aim = ZenUtil.Targets(owner, pos, 22f, false).FirstOrDefault();
            if (aim != null && age > 0.12f)
            {
                Vector2 to = (Vector2)aim.transform.position - pos;
                heading = Mathf.MoveTowardsAngle(heading,
                    Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg, 240f * dt);
            }

            float rad = heading * Mathf.Deg2Rad;
            Vector2 heading2 = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            // Speed ramps from 11.9 (0.35 × 34) at spawn to the full 34 at age 0.1625. At age 0.1
            // it is 0.75 × 34 = 25.5.
            float speed = 34f * Mathf.Min(1f, 0.35f + age * 4f);
            pos += heading2 * speed * dt;

            bool inWall = InWall(pos);
            // A wall counts only on the frame it is entered. The first wall is crossed, and
            // entering a second one poofs the runner.
            if (inWall && !wasInWall)
            {
                walls++;
                Feathers(pos, 10, 6f);
                ZenAudio.Play("Sfx_Clank.wav", 0.05f, 0.9f);
                if (walls > 1)
                {
                    Poof();
                    return;
                }
            }
            wasInWall = inWall;

            frameT += dt;
            // The two run frames alternate roughly every 0.06 s.
            if (frameT > 0.06f)
            {
                frameT = 0f;
                frameB = !frameB;
                sr.sprite = frameB ? run2 : run1;
            }
            // Near-vertical headings, with |x| ≤ 0.15, keep the previous facing, so the sprite
            // does not flip back and forth.
            if (Mathf.Abs(heading2.x) > 0.15f) facingRight = heading2.x > 0f;

            // gallop bob, lean opposite the turn, little dust
            float bob = Mathf.Abs(Mathf.Sin(age * 26f));
            // Lean is the heading's angle from the faced horizontal, clamped to ±35 and tilted
            // back 8. A 20° heading facing right gives 20 − 8 = 12. A 160° heading facing left
            // also gives 12, which the sign flip below turns into −12.
            float lean = Mathf.Clamp(facingRight
                ? Mathf.DeltaAngle(0f, heading)
                : -Mathf.DeltaAngle(180f, heading), -35f, 35f) - 8f;

            sr.transform.position = new Vector3(pos.x, pos.y + bob * 0.25f, 0f);
            // A negative x scale mirrors the sprite when it faces left. The bob stretches x and
            // squashes y by up to 6%.
            sr.transform.localScale = new Vector3((facingRight ? 1f : -1f) * (1f + bob * 0.06f),
                1f - bob * 0.06f, 1f);
            sr.transform.rotation = Quaternion.Euler(0f, 0f, facingRight ? lean : -lean);

            // Dust starts about 1.43 units (3.4 × 0.42) below the centre and is placed half a unit
            // behind.
            Vector2 feet = pos + Vector2.down * 3.4f * 0.42f;
            if (Random.value < 0.7f)
                ZenFx.Puff(feet - heading2 * 0.5f, new Color(0.75f, 0.7f, 0.62f, 0.7f), 1,
                    2f, Random.Range(0.12f, 0.22f), 0.35f);
            if (Random.value < 0.25f)
                ZenFx.Puff(pos + Random.insideUnitCircle * 0.8f, Chimken.Feather, 1, 2.5f, 0.1f, 0.6f);

            // speedline trail behind it
            if (Random.value < 0.5f)
            {
                // Speed lines start 1.6 units behind the chicken, shifted sideways by up to 1.2,
                // and stretch further back.
                Vector2 side = new Vector2(-heading2.y, heading2.x) * Random.Range(-1.2f, 1.2f);
                Vector2 origin = pos - heading2 * 1.6f + side;
                PetLine.Flash(origin, origin - heading2 * Random.Range(1.2f, 2.4f),
                    new Color(1f, 1f, 1f, 0.55f), 0.05f, 0.1f);
            }

            // the owner's client decides the hit
            if (hitSent || !ZenUtil.IsMine(owner)) return;
            // Hits are reported through the owner's Chimken card, so with no card nothing is
            // reported.
            var card = owner.GetComponentInChildren<Chimken>();
            if (card == null) return;
            foreach (var e in ZenUtil.Enemies(owner, pos, 6f, false))
            {
                // An enemy is in reach within its HitRadius plus 1.292 units.
                if (Vector2.Distance(pos, e.transform.position) > ZenUtil.HitRadius(e) + 1.292f) continue;
                bool blocking = e.data.block != null && e.data.block.IsBlocking();
                // Set before OwnerHit, and only the first enemy in reach is reported.
                hitSent = true;
                card.OwnerHit(this, e, blocking);
                return;
            }
        }

        void PeckTick()
        {
            sr.sprite = peck;
            float t = stateAge;
            // For the first 0.32 s this is |sin(t·π/0.16)|, which gives two pecks peaking at 0.08
            // s and 0.24 s, and 0 after that. It pushes the sprite up to 0.5 units toward the
            // facing and tilts it from 10 to 35 degrees.
            float strike = t < 0.32f ? Mathf.Abs(Mathf.Sin(t * Mathf.PI / 0.16f)) : 0f;
            Vector2 target = victim != null ? (Vector2)victim.transform.position : pos;
            float side = facingRight ? 1f : -1f;
            sr.transform.position = new Vector3(pos.x + side * strike * 0.5f, pos.y, 0f);
            sr.transform.rotation = Quaternion.Euler(0f, 0f, -side * (10f + strike * 25f));
            // Near the top of a peck, feathers come off the victim half the time.
            if (strike > 0.95f && Random.value < 0.5f)
                Feathers(target, 4, 5f);

            // After 0.38 s it hops forward with (side × 6, 16) into Leave, whereas Bonk hops it
            // backward.
            if (stateAge > 0.38f)
            {
                state = State.Leave;
                stateAge = 0f;
                leaveVel = new Vector2(side * 6f, 16f);
            }
        }

        void LeaveTick(float dt)
        {
            // A downward pull of 10 per second squared bends the hop into an arc.
            leaveVel += Vector2.down * 10f * dt;
            pos += leaveVel * dt;
            frameT += dt;
            if (frameT > 0.05f)
            {
                frameT = 0f;
                frameB = !frameB;
                sr.sprite = frameB ? run2 : run1;
            }
            sr.transform.position = new Vector3(pos.x, pos.y, 0f);
            sr.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(stateAge * 30f) * 12f);
            // Alpha falls linearly from 1 to 0 over 0.6 s, at which point the runner poofs. For
            // example, stateAge 0.3 gives 0.5.
            float fade = Mathf.Clamp01(1f - stateAge / 0.6f);
            sr.color = new Color(1f, 1f, 1f, fade);
            if (Random.value < 0.4f)
                ZenFx.Puff(pos, Chimken.Feather, 1, 2f, 0.1f, 0.5f);
            if (stateAge > 0.6f) Poof();
        }
    }
}
