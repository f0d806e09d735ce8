/*
 * Networked effects and key abilities for players: a clam that forces its wearer down and then
 * opens, an enemy block penalty backed by a Harmony prefix, a stacking regen that also zeroes gun
 * reflects, a thrown returning hammer that can be teleported to, and a one-use tornado. Each key
 * ability chooses its parameters on the owner's client and broadcasts them through
 * NetworkingManager.RPC. The static RPCA handlers then run on every client and build the same
 * visuals there. Hammer and landing-strike damage is applied only where ZenUtil.IsMine holds for
 * the owner. Mjolnir.Out is a static per-player hammer registry shared by the ability, its RPCs
 * and MjolnirHammer.OnDestroy.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // ===================================================================
    // Clam (CLM) — wear a pearl clam that drops you to the floor, then
    // pops open and slams everyone nearby (≥4u fall to do damage).
    // ===================================================================
    public class ClamFx : MonoBehaviour
    {
        /// <summary>
        /// Player the clam is attached to; a null or inactive owner makes the next Update destroy
        /// the effect.
        /// </summary>
        internal Player Owner;
        /// <summary>
        /// startY is raised each frame to the highest Y seen and age sums deltaTime. landedAt stays
        /// -1 until Landed stores the age at which the clam opened, so a negative value means the
        /// falling phase.
        /// </summary>
        float startY, age, landedAt = -1f;
        /// <summary>
        /// Contact is checked every frame, so this flag keeps SendSlam to at most one call per
        /// effect.
        /// </summary>
        bool slamSent;
        SpriteRenderer clam;
        /// <summary>
        /// Holds only the renderers this effect turned off, so Restore leaves renderers that were
        /// already disabled untouched.
        /// </summary>
        readonly List<Renderer> hidden = new List<Renderer>();

        /// <summary>
        /// Hides every enabled renderer under the player and adds the player's ID to
        /// ZenUtil.NoShoot until Restore. The clam sprite becomes a child of this object, so
        /// destroying the effect also removes the sprite.
        /// </summary>
        public void Init(Player p, float y)
        {
            Owner = p;
            startY = y;
            ZenUtil.NoShoot.Add(p.playerID);
            foreach (var r in p.GetComponentsInChildren<Renderer>())
                if (r.enabled) { r.enabled = false; hidden.Add(r); }

            // Example: localScale.x 0.4 is clamped to 0.6, giving a sprite size of 2.2 × 0.6 =
            // 1.32. A scale of 1.5 gives 3.3.
            float sc = Mathf.Max(0.6f, p.transform.localScale.x);
            clam = ZenSprites.MakeSprite("Zen_ClamSprite", ZenSprites.Load("Spr_Clam.png", 2.2f * sc),
                p.transform.position, Color.white, 15);
            // worldPositionStays true keeps the sprite at the player's position while it is
            // reparented.
            clam.transform.SetParent(transform, true);
            ZenFx.Puff(p.transform.position, ClamSlam.Pearl, 8, 4f, 0.2f, 0.3f);
        }

        /// <summary>
        /// Idempotent: once landedAt is set, later calls return at once. It switches Update to the
        /// opening phase and loads the open sprite at the current sprite's width.
        /// </summary>
        internal void Landed()
        {
            if (landedAt >= 0) return;
            landedAt = age;
            // Unhides the player as the clam opens, not only when the object is destroyed 0.4 s
            // later.
            Restore();
            if (clam != null)
                clam.sprite = ZenSprites.Load("Spr_ClamOpen.png", clam.sprite.bounds.size.x);
        }

        void Restore()
        {
            // Renderers may have been destroyed in the meantime, hence the null check. Clearing
            // the list makes the second Restore (Landed, then OnDestroy) do nothing to renderers.
            foreach (var r in hidden) if (r != null) r.enabled = true;
            hidden.Clear();
            // Runs on every Restore call; OnDestroy guarantees at least one.
            if (Owner != null) ZenUtil.NoShoot.Remove(Owner.playerID);
        }

        void OnDestroy() => Restore();

        /// <summary>
        /// True within 2.5 units above the lower screen edge. If bounds are unknown it returns
        /// false, so the player keeps being pushed down until grounded or the 2 s timeout.
        /// </summary>
        static bool NearBottom(Vector2 pos)
        {
            if (!ZenUtil.ScreenBounds(out var lo, out _)) return false;
            return pos.y <= lo.y + 2.5f;
        }

        void Update()
        {
            // Destroying the object calls OnDestroy, which restores renderers and NoShoot.
            if (Owner == null || !ZenUtil.IsActive(Owner)) { Destroy(gameObject); return; }
            age += Time.deltaTime;
            var pos = (Vector2)Owner.transform.position;
            // The clam follows the player every frame, in both phases.
            if (clam != null) clam.transform.position = pos;

            // Falling phase: the player is driven down at 70 u/s until inside the bottom band,
            // then held at zero velocity. Only Landed or the timeout ends this phase.
            if (landedAt < 0)
            {
                bool bottom = NearBottom(pos);
                if (!bottom)
                    ZenUtil.SetVelocity(Owner, Vector2.down * 70f);
                else
                    ZenUtil.SetVelocity(Owner, Vector2.zero); // floor holds him in place
                if (clam != null)
                    clam.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 40f) * 4f);

                // Counts as grounded from the player's own flag or from a downward ray of hit
                // radius + 0.3 against GroundMask.
                bool grounded = Owner.data.isGrounded ||
                    Physics2D.Raycast(pos, Vector2.down, ZenUtil.HitRadius(Owner) + 0.3f, ZenUtil.GroundMask).collider != null;

                // Fall distance is measured from the highest point, even if the player rose after
                // Init.
                startY = Mathf.Max(startY, pos.y); // track the highest point
                // Only the owner's client sends the slam; other clients only show the visuals.
                if ((grounded || bottom) && ZenUtil.IsMine(Owner) && !slamSent)
                {
                    slamSent = true;
                    // Example: startY 12 and pos.y 2 give a fall of 10, so damage is 10/15 of
                    // current health. A fall of 3 deals 0, and a fall of 20 is clamped to 15,
                    // giving full current health.
                    float fall = Mathf.Clamp(startY - pos.y, 0f, 15f);
                    float dmg = fall < 4f ? 0f : Owner.data.health * (fall / 15f);
                    ClamSlam.SendSlam(Owner, pos, dmg);
                }
                // Safety timeout for a clam that never lands; destruction still restores the
                // player.
                if (age > 2f) Destroy(gameObject);
                return;
            }

            // open: brief squash of the clam
            if (clam != null)
            {
                float t = age - landedAt;
                // The sine covers the first 0.3 s and then stays at zero. At t = 0.15, s = 1.3 and
                // the scale is (1.3, 0.7); from t = 0.3 on, s = 1.
                float s = 1f + Mathf.Sin(Mathf.Min(t, 0.3f) / 0.3f * Mathf.PI) * 0.3f;
                clam.transform.localScale = new Vector3(s, 2f - s, 1f);
                clam.transform.rotation = Quaternion.identity;
            }
            // After 0.4 s open, a final pearl puff plays and the effect ends.
            if (age - landedAt >= 0.4f)
            {
                ZenFx.Puff((Vector3)pos, ClamSlam.Pearl, 8, 4f, 0.2f, 0.3f);
                Destroy(gameObject);
            }
        }
    }

    // ===================================================================
    // Anti Block — enemies get one fewer block and a longer block
    // cooldown; blocking my projectiles still damages the blocker.
    // ===================================================================
    public class AntiBlock : StackingEffect
    {
        /// <summary>
        /// Multiplier on the projectile's damage when a blocker takes it anyway.
        /// </summary>
        public const float PierceFactor = 1.5f;
        /// <summary>
        /// Multiplied into each enemy's cdMultiplier by Apply and divided out again by Undo.
        /// </summary>
        public const float EnemyCooldownMult = 1.25f;
        internal static readonly Color Red = new Color(1f, 0.3f, 0.15f, 1f);

        Player owner;

        /// <summary>
        /// Every AntiBlock that starts applies its own penalty and marks, so n of them raise enemy
        /// cooldowns by 1.25^n.
        /// </summary>
        void Start()
        {
            owner = GetComponentInParent<Player>();
            if (owner != null) Apply(owner);
        }

        /// <summary>
        /// Touches only non-null players on other teams who exist at that moment.
        /// </summary>
        static void Apply(Player owner)
        {
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null || p.teamID == owner.teamID) continue;
                var b = p.data.block;
                // taken is 0 or 1, so additionalBlocks never drops below zero. Example: 2 becomes
                // 1 with taken 1; 0 stays 0 with taken 0. The mark records it so Undo returns
                // exactly that amount.
                int taken = b.additionalBlocks > 0 ? 1 : 0;
                b.additionalBlocks -= taken;
                b.cdMultiplier *= EnemyCooldownMult;

                var mark = new GameObject("Zen_AntiBlockMark");
                mark.transform.SetParent(p.transform, false);
                var m = mark.AddComponent<AntiBlockMark>();
                m.OwnerId = owner.playerID;
                m.BlocksTaken = taken;
                // Listed in objectsAddedToPlayer; Undo removes it from that list again.
                p.data.stats.objectsAddedToPlayer.Add(mark);
            }
        }

        /// <summary>
        /// Scans the whole scene for marks carrying this owner's ID and reverses each mark's
        /// penalty. Marks with no parent player are just destroyed.
        /// </summary>
        internal static void Undo(Player owner)
        {
            foreach (var m in Object.FindObjectsOfType<AntiBlockMark>())
            {
                if (m == null || m.OwnerId != owner.playerID) continue;
                var p = m.GetComponentInParent<Player>();
                if (p != null)
                {
                    p.data.block.additionalBlocks += m.BlocksTaken;
                    // Dividing by the same factor reverses exactly one Apply multiplication.
                    p.data.block.cdMultiplier /= EnemyCooldownMult;
                    p.data.stats.objectsAddedToPlayer.Remove(m.gameObject);
                }
                Destroy(m.gameObject);
            }
        }
    }

    // Marker on each affected enemy.
    public class AntiBlockMark : MonoBehaviour
    {
        /// <summary>
        /// Ties the mark to the AntiBlock owner so Undo only reverses that owner's marks.
        /// </summary>
        public int OwnerId;
        /// <summary>
        /// 0 or 1, the exact count Apply removed.
        /// </summary>
        public int BlocksTaken;
    }

    // Prefix on Block.blocked: a blocked projectile from an Anti Block
    // owner still damages the blocker and is destroyed.
    [HarmonyPatch(typeof(Block), "blocked")]
    class AntiBlockPiercePatch
    {
        /// <summary>
        /// Returns void, so the original Block.blocked still runs afterward. It only acts when the
        /// projectile's owner has an AntiBlock among its children.
        /// </summary>
        static void Prefix(Block __instance, GameObject projectile, Vector3 forward, Vector3 hitPos)
        {
            if (projectile == null) return;
            var ph = projectile.GetComponent<ProjectileHit>();
            if (ph == null || ph.ownPlayer == null) return;
            var owner = ph.ownPlayer.GetComponentInChildren<AntiBlock>();
            if (owner == null) return;

            // The Block's health field is read through reflection with Traverse; if it yields
            // null, nothing happens.
            var health = Traverse.Create(__instance).Field("health").GetValue<HealthHandler>();
            if (health == null) return;

            // Falls back to up when forward is near zero, avoiding a zero vector. Example: damage
            // 40 becomes a vector of length 60 along forward.
            Vector2 dir = forward.sqrMagnitude > 0.001f ? (Vector2)forward.normalized : Vector2.up;
            health.TakeDamage(dir * ph.damage * AntiBlock.PierceFactor, hitPos, AntiBlock.Red,
                ph.ownWeapon, ph.ownPlayer, true, true);
            ZenFx.Burst(hitPos, AntiBlock.Red, 0.3f, 2.2f, 0.25f);

            // A consumed projectile shouldn't also fly through the blocker.
            Object.Destroy(projectile);
        }
    }

    // ===================================================================
    // Panacea — revive Stack% HP per second, and projectiles stop
    // reflecting off terrain.
    // ===================================================================
    public class PanaceaRegen : StackingEffect
    {
        /// <summary>
        /// Per stack: with 3 stacks and 100 max health, that is 3 HP per second.
        /// </summary>
        public const float PercentPerSecond = 0.01f; // 1%/s per stack

        Player player;

        void Start() => player = GetComponentInParent<Player>();

        void Update()
        {
            if (player == null) return;

            // Reflects are zeroed every frame before the active check, so this also happens while
            // the player is inactive.
            var gun = player.data.weaponHandler != null ? player.data.weaponHandler.gun : null;
            if (gun != null && gun.reflects != 0) gun.reflects = 0;

            if (!ZenUtil.IsActive(player)) return;
            // No healing at or above max health. Scaling by deltaTime keeps the rate independent
            // of frame rate.
            if (player.data.health >= player.data.maxHealth) return;
            player.data.healthHandler.Heal(player.data.maxHealth * PercentPerSecond * Stacks * Time.deltaTime);
        }
    }

    // ===================================================================
    // Mjolnir (MJO) — throw the hammer; it turns back on walls or at max
    // range and flies back to you, hitting enemies on each pass. Press
    // again while it is out to teleport to it for a landing strike.
    // ===================================================================
    public class Mjolnir : KeyAbility
    {
        public const float CooldownSeconds = 5f;
        /// <summary>
        /// Hit damage during flight, computed once on the owner's client and sent in the throw RPC.
        /// </summary>
        public const float DamageFactor = 0.5f;     // of your bullet damage
        public const float OutSpeed = 32f;
        public const float BackSpeed = 36f;
        public const float MaxDistance = 36f;
        public const float StrikeRadius = 3.5f;
        public const float StrikeDamageFactor = 0.5f;
        /// <summary>
        /// Passed to AddStun for each landing-strike victim.
        /// </summary>
        public const float StrikeStun = 0.5f;

        // Two or more stacks: bigger strike reach + damage.
        public const float BigStrikeRadius = 4.5f;
        /// <summary>
        /// Used when the teleport RPC's big flag is set, that is, Stacks ≥ 2 at the press.
        /// </summary>
        public const float BigStrikeDamageFactor = 0.75f; // of your bullet damage
        internal static readonly Color Bolt = new Color(0.55f, 0.8f, 1f, 1f);

        // The cooldown doesn't apply while the hammer is in the air.
        protected override bool IgnoresCooldown()
        {
            // While this player's hammer is registered, a second press can teleport regardless of
            // cooldown.
            return player != null && HammerOut;
        }

        /// <summary>
        /// Maps playerID to the live hammer. RPCA_Throw writes it on every client; the teleport
        /// handler and the hammer's OnDestroy remove entries.
        /// </summary>
        internal static readonly Dictionary<int, MjolnirHammer> Out = new Dictionary<int, MjolnirHammer>();

        /// <summary>
        /// The Unity null check makes a destroyed hammer still left in the dictionary count as not
        /// out.
        /// </summary>
        bool HammerOut => Out.TryGetValue(player.playerID, out var h) && h != null;

        protected override KeyCode Key => Plugin.MjolnirKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Bolt;

        /// <summary>
        /// A press with the hammer out broadcasts a teleport to its SafeSpot and returns false; a
        /// throw returns true.
        /// </summary>
        protected override bool OnActivateOwner()
        {
            if (HammerOut) // teleport to where it sits
            {
                var spot = Out[player.playerID].SafeSpot;
                NetworkingManager.RPC(typeof(Mjolnir), nameof(RPCA_Teleport),
                    player.playerID, spot.x, spot.y, Stacks >= 2);
                return false;
            }

            var origin = (Vector2)player.transform.position;
            var dir = ZenUtil.AimPoint(player) - origin;
            // An aim point within 0.1 units (squared magnitude < 0.01) cannot give a direction, so
            // AimDirection is used instead.
            dir = dir.sqrMagnitude < 0.01f ? ZenUtil.AimDirection(player) : dir.normalized;
            float dmg = ZenUtil.BulletDamage(player) * DamageFactor;

            NetworkingManager.RPC(typeof(Mjolnir), nameof(RPCA_Throw),
                player.playerID, origin.x, origin.y, dir.x, dir.y, dmg);
            return true;
        }

        /// <summary>
        /// Destruction runs the hammer's OnDestroy, which drops its registry entry.
        /// </summary>
        protected override void ResetSpawns()
        {
            if (player != null && Out.TryGetValue(player.playerID, out var h) && h != null)
                Object.Destroy(h.gameObject);
        }

        [UnboundLib.Networking.UnboundRPC]
        static void RPCA_Throw(int ownerId, float x, float y, float dx, float dy, float dmg)
        {
            // Runs on every client. Any older hammer of this owner is destroyed before the new one
            // replaces it in Out.
            var owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            if (Out.TryGetValue(ownerId, out var old) && old != null)
                Object.Destroy(old.gameObject);

            var sprite = ZenSprites.MakeSprite("Zen_Mjolnir", ZenSprites.Load("Spr_Hammer.png", 2.6f),
                new Vector2(x, y), Color.white, 17);
            var h = sprite.gameObject.AddComponent<MjolnirHammer>();
            h.Init(owner, new Vector2(dx, dy), dmg);
            Out[ownerId] = h;
        }

        // Shared landing strike: lightning over the spot + damage/stun nearby
        static void LandingStrike(Player owner, Vector2 at, bool big)
        {
            // Big strikes reach 4.5 units with 4 sky bolts; normal ones reach 3.5 units with 3.
            float radius = big ? BigStrikeRadius : StrikeRadius;
            for (int i = 0; i < (big ? 4 : 3); i++)
            {
                // Each bolt ends at the spot jittered ±1.5 horizontally and starts 18 units above,
                // with a further ±2 of sideways offset.
                var top = at + new Vector2(Random.Range(-1.5f, 1.5f), Random.Range(-0.5f, 0.5f));
                MjolnirHammer.Lightning(top + new Vector2(Random.Range(-2f, 2f), 18f), top);
            }
            ZenFx.Burst((Vector3)at, Bolt, 1f, radius * 2f, 0.35f);

            // Copied into a list because it is walked twice: once for visuals and stun, once for
            // damage.
            var victims = new List<Player>(ZenUtil.Enemies(owner, at, radius));
            foreach (var v in victims)
            {
                // Stun and bolts apply on every client; damage is applied only on the owner's
                // client below.
                v.data.stunHandler.AddStun(StrikeStun);
                MjolnirHammer.Lightning((Vector2)v.transform.position + new Vector2(0f, 14f), v.transform.position);
            }

            if (!ZenUtil.IsMine(owner)) return;
            // Example: bullet damage 50 deals 25 normally or 37.5 when big.
            float dmg = ZenUtil.BulletDamage(owner) * (big ? BigStrikeDamageFactor : StrikeDamageFactor);
            foreach (var v in victims)
                ZenUtil.Damage(owner, v, dmg, (Vector2)v.transform.position - at);
        }

        // Teleport with the hammer: jump there, strike, and the
        // hammer is consumed instead of returning.
        [UnboundLib.Networking.UnboundRPC]
        static void RPCA_Teleport(int ownerId, float x, float y, bool big)
        {
            // Runs on every client. It moves the owner, strikes at the target, then consumes the
            // hammer.
            var owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            var from = (Vector2)owner.transform.position;

            ZenFx.Burst((Vector3)from, Bolt, 0.4f, 3f, 0.3f);
            ZenUtil.Teleport(owner, new Vector2(x, y));
            ZenFx.Burst((Vector3)new Vector2(x, y), Bolt, 0.6f, BigStrikeRadius, 0.35f);
            ZenFx.Burst((Vector3)new Vector2(x, y), Color.white, 0.3f, 2.5f, 0.2f);
            MjolnirHammer.Lightning(from, new Vector2(x, y));
            ZenAudio.Play("Sfx_Thunder.wav", 0.18f, UnityEngine.Random.Range(0.95f, 1.08f));

            LandingStrike(owner, new Vector2(x, y), big);

            if (Out.TryGetValue(ownerId, out var h) && h != null)
                Object.Destroy(h.gameObject);
            // Destroy takes effect at frame end in Unity, so the entry is removed now rather than
            // waiting for OnDestroy.
            Out.Remove(ownerId);
        }
    }

    // Hammer that keeps a spot its owner can stand on: the last
    // position clear of the walls.
    public class MjolnirHammer : MonoBehaviour
    {
        Player owner;
        /// <summary>
        /// vel is the current velocity; start is the throw origin used for the range check.
        /// </summary>
        Vector2 vel, start;
        float damage, age;
        bool returning;
        /// <summary>
        /// IDs hit on the current leg, cleared on TurnBack, so each enemy can be hit once going out
        /// and once coming back.
        /// </summary>
        readonly HashSet<int> hitThisPass = new HashSet<int>();

        /// <summary>
        /// Starts at the throw origin and afterwards holds the last position clear of non-player
        /// ground.
        /// </summary>
        public Vector2 SafeSpot { get; private set; }

        public void Init(Player o, Vector2 dir, float dmg)
        {
            owner = o;
            damage = dmg;
            vel = dir * Mjolnir.OutSpeed;
            start = transform.position;
            SafeSpot = start;

            var trail = gameObject.AddComponent<TrailRenderer>();
            trail.material = ZenSprites.LineMaterial;
            trail.time = 0.15f; trail.startWidth = 0.18f; trail.endWidth = 0f;
            trail.startColor = new Color(0.6f, 0.85f, 1f, 0.7f);
            trail.endColor = new Color(0.6f, 0.85f, 1f, 0f);
            trail.sortingLayerName = "MostFront"; trail.sortingOrder = 16;
        }

        void OnDestroy()
        {
            // Drop the registry entry if it still points at this hammer.
            if (owner != null && Mjolnir.Out.TryGetValue(owner.playerID, out var h) && h == this)
                Mjolnir.Out.Remove(owner.playerID);
        }

        void Update()
        {
            // An owner who is null or inactive ends the hammer, which also clears its registry
            // entry.
            if (owner == null || !ZenUtil.IsActive(owner)) { Destroy(gameObject); return; }

            float pDt = Time.deltaTime;
            age += pDt;
            var pos = (Vector2)transform.position;

            if (!returning)
            {
                // terrain hit on the way out -> turn and fly home
                var hit = Physics2D.Raycast(pos, vel.normalized, vel.magnitude * pDt + 1f, ZenUtil.GroundMask);
                // Turns back on a non-player ground hit within the next step + 1 unit, at 36 units
                // from start, or after 2.4 s.
                if ((hit.collider != null && hit.collider.GetComponentInParent<Player>() == null)
                    || Vector2.Distance(start, pos) >= Mjolnir.MaxDistance || age > 2.4f)
                    TurnBack(pos);
            }
            else
            {
                // Homes on the owner at 36 u/s each frame. It is destroyed within 1.2 units of the
                // owner or at 7 s of total age.
                var to = (Vector2)owner.transform.position - pos;
                if (to.magnitude < 1.2f || age > 7f)
                {
                    Destroy(gameObject);
                    return;
                }
                vel = to.normalized * Mjolnir.BackSpeed;
            }

            pos += vel * pDt;
            transform.position = pos;
            // Spins at −900 degrees per second, 2.5 turns per second.
            transform.rotation = Quaternion.Euler(0f, 0f, age * -900f);

            // remember the last spot it could rest on
            var touching = Physics2D.OverlapCircleAll(pos, 0.9f, ZenUtil.GroundMask);
            // SafeSpot updates only when no non-player ground collider lies within 0.9, so a
            // hammer stuck against a wall keeps its earlier clear spot.
            if (touching == null || !touching.Any(c => c != null && c.GetComponentInParent<Player>() == null))
                SafeSpot = pos;

            // Hits are decided only on the owner's client.
            if (!ZenUtil.IsMine(owner)) return;
            foreach (var victim in ZenUtil.Enemies(owner, pos, 4f))
            {
                if (hitThisPass.Contains(victim.playerID)) continue;
                // Candidates come from a radius of 4, then must lie within the victim's hit radius
                // + 1.1.
                if (Vector2.Distance(pos, (Vector2)victim.transform.position) > ZenUtil.HitRadius(victim) + 1.1f) continue;
                hitThisPass.Add(victim.playerID);
                // Knockback follows the hammer's current velocity.
                ZenUtil.Damage(owner, victim, damage, vel);
            }
        }

        void TurnBack(Vector2 pos)
        {
            returning = true;
            hitThisPass.Clear();
            ZenFx.Burst((Vector3)pos, Mjolnir.Bolt, 0.3f, 1.8f, 0.2f);
        }

        /// <summary>
        /// Draws 9 points from a to b. Interior points are shifted up to ±0.6 perpendicular while
        /// the endpoints stay exact, and the line is destroyed after 0.18 s.
        /// </summary>
        internal static void Lightning(Vector2 a, Vector2 b)
        {
            var go = new GameObject("Zen_MjolnirBolt");
            go.transform.SetParent(ZenSprites.Root, false);
            var l = go.AddComponent<LineRenderer>();
            l.material = ZenSprites.LineMaterial;
            l.startWidth = 0.25f; l.endWidth = 0.1f;
            l.startColor = Mjolnir.Bolt; l.endColor = Color.white;
            l.sortingLayerName = "MostFront"; l.sortingOrder = 18;
            int parts = 9;
            l.positionCount = parts;
            var perp = Vector2.Perpendicular((b - a).normalized);
            for (int i = 0; i < parts; i++)
            {
                float t = i / (float)(parts - 1);
                float wob = (i == 0 || i == parts - 1) ? 0f : Random.Range(-0.6f, 0.6f);
                l.SetPosition(i, Vector2.Lerp(a, b, t) + perp * wob);
            }
            Object.Destroy(go, 0.18f);
        }
    }

    // ===================================================================
    // Sharknado — once only (refills on round reset): spawns a tornado
    // whose sharks go after every enemy and bite them.
    // ===================================================================
    public class Sharknado : KeyAbility
    {
        public const float SpinUp = 0.8f;
        public const float TornadoTime = 5f;
        public const float SpitEvery = 0.12f;
        public const float WindDown = 0.6f;
        /// <summary>
        /// 19 × 16 = 304 units per second squared.
        /// </summary>
        public const float PullAccel = 19f * 16f; // units/s per second
        public const float BiteFraction = 0.65f;
        public const float SharkSpeed = 13f;
        public const float SharkTurn = 170f;       // deg/s
        public const float SharkLife = 8f;
        public const float BiteTime = 1.7f;
        public const float DragSpeed = 22f;
        internal static readonly Color Wind = new Color(0.75f, 0.8f, 0.85f, 1f);

        /// <summary>
        /// Set by a successful activation and cleared only by Refill.
        /// </summary>
        bool used;

        protected override KeyCode Key => Plugin.SharknadoKey.Value;
        protected override float BaseCooldown => 1f; // one use, refilled on round reset
        protected override Color PipColor => new Color(0.4f, 0.75f, 1f, 1f);

        /// <summary>
        /// Refill is subscribed to round reset here and unsubscribed in OnDestroy, so a destroyed
        /// ability is never refilled.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            ZenCleanup.OnRoundReset += Refill;
        }

        protected override void OnDestroy()
        {
            ZenCleanup.OnRoundReset -= Refill;
            base.OnDestroy();
        }

        /// <summary>
        /// Clears the spent use and the cooldown so the next round starts ready.
        /// </summary>
        void Refill()
        {
            used = false;
            cooldownLeft = 0f;
        }

        // CD pins to 9999 once the use is spent
        protected override void Update()
        {
            base.Update();
            // Once base.Update brings cooldownLeft under 5, it is forced back to 9999, so the
            // cooldown never reaches zero before Refill.
            if (used && cooldownLeft < TornadoTime) cooldownLeft = 9999f;
        }

        protected override bool OnActivateOwner()
        {
            // Returns false without spending the use if it is already used or no enemies exist; a
            // radius of 99999 covers any enemy on screen.
            if (used) return false;
            var targets = new List<Player>(ZenUtil.Enemies(player, player.transform.position, 99999f));
            if (targets.Count == 0) return false;
            used = true;

            // screen center, or the origin if bounds are unknown
            var center = Vector2.zero;
            if (ZenUtil.ScreenBounds(out var lo, out var hi)) center = (lo + hi) * 0.5f;

            // Target IDs travel as one comma-joined string, for example "2,3".
            string list = string.Join(",", targets.Select(e => e.playerID.ToString()).ToArray());
            NetworkingManager.RPC(typeof(Sharknado), nameof(RPCA_Spawn), player.playerID, center.x, center.y, list);
            return true;
        }

        [UnboundLib.Networking.UnboundRPC]
        static void RPCA_Spawn(int ownerId, float x, float y, string targets)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            // Empty entries are filtered out, so an empty string yields no targets.
            var ids = targets.Split(',').Where(s => s.Length > 0).Select(int.Parse).ToArray();
            var go = new GameObject("Zen_Sharknado");
            go.transform.SetParent(ZenSprites.Root, false);
            var fx = go.AddComponent<SharknadoFx>();
            fx.Init(owner, new Vector2(x, y), ids);
        }

        [UnboundLib.Networking.UnboundRPC]
        static void RPCA_Bite(int ownerId, int index, int victimId)
        {
            var victim = ZenUtil.GetPlayer(victimId);
            foreach (var s in Object.FindObjectsOfType<Shark>())
                if (s != null && s.OwnerId == ownerId && s.Index == index) s.Bite(victim);
        }

        /// <summary>
        /// Sends the bite to all clients by owner ID, shark index and victim ID.
        /// </summary>
        internal static void SendBite(Player owner, int index, Player victim)
        {
            NetworkingManager.RPC(typeof(Sharknado), nameof(RPCA_Bite), owner.playerID, index, victim.playerID);
        }
    }
}
