/*
 * Gives a player companion pets that fly or walk beside them and attack on a timer. Summon finds
 * its Player parent, builds a separate sprite object, and each frame eases that sprite toward
 * either overridePos or the spot Home computes, then calls OnUpdate on every client. Only on the
 * owner's client, a countdown calls OwnerTick, which applies damage and sends an RPC. Each RPC
 * handler finds the pet again through Of<T> by owner id and plays the line, puff or launch
 * effects. PetVisual removes the sprite once its summon or owner is gone, and PetLine draws a
 * two-point line that fades out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A pocket monster that flies with the owner in every control mode. Dumb on purpose: each
    /// frame it asks OnUpdate for an overridePos (attacking) and otherwise shadows the owner at a
    /// small hover offset. Nothing tracked, coroutined, or per-frame logged.
    /// </summary>
    public abstract class Summon : StackingEffect
    {
        /// <summary>
        /// Offsets from the owner for hovering pets (Orbits true, Circles false), picked by slot
        /// modulo 10 and scaled by grow * 1.3; for example slot 11 uses index 1, giving (1.625,
        /// 1.885) at scale 1.
        /// </summary>
        private static readonly Vector2[] HoverSlots =
        {
            new Vector2(-1.25f, 1.45f), new Vector2( 1.25f, 1.45f), new Vector2( 0.0f, 2.15f),
            new Vector2(-2.05f, 0.85f), new Vector2( 2.05f, 0.85f), new Vector2(-0.95f, 2.6f),
            new Vector2( 0.95f, 2.6f), new Vector2(-2.6f, 1.9f), new Vector2( 2.6f, 1.9f),
            new Vector2( 0.0f, 3.2f)
        };

        protected Player owner;
        protected SpriteRenderer sr;
        protected Transform pet;
        protected float timer;
        /// <summary>
        /// When set, Update eases the pet toward this point at rate 14 instead of toward Home;
        /// subclasses set or clear it in OnUpdate.
        /// </summary>
        protected Vector2? overridePos;
        /// <summary>
        /// Sign of the owner's last clear horizontal move; it flips the sprite when the pet is
        /// nearly still and picks the side walkers stand on.
        /// </summary>
        private float facing = 1f;
        /// <summary>
        /// Eased position without the walking bob, so the bob is added fresh each frame and never
        /// builds up across frames.
        /// </summary>
        private Vector2 basePos;
        private float walkBob;
        /// <summary>
        /// Last floor point a walker's raycast hit, kept for the ledge fallback in Home.
        /// </summary>
        private Vector2? lastGround;
        private Vector2 lastOwnerPos;

        protected abstract string SpriteFile { get; }
        protected virtual float Width => 0.9f;
        protected virtual float SizeMult => 1.5f;
        /// <summary>
        /// Default is 0.9 * 1.5 = 1.35; it is passed to the sprite loader and sets ground clearance
        /// and the foot offset.
        /// </summary>
        protected float Size => Width * SizeMult;
        protected virtual bool Orbits => true;
        protected virtual float OrbitRadius => 1.5f;
        protected virtual float OrbitSpeed => 1.6f;
        /// <summary>
        /// Zero keeps the OwnerTick countdown off.
        /// </summary>
        protected virtual float Interval => 0f;
        protected virtual Color Tint => Color.white;
        /// <summary>
        /// Falls back to the owner's position if the sprite object is gone.
        /// </summary>
        protected Vector2 PetPos => pet != null ? (Vector2)pet.position : (Vector2)owner.transform.position;
        /// <summary>
        /// Attack damages are fractions of this value.
        /// </summary>
        protected float Gun => ZenUtil.BulletDamage(owner);

        protected virtual void Start()
        {
            // A summon with no Player above it destroys itself, so every later member can assume
            // owner is set.
            owner = GetComponentInParent<Player>();
            if (owner == null) { Debug.LogWarning($"[{ZenSprites.Tag}] {GetType().Name}: no player found"); Destroy(gameObject); return; }

            MakePet();
            Debug.Log($"[{ZenSprites.Tag}] {GetType().Name} summoned for player {owner.playerID}");
            lastOwnerPos = owner.transform.position;
            // Starting at Interval makes the first attack wait one full interval.
            timer = Interval;
            // Unsubscribed again in OnDestroy.
            if (owner.data.block != null) owner.data.block.BlockAction += BlockHook;
        }

        private void MakePet()
        {
            // The sprite is its own object, not a child of this component, so it must be destroyed
            // by hand.
            sr = ZenSprites.MakeSprite("Zen_Pet_" + GetType().Name, ZenSprites.Load(SpriteFile, Size), owner.transform.position, Tint, 14);
            pet = sr.transform;
            pet.localScale = Vector3.one;
            // Gives the visual the references it needs to remove itself once the summon or owner
            // is gone.
            var v = pet.gameObject.AddComponent<PetVisual>();
            v.summon = this; v.owner = owner; v.sr = sr;
            // Placing the sprite at Home and syncing basePos keeps the first Update from easing in
            // from the owner's centre.
            pet.position = Home();
            basePos = pet.position;
        }

        // Hide the sprite while the card is disabled.
        protected virtual void OnDisable() { if (sr != null) sr.enabled = false; }
        protected virtual void OnDestroy()
        {
            // The sprite is not removed with this component, so it is destroyed here.
            if (pet != null) Destroy(pet.gameObject);
            if (owner != null && owner.data != null && owner.data.block != null)
                owner.data.block.BlockAction -= BlockHook;
        }
        private void BlockHook(BlockTrigger.BlockTriggerType t)
        {
            // Block reactions run only on the owner's client and only while the owner is active,
            // which matches OwnerTick.
            if (owner != null && owner.IsMine() && ZenUtil.IsActive(owner)) OnBlockOwner();
        }

        protected virtual void Update()
        {
            if (owner == null) return;
            // Rebuilds the sprite if its object was destroyed, before any code below uses pet or
            // sr.
            if (pet == null || sr == null) MakePet();
            bool on = ZenUtil.IsActive(owner);
            sr.enabled = on;
            // While inactive, the pet snaps to Home, drops any attack target, and restarts its
            // cooldown from full.
            if (!on)
            {
                timer = Interval;
                overridePos = null;
                pet.position = Home();
                basePos = pet.position;
                OnInactive();
                return;
            }

            float dt = Time.deltaTime;
            Vector2 ownerPos = owner.transform.position;
            // Owner moves under 0.02 units per frame count as standing still and keep the old
            // facing.
            float dx = ownerPos.x - lastOwnerPos.x;
            lastOwnerPos = ownerPos;
            if (Mathf.Abs(dx) > 0.02f) facing = Mathf.Sign(dx);

            Vector2 lastPos = basePos;
            Vector2 target = overridePos ?? Home();
            // Jumps of over 14 units, such as a respawn, snap the pet into place instead of easing
            // it across the map.
            if (Vector2.Distance(lastPos, target) > 14f) lastPos = target;
            // Attack dashes are fastest, hovering pets glide quicker than walking ones, and
            // walking pets bob while they move (walkBob).
            float rate = overridePos != null ? 14f : Orbits ? 12f : 7f;
            // Easing that does not depend on frame rate. At rate 12 and dt = 1/60 it closes 1 -
            // e^-0.2 ≈ 18% of the remaining gap per frame.
            Vector2 post = Vector2.Lerp(lastPos, target, 1f - Mathf.Exp(-rate * dt));
            basePos = post;
            float bob = 0f;
            if (!Orbits && overridePos == null)
            {
                // Horizontal speed in units per second. walkBob ramps toward 1 above 2 units/s at
                // 6 per second, so it needs about 1/6 s to reach full bob.
                float stride = Mathf.Abs(post.x - lastPos.x) / Mathf.Max(0.0001f, dt);
                walkBob = Mathf.MoveTowards(walkBob, stride > 2f ? 1f : 0f, dt * 6f);
                // Bob height is at most 0.12 and is always upward, since it uses the absolute
                // value of the sine.
                bob = Mathf.Abs(Mathf.Sin(Time.time * 12f)) * 0.12f * walkBob;
            }
            pet.position = new Vector2(post.x, post.y + bob);
            // Faces the way the pet is moving, or the owner's facing when it is barely moving.
            if (Mathf.Abs(post.x - lastPos.x) > 0.005f) sr.flipX = post.x < lastPos.x;
            else sr.flipX = facing < 0f;

            // Runs on every client after positioning, so visual overrides apply from the next
            // frame.
            OnUpdate();

            // Attacks are decided only on the owner's client; others see them only through the
            // RPCs.
            if (Interval > 0f && owner.IsMine())
            {
                timer -= dt;
                // A hit restarts the full Interval; finding nothing retries after 0.25 s. A
                // PetRobot with no target checks about four times a second.
                if (timer <= 0f) timer = OwnerTick() ? Interval : 0.25f;
            }
        }

        /// <summary>
        /// Together with Orbits, this chooses a circular orbit over a fixed hover slot.
        /// </summary>
        protected virtual bool Circles => false;

        /// <summary>Slot among my pets of the same orbit or hover style, counted in child order.</summary>
        private int Slot()
        {
            // Counts earlier summons on the same player that share this pet's Orbits and Circles
            // style, so each style gets its own slots.
            int slot = 0;
            foreach (var s in owner.GetComponentsInChildren<Summon>())
            {
                if (s == this) return slot;
                if (s.Orbits == Orbits && s.Circles == Circles) slot++;
            }
            // Only reached if this summon is not found among the owner's children.
            return slot;
        }

        /// <summary>Where this pet lives when idle: hovering loosely near the owner, or walking
        /// among the legs on whatever surface they stand on (dropped by the same raycast).</summary>
        protected Vector2 Home()
        {
            Vector2 anchor = owner.transform.position;
            // Spacing grows with the owner's x scale, but never below 0.6.
            float grow = Mathf.Max(0.6f, owner.transform.localScale.x);

            int slot = Slot();
            if (Orbits && Circles)
            {
                // Slots are spread 2.1 radians apart around an ellipse squashed to 0.8 height; at
                // OrbitRadius 2.2 and grow 1 it is 2.2 wide and 1.76 tall.
                float angle = Time.time * OrbitSpeed + slot * 2.1f;
                return anchor + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle) * 0.8f) * OrbitRadius * grow;
            }
            if (Orbits)
            {
                // Adds a slight 0.05 float that differs per slot.
                Vector2 slotOffset = HoverSlots[slot % HoverSlots.Length] * grow * 1.3f;
                Vector2 home = anchor + slotOffset + Vector2.up * (Mathf.Sin(Time.time * 1.3f + slot * 1.7f) * 0.05f);
                // If the spot overlaps ground, it is pulled 45% toward a point 0.9 * grow above
                // the owner, up to four times.
                for (int i = 0; i < 4 && Physics2D.OverlapCircle(home, Size * 0.35f, ZenUtil.GroundMask) != null; i++)
                    home = Vector2.Lerp(home, anchor + Vector2.up * 0.9f * grow, 0.45f);
                return home;
            }

            // Walkers stand behind the owner. At grow 1 and SizeMult 1.5, slot 0 is 2.1 units back
            // and slot 1 is 3.975 units back.
            float spread = 1.6f + 0.5f * grow + slot * 1.25f * SizeMult;
            Vector2 probe = anchor + new Vector2(-facing * spread, 0f);
            // Casts down 14 units from half a unit above the probe; only surfaces with normal.y
            // above 0.5 count as floor.
            RaycastHit2D down = Physics2D.Raycast(probe + Vector2.up * 0.5f, Vector2.down, 14f, ZenUtil.GroundMask);
            if (down.collider != null && down.normal.y > 0.5f)
            {
                lastGround = down.point;
                // Raised by 0.42 * Size so the sprite stands on the surface and does not sink into
                // it.
                return down.point + Vector2.up * Size * 0.42f;
            }
            // Offramp: the pet's column is open air while its owner is standing somewhere. Walk the
            // pet out to the ledge and hold it there while the owner visibly falls - an outdated
            // spot (the old floor, a rooftop) holding a pet in place is the bug.
            if (lastGround.HasValue && Mathf.Abs(lastGround.Value.y - anchor.y) < 6f)
                return new Vector2(probe.x, lastGround.Value.y + Size * 0.42f);
            // Used when no floor is found and no remembered ground lies within 6 vertical units of
            // the owner.
            return probe + Vector2.down * 0.3f;
        }

        /// <summary>
        /// Internal wrapper so code outside the Summon subclasses can use Clear.
        /// </summary>
        internal static bool ClearLine(Vector2 a, Vector2 b) => Clear(a, b);
        /// <summary>
        /// True when no collider on the ground mask lies between the two points.
        /// </summary>
        protected static bool Clear(Vector2 a, Vector2 b) =>
            Physics2D.Linecast(a, b, ZenUtil.GroundMask).collider == null;

        /// <summary>Nearest enemy within range with a clear line from the monster to them.</summary>
        protected Player Target(float range) => ZenUtil.Targets(owner, PetPos, range).FirstOrDefault(e => Clear(PetPos, e.transform.position));

        /// <summary>
        /// Called every active frame on every client, after the pet has been positioned.
        /// </summary>
        protected virtual void OnUpdate() { }
        protected virtual void OnInactive() { }
        /// <summary>Self-throttled attack: owner's side only, true = cooldown started, false = nothing found.</summary>
        protected virtual bool OwnerTick() => false;
        /// <summary>
        /// Called only on the owner's client, from BlockHook.
        /// </summary>
        protected virtual void OnBlockOwner() { }

        /// <summary>
        /// Returns the first T under that player, or null if either is missing; each RPC handler
        /// stops on null.
        /// </summary>
        internal static T Of<T>(int ownerId) where T : Summon
        {
            Player p = ZenUtil.GetPlayer(ownerId);
            return p != null ? p.GetComponentInChildren<T>() : null;
        }
    }

    /// <summary>Persistent pet sprite: removes itself once its summon or owner is gone and stays hidden while the owner is inactive.</summary>
    public class PetVisual : MonoBehaviour, IZenPersistent
    {
        internal Summon summon;
        internal Player owner;
        internal SpriteRenderer sr;

        private void LateUpdate()
        {
            // A summon or owner that has been destroyed takes its sprite with it.
            if (summon == null || owner == null) { Destroy(gameObject); return; }
            // Only hides the sprite; Summon.Update turns it back on while the owner is active.
            if (!owner.gameObject.activeInHierarchy || !summon.isActiveAndEnabled || !ZenUtil.IsActive(owner))
                if (sr != null && sr.enabled) sr.enabled = false;
        }
    }

    /// <summary>
    /// Floating energy lead between two points (world space): a LineRenderer that fades out.
    /// </summary>
    public class PetLine : MonoBehaviour
    {
        private LineRenderer lr;
        private float life, left;
        private Color color;
        private Transform a, b;
        private Vector3 pa, pb;

        /// <summary>
        /// Creates a line under ZenSprites.Root that narrows to 60% width at its end. When given,
        /// follow transforms replace the endpoints every frame.
        /// </summary>
        public static PetLine Flash(Vector3 from, Vector3 to, Color color, float width, float time,
            Transform followA = null, Transform followB = null)
        {
            var go = new GameObject("Zen_PetLine");
            go.transform.SetParent(ZenSprites.Root, false);
            var ln = go.AddComponent<PetLine>();
            ln.lr = go.AddComponent<LineRenderer>();
            ln.lr.useWorldSpace = true;
            ln.lr.material = ZenSprites.LineMaterial;
            ln.lr.startWidth = width;
            ln.lr.endWidth = width * 0.6f;
            ln.lr.numCapVertices = 3;
            ln.lr.positionCount = 2;
            ln.lr.sortingLayerName = "MostFront";
            ln.lr.sortingOrder = 7;
            ln.color = color;
            // life keeps the full duration for the fade ratio; left counts down.
            ln.life = ln.left = time;
            ln.pa = from; ln.pb = to; ln.a = followA; ln.b = followB;
            ln.Apply();
            return ln;
        }

        private void Update()
        {
            left -= Time.deltaTime;
            // The line removes itself when its time runs out.
            if (left <= 0f) { Destroy(gameObject); return; }
            Apply();
        }

        private void Apply()
        {
            // Destroyed follow targets leave the endpoint at its last known position.
            if (a != null) pa = a.position;
            if (b != null) pb = b.position;
            lr.SetPosition(0, pa);
            lr.SetPosition(1, pb);
            // Alpha stays full for the first third of the lifetime, then fades linearly to zero.
            // With life 0.3 and left 0.1 the factor is 0.5. The 0.01 floor avoids dividing by
            // zero.
            var c = new Color(color.r, color.g, color.b, color.a * Mathf.Clamp01(left / Mathf.Max(0.01f, life) * 1.5f));
            lr.startColor = c;
            lr.endColor = c;
        }
    }

    public class PetDragon : Summon
    {
        public const float Range = 9f;
        public const float Every = 2.5f;
        public const float DamageFrac = 0.3f;            // gun fraction per breath
        public const float BurnFrac = 0.15f;             // burn total as a gun fraction
        public const float BurnTime = 3f;

        internal static readonly Color Fire = new Color(1f, 0.5f, 0.12f, 1f);

        protected override string SpriteFile => "Spr_Pet_Dragon.png";
        protected override float Width => 1.05f;
        protected override float Interval => Every;

        /// <summary>
        /// Damage is skipped if the target is blocking, but the RPC is still sent so every client
        /// shows the breath.
        /// </summary>
        protected override bool OwnerTick()
        {
            Player t = Target(Range);
            if (t == null) return false;
            Vector2 dir = (Vector2)t.transform.position - PetPos;
            if (!t.data.block.IsBlocking()) ZenUtil.Damage(owner, t, Gun * DamageFrac, dir);
            // The burn amount is worked out on the owner's client and sent, so every receiver uses
            // the same value.
            NetworkingManager.RPC(typeof(PetDragon), nameof(RPCA_Breathe), owner.playerID, t.playerID, Gun * BurnFrac);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Breathe(int ownerId, int targetId, float burn)
        {
            PetDragon s = Of<PetDragon>(ownerId);
            Player t = ZenUtil.GetPlayer(targetId);
            if (s == null || t == null) return;
            Vector2 from = s.PetPos, to = t.transform.position;
            // Six puffs at 1/6 to 6/6 of the way to the target, alternating two colors and growing
            // toward the target.
            for (int i = 1; i <= 6; i++)
                ZenFx.Puff(Vector2.Lerp(from, to, i / 6f), i % 2 == 0 ? Fire : new Color(1f, 0.85f, 0.25f, 1f),
                    3, 2f, 0.12f + i * 0.03f, 0.35f);
            // The line follows both the pet sprite and the target for 0.3 s.
            PetLine.Flash(from, to, Fire, 0.28f, DamageFrac, s.pet, t.transform);
            // Blocking is checked again on each receiving client before the burn is applied.
            if (!t.data.block.IsBlocking()) ZenUtil.Poison(s.owner, t, burn, BurnTime, Fire);
        }
    }

    public class PetFairy : Summon
    {
        public const float Regen = 15f;

        protected override string SpriteFile => "Spr_Pet_Fairy.png";
        protected override float Width => 0.75f;
        protected override float OrbitSpeed => 2.4f;

        /// <summary>
        /// Countdown to the next sparkle. With Interval left at 0, this pet never runs OwnerTick.
        /// </summary>
        private float sparkle;
        protected override void OnUpdate()
        {
            sparkle -= Time.deltaTime;
            if (sparkle > 0f) return;
            sparkle = 0.25f;
            // One puff every 0.25 s, in one of two colors chosen at random.
            ZenFx.Puff(PetPos, Random.value < 0.5f ? new Color(0.6f, 1f, 0.8f, 0.9f) : new Color(1f, 0.7f, 0.95f, 0.9f),
                1, 0.8f, 0.07f, 0.6f);
        }
    }

    public class PetRobot : Summon
    {
        public const float Range = 18f;
        public const float Every = 1.2f;
        public const float DamageFrac = 0.4f;

        private static readonly Color Laser = new Color(1f, 0.25f, 0.30f, 1f);

        protected override string SpriteFile => "Spr_Pet_Robot.png";
        protected override bool Orbits => false;       // it walks with you on the floor
        protected override float Interval => Every;

        /// <summary>
        /// The RPC carries the blocked flag, so clients draw a deflected shot when no damage was
        /// dealt.
        /// </summary>
        protected override bool OwnerTick()
        {
            Player t = Target(Range);
            if (t == null) return false;
            bool blocked = t.data.block.IsBlocking();
            if (!blocked) ZenUtil.Damage(owner, t, Gun * DamageFrac, (Vector2)t.transform.position - PetPos);
            NetworkingManager.RPC(typeof(PetRobot), nameof(RPCA_Shoot), owner.playerID, t.playerID, blocked);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Shoot(int ownerId, int targetId, bool blocked)
        {
            PetRobot s = Of<PetRobot>(ownerId);
            Player t = ZenUtil.GetPlayer(targetId);
            if (s == null || t == null) return;
            Vector2 from = s.PetPos + Vector2.up * 0.15f;
            // A blocked beam stops at 90% of the distance and is drawn white.
            Vector2 to = blocked ? Vector2.Lerp(from, t.transform.position, 0.9f) : (Vector2)t.transform.position;
            PetLine.Flash(from, to, blocked ? Color.white : Laser, 0.10f, 0.15f);
            ZenFx.Burst(to, blocked ? Color.white : Laser, 0.15f, 0.8f, 0.15f);
        }
    }

    public class PetPuppy : Summon
    {
        public const float Range = 8f;
        public const float StunTime = 1.5f;
        public const float DamageFrac = 0.6f;
        public const float LungeTime = 0.35f;
        public const float BackTime = 0.4f;
        public const float Every = 3f;          // fallback bite on its own watch

        /// <summary>
        /// Enemy the pet is lunging at, set by the RPC on each client.
        /// </summary>
        private Player victim;
        /// <summary>
        /// Seconds since the bite, or -1 when idle.
        /// </summary>
        private float lunge = -1f; // <0 home, 0-0.35 on the enemy, 0.35-0.75 back

        protected override string SpriteFile => "Spr_Pet_Puppy.png";
        protected override bool Orbits => false;   // guard dog at your side on every surface
        protected override float Interval => Every;

        /// <summary>
        /// Blocking also triggers a bite, on top of the timed tick; the result is ignored here, so
        /// the timer is not reset.
        /// </summary>
        protected override void OnBlockOwner() => Bite();

        protected override bool OwnerTick() => Bite();

        private bool Bite()
        {
            // No new bite starts while a lunge is playing.
            if (lunge >= 0f) return false;
            Player t = Target(Range);
            if (t == null) return false;
            // Unlike the dragon and robot, the bite ignores the target's block.
            ZenUtil.Damage(owner, t, Gun * DamageFrac, (Vector2)t.transform.position - PetPos);
            NetworkingManager.RPC(typeof(PetPuppy), nameof(RPCA_Bite), owner.playerID, t.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Bite(int ownerId, int targetId)
        {
            PetPuppy s = Of<PetPuppy>(ownerId);
            Player t = ZenUtil.GetPlayer(targetId);
            if (s == null || t == null) return;
            // Starts the lunge animation and applies the stun on each client that receives the
            // RPC.
            s.victim = t; s.lunge = 0f;
            if (t.data.stunHandler != null) t.data.stunHandler.AddStun(StunTime);
        }

        /// <summary>
        /// For the first 0.35 s the pet chases the victim's live position, with a burst on the
        /// frame that ends this phase. For the next 0.4 s it heads home, and after that the lunge
        /// state resets.
        /// </summary>
        protected override void OnUpdate()
        {
            if (lunge < 0f) return;
            lunge += Time.deltaTime;
            if (lunge < LungeTime && victim != null)
            {
                overridePos = victim.transform.position;
                if (lunge + Time.deltaTime >= LungeTime) ZenFx.Burst(victim.transform.position, Color.white, 0.2f, 1.2f, 0.2f);
            }
            else if (lunge < LungeTime + BackTime)
            {
                // Clearing the override lets Update ease the pet back to Home at the walking rate.
                overridePos = null; // back at the owner's side
            }
            else { lunge = -1f; victim = null; }
        }

        /// <summary>
        /// Going inactive cancels any lunge in progress.
        /// </summary>
        protected override void OnInactive() { lunge = -1f; victim = null; }
    }

    public class PetFrog : Summon
    {
        public const float Range = 11f;
        public const float Every = 4f;
        public const float DamageFrac = 0.15f;
        public const float Yank = 32f;
        public const float YankTime = 0.25f;

        private static readonly Color Tongue = new Color(1f, 0.45f, 0.55f, 1f);

        protected override string SpriteFile => "Spr_Pet_Frog.png";
        protected override bool Orbits => false;       // hops beside you on every surface
        protected override float Interval => Every;

        protected override bool OwnerTick()
        {
            Player t = Target(Range);
            if (t == null) return false;
            // The direction points from the target toward the pet, matching the pull.
            ZenUtil.Damage(owner, t, Gun * DamageFrac, PetPos - (Vector2)t.transform.position);
            NetworkingManager.RPC(typeof(PetFrog), nameof(RPCA_Tongue), owner.playerID, t.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Tongue(int ownerId, int targetId)
        {
            PetFrog s = Of<PetFrog>(ownerId);
            Player t = ZenUtil.GetPlayer(targetId);
            if (s == null || t == null) return;
            PetLine.Flash(s.PetPos, t.transform.position, Tongue, 0.16f, 0.35f, s.pet, t.transform);
            // Launches the target toward the owner, with extra lift equal to 0.3 of that distance.
            Vector2 dir = (Vector2)s.owner.transform.position - (Vector2)t.transform.position;
            ZenLaunch.Launch(t, dir + Vector2.up * 0.3f * dir.magnitude, Yank, YankTime, true, true);
        }
    }

    public class PetBat : Summon
    {
        public const float Range = 9f;
        public const float Every = 2f;
        public const float DrainFrac = 0.15f;   // 15% of the enemy's maximum health per sip

        private static readonly Color Blood = new Color(0.85f, 0.1f, 0.2f, 1f);

        protected override string SpriteFile => "Spr_Pet_Bat.png";
        protected override float Width => 0.95f;
        protected override float OrbitSpeed => 3.4f;
        protected override float OrbitRadius => 1.85f;
        protected override bool Circles => true;
        protected override float Interval => Every;

        protected override bool OwnerTick()
        {
            Player t = Target(Range);
            // A blocking target returns false, so the tick retries after 0.25 s instead of waiting
            // a full interval.
            if (t == null || t.data.block.IsBlocking()) return false;
            // Scales with the target's maximum health, not the owner's gun; 100 max health drains
            // 15.
            float drain = t.data.maxHealth * DrainFrac;
            ZenUtil.Damage(owner, t, drain, (Vector2)t.transform.position - PetPos);
            NetworkingManager.RPC(typeof(PetBat), nameof(RPCA_Sip), owner.playerID, t.playerID, drain);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Sip(int ownerId, int targetId, float drain)
        {
            PetBat s = Of<PetBat>(ownerId);
            Player t = ZenUtil.GetPlayer(targetId);
            if (s == null || t == null) return;
            // The line runs from the victim to the owner and follows both.
            PetLine.Flash(t.transform.position, s.owner.transform.position, Blood, 0.08f, 0.3f, t.transform, s.owner.transform);
            ZenFx.Puff(t.transform.position, Blood, 5, 2.5f, 0.1f, 0.4f);
            // The heal runs on each client that handles the RPC.
            s.owner.data.healthHandler.Heal(drain);
        }
    }

    public class PetRock : Summon
    {
        public const float DamageFrac = 0.3f;
        public const float HitEvery = 0.8f;
        public const float Bonk = 30f;

        /// <summary>
        /// Last hit time per enemy playerID, used for the per-enemy cooldown.
        /// </summary>
        private readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();

        protected override string SpriteFile => "Spr_Pet_Rock.png";
        protected override float Width => 1.2f;
        protected override float SizeMult => 1f;
        protected override float OrbitRadius => 2.2f;
        protected override float OrbitSpeed => 4.4f;
        protected override bool Circles => true;

        /// <summary>
        /// Spins on every client; contact hits are checked only on the owner's client.
        /// </summary>
        protected override void OnUpdate()
        {
            pet.Rotate(0f, 0f, -200f * Time.deltaTime);
            if (!owner.IsMine()) return;
            // Gathers enemies near the rock that have a clear line from the owner, not from the
            // rock.
            foreach (Player e in ZenUtil.Enemies(owner, PetPos, Width * 0.5f + 1.2f).Where(x => Clear(owner.transform.position, x.transform.position)).ToList())
            {
                // A hit needs the rock's half width plus the enemy's hit radius to reach the
                // enemy.
                if (Vector2.Distance(PetPos, e.transform.position) > Width * 0.5f + ZenUtil.HitRadius(e)) continue;
                // Each enemy can be hit at most once per 0.8 s.
                if (lastHit.TryGetValue(e.playerID, out float t) && Time.time - t < HitEvery) continue;
                lastHit[e.playerID] = Time.time;
                Vector2 dir = (Vector2)e.transform.position - PetPos;
                ZenUtil.Damage(owner, e, Gun * DamageFrac, dir);
                // The hit direction is sent as two floats so receivers can rebuild the knockback
                // vector.
                NetworkingManager.RPC(typeof(PetRock), nameof(RPCA_Bonk), owner.playerID, e.playerID, dir.x, dir.y);
            }
        }

        [UnboundRPC]
        private static void RPCA_Bonk(int ownerId, int targetId, float dx, float dy)
        {
            Player t = ZenUtil.GetPlayer(targetId);
            if (t == null) return;
            ZenFx.Burst(t.transform.position, new Color(0.8f, 0.78f, 0.72f, 0.9f), 0.3f, 1.6f, 0.2f);
            // Knockback uses the normalized hit direction plus 0.3 upward, so its strength does
            // not depend on distance.
            ZenLaunch.Launch(t, new Vector2(dx, dy).normalized + Vector2.up * 0.3f, Bonk, 0.2f, true, true);
        }
    }
}
