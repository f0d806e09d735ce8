/*
 * Runs block-triggered homing projectiles for subclasses that supply a Kind, a color and hit
 * effects. On the owner's machine a block sends a cast RPC carrying the aim direction and a fresh
 * id. Every machine then spawns the same sprites, and Update flies, steers, ages and wall-checks
 * them locally each frame. Only the owner's machine tests for contact, and it reports a hit or a
 * fizzle by RPC so every machine ends the spell and plays the hit effects together. RPC handlers
 * find the component from the owner's player id plus Kind, and Find takes the first child whose
 * Kind matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>A glowing bolt, cast on block, that flies where the wielder aims and homes on an
    /// enemy. The cast, the hit and the fizzle travel by RPC; a bolt that strikes a blocking enemy
    /// fizzles.</summary>
    public abstract class HomingSpell : BlockAbility
    {
        /// <summary>
        /// Per-instance counter, advanced only in OnBlockOwner. It numbers casts, and Cast widens
        /// each number into per-spell ids.
        /// </summary>
        private int nextId;

        /// <summary>
        /// Per-projectile state. The glow is the root object, so throughout this class a destroyed
        /// glow marks a dead spell.
        /// </summary>
        protected class Spell
        {
            public int id;
            public SpriteRenderer glow;
            public SpriteRenderer core;
            /// <summary>
            /// Current flight direction in degrees, steered by Update.
            /// </summary>
            public float heading;
            /// <summary>
            /// Seconds since spawn, compared against HomeDelay and Life.
            /// </summary>
            public float age;
            public SpriteRenderer look;
            /// <summary>
            /// Player ids this spell has already judged, so one player is tested at most once per
            /// spell, even across frames.
            /// </summary>
            public readonly HashSet<int> hit = new HashSet<int>();
        }

        protected readonly List<Spell> spells = new List<Spell>();
        protected abstract int Kind { get; }
        protected abstract UnityEngine.Color Main { get; }
        protected Player Owner { get { return player; } }
        protected float Gun { get { return ZenUtil.BulletDamage(player); } }

        /// <summary>
        /// The default core color is 75% of the way from Main to white.
        /// </summary>
        protected virtual UnityEngine.Color Core { get { return UnityEngine.Color.Lerp(Main, UnityEngine.Color.white, 0.75f); } }
        /// <summary>
        /// Units per second; at 60 frames a second the bolt moves 0.5 units a frame.
        /// </summary>
        protected virtual float Speed { get { return 30f; } }
        /// <summary>
        /// Degrees per second; at 60 frames a second a turn is capped at about 4.3 degrees a frame.
        /// </summary>
        protected virtual float TurnRate { get { return 260f; } }
        protected virtual float Size { get { return 0.55f; } }
        protected virtual float Life { get { return 5f; } }
        protected virtual float CastVolume { get { return 0.08f; } }
        protected virtual int Count { get { return 1; } }
        /// <summary>Angle step between spells in a burst.</summary>
        protected virtual float Fan { get { return 0f; } }
        /// <summary>How long the spell flies before it turns toward a target — 0 for instant homing.</summary>
        protected virtual float HomeDelay { get { return 0.08f; } }
        /// <summary>Whether the spell flies through walls.</summary>
        protected virtual bool PassWalls { get { return false; } }
        /// <summary>Casting is refused while this many spells are alive, 0 for no limit.</summary>
        protected virtual int MaxAlive { get { return 0; } }
        internal virtual bool Pierces { get { return false; } }
        /// <summary>Alpha of the flight glow, 0 to hide it.</summary>
        protected virtual float GlowAlpha { get { return 0.5f; } }
        protected virtual float TrailAlpha { get { return 0.9f; } }
        protected virtual bool ShowCore { get { return true; } }
        protected virtual bool ShowTrail { get { return true; } }
        protected override float BaseCooldown { get { return 0f; } }
        protected override bool ShowPip { get { return false; } }

        /// <summary>
        /// Prunes dead entries before counting, so destroyed spells never hold a MaxAlive slot. The
        /// return value is whether BaseCooldown is positive, which is false with the default of 0.
        /// </summary>
        protected override bool OnBlockOwner()
        {
            if (MaxAlive > 0)
            {
                spells.RemoveAll(sp => sp == null || sp.glow == null);
                if (spells.Count >= MaxAlive) { return false; }
            }

            var dir = ZenUtil.AimDirection(player);
            // The id is sent rather than generated on each machine, so every machine agrees on it
            // for the later hit and fizzle RPCs.
            NetworkingManager.RPC(typeof(HomingSpell), nameof(RPCA_Cast),
                player.playerID, Kind, nextId++, dir.x, dir.y);
            return BaseCooldown > 0f;
        }

        /// <summary>
        /// Resolves the component on any machine from network-friendly values. Returns null if the
        /// player is unknown or has no HomingSpell child of that Kind.
        /// </summary>
        internal static HomingSpell Find(int ownerId, int kind)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            return owner == null ? null : owner.GetComponentsInChildren<HomingSpell>()
                .FirstOrDefault(s => s.Kind == kind);
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Cast(int ownerId, int kind, int id, float dx, float dy)
        {
            var spell = Find(ownerId, kind);
            if (spell != null) { spell.Cast(id, new Vector2(dx, dy)); }
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Hit(int ownerId, int kind, int id, int victimId)
        {
            var spell = Find(ownerId, kind);
            var victim = ZenUtil.GetPlayer(victimId);
            if (spell == null) { return; }

            // With no victim the spell still ends, but no effects play.
            var at = victim != null ? (Vector2)victim.transform.position : Vector2.zero;
            // A piercing spell keeps flying after a hit; any other spell is removed on every
            // machine.
            if (!spell.Pierces) { spell.End(id, false); }
            if (victim == null) { return; }

            ZenFx.Burst(at, spell.Main, 0.4f, 2.8f, 0.3f);
            ZenFx.Burst(at, spell.Core, 0.2f, 1.6f, 0.18f);
            spell.OnHitAll(victim);
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Fizzle(int ownerId, int kind, int id)
        {
            var spell = Find(ownerId, kind);
            if (spell != null) { spell.End(id, true); }
        }

        /// <summary>Runs on the owner's machine when a spell hits.</summary>
        protected virtual void OnHitOwner(Player victim) { }
        /// <summary>Runs on every machine — what an interested card does on a hit, everywhere.</summary>
        protected abstract void OnHitAll(Player victim);
        /// <summary>Called every flying frame, on every machine.</summary>
        protected virtual void Fly(Spell s, Vector2 pos)
        {
            if (Random.value < 0.35f) { ZenFx.Puff(pos, Main, 1, 1.2f, 0.07f, 0.25f); }
        }
        /// <summary>Extra graphics added once when a spell spawns.</summary>
        protected virtual void Decorate(Spell s) { }

        /// <summary>
        /// Runs on every machine from RPCA_Cast, and a near-zero direction falls back to straight
        /// right. With several spells, headings spread evenly from heading minus Fan to heading
        /// plus Fan: Count 3 with Fan 15 and an aim of 0 gives -15, 0 and 15 degrees.
        /// </summary>
        private void Cast(int id, Vector2 dir)
        {
            if (player == null) { return; }
            if (dir.sqrMagnitude < 0.01f) { dir = Vector2.right; }

            float heading = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            for (int i = 0; i < Count; i++)
            {
                float h = Count > 1 ? heading + Mathf.Lerp(-Fan, Fan, i / (float)(Count - 1)) : heading;
                // Each burst member gets id*16+i, so the third spell of cast 2 is 34. Only the
                // first member plays the cast effects and sound.
                CastOne(id * 16 + i, new Vector2(Mathf.Cos(h * Mathf.Deg2Rad), Mathf.Sin(h * Mathf.Deg2Rad)), i == 0);
            }
        }

        private void CastOne(int id, Vector2 dir, bool first)
        {
            // Spawns 1.1 units ahead along the direction, clear of the caster's body.
            var start = player.transform.position + (Vector3)(dir.normalized * 1.1f);
            var glow = ZenSprites.MakeSprite("Zen_Spell_" + GetType().Name, ZenSprites.Circle, start,
                new Color(Main.r, Main.g, Main.b, GlowAlpha), 15);
            glow.transform.localScale = Vector3.one * Size * 1.9f;
            var core = ZenSprites.MakeSprite("Zen_SpellCore", ZenSprites.Circle, start, Core, 16);
            // The core is parented to the glow, so it moves, pulses and is destroyed with it. Its
            // local scale of 0.42 makes it 42% of the glow's size.
            core.transform.SetParent(glow.transform, true);
            core.transform.localScale = Vector3.one * 0.42f;
            if (!ShowCore) { core.enabled = false; }
            if (GlowAlpha <= 0f) { glow.enabled = false; }

            // The trail sits on the glow object and fades from the core color to transparent Main
            // over 0.32 seconds.
            if (ShowTrail)
            {
                var trail = glow.gameObject.AddComponent<TrailRenderer>();
                trail.material = ZenSprites.LineMaterial;
                trail.time = 0.32f;
                trail.startWidth = Size * 0.95f;
                trail.endWidth = 0f;
                trail.startColor = new Color(Core.r, Core.g, Core.b, TrailAlpha);
                trail.endColor = new Color(Main.r, Main.g, Main.b, 0f);
                trail.sortingLayerName = "MostFront";
                trail.sortingOrder = 14;
            }

            var s = new Spell { id = id, glow = glow, core = core, heading = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg };
            spells.Add(s);
            // Decorate runs after the spell is registered, so subclasses receive a complete
            // record.
            Decorate(s);

            if (!first) { return; }
            ZenFx.Burst(start, Main, 0.2f, 1.6f, 0.25f);
            ZenFx.Puff(start, Core, 5, 3f, 0.08f, 0.3f);
            ZenAudio.Play("Sfx_Spell.wav", CastVolume, Random.Range(0.9f, 1.1f));
        }

        /// <summary>
        /// Removes every record with this id, walking backward so RemoveAt does not skip entries.
        /// Destroying the glow also removes its core child and trail, and a fizzle adds a puff
        /// first.
        /// </summary>
        private void End(int id, bool fizzle)
        {
            for (int i = spells.Count - 1; i >= 0; i--)
            {
                var s = spells[i];
                if (s.id != id) { continue; }
                if (s.glow != null)
                {
                    if (fizzle) { ZenFx.Puff(s.glow.transform.position, Main, 6, 3f, 0.1f, 0.3f); }
                    Destroy(s.glow.gameObject);
                }
                spells.RemoveAt(i);
            }
        }

        /// <summary>
        /// True if a circle of radius 0.15 at pos touches a solid, non-trigger collider on the
        /// ground mask that does not belong to a player.
        /// </summary>
        private static bool InWall(Vector2 pos)
        {
            foreach (var col in Physics2D.OverlapCircleAll(pos, 0.15f, ZenUtil.GroundMask))
            {
                if (!(col == null || col.isTrigger) && col.GetComponentInParent<Player>() == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every machine simulates flight the same way, but only the owner's machine turns contact
        /// into RPCs.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (player == null || spells.Count == 0) { return; }

            bool mine = ZenUtil.IsMine(player);
            for (int i = spells.Count - 1; i >= 0; i--)
            {
                var s = spells[i];
                // A glow destroyed elsewhere, for example by a reset, drops its record.
                if (s.glow == null) { spells.RemoveAt(i); continue; }

                s.age += Time.deltaTime;
                var pos = (Vector2)s.glow.transform.position;
                bool stale = s.age > Life;
                // Age-out and wall contact end the spell locally on each machine with a fizzle,
                // without an RPC.
                if (stale || (!PassWalls && InWall(pos))) { End(s.id, true); continue; }

                // Turn toward the first target once the homing delay has passed.
                Player target = null;
                // Takes whatever ZenUtil.Targets yields first within 80 units. The spell flies
                // straight until HomeDelay has passed.
                foreach (var p in ZenUtil.Targets(player, pos, 80f, false))
                {
                    target = p;
                    break;
                }
                if (target != null && s.age > HomeDelay)
                {
                    var to = (Vector2)target.transform.position - pos;
                    // MoveTowardsAngle takes the shorter way round and turns at most TurnRate
                    // times the frame time.
                    s.heading = Mathf.MoveTowardsAngle(s.heading, Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg, TurnRate * Time.deltaTime);
                }

                float heading = s.heading * Mathf.Deg2Rad;
                pos += new Vector2(Mathf.Cos(heading), Mathf.Sin(heading)) * Speed * Time.deltaTime;
                s.glow.transform.position = new Vector3(pos.x, pos.y, 0f);
                // The scale wobbles by up to 12% either way, at 30 radians per second of age.
                float pulse = 1f + Mathf.Sin(s.age * 30f) * 0.12f;
                s.glow.transform.localScale = Vector3.one * Size * 1.9f * pulse;

                Fly(s, pos);

                if (!mine) { continue; }
                // A broad query of radius 4 plus Size, then an exact check against the enemy's hit
                // radius plus half the spell size.
                foreach (var p in ZenUtil.Enemies(player, pos, 4f + Size, false))
                {
                    if (s.hit.Contains(p.playerID) || Vector2.Distance(pos, p.transform.position) > ZenUtil.HitRadius(p) + Size * 0.5f) { continue; }
                    // Marked before the block check, so this spell never judges a blocking enemy
                    // again, even after the block drops.
                    s.hit.Add(p.playerID);

                    bool blocked = p.data.block != null && p.data.block.IsBlocking();
                    // A piercing spell passes a blocker untouched; a non-piercing one fizzles on
                    // every machine.
                    if (blocked && Pierces) { continue; }
                    if (blocked) { NetworkingManager.RPC(typeof(HomingSpell), nameof(RPCA_Fizzle), player.playerID, Kind, s.id); }
                    else
                    {
                        // Owner-only damage runs before the RPC that plays the shared hit effects.
                        OnHitOwner(p);
                        NetworkingManager.RPC(typeof(HomingSpell), nameof(RPCA_Hit), player.playerID, Kind, s.id, p.playerID);
                    }
                    // A non-piercing spell handles at most one enemy per frame; a piercing one
                    // checks all nearby enemies.
                    if (!Pierces) { break; }
                }
            }
        }

        /// <summary>
        /// Destroys every live spell object and forgets all records.
        /// </summary>
        protected override void ResetSpawns()
        {
            foreach (var s in spells)
            {
                if (s.glow != null) { Destroy(s.glow.gameObject); }
            }
            spells.Clear();
        }

        /// <summary>Launch direction away from a target, lifted a little.</summary>
        protected Vector2 Away(Player v, float lift)
        {
            // Uses the horizontal sign from caster to victim, or 1 when they are within 0.05 units
            // in x. With a lift of 0.45 the result is about (0.91, 0.41), pointing right.
            float dx = v.transform.position.x - player.transform.position.x;
            return new Vector2(Mathf.Abs(dx) > 0.05f ? Mathf.Sign(dx) : 1f, lift).normalized;
        }
    }
}
