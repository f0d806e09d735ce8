/*
 * Seats a player hit by cream, slows enemies standing in cream puddles, and turns bullets into
 * cream rounds while the shooter's Creamy effect is White. CreamChair drops onto the victim, adds
 * a SeatLock that holds them in place, and lists their ID in Creamy.Seated and ZenUtil.NoShoot
 * until the chair is destroyed. CreamRound resizes a bullet's trail, hooks a CreamHit into its hit
 * effects, and, if the bullet ends without hitting a player, asks Creamy for a CreamPuddle on the
 * ground below. CreamHit runs on the shooter's client and broadcasts an RPC, so every client slows
 * the victim and adds CreamSplat decals. Chairs, puddles and splats all destroy themselves on
 * ZenCleanup.OnReset.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    public class CreamChair : MonoBehaviour
    {
        private Player victim;
        private SpriteRenderer sr;
        private float life;
        private float age;
        private Vector2 seat;
        private SeatLock seatLock;
        internal static readonly Color Wood = new Color(0.42f, 0.27f, 0.15f, 0.9f);
        /// <summary>
        /// Reads the seat once from the victim's current position. The SeatLock, both ID
        /// registrations and the reset subscription made here are all released in OnDestroy, so
        /// destroying the chair's GameObject is the only teardown needed.
        /// </summary>
        public void Init(Player v, SpriteRenderer r, float time)
        {
            victim = v;
            sr = r;
            life = time;
            seat = v.transform.position;
            seatLock = v.gameObject.AddComponent<SeatLock>();
            seatLock.Init(seat);
            Creamy.Seated.Add(v.playerID);
            ZenUtil.NoShoot.Add(v.playerID);
            ZenCleanup.OnReset += Kill;
            ZenFx.Puff(seat, Wood, 10, 5f, 0.2f, 0.5f);
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            if (seatLock != null) Destroy(seatLock);
            if (victim != null)
            {
                Creamy.Seated.Remove(victim.playerID);
                ZenUtil.NoShoot.Remove(victim.playerID);
            }
        }

        private void Kill()
        {
            // `this != null` uses Unity's destroyed-object check, so a reset that fires after the
            // chair is already gone does nothing.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The chair ends when the victim is missing, is no longer active, or has used up its
            // lifetime. It leaves the same wooden puff it made on arrival.
            if (victim == null || !ZenUtil.IsActive(victim) || age >= life)
            {
                ZenFx.Puff(transform.position, Wood, 10, 5f, 0.2f, 0.5f);
                Destroy(gameObject);
                return;
            }
            // The chair falls from 6 units above the seat to the seat over the first 0.18 s. From
            // 0.18 to 0.35 s it bounces along a sine arc of height 0.15, which peaks at age 0.265,
            // where (0.265-0.18)/0.17 = 0.5. It then rests 0.43 × scale below the seat, and scale
            // is never taken below 0.7.
            float st = Mathf.Clamp01(age / 0.18f);
            float bounce = age < 0.35f ? Mathf.Sin(Mathf.Clamp01((age - 0.18f) / 0.17f) * Mathf.PI) * 0.15f : 0f;
            float scale = Mathf.Max(0.7f, victim.transform.localScale.x);
            transform.position = seat + new Vector2(0f, (1f - st) * 6f + bounce - 0.43f * scale);
            float left = life - age;
            // During the last second, Repeat(time×8, 1) makes the sprite switch between 60% alpha
            // and opaque every 1/16 s, eight cycles per second.
            sr.color = left < 1f && Mathf.Repeat(Time.time * 8f, 1f) > 0.5f ? new Color(1f, 1f, 1f, 0.6f) : Color.white;
        }
    }
    /// <summary>
    /// Holds the player at one point by zeroing their velocity and snapping their position in all
    /// three update phases, so movement from physics or other scripts between phases is undone.
    /// </summary>
    public class SeatLock : MonoBehaviour
    {
        private Player p;
        private Vector2 at;
        public void Init(Vector2 seat)
        {
            at = seat;
            p = GetComponent<Player>();
        }

        private void Hold()
        {
            if (p == null) return;
            ZenUtil.SetVelocity(p, Vector2.zero);
            Vector3 now = p.transform.position;
            // Snaps only when the drift exceeds 0.001 units (a squared distance of 1e-6). The
            // player's z value is kept.
            if (((Vector2)now - at).sqrMagnitude > 1e-6f) p.transform.position = new Vector3(at.x, at.y, now.z);
        }

        private void Update() { Hold(); }
        private void FixedUpdate() { Hold(); }
        private void LateUpdate() { Hold(); }
    }
    public class CreamPuddle : MonoBehaviour
    {
        public const float Width = 2.2f;
        private Player owner;
        private SpriteRenderer sr;
        private float age;
        /// <summary>
        /// A negative value means the puddle is not drying. Once Dry is called, this holds the age
        /// at which drying began.
        /// </summary>
        private float dryAt = -1f;
        public void Init(Player o, Vector2 at)
        {
            owner = o;
            transform.position = at;
            sr = ZenSprites.MakeSprite("Zen_PuddleSprite", ZenSprites.Load("Spr_Puddle.png", Width), at, Color.white, 12);
            sr.transform.SetParent(transform, true);
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        internal void Dry() { if (dryAt < 0f) dryAt = age; }

        private void Update()
        {
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }
            age += Time.deltaTime;
            float grow = Mathf.Clamp01(age / 0.15f);
            // Fades linearly over 0.5 s after Dry. For example, if Dry is called at age 2, then at
            // age 2.25 keep = 1 - 0.25/0.5 = 0.5, and at age 2.5 the puddle is destroyed.
            float keep = dryAt >= 0f ? 1f - (age - dryAt) / 0.5f : 1f;
            if (keep <= 0f)
            {
                Destroy(gameObject);
                return;
            }
            sr.transform.localScale = new Vector3(grow, grow, 1f);
            sr.color = new Color(1f, 1f, 1f, keep);
            // A drying puddle stops slowing players.
            if (dryAt >= 0f) return;
            Vector2 at = transform.position;
            foreach (Player pl in ZenUtil.Enemies(owner, at, Width, false))
            {
                Vector2 d = (Vector2)pl.transform.position - at;
                // Beyond the Width search, a player must be within 1.4 units horizontally, no more
                // than 0.3 units below the puddle's centre, and less than their hit radius plus
                // 0.6 above it.
                if (Mathf.Abs(d.x) <= 1.4000001f && d.y > -0.3f && d.y < ZenUtil.HitRadius(pl) + 0.6f) SlugSlow.Give(pl, 0.4f, Creamy.Cream);
            }
        }
    }
    public class CreamRound : BulletMod
    {
        public const float Thick = 1.35f;
        private Creamy fx;
        private ProjectileHit hit;
        private float damage;
        private bool white;
        private bool grown;
        private bool hitPlayer;
        private Vector2 lastPos;
        private Vector2 lastVel;

        /// <summary>
        /// Does nothing unless the shooter has a Creamy effect that is White at spawn. The white
        /// flag keeps every later step off for ordinary bullets.
        /// </summary>
        protected override void OnBulletStart()
        {
            fx = ZenUtil.GetEffect<Creamy>(shooter);
            if (fx == null || !fx.White) return;
            white = true;
            lastPos = bullet.transform.position;
            hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit != null)
            {
                damage = hit.damage;
                // Reuses any CreamHit already on the bullet and adds it to hit.effects only once,
                // so the hit effect is not registered twice.
                CreamHit ch = bullet.GetComponent<CreamHit>() ?? bullet.AddComponent<CreamHit>();
                ch.shooter = shooter;
                ch.round = this;
                if (hit.effects != null && !hit.effects.Contains(ch)) hit.effects.Add(ch);
            }
            foreach (TrailRenderer trail in bullet.GetComponentsInChildren<TrailRenderer>(true))
            {
                if (!YugeRound.IsOwnTrail(bullet, trail.transform)) continue;
                trail.startWidth *= Thick;
                trail.endWidth *= Thick;
                // The trail lasts at least 0.08 s, then 40% longer. For example, 0.05 becomes 0.08
                // × 1.4 = 0.112. The colour fades from cream to transparent cream.
                trail.time = Mathf.Max(trail.time, 0.08f) * 1.4f;
                trail.startColor = Creamy.Cream;
                trail.endColor = new Color(Creamy.Cream.r, Creamy.Cream.g, Creamy.Cream.b, 0f);
            }
            Apply();
        }

        internal void HitAPlayer() { hitPlayer = true; }

        protected override void OnBulletUpdate()
        {
            if (!white) return;
            // The RayCastTrail is widened only on the first update, so the 1.35 factor is applied
            // once rather than every frame.
            if (!grown)
            {
                grown = true;
                RayCastTrail t = bullet.GetComponentInChildren<RayCastTrail>();
                if (t != null) t.size *= Thick;
            }
            lastPos = bullet.transform.position;
            lastVel = move.velocity;
            Apply();
        }

        private void Apply()
        {
            if (hit == null || fx == null) return;
            // The original damage is stored in OnBulletStart, so the bullet does no damage while
            // the effect is Locking and gets its damage back otherwise. This is checked again on
            // every update.
            hit.damage = fx.Locking ? 0f : damage;
        }

        private void OnDestroy()
        {
            if (!white || hitPlayer || fx == null || !fx.White) return;
            // The last frame's velocity gives the travel direction. A nearly still bullet, with
            // squared speed at or below 0.01, is treated as moving down.
            Vector2 dir = lastVel.sqrMagnitude > 0.01f ? lastVel.normalized : Vector2.down;
            // Starts 0.3 units back along the travel direction and casts 1.5 units straight down
            // against ground layers.
            RaycastHit2D h = Physics2D.Raycast(lastPos - dir * 0.3f, Vector2.down, 1.5f, ZenUtil.GroundMask);
            // Makes no puddle if nothing is hit, if a player is hit, or if the surface normal's y
            // is below 0.6, which is a slope steeper than about 53°.
            if (h.collider == null || h.collider.GetComponentInParent<Player>() != null || h.normal.y < 0.6f) return;
            fx.AddPuddle(h.point + Vector2.up * 0.05f);
        }
    }
    public class CreamHit : RayHitEffect
    {
        public Player shooter;
        internal CreamRound round;
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Handles at most one hit per frame for this bullet.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            if (hit == null || hit.transform == null || shooter == null) return HasToReturn.canContinue;
            Player target = hit.transform.GetComponentInParent<Player>();
            if (target == null) return HasToReturn.canContinue;
            // Marking the round happens before the ownership check, so every client that sees the
            // hit suppresses the puddle.
            if (round != null) round.HitAPlayer();
            // Only the shooter's client sends the RPC, so each hit produces one broadcast.
            if (!ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;
            Creamy c = ZenUtil.GetEffect<Creamy>(shooter);
            if (c == null || !c.White || c.Locking) return HasToReturn.canContinue;
            if (target.teamID == shooter.teamID || !ZenUtil.IsActive(target)) return HasToReturn.canContinue;
            NetworkingManager.RPC(typeof(CreamHit), "RPCA_Slow", target.playerID);
            return HasToReturn.canContinue;
        }

        [UnboundRPC]
        private static void RPCA_Slow(int victimId)
        {
            Player target = ZenUtil.GetPlayer(victimId);
            if (target == null) return;
            // Runs on every client, so the slow and the three splats appear everywhere.
            SlugSlow.Give(target, 2f, Creamy.Cream);
            CreamSplat.Add(target, 3);
        }
    }
    public class CreamSplat : MonoBehaviour
    {
        public const float Life = 4f;
        public const int MaxPerPlayer = 12;
        /// <summary>
        /// The splats on each player, keyed by playerID. Entries become null once a splat destroys
        /// itself and are pruned at the next Add.
        /// </summary>
        private static readonly Dictionary<int, List<CreamSplat>> onPlayer = new Dictionary<int, List<CreamSplat>>();
        private SpriteRenderer sr;
        private float age;

        internal static void Add(Player p, int count)
        {
            List<CreamSplat> list;
            if (!onPlayer.TryGetValue(p.playerID, out list)) onPlayer[p.playerID] = list = new List<CreamSplat>();
            list.RemoveAll(x => x == null);
            for (int i = 0; i < count; i++)
            {
                // Keeps at most 12 splats per player by evicting the oldest. For example, with 11
                // present and count 3, the first new splat makes 12, and each of the next two
                // removes the oldest one.
                if (list.Count >= MaxPerPlayer)
                {
                    if (list[0] != null) Destroy(list[0].gameObject);
                    list.RemoveAt(0);
                }
                SpriteRenderer s = ZenSprites.MakeSprite("Zen_CreamSplat", ZenSprites.Load("Spr_Splat.png", UnityEngine.Random.Range(0.4f, 0.7f)), p.transform.position, Color.white, 17);
                s.transform.SetParent(p.transform, true);
                // Each splat is a child of the player, placed randomly within 0.75 units, with a
                // random size and rotation, so it follows the player.
                s.transform.localPosition = UnityEngine.Random.insideUnitCircle * 0.75f;
                s.transform.rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
                CreamSplat cs = s.gameObject.AddComponent<CreamSplat>();
                cs.sr = s;
                list.Add(cs);
            }
        }

        private void Start() { ZenCleanup.OnReset += Kill; }
        private void OnDestroy() { ZenCleanup.OnReset -= Kill; }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= Life)
            {
                Destroy(gameObject);
                return;
            }
            // Stays opaque until 3.2 s, then fades to zero at 4 s. For example, at age 3.6 the
            // alpha is 0.4/0.8 = 0.5.
            if (sr != null) sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01((Life - age) / 0.8f));
        }
    }
}
