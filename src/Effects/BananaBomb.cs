/*
 * A key ability that throws a bouncing banana on the first press and, on a second press while it
 * is still flying, splits it into three small bananas. The owner's client decides what happens and
 * sends RPCs; every client then spawns the same projectiles and plays the same effects, while only
 * the owner applies damage in Explode. The out_ flag links the two presses: it lets the second
 * press skip the cooldown. The cooldown starts either at the split or when the big banana's own Go
 * calls back into Exploded.
 */
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Throw a bouncing banana; press again to split it into three little ones
    public class BananaBomb : KeyAbility
    {
        public const float CooldownSeconds = 8f;
        public const float ThrowSpeed = 22f;
        public const float Fuse = 1.5f;
        public const float BigDamage = 60f, BigRadius = 4.5f;
        public const float MiniDamage = 35f, MiniRadius = 3f;
        public const float MiniFuse = 1f;
        internal static readonly Color Boom = new Color(0.9f, 0.55f, 0.1f, 0.9f);

        protected override KeyCode Key => Plugin.BananaKey.Value;
        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => new Color(0.85f, 0.75f, 0.2f, 1f);
        /// <summary>
        /// Points at the big banana in flight; RPCA_Throw sets it on every client holding this
        /// effect, and Go, the split or a reset clears it. A destroyed banana reads as null through
        /// Unity's overloaded comparison.
        /// </summary>
        internal BananaProjectile banana; // synced clients keep one too
        /// <summary>
        /// True from the throw until the split, the banana's own explosion or a reset; while it is
        /// true the key acts as the split trigger.
        /// </summary>
        private bool out_;

        /// <summary>
        /// While a banana is out, the press must reach the split branch, so the cooldown is
        /// bypassed exactly then.
        /// </summary>
        protected override bool IgnoresCooldown() => out_;

        protected override bool OnActivateOwner()
        {
            // A fresh throw happens when nothing is out, or when out_ is still set but the banana
            // object is already gone, so a lost banana never leaves the key stuck.
            if (!out_ || banana == null)
            {
                // The throw starts 0.6 units above the player's centre.
                Vector2 o = (Vector2)player.transform.position + Vector2.up * 0.6f;
                Vector2 dir = ZenUtil.AimPoint(player) - o;
                // An aim point within 0.1 units of the origin (squared length 0.01) gives no
                // usable direction, so the throw falls back to straight right.
                dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.right;
                // The 4 unit upward kick makes the arc; aiming straight right gives a starting
                // velocity of (22, 4), which a gravity of 28 then bends down.
                Vector2 vel = dir * ThrowSpeed + Vector2.up * 4f;
                out_ = true;
                // Position and velocity are computed once here and sent as plain floats, so every
                // client starts the banana from the same state.
                NetworkingManager.RPC(typeof(BananaBomb), nameof(RPCA_Throw), player.playerID, o.x, o.y, vel.x, vel.y);
                return false; // cooldown starts only when it actually goes off
            }
            else
            {
                // The split point is read from the owner's copy of the banana and sent along, so
                // all clients spawn the minis at the same spot.
                Vector2 at = (Vector2)banana.transform.position;
                out_ = false;
                NetworkingManager.RPC(typeof(BananaBomb), nameof(RPCA_Split), player.playerID, at.x, at.y);
                return true;
            }
        }

        // The banana exploded on its own (fuse, or hitting an enemy): the pip starts cooling now, not sooner.
        internal void Exploded()
        {
            // Skips if the split already cleared out_, so one throw never sets the cooldown twice.
            if (!out_) return;
            out_ = false;
            // Sets the countdown directly because the throw itself returned false and started no
            // cooldown.
            cooldownLeft = Cooldown;
        }

        protected override void ResetSpawns()
        {
            out_ = false;
            // Destroying the banana also ends its fuse, so after a reset it can neither explode
            // late nor call Exploded.
            if (banana != null) Destroy(banana.gameObject);
            banana = null;
        }

        [UnboundRPC]
        private static void RPCA_Throw(int ownerId, float x, float y, float vx, float vy)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            // A client may lack the effect; the banana is then still spawned with no ability link,
            // so it explodes but never reports back.
            BananaBomb b = ZenUtil.GetEffect<BananaBomb>(owner);
            if (owner == null) return;
            // Replace a leftover banana instead of leaving it behind
            if (b != null && b.banana != null) Destroy(b.banana.gameObject);
            BananaProjectile p = ZenSprites.MakeSprite("Zen_Banana", ZenSprites.Load("Spr_Banana.png", 1.3f), new Vector2(x, y), Color.white, 15)
                .gameObject.AddComponent<BananaProjectile>();
            // false marks the big banana: longer fuse, bigger blast and early detonation on enemy
            // contact.
            p.Init(owner, new Vector2(vx, vy), false, b);
            if (b != null) b.banana = p;
        }

        [UnboundRPC]
        private static void RPCA_Split(int ownerId, float x, float y)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            BananaBomb b = ZenUtil.GetEffect<BananaBomb>(owner);
            // The big banana is removed before the minis spawn, so it can no longer reach its own
            // Go and explode as well.
            if (b != null && b.banana != null) { Destroy(b.banana.gameObject); b.banana = null; }
            if (owner == null) return;
            Vector2 at = new Vector2(x, y);
            ZenFx.Puff(at, new Color(0.9f, 0.85f, 0.3f, 0.9f), 8, 4f, 0.12f, 0.4f);
            // Fixed launch velocities, one straight up at 16 and two at 7 sideways and 13 up, so
            // the minis fan out the same way whatever the aim.
            Vector2[] dirs = { new Vector2(-7f, 13f), new Vector2(0f, 16f), new Vector2(7f, 13f) };
            // Minis get a null ability, so their explosions never touch the cooldown or the banana
            // field.
            foreach (Vector2 d in dirs)
                ZenSprites.MakeSprite("Zen_MiniBanana", ZenSprites.Load("Spr_Banana.png", 0.75f), at, Color.white, 15)
                    .gameObject.AddComponent<BananaProjectile>().Init(owner, d, true, null);
        }

        internal static void Explode(Player owner, Vector2 at, float damage, float radius)
        {
            // Visuals play on every client and scale with the blast radius: the outer burst spans
            // 2.2 radii, 9.9 units for the big banana's 4.5.
            ZenFx.Burst(at, Boom, 0.4f, radius * 2.2f, 0.35f);
            ZenFx.Burst(at, new Color(1f, 0.85f, 0.4f, 0.8f), 0.3f, radius * 1.3f, 0.2f);
            ZenFx.Puff(at, new Color(0.3f, 0.3f, 0.3f, 0.8f), 10, 7f, 0.25f, 0.6f);
            // Damage is dealt only on the owner's client, so each hit is applied once across the
            // network.
            if (owner == null || !ZenUtil.IsMine(owner)) return;
            // The search reaches 0.5 beyond the blast radius, catching players whose body overlaps
            // the edge; ToArray copies the result before damage is applied.
            foreach (Player e in ZenUtil.Enemies(owner, at, radius + 0.5f, false).ToArray())
                ZenUtil.Damage(owner, e, damage, (Vector2)e.transform.position - at);
        }
    }

    // The banana flies on its own: arc, wall bounces, ground slides. An enemy touching the big one blows it early.
    public class BananaProjectile : MonoBehaviour
    {
        /// <summary>
        /// Downward acceleration in units per second squared, applied only while the banana is not
        /// resting.
        /// </summary>
        public const float Gravity = 28f;
        private Player owner;
        private BananaBomb fx;
        private Vector2 vel;
        /// <summary>
        /// resting freezes movement but not the fuse; done makes Go run once and makes the next
        /// Update destroy the object.
        /// </summary>
        private bool mini, resting, done;
        private int bounces;
        private float age, fuse;

        /// <summary>
        /// Must be called right after AddComponent; until then owner is null and Update would
        /// destroy the object. Subscribing to the reset event lets a round reset remove bananas
        /// still in play.
        /// </summary>
        public void Init(Player o, Vector2 v, bool isMini, BananaBomb ability)
        {
            owner = o; vel = v; mini = isMini; fx = ability;
            fuse = mini ? BananaBomb.MiniFuse : BananaBomb.Fuse;
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy() => ZenCleanup.OnReset -= Kill;
        /// <summary>
        /// The this != null check covers the event firing for a component that is already
        /// destroyed.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (owner == null || done) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            age += dt;
            // The fuse check comes first, so a resting banana still goes off on time.
            if (age >= fuse) { Go(); return; }

            // Blow early if an enemy comes close - skipped in the first 0.1 seconds
            if (!mini && age > 0.1f)
            {
                // Enemies within 3 units are candidates; contact within the player's hit radius
                // plus 0.5 is what triggers the blast.
                foreach (Player p in ZenUtil.Enemies(owner, (Vector2)transform.position, 3f, false))
                {
                    if (Vector2.Distance((Vector2)transform.position, (Vector2)p.transform.position) <= ZenUtil.HitRadius(p) + 0.5f)
                    { Go(); return; }
                }
            }

            // Blink faster as the fuse runs out
            float left = fuse - age;
            var sr = GetComponent<SpriteRenderer>();
            // With under one second left the tint flashes, at 6 per second rising to 20 at zero;
            // with 0.5 seconds left the rate is 6 + 0.5 × 14 = 13.
            if (sr != null) sr.color = left < 1f && (Mathf.Repeat(Time.time * (6f + (1f - left) * 14f), 1f) > 0.5f) ? new Color(1f, 0.5f, 0.4f) : Color.white;

            if (resting) return;
            vel.y -= Gravity * dt;
            Vector2 pos = transform.position;
            Vector2 step = vel * dt;
            float rad = mini ? 0.25f : 0.45f;
            // The ray reaches one body radius past the step, so the banana stops at its surface
            // instead of sinking its centre into the wall.
            var hit = Physics2D.Raycast(pos, step.normalized, step.magnitude + rad, ZenUtil.GroundMask);
            // Hits on player colliders are ignored, so the banana passes through bodies and relies
            // on the contact check above.
            if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null)
            {
                // Moves out along the surface normal by the radius, leaving the banana just
                // touching the surface.
                pos = hit.point + hit.normal * rad;
                // Each bounce keeps 45 percent of the speed: a 10 unit per second impact rebounds
                // at 4.5.
                vel = Vector2.Reflect(vel, hit.normal) * 0.45f;
                bounces++;
                // The big banana settles after its third bounce and the mini after its second, or
                // earlier once the rebound drops under 2.5 units per second.
                if (bounces > (mini ? 1 : 2) || vel.magnitude < 2.5f)
                {
                    resting = hit.normal.y > 0.5f; // rests only on floors; off walls it keeps sliding
                    // On a wall the speed halves and flight continues, so it slides down until it
                    // reaches a floor.
                    if (!resting) vel *= 0.5f; else vel = Vector2.zero;
                }
            }
            else pos += step;
            transform.position = pos;
            // Spins against its horizontal motion, 30 degrees per second per unit of speed.
            transform.Rotate(0f, 0f, -vel.x * 30f * dt);
        }

        private void Go()
        {
            // Both the fuse and the contact check call Go; done makes any later call a no-op.
            if (done) return;
            done = true;
            BananaBomb.Explode(owner, transform.position, mini ? BananaBomb.MiniDamage : BananaBomb.BigDamage, mini ? BananaBomb.MiniRadius : BananaBomb.BigRadius);
            // Only a big banana that the ability still tracks reports back; minis and replaced
            // bananas do not.
            if (!mini && fx != null && fx.banana == this)
            {
                fx.banana = null;
                if (ZenUtil.IsMine(owner)) fx.Exploded(); // only the owner's cooldown, not the synced twin's
            }
            Destroy(gameObject);
        }
    }
}
