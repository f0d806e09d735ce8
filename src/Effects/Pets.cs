using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // ================================================= PET GHOST =================================================
    // Floats around its owner; every 4s it hits the closest enemy in range for 10% of the owner's gun
    // and slows them for 2s. The slow uses SlugSlow.
    public class PetGhost : Summon
    {
        public const float Range = 12f;
        public const float Every = 4f;
        public const float SlowTime = 2f;
        public const float DamageFrac = 0.1f;        // of the owner's gun
        internal static readonly Color Ecto = new Color(0.75f, 0.9f, 1f, 0.9f);

        protected override string SpriteFile => "Spr_Pet_Ghost.png";
        protected override float SizeMult => 1f;
        protected override float OrbitSpeed => 4.4f;
        protected override bool Circles => true;
        protected override float Interval => Every;
        protected override Color Tint => new Color(1f, 1f, 1f, 0.85f);

        protected override bool OwnerTick()
        {
            var target = Target(Range);
            if (target == null) return false;   // nobody close — the ghost waits for the next interval
            // The hit direction points from the pet to the target. The slow and the visuals go out
            // by RPC so every client shows them.
            ZenUtil.Damage(owner, target, Gun * DamageFrac, (Vector2)target.transform.position - PetPos);
            NetworkingManager.RPC(typeof(PetGhost), nameof(RPCA_Haunt), owner.playerID, target.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Haunt(int ownerId, int targetId)
        {
            var ghost = Of<PetGhost>(ownerId);
            var v = ZenUtil.GetPlayer(targetId);
            // A client that has no ghost for this owner skips the slow as well as the effects.
            if (ghost == null || v == null) return;
            // The 2s here is the "2s" shown on the card.
            SlugSlow.Give(v, SlowTime, Ecto);
            ZenFx.Burst(v.transform.position, Ecto, 0.4f, 2.4f, 0.4f);
            ZenFx.Puff(v.transform.position, Ecto, 8, 2f, 0.16f, 0.7f);
        }
    }

    // ================================================= PET CAT =================================================
    // Sits with its owner; hisses at enemies close by — 20% damage and a shove away — then recovers for 4s.
    // Also hisses whenever the owner blocks.
    public class PetCat : Summon
    {
        public const float Radius = 6f;
        public const float DamageFrac = 0.2f;   // of the owner's gun
        public const float Shove = 45f;        // launch speed, up and away from the owner
        public const float ShoveTime = 0.25f;
        public const float Every = 4f;

        protected override string SpriteFile => "Spr_Pet_Cat.png";
        protected override bool Orbits => false;
        protected override float Interval => Every;

        protected override void OnBlockOwner()
        {
            Hiss();
        }

        protected override bool OwnerTick()
        {
            return Hiss();
        }

        // one hiss: every enemy in range and in line of sight takes the damage, then everyone sees the shove
        private bool Hiss()
        {
            var hit = false;
            // ToList gathers the targets before any damage is dealt, so the damage calls can't
            // change the set being walked.
            foreach (var e in ZenUtil.Enemies(owner, owner.transform.position, Radius, false).Where(x => Clear(owner.transform.position, x.transform.position)).ToList())
            {
                ZenUtil.Damage(owner, e, Gun * DamageFrac, (Vector2)(e.transform.position - owner.transform.position));
                hit = true;
            }
            // The RPC only goes out when someone was hit, and false is returned when nobody was in
            // range.
            if (hit) NetworkingManager.RPC(typeof(PetCat), nameof(RPCA_Hiss), owner.playerID);
            return hit;
        }

        [UnboundRPC]
        private static void RPCA_Hiss(int ownerId)
        {
            var cat = Of<PetCat>(ownerId);
            if (cat == null) return;
            var c = (Vector2)cat.owner.transform.position;
            ZenFx.Burst(cat.PetPos, new Color(1f, 0.85f, 0.5f, 0.8f), 0.3f, 4.8f, 0.3f);
            // same in-line-of-sight filter as the owner's hiss above, against the owner's position
            foreach (var e in ZenUtil.Enemies(cat.owner, c, Radius, false).Where(x => Clear(c, x.transform.position)).ToList())
            {
                var dir = (Vector2)e.transform.position - c;
                // An enemy within 0.1 units of the owner is pushed straight up instead of
                // normalising a near-zero vector.
                if (dir.sqrMagnitude < 0.01f) dir = Vector2.up;
                // Adds 0.35 of upward to the unit direction: an enemy due right is launched along
                // (1, 0.35).
                ZenLaunch.Launch(e, dir.normalized + Vector2.up * 0.35f, Shove, ShoveTime, true);
            }
        }
    }

    // ================================================= PET CHICKEN =================================================
    // Every 3s lays an egg at its feet; after 1.2s it fizzes and goes off, hurting enemies around it.
    // The egg is laid on every screen; only the owner's device deals the damage.
    public class PetEgg : MonoBehaviour
    {
        internal Player owner;
        internal SpriteRenderer sr;
        private float age;

        /// <summary>
        /// Reset destroys leftover eggs; unsubscribing in OnDestroy keeps a destroyed egg from
        /// being called.
        /// </summary>
        private void Start() { ZenCleanup.OnReset += Kill; }
        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }
        /// <summary>
        /// Unity's null check skips eggs that are already destroyed.
        /// </summary>
        private void Kill() { if (this != null) Object.Destroy(gameObject); }

        private void Update()
        {
            age += Time.deltaTime;
            // fizz: a tremble in the last 0.6s, flashing to a warning red, then it goes off
            float z = age > 0.6f ? Mathf.Sin(age * 40f) * 12f : 0f;
            transform.rotation = Quaternion.Euler(0, 0, z);
            // PingPong(age * 6, 1) goes from white to red and back every third of a second.
            if (sr != null && age > 0.72f) sr.color = Color.Lerp(Color.white, new Color(1f, 0.4f, 0.3f, 1f), Mathf.PingPong(age * 6f, 1f));
            // 1.2 here and 3.5 below are literals that match PetChicken.Fuse and Radius; change
            // them together.
            if (age < 1.2f) return;

            Vector2 c = transform.position;
            ZenFx.Burst(c, new Color(1f, 0.85f, 0.4f, 1f), 0.4f, 5.6f, 0.3f);
            ZenFx.Puff(c, new Color(1f, 1f, 0.9f, 1f), 10, 6f, 0.16f, 0.5f);
            if (owner != null && ZenUtil.IsMine(owner))   // one device picks who it hurts, everyone sees the boom
            {
                var vs = ZenUtil.Enemies(owner, c, 3.5f, false).Where(x => Summon.ClearLine(c, x.transform.position)).ToList();
                // Deals the owner's full bullet damage (factor 1), matching PetChicken.DamageFrac.
                foreach (var v in vs) ZenUtil.Damage(owner, v, ZenUtil.BulletDamage(owner) * 1f, (Vector2)v.transform.position - c);
            }
            Object.Destroy(gameObject);
        }
    }

    public class PetChicken : Summon
    {
        public const float Every = 3f;
        public const float Fuse = 1.2f;
        public const float Radius = 3.5f;
        public const float DamageFrac = 1f;   // of the owner's gun

        protected override string SpriteFile => "Spr_Pet_Chicken.png";
        protected override bool Orbits => false;
        protected override float Interval => Every;

        protected override bool OwnerTick()
        {
            // nobody worth aiming at: no egg this time
            if (Target(25f) == null) return false;
            // Every client spawns the egg at the same sent point, 0.15 below the pet.
            var p = PetPos;
            NetworkingManager.RPC(typeof(PetChicken), nameof(RPCA_Lay), owner.playerID, p.x, p.y);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Lay(int ownerId, float x, float y)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            var sr = ZenSprites.MakeSprite("Zen_PetEgg", ZenSprites.Load("Spr_Pet_Egg.png", 0.45f),
                new Vector3(x, y - 0.15f, 0f), Color.white, 5);
            var egg = sr.gameObject.AddComponent<PetEgg>();
            egg.owner = owner;
            egg.sr = sr;
        }
    }

    // ================================================= PET UFO =================================================
    // Every 5s it flies over the closest enemy, beams down, and lifts them for 2s (the FloatLock curse).
    public class PetUfo : Summon
    {
        public const float Range = 10f;
        public const float Every = 5f;
        public const float LiftTime = 2f;
        public const float FlyTime = 0.35f;
        internal static readonly Color Beam = new Color(0.45f, 1f, 0.55f, 0.8f);

        protected override string SpriteFile => "Spr_Pet_Ufo.png";
        protected override float Interval => Every;

        protected override bool OwnerTick()
        {
            if (t >= 0f) return false;   // mid-abduction already
            var target = Target(Range);
            if (target == null) return false;   // nobody close — the saucer waits
            NetworkingManager.RPC(typeof(PetUfo), nameof(RPCA_Abduct), owner.playerID, target.playerID);
            return true;
        }

        [UnboundRPC]
        private static void RPCA_Abduct(int ownerId, int targetId)
        {
            var ufo = Of<PetUfo>(ownerId);
            var v = ZenUtil.GetPlayer(targetId);
            if (ufo == null || v == null) return;
            // Releasing first clears any earlier victim's lock and beam before switching target.
            ufo.Release();
            ufo.victim = v;
            // Every client starts the same timeline, which OnUpdate then runs locally.
            ufo.t = 0f;
        }

        private Player victim;
        private float t = -1f;          // -1 = idle, else seconds into the abduction
        private FloatLock hold;
        private PetLine beam;           // cosmetic, every screen

        protected override void OnUpdate()
        {
            if (t < 0f) return;
            // A missing or inactive victim ends the abduction and removes the lock.
            if (victim == null || !ZenUtil.IsActive(victim)) { Release(); return; }
            t += Time.deltaTime;
            overridePos = (Vector2)victim.transform.position + Vector2.up * 2.6f;   // hover over their head
            // Timeline: 0 to 0.35s flying in; at 0.35s the FloatLock is added once; at 2.35s
            // released.
            if (t >= FlyTime && hold == null && t < LiftTime + FlyTime)
            {
                hold = victim.gameObject.AddComponent<FloatLock>();
                beam = PetLine.Flash(PetPos, victim.transform.position, Beam, 0.9f, 2f, pet, victim.transform);
            }
            if (t >= LiftTime + FlyTime) Release();
        }

        private void Release()
        {
            // Destroying the component removes only the lock, not the victim.
            if (hold != null) Destroy(hold);
            hold = null;
            victim = null;
            t = -1f;
            overridePos = null;
            if (beam != null) Destroy(beam.gameObject);
            beam = null;
        }

        /// <summary>
        /// Disabling or destroying the pet always releases, so no FloatLock is left on a victim.
        /// </summary>
        protected override void OnInactive() { Release(); }
        protected override void OnDestroy() { Release(); base.OnDestroy(); }
    }
}
