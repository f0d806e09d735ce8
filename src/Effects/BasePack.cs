/*
 * Implements two key-activated or stacking player effects and two bullet modifiers: a placed
 * turret that repeats its owner's shots, healing that depends on teammates nearby, a round that
 * breaks into rolling coal bits when it meets ground, and a round that slows and crawls after
 * bouncing and slimes enemies it hits. The owner's client notices an event such as a key press, a
 * shot or a hit, and sends an Unbound RPC. A static handler then runs the effect on every client.
 * TurretBuddy keeps a static map from playerID to turret, shared by OnShoot, ResetSpawns and both
 * RPC handlers. Coal-bit damage and slime requests are only sent from the client where
 * ZenUtil.IsMine holds for the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.EventSystems;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // =====================================================================
    // 1. Energy Turret — a small emplaced gun the player places.
    // =====================================================================

    /// <summary>Places a turret by hand.</summary>
    public class TurretBuddy : KeyAbility
    {
        /// <summary>
        /// Multiplies ZenUtil.BulletDamage(owner) in TurretBody.Fire: an owner dealing 55 per
        /// bullet gets turret bolts of 27.5.
        /// </summary>
        public const float DamageFactor = 0.5f;

        internal static readonly Color Steel = new Color(0.35f, 0.38f, 0.45f, 1f);

        /// <summary>playerID → that player's turret.</summary>
        internal static readonly Dictionary<int, TurretBody> Placed = new Dictionary<int, TurretBody>();

        /// <summary>
        /// Cached in Start so OnDestroy unsubscribes OnShoot from the same gun it was added to.
        /// </summary>
        private Gun gun;
        /// <summary>
        /// Frame of the last repeated shot, so several projectiles fired in one frame give only one
        /// turret shot.
        /// </summary>
        private int lastShotFrame = -1;

        protected override KeyCode Key { get { return Plugin.TurretKey.Value; } }
        protected override float BaseCooldown { get { return 5f; } }
        protected override Color PipColor { get { return new Color(0.6f, 0.75f, 0.9f, 1f); } }

        protected override void Start()
        {
            base.Start();

            // With no player there is no gun to hook, so shots are never repeated by this
            // instance.
            if (player == null) { return; }
            gun = player.data.weaponHandler.gun;
            gun.ShootPojectileAction += OnShoot;
        }

        protected override void OnDestroy()
        {
            // Unhooked before base teardown so the gun no longer calls into a destroyed component.
            if (gun != null) { gun.ShootPojectileAction -= OnShoot; }

            base.OnDestroy();
        }

        protected override bool OnActivateOwner()
        {
            // Drops a fresh turret under the player. Any turret already out is
            // removed. All by RPC, so every client agrees on where it is.
            Vector2 at = ZenUtil.GroundBelow(player.transform.position, 6f);
            // Only the owner ID and position go over the network; each client builds its own
            // TurretBody in RPCA_Place.
            NetworkingManager.RPC(
                typeof(TurretBuddy),
                nameof(RPCA_Place),
                new object[] { player.playerID, at.x, at.y });
            return true;
        }

        /// <summary>
        /// Destroys this player's turret but leaves its entry in Placed; a destroyed Unity object
        /// compares equal to null, so the later t != null checks skip it.
        /// </summary>
        protected override void ResetSpawns()
        {
            TurretBody t;
            if (player != null && Placed.TryGetValue(player.playerID, out t) && t != null)
            {
                UnityEngine.Object.Destroy(t.gameObject);
            }
        }

        // --------------------------------------------------------------
        // Turning the owner's own shots into turret shots
        // --------------------------------------------------------------

        /// <summary>
        /// Each of the owner's shots (at most once per frame) is echoed by
        /// the turret, fired from its muzzle towards the owner's aim point.
        /// </summary>
        private void OnShoot(GameObject projectile)
        {
            // Only the owner's client repeats shots, and the others learn of them through
            // RPCA_Fire.
            if (player == null || !ZenUtil.IsMine(player) || Time.frameCount == lastShotFrame)
            {
                return;
            }
            TurretBody t;
            if (!Placed.TryGetValue(player.playerID, out t) || t == null)
            {
                return;
            }

            // Set only once a turret is found, so a frame with no turret does not block a later
            // shot in that frame.
            lastShotFrame = Time.frameCount;
            Vector2 dir = ZenUtil.AimPoint(player) - t.Muzzle;
            // If the aim point lies within 0.1 units of the muzzle (squared length under 0.01),
            // normalizing is unreliable, so the owner's aim direction is used.
            dir = dir.sqrMagnitude < 0.01f ? ZenUtil.AimDirection(player) : dir.normalized;

            NetworkingManager.RPC(
                typeof(TurretBuddy),
                nameof(RPCA_Fire),
                new object[] { player.playerID, dir.x, dir.y });
        }

        // --------------------------------------------------------------
        // Networking
        // --------------------------------------------------------------

        [UnboundRPC]
        private static void RPCA_Place(int ownerId, float x, float y)
        {
            // Runs on every client, so each keeps its own Placed entry for the owner.
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) { return; }

            // One turret at a time per player.
            TurretBody old;
            // A turret placed earlier is destroyed before the new one replaces it in the map.
            if (Placed.TryGetValue(ownerId, out old) && old != null)
            {
                UnityEngine.Object.Destroy(old.gameObject);
            }

            GameObject host = new GameObject("Zen_Turret");
            // Parented without keeping world position, then the world position is set, so the
            // turret lands exactly at the sent point.
            host.transform.SetParent(ZenSprites.Root, false);
            host.transform.position = new Vector3(x, y, 0f);

            TurretBody body = host.AddComponent<TurretBody>();
            body.owner = owner;
            // Overwrites any older entry, keeping at most one turret per player ID.
            Placed[ownerId] = body;

            ZenFx.Puff(new Vector2(x, y), new Color(0.8f, 0.8f, 0.85f), 8, 4f, 0.15f, 0.4f);
        }

        [UnboundRPC]
        private static void RPCA_Fire(int ownerId, float dx, float dy)
        {
            // Shots for an owner who has left are dropped.
            if (ZenUtil.GetPlayer(ownerId) == null)
            {
                return;
            }
            TurretBody t;
            if (Placed.TryGetValue(ownerId, out t) && t != null)
            {
                t.Fire(new Vector2(dx, dy));
            }
        }
    }

    /// <summary>The placed turret: a little cannon that tracks its owner.</summary>
    public class TurretBody : MonoBehaviour
    {
        /// <summary>
        /// Set by RPCA_Place right after AddComponent, so it is filled before Start and Update run.
        /// </summary>
        internal Player owner;

        private SpriteRenderer basePart;
        private SpriteRenderer barrel;
        private float recoil;

        private const float Size = 1.4f;

        /// <summary>
        /// Sits 0.77 units (Size × 0.55) along the barrel's facing from its centre; before Start
        /// builds the barrel it falls back to the turret's root position.
        /// </summary>
        internal Vector2 Muzzle
        {
            get
            {
                if (barrel == null) { return transform.position; }
                return (Vector2)barrel.transform.position +
                       (Vector2)(barrel.transform.right * Size * 0.55f);
            }
        }

        /// <summary>
        /// Sprites are parented keeping world position, so the base sits 0.56 units and the barrel
        /// pivot 0.868 units above the root.
        /// </summary>
        private void Start()
        {
            basePart = ZenSprites.MakeSprite("Zen_TurretBase",
                ZenSprites.Load("Spr_TurretBase.png", Size),
                transform.position + Vector3.up * Size * 0.4f, Color.white, 14);
            basePart.transform.SetParent(transform, true);

            barrel = ZenSprites.MakeSprite("Zen_TurretBarrel",
                ZenSprites.Load("Spr_TurretBarrel.png", Size),
                transform.position + Vector3.up * Size * 0.62f, Color.white, 15);
            barrel.transform.SetParent(transform, true);
        }

        private void Update()
        {
            // Once the owner is gone the turret removes itself.
            if (owner == null) { Destroy(gameObject); return; }
            if (barrel == null) { return; }

            // The local owner's exact aim point is used; for remote owners a point 12 units along
            // their aim direction stands in.
            Vector2 aim = ZenUtil.IsMine(owner)
                ? ZenUtil.AimPoint(owner)
                : (Vector2)owner.transform.position + ZenUtil.AimDirection(owner) * 12f;

            Vector2 pivot = transform.position + Vector3.up * Size * 0.62f;
            Vector2 to = aim - pivot;
            float angle = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;

            // Recoil drains at 1.5 units per second, so the 0.15 kick from Fire is gone in 0.1 s.
            recoil = Mathf.MoveTowards(recoil, 0f, Time.deltaTime * 1.5f);
            barrel.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            // The barrel is pulled back from the pivot along its facing by the current recoil.
            barrel.transform.position = pivot - (Vector2)(barrel.transform.right * recoil);

            // Barrel stays upright when the target is behind it.
            barrel.transform.localScale = new Vector3(
                1f, to.x < 0f ? -1f : 1f, 1f);
        }

        /// <summary>
        /// Reached on every client through RPCA_Fire, so each client spawns its own bolt.
        /// </summary>
        internal void Fire(Vector2 dir)
        {
            // Half the owner's bullet damage.
            float dmg = ZenUtil.BulletDamage(owner) * TurretBuddy.DamageFactor;
            // 55 times the gun's projectileSpeed, floored at 0.5: a speed of 0.3 gives 27.5 and a
            // speed of 2 gives 110.
            float speed = 55f * Mathf.Max(0.5f, owner.data.weaponHandler.gun.projectileSpeed);

            ZenBolt bolt = ZenBolt.Fire(owner, Muzzle, dir * speed, dmg,
                new Color(1f, 0.85f, 0.45f, 1f), 0.32f);
            bolt.life = 2.5f;

            // The kick that Update eases back to zero.
            recoil = 0.15f;

            ZenFx.Burst(Muzzle, new Color(1f, 0.9f, 0.6f, 0.8f), 0.1f, 0.6f, 0.1f);
        }
    }

    // =====================================================================
    // 2. Mama's Boy — heals near teammates.
    // =====================================================================

    /// <summary>Heals slowly without teammates, faster while a teammate is close.</summary>
    public class MamasBoy : StackingEffect
    {
        public const float NearHeal = 15f;
        public const float AloneHeal = 5f;
        public const float Range = 6f;

        /// <summary>
        /// Found from the parent in Start; until it is set, Update does nothing.
        /// </summary>
        private Player owner;
        private float sparkle;

        private void Start()
        {
            owner = GetComponentInParent<Player>();
        }

        private void Update()
        {
            if (owner == null || !ZenUtil.IsActive(owner)) { return; }

            // Teammates are counted whether or not they are active, so a team with only dead mates
            // does not count as alone.
            List<Player> mates = PlayerManager.instance.players
                .Where(p => p != null && p != owner && p.teamID == owner.teamID)
                .ToList();

            // Only active teammates within Range count as near.
            bool anyNear = mates.Any(
                p => ZenUtil.IsActive(p) &&
                     Vector2.Distance(p.transform.position, owner.transform.position) <= Range);

            // No teammate at all heals at the lower rate.
            float heal = mates.Count == 0 ? AloneHeal : (anyNear ? NearHeal : 0f);
            // No healing at full health, and also no sparkle.
            if (heal <= 0f || owner.data.health >= owner.data.maxHealth) { return; }

            // Heal is per second, scaled by stacks and frame time: two stacks near a teammate give
            // 30 health per second.
            owner.data.healthHandler.Heal(heal * Stacks * Time.deltaTime);

            // Countdown that limits the sparkle puff to one every 0.35 s while healing.
            sparkle -= Time.deltaTime;
            if (sparkle <= 0f)
            {
                sparkle = 0.35f;
                ZenFx.Puff(owner.transform.position + Vector3.up * 0.8f,
                    new Color(1f, 0.55f, 0.7f, 0.8f), 1, 1.5f, 0.12f, 0.6f);
            }
        }
    }

    // =====================================================================
    // 5. Coal Round — splits into rolling bits on the ground.
    // =====================================================================

    /// <summary>
    /// A coal round: a spinning coal sprite rides on the bullet, and when it
    /// meets the ground two small coal bits roll off either way.
    /// </summary>
    public class CoeRound : BulletMod
    {
        internal static readonly Color Blue = new Color(0.2f, 0.42f, 0.85f, 1f);

        /// <summary>The ball's own sprite size, in world units.</summary>
        public const float Size = 1.08f;

        /// <summary>
        /// The coal sprite that follows the bullet, parented to this component's transform.
        /// </summary>
        private Transform coal;
        /// <summary>
        /// Makes the trail widening below run only on the first update.
        /// </summary>
        private bool grown;

        protected override void OnBulletStart()
        {
            // The coal sprite rides on the bullet; the default visuals are hidden.
            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Coal",
                ZenSprites.Load("Spr_Coal.png", Size),
                bullet.transform.position, Color.white, 15);
            coal = sr.transform;
            // Parented keeping world position; OnBulletUpdate also moves it to the bullet each
            // frame.
            coal.SetParent(transform, true);
            HideDefaultVisuals(coal);
        }

        protected override void OnBulletUpdate()
        {
            // Runs once, on the first update.
            if (!grown)
            {
                // The trail line is widened to the coal's size.
                grown = true;
                RayCastTrail line = bullet.GetComponentInChildren<RayCastTrail>();
                if (line != null)
                {
                    // Max only widens the trail: 0.486 equals 0.45 × Size, and a wider trail is
                    // left as it is.
                    line.size = Mathf.Max(line.size, 0.486f);
                }
            }
            if (coal != null)
            {
                // Follows the bullet and spins clockwise at 540 degrees per second.
                coal.position = bullet.transform.position;
                coal.Rotate(0f, 0f, -540f * Time.deltaTime);
            }

            Vector2 v = move.velocity;
            // A near-still round has no direction to cast along, so the ground check is skipped.
            if (v.sqrMagnitude < 0.01f) { return; }

            Vector2 now = bullet.transform.position;
            // Looks 1.5 frames of travel plus half the sprite ahead: at 60 units per second and
            // 1/60 s frames, 1.5 + 0.54 = 2.04 units.
            float reach = v.magnitude * Time.deltaTime * 1.5f + Size * 0.5f;
            RaycastHit2D hit = Physics2D.Raycast(now, v.normalized, reach, ZenUtil.GroundMask);

            // Player colliders on the ground mask are ignored, so bits only spawn on terrain.
            if (hit.collider == null || hit.collider.GetComponentInParent<Player>() != null)
            {
                return;
            }

            // Two bits go out on either side of where it meets the ground,
            // just over it, and the round ends.
            Vector2 at = hit.point + hit.normal * CoalBit.Radius * 1.2f;
            // One bit rolls each way, starting 0.15 units to that side of the lifted hit point
            // (0.288 units out along the surface normal).
            foreach (float dir in new[] { -1f, 1f })
            {
                GameObject go = new GameObject("Zen_CoalBit");
                go.transform.SetParent(ZenSprites.Root, false);

                CoalBit bit = go.AddComponent<CoalBit>();
                bit.Init(shooter, at + new Vector2(dir * 0.15f, 0f), dir);
            }

            ZenFx.Puff(hit.point, new Color(0.15f, 0.2f, 0.35f, 0.9f), 8, 5f, 0.12f, 0.4f);
            // Ends the bullet once the bits are out.
            Kill();
        }
    }

    /// <summary>
    /// A small coal bit that rolls along the ground for a moment and hits
    /// each enemy it touches once, for 30% of the owner's bullet damage.
    /// </summary>
    public class CoalBit : MonoBehaviour
    {
        /// <summary>A bouncing bit's own radius, for the body-hit test.</summary>
        public const float Radius = 0.24f;

        public const float Speed = 7f;
        public const float Life = 1.5f;
        public const float DamageFactor = 0.3f;

        /// <summary>
        /// Player IDs already damaged, so each enemy is hit at most once per bit.
        /// </summary>
        private readonly HashSet<int> hit = new HashSet<int>();

        private Player owner;
        private float dirX;
        private float age;
        private float vy;
        private float damage;
        private SpriteRenderer sr;

        /// <summary>
        /// Must be called right after AddComponent; damage is fixed from the owner's bullet damage
        /// at spawn time.
        /// </summary>
        public void Init(Player o, Vector2 at, float dx)
        {
            owner = o;
            dirX = dx;
            transform.position = at;
            damage = ZenUtil.BulletDamage(o) * DamageFactor;
            // A little hop out.
            vy = 6f;

            sr = ZenSprites.MakeSprite("Zen_CoalBitSprite",
                ZenSprites.Load("Spr_Coal.png", 0.528f),
                at, Color.white, 14);
            sr.transform.SetParent(transform, true);
        }

        private void Update()
        {
            // A bit whose owner has left removes itself.
            if (owner == null) { Destroy(gameObject); return; }

            float dt = Time.deltaTime;
            age += dt;
            // After Life seconds the bit puffs and is destroyed.
            if (age > Life)
            {
                ZenFx.Puff(transform.position, new Color(0.15f, 0.2f, 0.35f, 0.8f), 4, 2f, 0.08f, 0.3f);
                Destroy(gameObject);
                return;
            }

            Vector2 p = transform.position;

            // A wall turns a bit around.
            if (Physics2D.Raycast(p, new Vector2(dirX, 0f), Radius + Speed * dt + 0.03f,
                    ZenUtil.GroundMask).collider != null)
            {
                // A wall within radius plus this frame's step plus 0.03 reverses the roll.
                dirX = -dirX;
            }
            // Full speed until age 0.45 s, then linear slowdown to 0.3 × Speed, 2.1 units per
            // second, at age 1.5 s.
            p.x += dirX * Speed * dt * Mathf.Clamp01(1.3f - age / Life);

            // Sits on ground just below once it is falling; otherwise gravity.
            const float drop = 0.84f;
            // Cast from 0.4 above, 0.84 long, so it finds ground up to 0.44 below the centre.
            RaycastHit2D down = Physics2D.Raycast(
                p + Vector2.up * 0.4f, Vector2.down, drop, ZenUtil.GroundMask);
            if (down.collider != null && vy <= 0f)
            {
                // Only while not rising, so the opening hop is not snapped straight back down; the
                // bit then rests one radius above the surface.
                p.y = down.point.y + Radius;
                vy = 0f;
            }
            else
            {
                // Gravity of 30 units per second squared: the 6-unit hop peaks after 0.2 s, about
                // 0.6 units up.
                vy -= 30f * dt;
                p.y += vy * dt;
            }
            transform.position = p;

            if (sr != null)
            {
                sr.transform.position = p;
                // The roll follows v = omega * R: the sprite spins at the
                // same rate as it travels along.
                sr.transform.Rotate(0f, 0f, -dirX * Speed / Radius * Mathf.Rad2Deg * dt);
                // Alpha is (Life − age) × 4, so the sprite fades out over the last 0.25 s.
                sr.color = new Color(1f, 1f, 1f,
                    Mathf.Clamp01((Life - age) * 4f));
            }

            // Damage is only applied on the owner's client.
            if (!ZenUtil.IsMine(owner)) { return; }

            // The 2-unit search is coarse; the exact test is center distance against the enemy's
            // hit radius plus Radius.
            foreach (Player e in ZenUtil.Enemies(owner, p, 2f, false))
            {
                if (hit.Contains(e.playerID)) { continue; }
                if (Vector2.Distance(p, e.transform.position)
                    > ZenUtil.HitRadius(e) + Radius) { continue; }

                hit.Add(e.playerID);
                ZenUtil.Damage(owner, e, damage, new Vector2(dirX, DamageFactor));
            }
        }
    }

    // =====================================================================
    // 6. Sluggish Round — crawls after a bounce and slimes whoever it hits.
    // =====================================================================

    /// <summary>
    /// On each bounce the round slows hard and loses most of its gravity,
    /// then crawls on for a few seconds, dripping slime.
    /// </summary>
    public class SluggishRound : BulletMod
    {
        /// <summary>
        /// Colour of the bounce puff and the drips while crawling.
        /// </summary>
        internal static readonly Color Slime = new Color(0.35f, 0.55f, 0.18f, 0.85f);

        public const float BounceSlow = 0.25f;
        public const float MinSpeed = 4f;
        public const float CrawlLife = 5f;

        /// <summary>
        /// Last normalized velocity, used by the direction-change bounce test.
        /// </summary>
        private Vector2 lastDir;
        private int bounces;
        private ProjectileHit ph;
        /// <summary>
        /// Bullet age at the last bounce; −1 means it has not bounced yet.
        /// </summary>
        private float slowedAt = -1f;
        /// <summary>
        /// Last sinceReflect value read; −1 when none could be read.
        /// </summary>
        private float lastSince = -1f;

        /// <summary>
        /// Two tests: a drop in the hit's reflect timer, or, if that does not fire, a sharp turn
        /// compared with the last direction.
        /// </summary>
        private bool Bounced(Vector2 dir)
        {
            bool bounced = false;

            // The hit's reflect timer going back down means it just bounced.
            if (ph != null)
            {
                float since = -1f;
                // Reads sinceReflect by reflection; any failure leaves −1, which turns off the
                // timer test for this frame.
                try { since = HarmonyLib.Traverse.Create(ph).Field("sinceReflect").GetValue<float>(); }
                catch { }

                // Both readings must be valid and the value must fall, for example from 0.4 to
                // 0.01.
                if (since >= 0f && lastSince >= 0f && since < lastSince - 0.0001f)
                {
                    bounced = true;
                }
                // Stored even when −1, so the next frame cannot compare against a failed read.
                lastSince = since;
            }

            // Otherwise read it off a sharp change of direction.
            if (!bounced && lastDir.sqrMagnitude > 0.5f)
            {
                // Was falling and is now rising.
                bool turnedUp = lastDir.y < -0.02f && dir.y > 0.02f;
                // Horizontal direction flipped, ignoring components under 0.05 where the sign is
                // noise.
                bool flippedX = Mathf.Abs(lastDir.x) > 0.05f &&
                                Mathf.Sign(lastDir.x) != Mathf.Sign(dir.x) &&
                                Mathf.Abs(dir.x) > 0.05f;
                // A dot product under 0.35 means a turn of more than about 69.5 degrees.
                bounced = turnedUp || flippedX || Vector2.Dot(dir, lastDir) < 0.35f;
            }
            return bounced;
        }

        protected override void OnBulletStart()
        {
            lastDir = ((Vector2)move.velocity).normalized;

            // Without a ProjectileHit there is no timer test and no slime on hit.
            ProjectileHit hit = bullet.GetComponentInChildren<ProjectileHit>();
            ph = hit;
            if (hit == null) { return; }

            // An existing SlugHit is reused and only added to effects once, so one hit gives one
            // slime request.
            SlugHit slug = bullet.GetComponent<SlugHit>() ?? bullet.AddComponent<SlugHit>();
            slug.shooter = shooter;
            if (hit.effects != null && !hit.effects.Contains(slug))
            {
                hit.effects.Add(slug);
            }
        }

        protected override void OnBulletUpdate()
        {
            Vector2 v = move.velocity;
            if (v.sqrMagnitude < 0.0001f) { return; }

            Vector2 dir = v.normalized;
            if (Bounced(dir))
            {
                bounces++;
                // Speed is cut to a quarter, but never below 4: 60 becomes 15 and 10 becomes 4.
                float speed = Mathf.Max(MinSpeed, v.magnitude * BounceSlow);
                move.velocity = dir * speed;
                // Gravity drops to 1/16 on each bounce, so two bounces leave 1/256.
                move.gravity *= 0.0625f;

                // KeepAlive runs only on the first bounce; slowedAt is reset on every bounce, so
                // each bounce restarts the crawl timer.
                if (slowedAt < 0f) { KeepAlive(); }
                slowedAt = age;

                ZenFx.Puff(bullet.transform.position, Slime, 5, 2f, 0.12f, 0.5f);
            }
            lastDir = dir;

            if (slowedAt >= 0f)
            {
                // A drip roughly every eight frames, at random.
                if (UnityEngine.Random.value < 0.12f)
                {
                    ZenFx.Puff(bullet.transform.position, Slime, 1, 0.6f, 0.1f, 0.6f);
                }
                // The round dies CrawlLife seconds after its latest bounce.
                if (age - slowedAt > CrawlLife)
                {
                    Kill();
                }
            }
        }
    }

    /// <summary>Slimes an enemy the round hits, on every client.</summary>
    public class SlugHit : RayHitEffect
    {
        public Player shooter;

        /// <summary>
        /// Lets at most one hit per frame through.
        /// </summary>
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            if (lastFrame == Time.frameCount) { return HasToReturn.canContinue; }
            lastFrame = Time.frameCount;

            // Only the shooter's client sends the RPC, so the slime is applied once on each
            // client.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter))
            {
                return HasToReturn.canContinue;
            }

            Player victim = hit.transform.GetComponentInParent<Player>();
            // Teammates and inactive players are not slimed.
            if (victim == null || victim.teamID == shooter.teamID || !ZenUtil.IsActive(victim))
            {
                return HasToReturn.canContinue;
            }

            NetworkingManager.RPC(
                typeof(SlugHit),
                nameof(RPCA_Slime),
                new object[] { victim.playerID });
            // Every path returns canContinue.
            return HasToReturn.canContinue;
        }

        [UnboundRPC]
        private static void RPCA_Slime(int victimId)
        {
            // Runs on every client; a victim who has left is skipped.
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim != null)
            {
                SlugSlow.Give(victim, 2f);
            }
        }
    }
}
