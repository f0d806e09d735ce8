/*
 * Attaches visuals and behaviour to bullets and runs two networked abilities, a block transfer and
 * a slam. The duck and dart mods put a sprite on a bullet and move it with the bullet each frame;
 * the duck mod can also bend the bullet's path along nearby ground. The enlarging mod scales a
 * bullet's own trails and its hit trail. For the Seraph and the Clam's Slam, the owner's client
 * decides and sends an RPC, each peer then builds the same effect objects, and only the owner's
 * client deals damage and broadcasts hits. SeraphFx sends the release on its own, and the eyes it
 * releases report their hits back through Seraph.
 */
using System.Linq;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // ==========================================================
    //  BULLET UPGRADES (client-local visuals: ducks, darts)
    // ==========================================================

    // Bird's Eye: a visible duck riding the bullet, bobbing in flight. The bullet gets a copy of the stock
    // Dodge Ground child so it follows the ground; without that template a local copy of its logic runs.
    public class DuckRound : BulletMod
    {
        public const float Size = 1.8f;
        public const float Life = 6f;
        private Transform duck;
        /// <summary>
        /// True only when neither a Dodge Ground child on the bullet nor the template was found;
        /// OnBulletUpdate then runs DodgeGroundCopy every frame.
        /// </summary>
        private bool usingCopy;
        private Transform probe;
        /// <summary>
        /// Shared by every DuckRound, so the search for the template runs at most once.
        /// </summary>
        private static GameObject sneakyTemplate;
        /// <summary>
        /// Records that the search has run, so a failed search is not repeated for each new bullet.
        /// </summary>
        private static bool searched;
        private const float RayLength = 3f;
        private const float RayUp = 0.3f;
        private const float Force = 5f;

        /// <summary>
        /// Returns the cached template, or searches every loaded DodgeGround, including assets, and
        /// keeps the first one whose GameObject is not in a valid scene. Any exception in the
        /// search is swallowed, which leaves the result null; callers treat null as "no template".
        /// </summary>
        private static GameObject SneakyTemplate()
        {
            if (sneakyTemplate != null || searched)
            {
                return sneakyTemplate;
            }
            // Set before the search, so the result is not searched for again even when the search
            // throws or finds nothing.
            searched = true;
            try
            {
                foreach (var c in Resources.FindObjectsOfTypeAll<DodgeGround>())
                {
                    if (c == null)
                    {
                        continue;
                    }
                    if (c.gameObject.scene.IsValid())   // only the stock prefab's components, never a copy
                    {
                        continue;
                    }
                    sneakyTemplate = c.gameObject;
                    break;
                }
            }
            catch
            {
            }
            return sneakyTemplate;
        }

        /// <summary>
        /// Creates the duck sprite, parents it to this component, and then gives the bullet
        /// ground-following in one of three ways: an existing DodgeGround child, a copy of the
        /// template, or the fallback flag.
        /// </summary>
        protected override void OnBulletStart()
        {
            KeepAlive();

            // a second copy makes the duck bigger and lets it fly longer
            float dscale = Size * (Copies >= 2 ? 1.5f : 1f);
            // Worked numbers: one copy draws the duck at scale 1.8 for 6 seconds, and two or more
            // draw it at 1.8 × 1.5 = 2.7 for 9 seconds.
            if (Copies >= 2)
            {
                life = 9f;
            }

            var t = ZenSprites.MakeSprite("Zen_Duck", ZenSprites.Load("Spr_Duck.png", dscale), bullet.transform.position, Color.white, 15);
            duck = t.transform;
            duck.SetParent(transform, true);
            HideDefaultVisuals(duck);

            // face the flight direction
            Vector2 v = move.velocity;
            // A velocity of exactly zero counts as facing right.
            dirX = v.x >= 0 ? 1f : -1f;

            var existing = bullet.GetComponentInChildren<DodgeGround>();
            if (existing != null)
            {
                return;   // the bullet already follows the ground
            }
            var tpl = SneakyTemplate();
            if (tpl != null)
            {
                // The copy is parented to the bullet so it moves and rotates with it, and it is
                // left running on its own.
                var copy = Instantiate(tpl, bullet.transform.position, bullet.transform.rotation, bullet.transform);
                copy.name = "Zen_DuckSneaky";
            }
            else
            {
                usingCopy = true;   // re-implementation of the component's ground logic below
            }
        }

        /// <summary>
        /// Kills the bullet once age passes life, then keeps the duck on the bullet, wobbling and
        /// facing the way it travels.
        /// </summary>
        protected override void OnBulletUpdate()
        {
            if (age > life)
            {
                Kill();
                return;
            }
            if (usingCopy)
            {
                DodgeGroundCopy();
            }

            // the visual follows the travel direction, wall bounces and all
            Vector2 v = move.velocity;
            // Near-vertical flight, with |v.x| at most 0.5, keeps the previous facing, so the
            // sprite does not flip back and forth while the bullet climbs or falls.
            if (Mathf.Abs(v.x) > 0.5f)
            {
                dirX = Mathf.Sign(v.x);
            }
            if (duck != null)
            {
                duck.position = bullet.transform.position;
                // A tilt of up to ±10 degrees swinging at 6 radians per second; the +1 phase
                // offset means the duck does not start level.
                duck.rotation = Quaternion.Euler(0, 0, Mathf.Sin(age * 6f + 1f) * 10f);
                Vector3 s = duck.localScale;
                // Only the sign of x changes, so dirX = -1 mirrors the sprite without changing its
                // size.
                duck.localScale = new Vector3(Mathf.Abs(s.x) * dirX, Mathf.Abs(s.y), 1f);
            }
        }

        // bends the flight line along nearby ground, the way the Dodge Ground component does
        private void DodgeGroundCopy()
        {
            // Looks ahead of the bullet for ground and turns the velocity along the surface normal
            // of whatever it finds, while the speed stays the same.
            Vector2 vel = move.velocity;
            float speed = vel.magnitude;
            // Below 0.01 there is no usable direction to divide by, so the bullet is left alone.
            if (speed < 0.01f)
            {
                return;
            }
            Vector2 fwd = vel / speed;
            // The flight direction turned by 90 degrees. The two rays below start 0.3 units apart
            // on either side of the bullet's line.
            Vector2 side = new Vector2(fwd.y, -fwd.x);
            Vector2 from = bullet.transform.position;

            // Each ray reaches 3 units ahead on the ground mask. Solid drops hits on damageable
            // objects and on layer 10.
            RaycastHit2D probeHit = Physics2D.Raycast(from + side * RayUp, fwd, 3f, ZenUtil.GroundMask);
            RaycastHit2D probeHit2 = Physics2D.Raycast(from - side * RayUp, fwd, 3f, ZenUtil.GroundMask);
            bool hitLeft = Solid(probeHit);
            bool hitRight = Solid(probeHit2);
            // When both rays hit the same collider, only the nearer hit pushes, so one surface is
            // not counted twice.
            if (hitLeft && hitRight && probeHit.transform == probeHit2.transform)
            {
                if (probeHit.distance < probeHit2.distance)
                {
                    hitRight = false;
                }
                else
                {
                    hitLeft = false;
                }
            }
            if (hitLeft)
            {
                // Worked numbers: at speed 50 with a 0.02 s frame, a push of 5 × 50 × 0.02 = 5
                // units is added along the hit normal before the result is renormalized.
                vel += probeHit.normal * 5f * speed * Time.deltaTime;
            }
            if (hitRight)
            {
                vel += probeHit2.normal * 5f * speed * Time.deltaTime;
            }
            // Normalizing and multiplying by the old speed keeps only the change of direction, so
            // the bullet never speeds up or slows down here.
            move.velocity = (Vector3)(vel.normalized * speed);
        }

        /// <summary>
        /// A hit counts as ground only if it has a collider, carries no Damagable and is not on
        /// layer 10.
        /// </summary>
        private static bool Solid(RaycastHit2D h)
        {
            return h.collider != null
                && h.collider.GetComponent<Damagable>() == null
                && h.transform.gameObject.layer != 10;
        }

        /// <summary>
        /// Starts at Life; OnBulletStart raises it to 9 for two or more copies.
        /// </summary>
        private float life = Life;
        private float dirX = 1f;
    }

    // Yuge Round: same stock orb, just 4x the size. The stock trails are widened and the hit trail grows
    // on the first frame.
    //  - the marker flags this bullet so other code can ask for its scale
    public class YugeRound : BulletMod
    {
        public const float Scale = 4f;
        /// <summary>
        /// An empty component whose presence marks a bullet as already enlarged.
        /// </summary>
        public class Marker : MonoBehaviour { }

        private RayCastTrail hitbox;
        private bool grown;

        // is this trail the bullet's own? (never the trails of spawned children)
        internal static bool IsOwnTrail(GameObject bullet, Transform t)
        {
            // Walks up from t until it reaches the bullet, but never checks the bullet's own name.
            // A trail under any object named with "(Clone)" or beginning "Zen_" is treated as
            // belonging to something spawned on the bullet and is left unscaled.
            for (Transform p = t; p != null && p != bullet.transform; p = p.parent)
            {
                if (p.name.Contains("(Clone)") || p.name.StartsWith("Zen_"))
                {
                    return false;
                }
            }
            return true;
        }

        // how much bigger THIS bullet is (1 = normal)
        internal static float ScaleOf(GameObject bullet)
        {
            // Gives 4 for a bullet carrying the Marker and 1 for any other bullet, including null.
            return bullet != null && bullet.GetComponent<Marker>() != null ? Scale : 1f;
        }

        protected override void OnBulletStart()
        {
            // The Marker check stops a second YugeRound on the same bullet from scaling the trails
            // a second time, for example to 16 times their width.
            if (bullet.GetComponent<Marker>() != null)
            {
                return;
            }
            bullet.AddComponent<Marker>();
            // Includes inactive trails, so trails that switch on later are already widened.
            foreach (TrailRenderer tr in bullet.GetComponentsInChildren<TrailRenderer>(true))
            {
                if (!IsOwnTrail(bullet, tr.transform))
                {
                    continue;
                }
                // Both ends are scaled, so a trail running 0.2 to 0 becomes 0.8 to 0.
                tr.startWidth *= Scale;
                tr.endWidth *= Scale;
            }
            hitbox = bullet.GetComponentInChildren<RayCastTrail>();   // its size grows on the first frame
        }

        /// <summary>
        /// Grows the hit trail only once: grown is set on the first frame that finds one, and a
        /// bullet without one never grows anything.
        /// </summary>
        protected override void OnBulletUpdate()
        {
            if (grown || hitbox == null)
            {
                return;
            }
            grown = true;
            hitbox.size *= Scale;
        }
    }

    // Nerf Round: a foam dart sprite riding the bullet, turned along its flight direction.
    public class NerfRound : BulletMod
    {
        private Transform dart;

        protected override void OnBulletStart()
        {
            // The dart is drawn at scale 1.875 with sorting order 15. It is parented to this
            // component, and the bullet's default visuals are hidden behind it.
            var t = ZenSprites.MakeSprite("Zen_NerfDart", ZenSprites.Load("Spr_NerfDart.png", 1.875f), bullet.transform.position, Color.white, 15);
            dart = t.transform;
            dart.SetParent(transform, true);
            HideDefaultVisuals(dart);
        }

        protected override void OnBulletUpdate()
        {
            if (dart == null)
            {
                return;
            }
            dart.position = bullet.transform.position;
            Vector2 v = move.velocity;
            // Speeds under 0.1 keep the last angle, since Atan2 of a near-zero vector would spin
            // the dart at random.
            if (v.sqrMagnitude > 0.01f)
            {
                // The angle is measured from +x, so the dart sprite points right when unrotated.
                dart.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
            }
        }
    }

    // ==========================================================
    //  THE SERAPH (key)
    //  The player rises on golden wings to an open spot near the
    //  center and charges; then golden eyes fan out and home in on
    //  enemies, each dealing the owner's bullet damage on contact.
    // ==========================================================
    public class Seraph : KeyAbility
    {
        internal static readonly Color Holy = new Color(1f, 0.92f, 0.55f);

        public const float RiseTime = 1.3f;
        public const float ChargeTime = 3f;
        public const float CooldownSeconds = 15f;
        public const int EyesPerExtraCopy = 2;   // each extra card: +2 eyes
        public const int Eyes = 5;                // minimum
        public const float EyeDamageFactor = 1f;  // eye damage = the bullet damage of the Seraph's owner
        public const float EyeSpeed = 11f;
        public const float EyeTurn = 95f;         // degrees/second
        public const float EyeLife = 5f;

        protected override KeyCode Key => Plugin.SeraphKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Holy;

        /// <summary>
        /// Refuses, without using the cooldown, while a SeraphFx already exists for this player.
        /// Otherwise it picks the spot on this client and sends it to all peers by RPC, so every
        /// peer flies toward the same point.
        /// </summary>
        protected override bool OnActivateOwner()
        {
            if (ZenUtil.GetEffect<SeraphFx>(player) != null)
            {
                return false;
            }
            Vector2 at = OpenSpotNearCenter(player);
            NetworkingManager.RPC(typeof(Seraph), nameof(RPCA_Ascend), player.playerID, at.x, at.y);
            return true;
        }

        internal int EyeCount
        {
            // Worked numbers: 1 stack gives 5 eyes, 2 stacks give 7 and 3 give 9. Zero stacks
            // still give 5 through the Max.
            get { return Eyes + EyesPerExtraCopy * Mathf.Max(0, Stacks - 1); }
        }

        /// <summary>
        /// Searches outward from the screen centre, or from the world origin when there are no
        /// bounds, for the first spot whose circle touches no ground collider. Player colliders
        /// found on the ground mask are not counted.
        /// </summary>
        private static Vector2 OpenSpotNearCenter(Player p)
        {
            Vector2 center = Vector2.zero;
            if (ZenUtil.ScreenBounds(out Vector2 lo, out Vector2 hi))
            {
                center = (lo + hi) * 0.5f;
            }
            // The clearance is the player's hit radius plus 1.2 units, so the player and the wings
            // fit.
            float need = ZenUtil.HitRadius(p) + 1.2f;
            // The rings run r = 0, 0.75, … 13.5, 19 in all. Ring 0 is a single point and every
            // other ring samples 16 points, 22.5 degrees apart, starting on +x.
            for (float r = 0f; r < 14f; r += 0.75f)
            {
                int n = r == 0f ? 1 : 16;
                for (int i = 0; i < n; i++)
                {
                    float a = i * Mathf.PI * 2f / n;
                    Vector2 spot = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
                    Collider2D[] hits = Physics2D.OverlapCircleAll(spot, need, ZenUtil.GroundMask);
                    if (hits == null || !hits.Any(h => h != null
                        && h.GetComponentInParent<Player>() == null))
                    {
                        return spot;   // no ground in the way
                    }
                }
            }
            // When every sample is blocked, the centre is used even though it overlaps ground.
            return center;
        }

        // ----- RPCs -----
        [UnboundRPC]
        private static void RPCA_Ascend(int ownerId, float x, float y)
        {
            // Runs on every peer. An unknown owner id is dropped, and otherwise a SeraphFx is
            // built under the shared sprite root to play the rise there.
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null)
            {
                return;
            }
            var root = new GameObject("Zen_Seraph");
            root.transform.SetParent(ZenSprites.Root, false);
            var fx = root.AddComponent<SeraphFx>();
            fx.Init(owner, new Vector2(x, y));
        }

        [UnboundRPC]
        private static void RPCA_Release(int ownerId, string targetIds, float damage)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null)
            {
                return;
            }
            // Empty entries are skipped. An id of -1 is parsed like any other id and later gives
            // an eye whose target may be null, and such an eye flies straight.
            int[] targets = targetIds.Split(',').Where(x => x.Length > 0).Select(int.Parse).ToArray();
            int n = targets.Length;
            Vector2 o = owner.transform.position;
            // Up to 5 eyes sit 38 degrees apart. Above 5, the fan is held at 152 degrees in total,
            // so 9 eyes sit 19 degrees apart.
            float span = n <= Eyes ? 38f : 152f / (n - 1);
            for (int i = 0; i < n; i++)
            {
                // The fan is centred on straight up. With 5 eyes the angles are 14, 52, 90, 128
                // and 166 degrees.
                float a = (90f + (i - (n - 1) * 0.5f) * span) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                SpriteRenderer sr = ZenSprites.MakeSprite("Zen_SeraphEye", ZenSprites.Load("Spr_Eye.png", 0.9f), o, Color.white, 17);
                var eye = sr.gameObject.AddComponent<SeraphEye>();
                // The loop position i becomes the eye's Index. Every peer runs the same loop over
                // the same list, so an index names the same eye on each peer.
                eye.Init(owner, ZenUtil.GetPlayer(targets[i]), dir, damage, i);
            }
            ZenFx.Burst(o, Holy, 1f, 9f, 0.5f);
            ZenFx.Burst(o, Color.white, 0.5f, 5f, 0.3f);
        }

        [UnboundRPC]
        private static void RPCA_EyeHit(int ownerId, int index)
        {
            // Pops every eye with this owner and index, which takes away a hit eye on peers that
            // did not detect the hit. Pop ignores repeat calls, so an eye that has already popped
            // is unaffected.
            foreach (SeraphEye e in Object.FindObjectsOfType<SeraphEye>())
            {
                if (e != null && e.OwnerId == ownerId && e.Index == index)
                {
                    e.Pop();
                }
            }
        }

        // picks a target for each eye (enemies in turn, -1 when there are none) and sends the release
        internal static void SendRelease(Player owner)
        {
            // Called from SeraphFx only on the owner's client, so the targets and damage are
            // chosen once and then broadcast. Without the Seraph effect the default of 5 eyes is
            // used.
            var fx = ZenUtil.GetEffect<Seraph>(owner);
            int n = fx != null ? fx.EyeCount : Eyes;
            var enemies = ZenUtil.Enemies(owner, owner.transform.position, 9999f, false).ToList();
            string[] ids = new string[n];
            for (int i = 0; i < n; i++)
            {
                // Targets are handed out in turn: with enemies A and B and 5 eyes the list is
                // A,B,A,B,A. With no enemies every entry is -1.
                ids[i] = (enemies.Count > 0 ? enemies[i % enemies.Count].playerID : -1).ToString();
            }
            // The damage is fixed when the eyes are released, so a later change to bullet damage
            // does not alter eyes already in flight.
            float dmg = ZenUtil.BulletDamage(owner) * EyeDamageFactor;
            NetworkingManager.RPC(typeof(Seraph), nameof(RPCA_Release), owner.playerID, string.Join(",", ids), dmg);
        }

        internal static void SendEyeHit(Player owner, int index)
        {
            NetworkingManager.RPC(typeof(Seraph), nameof(RPCA_EyeHit), owner.playerID, index);
        }
    }

    /// <summary>
    /// Lifts the owner from where they stood to the chosen spot over RiseTime, charges for
    /// ChargeTime, then has the owner's client send the release. It blocks the owner's shooting
    /// from Init until this object is destroyed.
    /// </summary>
    public class SeraphFx : MonoBehaviour
    {
        private Player owner;
        private Vector2 start;
        private Vector2 spot;
        private float age;
        private bool released;
        private SpriteRenderer wings;
        private SpriteRenderer aura;
        private SpriteRenderer halo;

        public void Init(Player o, Vector2 target)
        {
            owner = o;
            start = o.transform.position;
            spot = target;
            ZenUtil.NoShoot.Add(o.playerID);   // no firing while ascending
            wings = ZenSprites.MakeSprite("Zen_SeraphWings", ZenSprites.Load("Spr_SeraphWings.png", 5f), start, new Color(1f, 1f, 1f, 0f), 13);
            aura = ZenSprites.MakeSprite("Zen_SeraphAura", ZenSprites.Circle, start, new Color(1f, .9f, .5f, 0f), 12);
            halo = ZenSprites.MakeSprite("Zen_SeraphHalo", ZenSprites.Load("Spr_Halo.png", 1.4f), start, new Color(1f, 1f, 1f, 0f), 18);
            foreach (SpriteRenderer r in new[] { wings, aura, halo })
            {
                r.transform.SetParent(transform, true);
            }
        }

        /// <summary>
        /// Undoes the NoShoot entry from Init. This runs however the object ends: the owner
        /// dropping out, or the delayed destroy after release.
        /// </summary>
        private void OnDestroy()
        {
            if (owner != null)
            {
                ZenUtil.NoShoot.Remove(owner.playerID);
            }
        }

        private void Update()
        {
            // When the owner is gone or inactive the effect ends at once; OnDestroy still clears
            // the shooting block.
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                Destroy(gameObject);
                return;
            }
            age += Time.deltaTime;
            float rise = Mathf.Clamp01(age / Seraph.RiseTime);
            float eased = rise * rise * (3f - 2f * rise);   // smoothstep
            // An up-and-down bob of 0.08 units is added on top of the eased path, and it keeps
            // going after the rise is done.
            Vector2 pos = Vector2.Lerp(start, spot, eased) + Vector2.up * Mathf.Sin(age * 3f) * 0.08f;
            // Moves the owner every frame, including the 0.3 s after release, so the owner hangs
            // at the spot until the object is destroyed.
            ZenUtil.Teleport(owner, pos);

            // Stays 0 during the rise and reaches 1 at age 4.3 s.
            float charge = Mathf.Clamp01((age - Seraph.RiseTime) / Seraph.ChargeTime);
            // Wings and halo follow the player's scale, but never go below 0.6.
            float sc = Mathf.Max(0.6f, owner.transform.localScale.x);
            wings.transform.position = pos;
            // Wings grow from 40% to 100% of sc over the rise, and the width also beats by ±4%.
            wings.transform.localScale = new Vector3(sc * (0.4f + rise * 0.6f) * (1f + Mathf.Sin(age * 5f) * 0.04f), sc * (0.4f + rise * 0.6f), 1f);
            wings.color = new Color(1f, 1f, 1f, rise);
            aura.transform.position = pos;
            // The aura grows from radius 1.5 to 10.5 while charging, and its alpha rises from 0.15
            // to 0.5 with a ±0.05 flicker.
            float ar = 1.5f + charge * 9f;
            aura.transform.localScale = new Vector3(ar, ar, 1f);
            aura.color = new Color(1f, .9f, .5f, .15f + charge * .35f + Mathf.Sin(age * 10f) * .05f);
            halo.transform.position = pos + Vector2.up * 1.1f * sc;
            halo.color = new Color(1f, 1f, 1f, rise);
            // Puffs come on about a quarter of frames while charging, so how many appear depends
            // on the frame rate.
            if (charge > 0f && UnityEngine.Random.value < 0.25f)
            {
                ZenFx.Puff(pos + UnityEngine.Random.insideUnitCircle * ar * .5f, Seraph.Holy, 1, 1.5f, 0.12f, 0.6f);
            }
            // released makes sure the release is sent once even though Update keeps running until
            // the delayed destroy.
            if (!released && age >= Seraph.RiseTime + Seraph.ChargeTime)
            {
                released = true;
                // The other peers only run the visuals and wait for the release RPC.
                if (ZenUtil.IsMine(owner))
                {
                    Seraph.SendRelease(owner);
                }
                Destroy(gameObject, 0.3f);
            }
        }
    }

    // One of the eyes: it flies out along its starting direction, then turns toward its assigned target.
    // Reaching an enemy deals the damage.
    public class SeraphEye : MonoBehaviour
    {
        /// <summary>
        /// Together, OwnerId and Index pick this eye out on every peer for RPCA_EyeHit.
        /// </summary>
        internal int OwnerId;
        internal int Index;
        private Player owner;
        private Player target;
        private Vector2 vel;
        private float age;
        private float damage;
        private bool popped;

        /// <summary>
        /// Stores the flight state and adds a short trail, 0.25 s long and fading from 0.45 wide to
        /// nothing, drawn on the MostFront layer.
        /// </summary>
        public void Init(Player o, Player t, Vector2 dir, float dmg, int index)
        {
            owner = o;
            target = t;
            vel = dir * Seraph.EyeSpeed;
            damage = dmg;
            OwnerId = o.playerID;
            Index = index;
            var tr = gameObject.AddComponent<TrailRenderer>();
            tr.material = ZenSprites.LineMaterial;
            tr.time = 0.25f;
            tr.startWidth = 0.45f;
            tr.endWidth = 0f;
            tr.startColor = new Color(1f, 0.9f, 0.5f, 0.8f);
            tr.endColor = new Color(1f, 0.9f, 0.5f, 0f);
            tr.sortingLayerName = "MostFront";
            tr.sortingOrder = 16;
        }

        /// <summary>
        /// Only the first call shows the burst and destroys the eye, so a local hit followed by the
        /// RPC echo shows a single burst.
        /// </summary>
        public void Pop()
        {
            if (popped)
            {
                return;
            }
            popped = true;
            ZenFx.Burst(transform.position, Seraph.Holy, 0.3f, 2f, 0.25f);
            Destroy(gameObject);
        }

        private void Update()
        {
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }
            age += Time.deltaTime;
            // After 5 seconds an eye that hit nothing pops on its own, and every peer does this
            // without an RPC.
            if (age > Seraph.EyeLife)
            {
                Pop();
                return;
            }
            Vector2 pos = transform.position;
            // The eye flies straight along its fan angle for 0.35 s before it starts to home. A
            // missing or inactive target leaves it flying straight.
            if (age > 0.35f
                && target != null && ZenUtil.IsActive(target))
            {
                Vector2 to = (Vector2)target.transform.position - pos;
                float ang = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
                float want = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
                // Turns at most 95 degrees per second, so a full reversal takes about 1.9 s and a
                // fast target can be missed. The speed stays at 11.
                float step = Mathf.MoveTowardsAngle(ang, want, Seraph.EyeTurn * Time.deltaTime);
                float rad = step * Mathf.Deg2Rad;
                vel = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * Seraph.EyeSpeed;
            }
            Vector2 delta = vel * Time.deltaTime;
            pos += delta;
            transform.position = pos;
            transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg);

            // Only the owner's client tests for hits. The other peers just move the eye until the
            // hit RPC or its lifetime removes it.
            if (!ZenUtil.IsMine(owner))
            {
                return;
            }
            foreach (Player p in ZenUtil.Enemies(owner, pos, 3f, false))
            {
                // Any enemy the eye touches is hit, not only its assigned target. Worked numbers:
                // with a hit radius of 1, contact is anywhere within 1.35 units.
                if (Vector2.Distance(pos, p.transform.position) <= ZenUtil.HitRadius(p) + 0.35f)
                {
                    // Damage is dealt, then the hit is broadcast, then the eye pops locally. The
                    // return makes sure one eye damages only one enemy.
                    ZenUtil.Damage(owner, p, damage, vel);
                    Seraph.SendEyeHit(owner, Index);
                    Pop();
                    return;
                }
            }
        }
    }

    // ==========================================================
    //  BLOCK THIEF: takes one extra block from a seeded enemy donor
    //  and gives it to the player; Undo hands a gained block back.
    // ==========================================================
    public static class BlockThief
    {
        /// <summary>
        /// Counts, per player id, how many blocks Steal has given and Undo has not yet taken back.
        /// It is static, so the counts are shared by every caller.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, int> gained = new System.Collections.Generic.Dictionary<int, int>();

        public static void Steal(Player me)
        {
            // Donors are enemies on another team who have at least one extra block. Ordering by id
            // gives every peer the same list order before the random pick.
            var donors = PlayerManager.instance.players
                .Where(p => p != null && p.teamID != me.teamID && p.data.block.additionalBlocks > 0)
                .OrderBy(p => p.playerID)
                .ToList();
            if (donors.Count > 0)
            {
                // the seed folds in the players' current card counts, so every peer picks the same donor
                int hands = PlayerManager.instance.players.Sum(p => p != null && p.data.currentCards != null ? p.data.currentCards.Count : 0);
                // Worked numbers: player 1 with 12 cards in all hands gives 31337 + 95028 + 4242 =
                // 130607. unchecked lets a very large product wrap around instead of throwing.
                int seed = unchecked(me.playerID * 31337 + hands * 7919 + 4242);
                var rnd = new System.Random(seed);
                Player donor = donors[rnd.Next(donors.Count)];
                donor.data.block.additionalBlocks--;
            }
            // The player gains the block even when no donor exists, so in that case the block
            // comes from nowhere.
            me.data.block.additionalBlocks++;
            int got;
            gained.TryGetValue(me.playerID, out got);
            gained[me.playerID] = got + 1;
        }

        /// <summary>
        /// Does nothing for a player with no recorded gain. Otherwise it lowers both the count and
        /// the player's extra blocks by one; the donor's block count is not changed here.
        /// </summary>
        public static void Undo(Player me)
        {
            int got;
            if (gained.TryGetValue(me.playerID, out got) && got > 0)
            {
                gained[me.playerID] = got - 1;
                // The floor at 0 keeps the count from going negative if the player's extra blocks
                // were lowered elsewhere.
                me.data.block.additionalBlocks = Mathf.Max(0, me.data.block.additionalBlocks - 1);
            }
        }
    }

    // ==========================================================
    //  CLAM'S SLAM (block)
    //
    //  Blocking in the air starts a slam down; the landing deals
    //  area damage around the impact spot, full in the inner ring
    //  and falling off toward the edge.
    // ==========================================================
    public class ClamSlam : BlockAbility
    {
        public const float CooldownSeconds = 4f;
        public const float FallSpeed = 70f;
        public const float MinHeight = 4f;
        public const float MaxHeight = 15f;
        public const float FullRadius = 2f;
        public const float Radius = 5.25f;
        /// <summary>
        /// Equals 1 / (Radius − FullRadius) = 1 / 3.25, so the falloff in RPCA_Slam reaches exactly
        /// 0 at the outer radius.
        /// </summary>
        public const float Falloff = 0.3076923f;
        public const float RecoverTime = 0.4f;

        internal static readonly Color Pearl = new Color(0.95f, 0.9f, 1f, 1f);

        protected override float BaseCooldown
        {
            get { return CooldownSeconds; }
        }

        protected override Color PipColor
        {
            get { return Pearl; }
        }

        protected override bool OnBlockOwner()
        {
            if (player.data.isGrounded)
            {
                return false;   // a slam from the ground is not a slam
            }
            if (UnityEngine.Object.FindObjectsOfType<ClamFx>().Any(f => f != null && f.Owner == player))
            {
                return false;   // this fall is already under way
            }
            // Only the start height travels in the RPC; each peer takes the player from its own
            // lookup.
            NetworkingManager.RPC(typeof(ClamSlam), nameof(RPCA_Clam), player.playerID,
                player.transform.position.y);
            return true;
        }

        // ----- RPCs -----
        [UnboundRPC]
        private static void RPCA_Clam(int playerId, float startY)
        {
            // Runs on every peer and builds a ClamFx there. An unknown player id is ignored.
            Player p = ZenUtil.GetPlayer(playerId);
            if (p == null)
            {
                return;
            }
            var root = new GameObject("Zen_Clam");
            root.transform.SetParent(ZenSprites.Root, false);
            var fx = root.AddComponent<ClamFx>();
            fx.Init(p, startY);
        }

        // the landing: every peer draws the impact, only the owner's client deals the damage
        [UnboundRPC]
        private static void RPCA_Slam(int playerId, float x, float y, float damage, float reach)
        {
            // Ends the fall on every peer first, so the ClamFx objects stop even on clients that
            // deal no damage.
            Player p = ZenUtil.GetPlayer(playerId);
            foreach (ClamFx f in UnityEngine.Object.FindObjectsOfType<ClamFx>())
            {
                if (f != null && f.Owner == p)
                {
                    f.Landed();
                }
            }
            var spot = new Vector2(x, y);
            // Worked numbers: 50 damage against 100 max health gives strength 0.5, a burst size of
            // 5.25 × 2 × 0.9 = 9.45 at reach 1, and a puff speed of 13. An unknown player gives
            // 0.5.
            float strength = p != null
                ? Mathf.Clamp01(damage / Mathf.Max(1f, p.data.maxHealth))
                : 0.5f;
            ZenFx.Burst(spot, new Color(1f, 1f, 1f, 0.8f), 0.5f,
                Radius * reach * 2f * (0.6f + strength * 0.6f), 0.35f);
            ZenFx.Puff(spot, new Color(0.85f, 0.8f, 0.7f), 18, 9f + strength * 8f, 0.3f, 0.6f);
            // From here on only the owner's client acts, so the damage is applied once.
            if (p == null || !ZenUtil.IsMine(p))
            {
                return;
            }
            if (damage <= 0f)
            {
                return;
            }
            foreach (Player e in ZenUtil.Enemies(p, spot, Radius * reach, false))
            {
                float d = Vector2.Distance(spot, e.transform.position);
                // Full damage within 2 × reach; beyond that it drops along 1 − x². At reach 1, d =
                // 3.625 gives x = 0.5 and 75% damage, and d = 5.25 gives 0. At reach 1.5 both
                // radii scale to 3 and 7.875.
                float falloff = d <= FullRadius * reach
                    ? 1f
                    : 1f - Mathf.Pow((d - FullRadius * reach) * Falloff / reach, 2f);
                float dmg = damage * falloff;
                // Enemies found right at or just past the edge can come out at zero or below
                // through rounding, and they are skipped.
                if (dmg <= 0f)
                {
                    continue;
                }
                // The knockback points away from the impact with an upward lift added, so enemies
                // are thrown up and out.
                ZenUtil.Damage(p, e, dmg, (((Vector2)e.transform.position) - spot).normalized + Vector2.up);
            }
        }

        internal static void SendSlam(Player p, Vector2 at, float damage)
        {
            // a second copy widens the blast by half
            var fx = ZenUtil.GetEffect<ClamSlam>(p);
            // With two or more stacks, reach = 5.25 / 3.5 = 1.5. The radius and the full-damage
            // ring both grow by that factor, and the damage itself does not change.
            float reach = fx != null && fx.Stacks >= 2 ? Radius / 3.5f : 1f;
            NetworkingManager.RPC(typeof(ClamSlam), nameof(RPCA_Slam), p.playerID, at.x, at.y, damage, reach);
        }
    }
}
