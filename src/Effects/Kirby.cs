using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Sonigon;
using Sonigon.Internal;
using ModdingUtils.MonoBehaviours;
using ModdingUtils.RoundsEffects;
using InControl;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.GameModes;
using UnboundLib.Cards;
using UnboundLib.Utils.UI;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Kirby: holding block opens a wind cone in front of the player that pulls enemy
    // shots toward the mouth and swallows them. Releasing (or the 3 s cap) spits a star
    // that homes on the nearest enemy for up to 5 s, turning around cover, and on a hit
    // deals 15 x bullets swallowed and pops. Releasing an empty mouth costs only a short
    // cool-down. Star motion and its hit test run on the owner's client; everyone else
    // follows the positions it sends.
    public class Kirby : BlockAbility
    {
        internal static readonly Color Pink = new Color(0.82f, 0.45f, 0.60f, 1f);
        internal static readonly Color Gold = new Color(0.85f, 0.68f, 0.20f, 1f);

        public const float CooldownSeconds = 6f;
        public const float SfxVolume = 0.25f;
        public const float EmptyCooldown = 1.5f;     // releasing an empty mouth
        public const float HoldToStart = 0.20f;      // a longer press opens the wind
        public const float MaxInhale = 3f;           // auto-spit
        public const float Range = 7f;               // furthest reach of the wind
        public const float ConeDot = 0.45f;          // about the aim
        public const float SuckSpeed = 32f;          // pull speed toward the mouth
        public const float DamagePerBullet = 15f;
        public const int MaxBullets = 20;
        public const float StarLife = 5f;
        public const float StarSpeed = 15f;

        float held;
        float age;
        float sndTimer;
        float aimTimer;
        float moteTimer;
        bool inhaling;
        bool sent;
        int swallowed;
        SpriteRenderer stash;

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => Pink;
        protected override bool OnBlockOwner() { return false; }

        /// <summary>
        /// The mouth sits ahead along the aim, scaled by body size with a floor of 0.7. At scale 1
        /// it is 0.9 units out; on a very small player it is 0.63.
        /// </summary>
        Vector2 Mouth => (Vector2)player.transform.position
            + aim * (0.9f * Mathf.Max(0.7f, Mathf.Abs(player.transform.localScale.x)));

        protected override void Update()
        {
            base.Update();
            if (player == null) return;

            // This runs on every client, so the wind visual is the same for everyone
            if (inhaling) Inhale(Time.deltaTime);

            // Only the owner reads input and decides when to start and spit. Other clients only
            // run the visual inhale above.
            if (!ZenUtil.IsMine(player)) return;

            bool holding = ZenUtil.IsActive(player) && player.data.playerActions != null
                && player.data.playerActions.Block.IsPressed;

            if (!inhaling)
            {
                held = holding ? held + Time.deltaTime : 0f;
                // sent makes a press send RPCA_Start only once, and it clears only on release. So
                // after the 3 s auto-spit, a block that is still held can't reopen the wind until
                // it is let go.
                if (held >= HoldToStart && Ready && !sent)
                {
                    sent = true;
                    Vector2 d = AimDir();
                    // This is sent to everyone, the owner included, so the owner enters the inhale
                    // through the same RPCA_Start path as the others.
                    NetworkingManager.RPC(typeof(Kirby), nameof(RPCA_Start), player.playerID, d.x, d.y);
                }
                // The hold timer restarts from zero on release, so only a continuous 0.2 s press
                // opens the wind.
                if (!holding) sent = false;
                return;
            }

            // Once the spit and end calls are sent, this stops further sends until RPCA_End
            // arrives and clears inhaling. RPCA_Start resets sent to false on every client, the
            // owner included, so an ongoing inhale passes this check.
            if (sent) return;

            aim = AimDir();
            aimTimer -= Time.deltaTime;
            if (aimTimer <= 0f)
            {
                // Keeps up with the held aim on other clients, so the star launches along it
                aimTimer = 0.07f;
                // Every client except the owner is sent the aim, because the owner has just set it
                // locally.
                NetworkingManager.RPC_Others(typeof(Kirby), nameof(RPCA_Aim), player.playerID, aim.x, aim.y);
            }

            bool full = age >= MaxInhale;
            bool lostIt = !holding || !ZenUtil.IsActive(player);
            if (!full && !lostIt) return;

            sent = true;

            // At most 20 bullets count, so a star deals at most 20 × 15 = 300 damage.
            int spit = Mathf.Min(MaxBullets, swallowed);
            // A player who is no longer active spits nothing and takes the short cool-down.
            if (spit > 0 && ZenUtil.IsActive(player))
            {
                cooldownLeft = Cooldown;
                // The star starts out on the nearest enemy
                Player prey = Closest(Mouth);
                NetworkingManager.RPC(typeof(Kirby), nameof(RPCA_Spit),
                    player.playerID, Mouth.x, Mouth.y, aim.x, aim.y, spit, prey != null ? prey.playerID : -1);
            }
            else cooldownLeft = EmptyCooldown; // a tap, or nothing to spit

            NetworkingManager.RPC(typeof(Kirby), nameof(RPCA_End), player.playerID);
        }

        Vector2 AimDir()
        {
            Vector2 d = ZenUtil.AimPoint(player) - (Vector2)player.transform.position;
            // An aim point within 0.5 units of the body gives an unstable direction, so the
            // player's own aim direction is used instead.
            return d.sqrMagnitude > 0.25f ? d.normalized : ZenUtil.AimDirection(player);
        }

        Player Closest(Vector2 from)
        {
            // A radius of 9999 means there is no distance limit. The first enemy returned is taken
            // as the nearest.
            foreach (Player p in ZenUtil.Enemies(player, from, 9999f)) return p; // nearest first
            return null;
        }

        void Inhale(float dt)
        {
            age += dt;
            Vector2 mouth = Mouth;
            float myR = ZenUtil.HitRadius(player);
            float moteR = 0.9f;

            foreach (ProjectileHit ph in UnityEngine.Object.FindObjectsOfType<ProjectileHit>())
            {
                if (ph == null || ph.ownPlayer == null || ph.ownPlayer.teamID == player.teamID) continue;
                Vector2 p = ph.transform.position;
                Vector2 rel = p - (Vector2)player.transform.position;
                float d = rel.magnitude;
                // A bullet within 0.01 of the player's centre has no usable direction, so it skips
                // the cone test. A dot of 0.45 lets through roughly 63° either side of the aim.
                if (d >= 0.01f && Vector2.Dot(rel / Mathf.Max(0.01f, d), aim) < ConeDot) continue;
                if (d > Range) continue;

                float mouthDist = Vector2.Distance(p, mouth);
                if (mouthDist < moteR || d < myR + 0.5f)
                {
                    // Swallowed — quietly, into the mouth. Removing the root removes the
                    // bullet's effects along with it
                    ZenFx.Puff(p, new Color(Pink.r, Pink.g, Pink.b, 0.8f), 3, 3f, 0.08f, HoldToStart);
                    // This runs on every client, so each destroys its own copy and counts its own
                    // swallowed total. Only the owner's count is sent with the spit.
                    // Deactivated first, so it hits nobody before the destroy takes effect.
                    GameObject shot = ph.transform.root.gameObject;
                    shot.SetActive(false);
                    UnityEngine.Object.Destroy(shot);
                    swallowed++;
                }
                else
                {
                    MoveTransform mt = ph.GetComponentInParent<MoveTransform>();
                    if (mt != null)
                    {
                        // Pulled toward the mouth, harder the closer it already is
                        float reach = 1.2f - (d / Range) * 0.5f;
                        Vector2 goal = (mouth - p).normalized * SuckSpeed * reach;
                        // The velocity blends toward the pull instead of snapping to it. At 60 fps
                        // the blend factor is about 0.17 per frame.
                        mt.velocity = Vector3.Lerp(mt.velocity, goal, Mathf.Clamp01(dt * 10f));
                    }
                }
            }

            // Wind rings start out around the aim and rush in to the mouth
            moteTimer -= dt;
            if (moteTimer <= 0f)
            {
                moteTimer = 0.025f;
                // Rings spawn within about ±60° of the aim, 3–7 units from the mouth.
                float plane = Mathf.Atan2(aim.y, aim.x) + UnityEngine.Random.Range(-1.05f, 1.05f);
                Vector2 spot = mouth + new Vector2(Mathf.Cos(plane), Mathf.Sin(plane)) * UnityEngine.Random.Range(3f, 7f);
                Component ring = ZenSprites.MakeSprite("Zen_KirbyWind", ZenSprites.Circle, spot,
                    new Color(0.85f, 0.88f, 0.95f, 0.55f), 12);
                ring.transform.localScale = new Vector3(0.35f, 0.07f, 1f);
                ring.gameObject.AddComponent<WindMote>().Init(this, UnityEngine.Random.Range(0.25f, 0.4f));
            }

            sndTimer -= dt;
            if (sndTimer <= 0f)
            {
                sndTimer = 1.9f;
                ZenAudio.Play("Sfx_Inhale.wav", 0.35f * SfxVolume, 1f);
            }

            // What it holds floats above the head, growing with each shot, until it's spat
            if (stash == null && swallowed > 0)
                stash = ZenSprites.MakeSprite("Zen_KirbyStash", ZenSprites.Load("Spr_Star.png", 1f), player.transform.position, Color.white, 15);
            if (stash != null)
            {
                float scale = Mathf.Max(0.7f, Mathf.Abs(player.transform.localScale.x));
                stash.transform.position = player.transform.position + Vector3.up * (1.2f * scale + 0.4f);
                // The star above the head grows 0.04 per shot, up to the 20-shot cap. For example,
                // 20 shots give 0.35 + 0.8 = 1.15.
                stash.transform.localScale = Vector3.one * (0.35f + 0.04f * Mathf.Min(MaxBullets, swallowed));
                // It turns half a circle per second of inhaling.
                stash.transform.rotation = Quaternion.Euler(0f, 0f, age * 180f);
            }
        }

        internal Vector2 MouthPos => Mouth;

        static Kirby On(Player p) => p == null ? null : p.GetComponentInChildren<Kirby>();

        [UnboundRPC]
        static void RPCA_Start(int id, float ax, float ay)
        {
            Kirby k = On(ZenUtil.GetPlayer(id));
            if (k == null) return;
            // The state is reset on every client, so all of them count swallowed shots from zero
            // for this inhale.
            k.inhaling = true; k.age = 0f; k.swallowed = 0; k.sndTimer = 0f; k.sent = false;
            k.aim = new Vector2(ax, ay);
            // This entry is removed only in EndInhale, so every path that stops an inhale has to
            // go through it. If it doesn't, the player stays unable to shoot.
            ZenUtil.NoShoot.Add(id);     // no shooting while it's swallowing
        }

        [UnboundRPC]
        static void RPCA_Aim(int id, float ax, float ay)
        {
            Kirby k = On(ZenUtil.GetPlayer(id));
            if (k != null) k.aim = new Vector2(ax, ay);
        }

        [UnboundRPC]
        static void RPCA_End(int id)
        {
            Kirby k = On(ZenUtil.GetPlayer(id));
            if (k != null) k.EndInhale();
        }

        void EndInhale()
        {
            inhaling = false;
            held = 0f;
            swallowed = 0;
            if (stash != null) UnityEngine.Object.Destroy(stash.gameObject);
            stash = null;
            if (player != null) ZenUtil.NoShoot.Remove(player.playerID);
        }

        [UnboundRPC]
        static void RPCA_Spit(int id, float x, float y, float dx, float dy, int count, int targetId)
        {
            Player p = ZenUtil.GetPlayer(id);
            Kirby k = On(p);
            if (k == null) return;
            Component c = ZenSprites.MakeSprite("Zen_KirbyStar", ZenSprites.Load("Spr_Star.png", 1f),
                new Vector2(x, y), Color.white, 15);
            KirbyStar star = c.gameObject.AddComponent<KirbyStar>();
            star.Init(p, k, new Vector2(dx, dy), count, targetId);
            k.stars.Add(star);
            ZenAudio.Play("Sfx_Spit.wav", 0.5f * SfxVolume, 1f);
            ZenFx.Burst(new Vector2(x, y), new Color(Gold.r, Gold.g, Gold.b, 0.7f), 0.4f, 2.5f, SfxVolume);
        }

        [UnboundRPC]
        internal static void RPCA_StarPos(int id, int serial, float x, float y, float vx, float vy)
        {
            Kirby k = On(ZenUtil.GetPlayer(id));
            if (k == null) return;
            foreach (KirbyStar st in k.stars)
            {
                if (st != null && st.serial == serial) st.NetPos(new Vector2(x, y), new Vector2(vx, vy));
            }
        }

        [UnboundRPC]
        internal static void RPCA_StarPop(int id, int serial, float x, float y)
        {
            Kirby k = On(ZenUtil.GetPlayer(id));
            Vector2 at = new Vector2(x, y);
            ZenFx.Burst(at, new Color(Gold.r, Gold.g, Gold.b, 0.85f), 0.6f, 4f, 0.3f);
            ZenFx.Puff(at, new Color(0.95f, 0.85f, 0.45f, 0.9f), 14, 9f, 0.16f, 0.45f);
            ZenAudio.Play("Sfx_Pop.wav", 0.1125f, 1f);
            // The pop effects play even if the ability is gone, so the burst is still seen.
            if (k == null) return;
            // The list is copied because stars are destroyed while it is walked. Destroyed stars
            // compare equal to null afterwards, so RemoveAll also clears those.
            foreach (KirbyStar st in k.stars.ToArray())
            {
                if (st != null && st.serial == serial) UnityEngine.Object.Destroy(st.gameObject);
            }
            k.stars.RemoveAll(s => s == null || s.serial == serial);
        }

        protected override void ResetSpawns()
        {
            // Ending through EndInhale also lifts the shooting block and removes the stash sprite.
            if (inhaling) EndInhale();
            foreach (KirbyStar st in stars)
            {
                if (st != null) UnityEngine.Object.Destroy(st.gameObject);
            }
            stars.Clear();
        }

        internal Vector2 aim = Vector2.right;
        internal readonly List<KirbyStar> stars = new List<KirbyStar>();

        // A wind ring rushing in to the mouth, fading in and out as it goes
        private class WindMote : UnityEngine.MonoBehaviour
        {
            Kirby k;
            float life;
            float age;
            Vector2 start;
            SpriteRenderer sr;

            public void Init(Kirby k, float life)
            {
                this.k = k;
                this.life = life;
                start = transform.position;
                sr = GetComponent<SpriteRenderer>();
            }

            void Update()
            {
                age += Time.deltaTime;
                // A ring removes itself as soon as the inhale ends on this client, so no wind
                // lingers after the spit.
                if (k == null || !k.inhaling || k.player == null || age >= life)
                {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
                float u = age / life;
                Vector2 goal = k.MouthPos;
                // Easing by u squared makes the ring start slowly and rush in at the end.
                Vector2 pos = Vector2.Lerp(start, goal, u * u);
                Vector2 d = goal - pos;
                transform.position = pos;
                transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
                Color c = sr.color;
                // The alpha follows a sine over the ring's life, so it is zero at the start and
                // end and peaks halfway.
                c.a = 0.55f * Mathf.Sin(u * Mathf.PI);
                sr.color = c;
            }
        }
    }

    // The swallowed projectiles, spat back out as one star. It flies along the aim it
    // was spat with and homes on its target (or the nearest enemy once that one is
    // gone), steering around ground through a navigation grid. The owner's client moves
    // it and sends its position to the rest, who only follow what they're told. It slides
    // along walls, pops on the first enemy it touches, and pops after 5 s regardless.
    public class KirbyStar : UnityEngine.MonoBehaviour
    {
        static readonly Dictionary<int, int> nextSerial = new Dictionary<int, int>();
        internal int serial;
        Player owner;
        Kirby ability;
        int count;
        int targetId;
        float age;
        float sendTimer;
        float pathTimer;
        float gridTimer;
        float size;
        Vector2 vel;
        Vector2 netPos;
        Vector2 netVel;
        bool popped;

        const float WallRadius = 0.32f;

        public void Init(Player owner, Kirby ability, Vector2 dir, int count, int targetId)
        {
            this.owner = owner;
            this.ability = ability;
            this.count = count;
            this.targetId = targetId;
            // Serials are offset by the owner's player id so stars from different players don't
            // collide while the counter stays under 100000. For example, player 2's seventh star
            // gets 7 + 200000 = 200007.
            nextSerial.TryGetValue(owner.playerID, out int n);
            nextSerial[owner.playerID] = ++n;
            serial = n + owner.playerID * 100000;
            vel = dir.normalized * Kirby.StarSpeed;
            netPos = transform.position;
            netVel = vel;
            // A fuller mouthful of bullets makes a visibly bigger star
            size = Mathf.Min(3f, 1.1f + 0.1f * count);
            transform.localScale = Vector3.one * size;
            // OnDestroy unsubscribes this handler, so a reset never reaches a star that was
            // already removed.
            ZenCleanup.OnReset += Kill;
        }

        void OnDestroy() { ZenCleanup.OnReset -= Kill; }

        void Kill()
        {
            // Unity's null check is also true for a destroyed object. This covers a reset that
            // fires after the star is gone.
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        internal void NetPos(Vector2 p, Vector2 v)
        {
            netPos = p;
            netVel = v;
        }

        void Update()
        {
            if (owner == null || popped)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            float dt = Time.deltaTime;
            age += dt;
            transform.rotation = Quaternion.Euler(0f, 0f, -age * 420f);
            // It pulses while it flies
            float breathe = 1f + Mathf.Sin(age * 18f) * 0.05f;
            transform.localScale = Vector3.one * size * breathe;

            // Gold sparks trickle off, sized to the star
            if (UnityEngine.Random.value < 0.6f)
                ZenFx.Puff(transform.position, new Color(0.95f, 0.80f, 0.35f, 0.7f), 1, 1.2f, 0.10f + size * 0.04f, 0.35f);

            if (!ZenUtil.IsMine(owner))
            {
                // Between updates, which come about every 0.06 s, the position is carried forward
                // by the last sent velocity and then eased toward it.
                netPos += netVel * dt;
                transform.position = Vector2.Lerp(transform.position, netPos, Mathf.Clamp01(dt * 14f));
                return;
            }

            // Only the owner ends a star by age. Other clients remove it when the pop call
            // arrives.
            if (age >= Kirby.StarLife)
            {
                Pop();
                return;
            }

            // If its target is gone it switches to the nearest enemy
            Player prey = ZenUtil.GetPlayer(targetId);
            if (prey == null || !ZenUtil.IsActive(prey))
            {
                prey = null;
                foreach (Player p in ZenUtil.Enemies(owner, transform.position, 9999f)) { prey = p; break; }
                if (prey != null) { targetId = prey.playerID; }
            }

            Vector2 pos = transform.position;
            Vector2 heading = vel.normalized;

            if (prey != null)
            {
                // Around cover it follows the navigation grid toward the target
                gridTimer -= dt;
                if (gridTimer <= 0f)
                {
                    gridTimer = 1f;
                    StarNav.Build();
                }
                pathTimer -= dt;
                if (pathTimer <= 0f)
                {
                    pathTimer = 0.15f;
                    StarNav.Flood(prey.transform.position);
                }
                heading = StarNav.Steer(pos, prey.transform.position, WallRadius);
            }

            // it turns smoothly instead of snapping onto the new heading
            vel = Vector2.Lerp(vel, heading * Kirby.StarSpeed, Mathf.Clamp01(dt * 7f));
            // When the heading reverses, the blend can pass near zero speed, so the star then
            // jumps straight to full speed on the new heading.
            if (vel.sqrMagnitude < 1f) vel = heading * Kirby.StarSpeed;

            Vector2 next = vel * dt;
            RaycastHit2D hit = Physics2D.CircleCast(pos, WallRadius, next.normalized, next.magnitude, ZenUtil.GroundMask);
            // The ground mask can include player colliders. Those don't count as walls here,
            // because hits on players are handled below.
            if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null)
            {
                // Against a wall it stops at the surface and slides along it if the
                // leftover is clear
                pos = hit.centroid + hit.normal * 0.02f;
                Vector2 slide = next - Vector2.Dot(next, hit.normal) * hit.normal;
                if (Physics2D.CircleCast(pos, WallRadius, slide.normalized, slide.magnitude, ZenUtil.GroundMask).collider == null)
                    pos += slide;
                // Only the part of the velocity going into the wall is dropped, so the star keeps
                // sliding.
                vel -= Vector2.Dot(vel, hit.normal) * hit.normal;
            }
            else pos += next;
            transform.position = pos;

            sendTimer -= dt;
            if (sendTimer <= 0f)
            {
                sendTimer = 0.06f;
                NetworkingManager.RPC_Others(typeof(Kirby), nameof(Kirby.RPCA_StarPos),
                    owner.playerID, serial, pos.x, pos.y, vel.x, vel.y);
            }

            foreach (Player p in ZenUtil.Enemies(owner, pos, 6f))
            {
                // The star is wide, so it counts at its edge, not its middle
                if (Vector2.Distance(pos, p.transform.position) > ZenUtil.HitRadius(p) * 0.8f + size * 0.42f) continue;
                bool blocked = p.data.block != null && p.data.block.IsBlocking();
                // A blocking enemy takes no damage, but the star still pops.
                if (!blocked) ZenUtil.Damage(owner, p, Kirby.DamagePerBullet * count, vel);
                Pop();
                return;
            }
        }

        void Pop()
        {
            // The owner can reach Pop from both the age check and a hit, so this makes sure the
            // pop call goes out only once.
            if (popped) return;
            popped = true;
            NetworkingManager.RPC(typeof(Kirby), nameof(Kirby.RPCA_StarPop),
                owner.playerID, serial, transform.position.x, transform.position.y);
        }
    }

    // A coarse grid over the arena marking the cells taken by ground, plus a
    // breadth-first distance field flooded outward from a target. It's only ever
    // computed on the owner's client.
    internal static class StarNav
    {
        const float Cell = 0.7f;
        /// <summary>
        /// The grid spans x from −38 to about 38.3 and y from −23 to about 23.2 (109 × 0.7 and 66 ×
        /// 0.7). Ground outside that area is not on the grid.
        /// </summary>
        const float MinX = -38f, MinY = -23f;
        const int NX = 109, NY = 66;

        static readonly bool[] blocked = new bool[NX * NY];
        static readonly int[] dist = new int[NX * NY];
        static readonly Queue<int> queue = new Queue<int>();

        static Vector2 Center(int x, int y) => new Vector2(MinX + (x + 0.5f) * Cell, MinY + (y + 0.5f) * Cell);

        static bool ToCell(Vector2 p, out int x, out int y)
        {
            x = Mathf.FloorToInt((p.x - MinX) / Cell);
            y = Mathf.FloorToInt((p.y - MinY) / Cell);
            return x >= 0 && y >= 0 && x < NX && y < NY;
        }

        static float builtAt = -99f;

        public static void Build()
        {
            // rebuilt at most about once a second, however many stars ask for it
            if (Time.time - builtAt < 0.9f) return;
            builtAt = Time.time;
            int mask = ZenUtil.GroundMask;
            for (int y = 0; y < NY; y++)
            {
                for (int x = 0; x < NX; x++)
                {
                    // The 0.4 radius is a little wider than half a cell (0.35), so cells touching
                    // ground count as blocked.
                    Collider2D col = Physics2D.OverlapCircle(Center(x, y), 0.4f, mask);
                    blocked[y * NX + x] = col != null && col.GetComponentInParent<Player>() == null;
                }
            }
        }

        // distance-to-target at every passable cell (4-connected)
        public static void Flood(Vector2 target)
        {
            for (int i = 0; i < dist.Length; i++) dist[i] = int.MaxValue;
            queue.Clear();
            // With the target off the grid, every cell stays at MaxValue, and Steer then falls
            // back to flying straight at the target.
            if (!ToCell(target, out int tx, out int ty)) return; // target off the grid
            int start = ty * NX + tx;
            dist[start] = 0;
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                int cur = queue.Dequeue();
                int cx = cur % NX, cy = cur / NX;
                int d = dist[cur] + 1;
                for (int i = 0; i < 4; i++)
                {
                    int nx = cx + (i == 0 ? 1 : i == 1 ? -1 : 0);
                    int ny = cy + (i == 2 ? 1 : i == 3 ? -1 : 0);
                    if (nx < 0 || ny < 0 || nx >= NX || ny >= NY) continue;
                    int n = ny * NX + nx;
                    // Breadth-first search gives each cell its shortest step count on its first
                    // visit. Skipping cells that are already as close stops them being queued
                    // twice.
                    if (blocked[n] || dist[n] <= d) continue;
                    dist[n] = d;
                    queue.Enqueue(n);
                }
            }
        }

        // the direction to fly this frame: straight at the target when clear, otherwise
        // downhill on the flood field
        public static Vector2 Steer(Vector2 from, Vector2 target, float radius)
        {
            Vector2 direct = target - from;
            float full = direct.magnitude;
            // Any direction will do here.
            if (full < 0.01f) return Vector2.right; // it's on the player; it'll pop this frame
            if (Clear(from, target, radius)) return direct / full;

            // A star off the grid has no field to follow, so it flies straight at the target.
            if (!ToCell(from, out int cx, out int cy)) return direct / full;
            bool found = false;
            // The walk follows at most 14 cells downhill and stops at the furthest one that is
            // still in clear line of sight.
            for (int iter = 0; iter < 14; iter++)
            {
                // the downhill neighbour, diagonals included
                int best = Get(cx, cy); int bx = cx, by = cy;
                for (int side = 0; side < 8; side++)
                {
                    int nx = cx + (side == 0 ? 1 : side == 1 ? -1 : side == 4 || side == 5 ? 1 : side == 6 || side == 7 ? -1 : 0);
                    int ny = cy + (side == 2 ? 1 : side == 3 ? -1 : side == 4 || side == 6 ? 1 : side == 5 || side == 7 ? -1 : 0);
                    int d = Get(nx, ny);
                    // A strict less-than means unreached cells, left at MaxValue, are never
                    // chosen.
                    if (d < best) { best = d; bx = nx; by = ny; }
                }
                if (bx == cx && by == cy) break; // the flood can't get any closer
                cx = bx; cy = by;
                Vector2 wp = Center(cx, cy);
                // The first downhill cell is always taken, even out of sight, so the star still
                // moves off when cover blocks every nearby cell.
                if (iter > 0 && !Clear(from, wp, radius)) break; // aim at the furthest cell still in view
                target = wp;
                found = true;
            }
            if (!found) return direct / full;
            Vector2 back = target - from;
            if (back.sqrMagnitude > 0.0001f) return back.normalized;
            return direct / full;
        }

        /// <summary>
        /// Cells off the grid read as unreachable.
        /// </summary>
        static int Get(int x, int y) => x >= 0 && y >= 0 && x < NX && y < NY ? dist[y * NX + x] : int.MaxValue;

        static bool Clear(Vector2 a, Vector2 b, float r)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.01f) return true;
            // All hits are collected, so a player collider in front can't hide ground behind it.
            RaycastHit2D[] hits = Physics2D.CircleCastAll(a, r, d / len, len, ZenUtil.GroundMask);
            foreach (RaycastHit2D h in hits)
            {
                if (h.collider != null && h.collider.GetComponentInParent<Player>() == null) return false;
            }
            return true;
        }
    }
}
