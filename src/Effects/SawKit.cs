/*
 * Implements a thrown saw that homes on enemies and then parks as a solid, damaging obstacle,
 * together with a floating indicator that shows when it is ready and how long it has left to
 * recharge. Also holds two bullet mods: one cycles through five behaviours shot by shot, and the
 * other queues two delayed echoes of a hit's damage. A proximity repel flings enemies away. Hits
 * are decided only where ZenUtil.IsMine holds, and that side then sends RPCs so every client plays
 * the knockback and visuals. Static registries shared by all instances are emptied through
 * ZenCleanup.OnReset handlers, each added once on first use.
 */
using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Extensions;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A small saw floating over the player: red and spinning while Saw Shot is ready,
    /// grey with the seconds left while it recharges.
    /// </summary>
    public class SawCountdown : MonoBehaviour
    {
        /// <summary>
        /// Supplies Ready and Left. If it or the player is destroyed, LateUpdate destroys this
        /// indicator.
        /// </summary>
        private SawShot fx;
        private Player player;
        private Transform icon;
        private SpriteRenderer[] iconRenderers;
        private TextMesh text;
        private static Font font;

        /// <summary>
        /// The indicator is parented to ZenSprites.Root, not to the player, so LateUpdate has to
        /// reposition it every frame. The icon is a 0.55-radius saw look, and the text child sits
        /// just below its centre.
        /// </summary>
        internal static SawCountdown Make(SawShot fx, Player p)
        {
            var obj = new GameObject("Zen_SawCountdown");
            obj.transform.SetParent(ZenSprites.Root, false);
            var c = obj.AddComponent<SawCountdown>();
            c.fx = fx;
            c.player = p;

            var look = SawBlade.MakeLook(obj.transform, 0.55f);
            c.icon = look.transform;
            c.iconRenderers = look.GetComponentsInChildren<SpriteRenderer>(true);

            // The built-in font is loaded once and shared by every indicator.
            if (font == null) font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            var t = new GameObject("Zen_SawCountdownText");
            t.transform.SetParent(obj.transform, false);
            t.transform.localPosition = new Vector3(0f, -0.02f, 0f);
            c.text = t.AddComponent<TextMesh>();
            c.text.font = font;
            c.text.fontSize = 64;
            c.text.characterSize = 0.035f;
            c.text.anchor = TextAnchor.MiddleCenter;
            c.text.alignment = TextAlignment.Center;
            c.text.fontStyle = FontStyle.Bold;
            var mr = t.GetComponent<MeshRenderer>();
            // A TextMesh needs its font's material to render. Sorting order 40 on MostFront draws
            // the digits over the icon, which MakeLook puts at order 16.
            mr.material = font.material;
            mr.sortingLayerName = "MostFront";
            mr.sortingOrder = 40;
            return c;
        }

        private void LateUpdate()
        {
            if (fx == null || player == null) { Destroy(gameObject); return; }
            var active = ZenUtil.IsActive(player);
            // Only toggles when the state actually changes, so the icon is not re-activated every
            // frame.
            if (icon.gameObject.activeSelf != active) icon.gameObject.SetActive(active);
            // Digits show only while the player is active and the shot is recharging.
            text.gameObject.SetActive(active && !fx.Ready);
            if (!active) return;
            // The offset follows the player's scale but is floored at 0.7. Scale 1.5 places the
            // saw 2.85 above the player, and scale 0.4 is clamped to 0.7, giving 1.33.
            var gs = Mathf.Max(0.7f, player.transform.localScale.x);
            transform.position = player.transform.position + new Vector3(0f, 1.9f * gs, 0f);

            var c = fx.Ready ? new Color(0.95f, 0.3f, 0.32f, 1f) : new Color(0.55f, 0.55f, 0.6f, 0.75f);
            foreach (var r in iconRenderers) if (r != null) r.color = c;

            // While ready, the icon spins clockwise at 540 degrees per second.
            if (fx.Ready)
                icon.Rotate(0f, 0f, -540f * Time.deltaTime);
            else
            {
                // Rounds up, so 2.3 seconds left shows "3" and 0.2 shows "1". It never reads "0"
                // while recharging.
                text.text = Mathf.CeilToInt(fx.Left).ToString();
            }
            text.color = Color.white;
        }
    }

    /// <summary>
    /// The saw itself: thrown the way you shot, it turns toward an enemy while it flies.
    /// It cuts and stops at the first enemy it reaches, or stops at a wall, or on its own
    /// after 6 seconds. Once stopped it is solid and cuts anyone touching it, once a second.
    /// Each owner keeps at most two saws; older ones are removed.
    /// </summary>
    public class SawBlade : MonoBehaviour
    {
        /// <summary>
        /// Sizes the look and widens the enemy searches. The parked collider and the precise hit
        /// tests use 1.19 and 1.12 instead.
        /// </summary>
        public const float Radius = 1.4f;
        public const float Speed = 12f;
        /// <summary>
        /// Used both as degrees per second of turning and as the search range for a homing target
        /// in FlyUpdate.
        /// </summary>
        public const float TurnRate = 200f;
        public const float FlyTime = 6f;
        private static GameObject sawPrefab;
        private static bool sawLooked;
        public const float HitEvery = 1f;
        public const int MaxPerPlayer = 2;
        /// <summary>
        /// Registry shared by every saw. Make uses it to cap saws per owner, and RPCA_Stop uses it
        /// to find a saw by id.
        /// </summary>
        private static readonly System.Collections.Generic.List<SawBlade> live =
            new System.Collections.Generic.List<SawBlade>();
        /// <summary>
        /// Set to Time.time by MarkReset and ClearAll.
        /// </summary>
        private static float lastReset = -10f;

        internal static void MarkReset()
        {
            lastReset = Time.time;
        }
        private static bool hooked;

        private Player owner;
        private Transform look;
        private int id;
        private bool flying;
        private bool clearOfWalls;
        private float age;
        private Vector2 vel;
        private static Sprite drawnSaw;

        /// <summary>
        /// On first use, ClearAll is subscribed to the reset event. Destroyed entries are pruned,
        /// then the owner's oldest saws are removed so that after adding there are MaxPerPlayer.
        /// With two already owned, the loop runs 2-2+1 = 1 time and removes mine[0], the earliest
        /// added. With zero or one owned, nothing is removed.
        /// </summary>
        private static SawBlade Make(Player owner, Vector2 at, int id)
        {
            if (!hooked)
            {
                hooked = true;
                ZenCleanup.OnReset += ClearAll;
            }
            live.RemoveAll(b => b == null);
            var mine = live.FindAll(b => b.owner == owner);
            for (int i = 0; i < mine.Count - MaxPerPlayer + 1; i++)
            {
                live.Remove(mine[i]);
                Destroy(mine[i].gameObject);
            }
            var go = new GameObject("Zen_SawBlade");
            go.transform.SetParent(ZenSprites.Root, false);
            go.transform.position = at;
            var s = go.AddComponent<SawBlade>();
            s.owner = owner;
            s.id = id;
            s.look = MakeLook(go.transform, Radius).transform;
            live.Add(s);
            return s;
        }

        /// <summary>
        /// A near-zero direction falls back to right. If the saw spawns overlapping ground,
        /// clearOfWalls starts false, so wall casts are skipped until it has left the ground.
        /// </summary>
        internal static void Fly(Player owner, Vector2 at, Vector2 dir, int id)
        {
            var s = Make(owner, at, id);
            s.flying = true;
            s.vel = (dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.right) * Speed;
            s.clearOfWalls = Physics2D.OverlapCircle(at, 0.84f, ZenUtil.GroundMask) == null;
        }

        /// <summary>
        /// The flying flag makes repeat calls do nothing. Moving the saw to the Default layer and
        /// adding a 1.19-radius CircleCollider2D is what makes a parked saw solid.
        /// </summary>
        private void Stop(Vector2 at)
        {
            if (!flying) return;
            flying = false;
            transform.position = new Vector3(at.x, at.y, 0f);
            gameObject.layer = LayerMask.NameToLayer("Default");
            var col = gameObject.AddComponent<CircleCollider2D>();
            col.radius = 1.19f;
            ZenFx.Puff(at, new Color(1f, 0.85f, 0.5f, 0.9f), 8, 6f, 0.07f, 0.3f);
        }

        /// <summary>
        /// Runs on ZenCleanup.OnReset and destroys every saw of every owner.
        /// </summary>
        private static void ClearAll()
        {
            foreach (var s in live) if (s != null) Destroy(s.gameObject);
            live.Clear();
            lastReset = Time.time;
        }

        /// <summary>
        /// The spin runs everywhere, at 1080 degrees per second in flight and 720 when parked.
        /// Parked cutting happens only where ZenUtil.IsMine(owner) holds.
        /// </summary>
        private void Update()
        {
            if (owner == null) { Destroy(gameObject); return; }
            var dt = Time.deltaTime;
            if (look != null) look.Rotate(0f, 0f, (flying ? -1080f : -720f) * dt);
            if (flying) { FlyUpdate(dt); return; }
            if (!ZenUtil.IsMine(owner)) return;

            var p = (Vector2)transform.position;
            // A coarse search within 3.9 units is refined by an exact distance test. Against a hit
            // radius of 0.5, the cut reaches 1.19 + 0.5 + 0.25 = 1.94.
            foreach (var e in ZenUtil.Enemies(owner, p, Radius + 2.5f))
            {
                if ((((Vector2)e.transform.position) - p).magnitude > 1.19f + ZenUtil.HitRadius(e) + 0.25f) continue;
                // Each victim is cut at most once per HitEvery second. The hits table is shared
                // with the in-flight cut, so a victim struck on arrival waits a second before the
                // parked saw cuts again.
                if (hits.TryGetValue(e.playerID, out var t) && Time.time - t < HitEvery) continue;
                hits[e.playerID] = Time.time;
                var push = (Vector2)e.transform.position - p;
                ZenUtil.Damage(owner, e, ZenUtil.BulletDamage(owner), push);
                // Sends the push direction so every client plays the same knockback through
                // RPCA_Cut.
                NetworkingManager.RPC(typeof(SawBlade), nameof(RPCA_Cut), e.playerID, push.x, push.y);
            }
        }

        /// <summary>
        /// After FlyTime seconds the saw parks where it is. The owner's side broadcasts the stop,
        /// while other sides stop locally and are later moved to the owner's spot by RPCA_Stop.
        /// </summary>
        private void FlyUpdate(float dt)
        {
            age += dt;
            var p = (Vector2)transform.position;
            if (age >= FlyTime) { if (ZenUtil.IsMine(owner)) SendStop(p); else Stop(p); return; }

            Player target = null;
            // Takes the first enemy Enemies yields within TurnRate units.
            foreach (var e in ZenUtil.Enemies(owner, p, TurnRate))
            {
                target = e;
                break;
            }
            if (target != null)
            {
                var to = (Vector2)target.transform.position - p;
                var a = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
                var b = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
                // Turning is capped at TurnRate * dt degrees, about 3.3 degrees per frame at 60
                // fps. The speed stays at 12.
                var na = Mathf.MoveTowardsAngle(a, b, TurnRate * dt) * Mathf.Deg2Rad;
                vel = new Vector2(Mathf.Cos(na), Mathf.Sin(na)) * Speed;
            }

            var step = vel * dt;
            // Keeps re-testing until the saw no longer overlaps ground.
            if (!clearOfWalls) clearOfWalls = Physics2D.OverlapCircle(p, 0.84f, ZenUtil.GroundMask) == null;
            if (clearOfWalls)
            {
                // Sweeps a 0.84 circle over this frame's step. hit.centroid is the circle's centre
                // at contact, so the saw parks against the wall rather than inside it.
                var hit = Physics2D.CircleCast(p, 0.84f, step.normalized, step.magnitude, ZenUtil.GroundMask);
                if (hit.collider != null)
                {
                    var at = hit.centroid;
                    if (ZenUtil.IsMine(owner)) SendStop(at); else Stop(at);
                    return;
                }
            }
            p += step;
            transform.position = new Vector3(p.x, p.y, 0f);

            // Only the owner's side tests hits while flying.
            if (!ZenUtil.IsMine(owner)) return;
            foreach (var e in ZenUtil.Enemies(owner, p, Radius + 2f))
            {
                // The in-flight test is tighter than the parked one: 1.12 plus 60% of the victim's
                // hit radius.
                if ((((Vector2)e.transform.position) - p).magnitude > 1.12f + ZenUtil.HitRadius(e) * 0.6f) continue;
                // Recording the hit here makes the parked saw wait HitEvery before cutting the
                // same victim.
                hits[e.playerID] = Time.time;
                ZenUtil.Damage(owner, e, ZenUtil.BulletDamage(owner), vel);
                NetworkingManager.RPC(typeof(SawBlade), nameof(RPCA_Cut), e.playerID, vel.x, vel.y);
                // The saw stops at the first enemy it cuts.
                SendStop(p);
                return;
            }
        }

        /// <summary>
        /// Stops locally first. The RPC is skipped in offline mode.
        /// </summary>
        private void SendStop(Vector2 at)
        {
            Stop(at);
            if (!PhotonNetwork.OfflineMode) NetworkingManager.RPC(typeof(SawBlade), nameof(RPCA_Stop), id, at.x, at.y);
        }

        [UnboundRPC]
        private static void RPCA_Stop(int id, float x, float y)
        {
            // Saws are matched by the id given to Fly. One that is already parked is moved to the
            // reported spot, so every side agrees on where it rests.
            foreach (var s in live.ToArray())
                if (s != null && s.id == id)
                {
                    if (s.flying) s.Stop(new Vector2(x, y));
                    else s.transform.position = new Vector3(x, y, 0f);
                }
        }

        /// <summary>Clients feel the cut the same as the shooter. Only the push back - no damage.</summary>
        [UnboundRPC]
        private static void RPCA_Cut(int victimId, float ax, float ay)
        {
            // Runs on every client. It plays the effect and the launch but deals no damage.
            var v = ZenUtil.GetPlayer(victimId);
            if (v == null) return;
            ZenFx.Puff(v.transform.position, new Color(0.9f, 0.2f, 0.2f, 0.9f), 8, 6f, 0.08f, 0.35f);
            var a = new Vector2(ax, ay);
            // A zero push falls back to straight up. Otherwise a 0.4 upward bias is added, so a
            // push of (1,0) becomes about (0.93,0.37) and is launched at 30.
            if (a.sqrMagnitude < 0.01f) a = Vector2.up;
            ZenLaunch.Launch(v, (a.normalized + Vector2.up * 0.4f).normalized, 30f, 0.15f, false);
        }


        /// <summary>
        /// The vanilla buzz saw itself - the disc and its red stripe. The game's prefab is
        /// used when it's there, with the parts that would stop dead off it (the prop script,
        /// the motion, the particles and the mask). Anything missing falls back to a drawn disc.
        /// It is scaled to the given radius, so the written radius stays the truth.
        /// </summary>
        internal static GameObject MakeLook(Transform parent, float radius)
        {
            GameObject body = null;
            try
            {
                // sawLooked makes the resource lookup happen only once, even when both loads
                // return null.
                if (!sawLooked)
                {
                    sawLooked = true;
                    sawPrefab = Resources.Load<GameObject>("4 Map Objects/MapObject_Saw_Stat")
                        ?? Resources.Load<GameObject>("4 Map Objects/MapObject_Saw");
                    if (sawPrefab == null) Debug.LogWarning("[EvtaLix] Saw Shot: couldn't find the vanilla saw, using a drawn one.");
                }
                var sprite = sawPrefab != null ? sawPrefab.transform.Find("Sprite") : null;
                if (sprite != null)
                {
                    var holder = new GameObject("Zen_SawHolder");
                    // The copy is made under an inactive holder, so its scripts are not enabled
                    // before the stripping below. DestroyImmediate removes the parts before the
                    // copy is reparented and becomes active.
                    holder.SetActive(false);
                    body = UnityEngine.Object.Instantiate(sprite.gameObject, holder.transform, false);
                    foreach (var ee in body.GetComponentsInChildren<EnableEvent>(true))
                        UnityEngine.Object.DestroyImmediate(ee);
                    foreach (var r in body.GetComponentsInChildren<Rotate>(true))
                        UnityEngine.Object.DestroyImmediate(r);
                    foreach (var ps in body.GetComponentsInChildren<ParticleSystem>(true))
                        UnityEngine.Object.DestroyImmediate(ps.gameObject);
                    var mask = body.GetComponent<SpriteMask>();
                    if (mask != null) UnityEngine.Object.DestroyImmediate(mask);
                    body.transform.SetParent(parent, false);
                    body.transform.localPosition = Vector3.zero;
                    body.transform.localRotation = Quaternion.identity;
                    Destroy(holder);
                    var srr = body.GetComponent<SpriteRenderer>();
                    if (srr != null && srr.sprite != null)
                    {
                        var ex = srr.sprite.bounds.extents.x;
                        // The width is matched to the radius. A sprite with half-width 2.5 and
                        // radius 1.4 gets scale 0.56.
                        if (ex > 0.01f) body.transform.localScale = Vector3.one * (radius / ex);
                        srr.sortingLayerName = "MostFront";
                        srr.sortingOrder = 16;
                        srr.color = new Color(0.86f, 0.25f, 0.28f, 1f);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[EvtaLix] Saw Shot look: " + e.Message);
                body = null;
            }
            if (body == null)
            {
                // DrawnSaw is 96 pixels at 96 per unit, one unit across, so scaling by radius * 2
                // gives a diameter of twice the radius.
                var go = ZenSprites.MakeSprite("Zen_SawSprite", DrawnSaw(), parent.position,
                    new Color(0.86f, 0.25f, 0.28f, 1f), 16);
                go.transform.SetParent(parent, true);
                go.transform.localScale = Vector3.one * radius * 2f;
                body = go.gameObject;
            }
            // Undo the parent's scale so the look keeps its size.
            var ps2 = parent.lossyScale;
            // Dividing by the parent's world scale keeps the look's size. Under a parent of scale
            // 2, the local scale is halved.
            if (ps2.x > 0.001f)
                body.transform.localScale = new Vector3(
                    body.transform.localScale.x / ps2.x, body.transform.localScale.y / ps2.y, 1f);
            return body;
        }

        /// <summary>A round blade for when the vanilla one can't be had.</summary>
        private static Sprite DrawnSaw()
        {
            // The sprite is built once and cached.
            if (drawnSaw != null) return drawnSaw;
            const int res = 96;
            var tex = new Texture2D(res, res, TextureFormat.RGBA32, false);
            const float R = res / 2f;
            for (int y = 0; y < res; y++)
                for (int x = 0; x < res; x++)
                {
                    var dx = x + 0.5f - R;
                    var dy = y + 0.5f - R;
                    // r is the distance from the centre, normalised so the edge is 1.
                    var r = Mathf.Sqrt(dx * dx + dy * dy) / R;
                    // ang is the position within one of eight equal sectors, from 0 to 1.
                    var ang = Mathf.Repeat(Mathf.Atan2(dy, dx) / (2f * Mathf.PI) * 8f, 1f);
                    // The rim radius rises from 0.7 at sector edges to 1.0 at the sector middle,
                    // which forms eight pointed teeth.
                    var toothRim = 0.7f + 0.3f * (1f - Mathf.Abs(ang - 0.5f) * 2f);
                    // The band between 0.2 and 0.62 is left transparent, leaving a hub and a
                    // toothed ring.
                    var inDisc = r < toothRim && !(r > 0.2f && r < 0.62f);
                    tex.SetPixel(x, y, inDisc ? Color.white : new Color(0f, 0f, 0f, 0f));
                }
            tex.Apply();
            drawnSaw = Sprite.Create(tex, new Rect(0, 0, res, res), new Vector2(0.5f, 0.5f), res);
            return drawnSaw;
        }
        /// <summary>
        /// Last cut time for each victim's playerID, kept per saw.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, float> hits =
            new System.Collections.Generic.Dictionary<int, float>();
    }

    public class MixtapeRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            // Adds the reset handler that empties the shot counts, only once.
            if (!hooked)
            {
                hooked = true;
                ZenCleanup.OnReset += () => counter.Clear();
            }
            // Counts bullets per shooter, and track is n % 5, so shots cycle through 0 to 4. The
            // sixth bullet (n = 5) is back on track 0.
            counter.TryGetValue(shooter.playerID, out var n);
            counter[shooter.playerID] = n + 1;
            track = n % 5;

            var proj = bullet.GetComponentInChildren<ProjectileHit>();
            if (proj == null) return;
            // Track 4 appends the vanilla explosive bullet's spawn objects and adds no MixtapeHit.
            if (track == 4)
            {
                var boom = VanillaBullets.Get("Explosive bullet");
                if (boom != null)
                {
                    var effs = proj.objectsToSpawn != null ? proj.objectsToSpawn.ToList() : new System.Collections.Generic.List<ObjectsToSpawn>();
                    effs.AddRange(boom);
                    proj.objectsToSpawn = effs.ToArray();
                }
                return;
            }
            // Reuses an existing MixtapeHit on the bullet and adds it to the projectile's effects
            // only if it is not already listed.
            var eff = bullet.GetComponent<MixtapeHit>() ?? bullet.AddComponent<MixtapeHit>();
            eff.shooter = shooter;
            eff.track = track;
            // The direction is captured at launch for track 1's knockback.
            eff.dir = ((Vector2)move.velocity).normalized;
            if (proj.effects != null && !proj.effects.Contains(eff)) proj.effects.Add(eff);
        }
        private static bool hooked;
        internal int track;
        /// <summary>
        /// Keyed by playerID, and cleared on reset so the cycle restarts at track 0.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, int> counter =
            new System.Collections.Generic.Dictionary<int, int>();
    }

    public class MixtapeHit : RayHitEffect
    {
        public const float SlowTime = 1.5f;
        public const float KnockSpeed = 70f;
        public const float BounceSpeed = 42f;
        public const float StunTime = 1f;
        public Player shooter;
        public int track;
        public Vector2 dir;
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // The frame guard lets only one hit per frame through.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            // Only the shooter's side, where ZenUtil.IsMine holds, decides the hit. Teammates,
            // inactive players and blocking targets are ignored.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;
            var target = hit.transform.GetComponentInParent<Player>();
            if (target == null || target.teamID == shooter.teamID || !ZenUtil.IsActive(target)) return HasToReturn.canContinue;
            if (target.data.block != null && target.data.block.IsBlocking()) return HasToReturn.canContinue;
            // The RPC makes every client apply the same track effect.
            NetworkingManager.RPC(typeof(MixtapeHit), nameof(RPCA_Track), target.playerID, track, dir.x, dir.y);
            return HasToReturn.canContinue;
        }

        [UnboundRPC]
        private static void RPCA_Track(int victimId, int track, float dx, float dy)
        {
            var v = ZenUtil.GetPlayer(victimId);
            if (v == null || !ZenUtil.IsActive(v)) return;
            var d = new Vector2(dx, dy);
            if (d.sqrMagnitude < 0.01f) d = Vector2.right;
            // Track 0 slows for 1.5 s, 1 knocks back along the shot with a slight lift at 70, 2
            // launches straight up at 42, and 3 stuns for 1 s with a star aura. Any other value
            // only bursts.
            switch (track)
            {
                case 0: SlugSlow.Give(v, SlowTime, new Color(0.45f, 0.75f, 1f, 1f)); break;
                case 1: ZenLaunch.Launch(v, (d.normalized + Vector2.up * 0.2f).normalized, KnockSpeed, 0.25f, false); break;
                case 2: ZenLaunch.Launch(v, Vector2.up, BounceSpeed, 0.22f, false); break;
                case 3: if (v.data.stunHandler != null) v.data.stunHandler.AddStun(StunTime); SpellAura.Give(v, SpellAura.Style.Stars, 1f, new Color(1f, 0.9f, 0.4f, 1f)); break;
            }
            ZenFx.Burst(v.transform.position, TrackColor(track), 0.3f, 1.6f, 0.25f);
        }

        internal static Color TrackColor(int t)
        {
            switch (t)
            {
                case 0: return new Color(0.45f, 0.75f, 1f, 0.7f);
                case 1: return new Color(1f, 0.6f, 0.3f, 0.7f);
                case 2: return new Color(0.5f, 1f, 0.5f, 0.7f);
                default: return new Color(1f, 0.9f, 0.4f, 0.7f);
            }
        }
    }

    public static class Repel
    {
        public const float FlingSpeed = 110f;
        public const float FlingTime = 0.3f;
        public const float PerVictimCooldown = 0.6f;
        /// <summary>
        /// Last fling time for each victim's playerID. It is static, so every owner and every
        /// Tremor share one cooldown per victim.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, float> last =
            new System.Collections.Generic.Dictionary<int, float>();

        /// <summary>Launch every enemy in `radius` of `center` away from it, once per victim per 0.6s.</summary>
        internal static void Check(Player owner, Vector2 center, float radius, float speed)
        {
            // Each victim is launched only on the side where ZenUtil.IsMine(victim) holds, and the
            // visuals are then broadcast.
            if (owner == null || PlayerManager.instance == null) return;
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null || p.teamID == owner.teamID || !ZenUtil.IsMine(p) || !ZenUtil.IsActive(p)) continue;
                var pp = (Vector2)p.transform.position;
                // The radius is widened by half the victim's scale. A radius of 1.65 against scale
                // 1 gives 2.15, compared as squares.
                var pr = radius + 0.5f * Mathf.Abs(p.transform.localScale.x);
                var d = pp - center;
                if (d.sqrMagnitude > pr * pr) continue;
                if (last.TryGetValue(p.playerID, out var t) && Time.time - t < PerVictimCooldown) continue;
                last[p.playerID] = Time.time;
                // Pushes away from the centre. At the centre it pushes against the victim's own
                // velocity, and if that is zero too, straight up.
                var dir = d.sqrMagnitude > 0.01f ? d.normalized : -ZenUtil.GetVelocity(p).normalized;
                if (dir.sqrMagnitude < 0.01f) dir = Vector2.up;
                ZenLaunch.Launch(p, (dir + Vector2.up * 0.15f).normalized, speed, FlingTime, false);
                NetworkingManager.RPC(typeof(Repel), nameof(RPCA_Fx), pp.x, pp.y);
            }
        }

        [UnboundRPC]
        private static void RPCA_Fx(float x, float y)
        {
            ZenFx.Burst(new Vector2(x, y), new Color(0.6f, 0.9f, 1f, 0.7f), FlingTime, 2.2f, 0.25f);
            ZenAudio.Play("Sfx_Zap.wav", 0.08f, 0.7f);
        }
    }

    /// <summary>Tremor - flings any enemy that comes close to you away.</summary>
    public class Tremor : StackingEffect
    {
        public const float SizeVsPlayer = 3f;

        private Player player;
        private void Start() { player = GetComponentInParent<Player>(); }

        private void Update()
        {
            if (player == null || !ZenUtil.IsActive(player)) return;
            // The reach is 0.55 times the player's scale times 3, which is 1.65 at scale 1.
            var r = 0.55f * Mathf.Abs(player.transform.localScale.x) * SizeVsPlayer;
            // Speed grows by a quarter per extra stack: 82.5 at one stack, 103.125 at two, 123.75
            // at three.
            Repel.Check(player, player.transform.position, r, 82.5f * (1f + 0.25f * (Stacks - 1)));
        }
    }

    public class EchoRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            var proj = bullet.GetComponentInChildren<ProjectileHit>();
            if (proj == null) return;
            // Reuses an existing EchoHit and registers it on the projectile once, passing on the
            // projectile so the echo can read its damage.
            var eff = bullet.GetComponent<EchoHit>() ?? bullet.AddComponent<EchoHit>();
            eff.shooter = shooter;
            eff.copies = Copies;
            eff.proj = proj;
            if (proj.effects != null && !proj.effects.Contains(eff)) proj.effects.Add(eff);
        }
    }

    public class EchoHit : RayHitEffect
    {
        public Player shooter;
        public int copies = 1;
        public ProjectileHit proj;
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // The frame guard lets only one hit per frame through. The gate below matches
            // MixtapeHit's.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter)) return HasToReturn.canContinue;
            var target = hit.transform.GetComponentInParent<Player>();
            if (target == null || target.teamID == shooter.teamID || !ZenUtil.IsActive(target)) return HasToReturn.canContinue;
            if (target.data.block != null && target.data.block.IsBlocking()) return HasToReturn.canContinue;
            // Uses the projectile's damage times its multiplier, which is floored at 0.01. Without
            // the projectile it falls back to the shooter's bullet damage.
            var full = proj != null ? proj.damage * Mathf.Max(0.01f, proj.dealDamageMultiplierr) : ZenUtil.BulletDamage(shooter);
            if (full <= 0f) return HasToReturn.canContinue;
            // k adds half for each extra copy: 1 copy gives 1, and 3 give 2.
            float k = 1f + 0.5f * (copies - 1);
            // Two echoes follow a hit, at half and quarter of the full damage times k. A 40-damage
            // hit with one copy queues 20 and 10.
            Echoes.Add(shooter, target, full * 0.5f * k, 2f);
            Echoes.Add(shooter, target, full * 0.25f * k, 3f);
            return HasToReturn.canContinue;
        }
    }
}
