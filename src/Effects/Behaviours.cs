/*
 * Harmony patches and components that carry out card effects: slow immunity, a recoil mark, impact
 * rounds, a bullet ring and a saw-blade shot. The slow patches check Immunity first and then veto
 * or neutralise the game's slow handling. Per-player state for the recoil mark and the black holes
 * sits in static dictionaries keyed by playerID, and ZenCleanup.OnReset clears it. The owning
 * client of a player usually makes each decision. It then broadcasts an UnboundRPC, and every
 * client applies the visible result with its own clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using Photon.Pun;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    [HarmonyPatch(typeof(CharacterStatModifiers), "GetSlow")]
    internal static class DemigodGetSlowPatch
    {
        private static void Postfix(CharacterStatModifiers __instance, ref float __result)
        {
            // The cheap checks come first, so the postfix only queries immunity when a slow is
            // actually present and someone has immunity; an immune player then reads as having no
            // slow.
            if (__result <= 0f || !Immunity.Any) return;
            if (Immunity.Immune(DemigodPatchUtil.Of(__instance))) __result = 0f;
        }
    }

    // cut off the status pipeline while a demigod is awake
    [HarmonyPatch(typeof(CharacterStatModifiers), "RPCA_AddSlow")]
    internal static class DemigodAddSlowPatch
    {
        /// <summary>
        /// Returning false makes Harmony skip the original RPCA_AddSlow, so the slow is never
        /// recorded; this uses Immunity.Blocks rather than the Immune test used by the GetSlow and
        /// DoSlowDown patches.
        /// </summary>
        private static bool Prefix(CharacterStatModifiers __instance)
        {
            return !Immunity.Any || !Immunity.Blocks(DemigodPatchUtil.Of(__instance));
        }
    }

    /// <summary>
    /// Same veto as the RPCA_AddSlow patch, applied to the additive slow path.
    /// </summary>
    [HarmonyPatch(typeof(CharacterStatModifiers), "AddSlowAddative")]
    internal static class DemigodAddSlowAddPatch
    {
        private static bool Prefix(CharacterStatModifiers __instance)
        {
            return !Immunity.Any || !Immunity.Blocks(DemigodPatchUtil.Of(__instance));
        }
    }

    /// <summary>
    /// Skips the slowdown routine itself for immune players, using Immune instead of Blocks.
    /// </summary>
    [HarmonyPatch(typeof(CharacterStatModifiers), "DoSlowDown")]
    internal static class DemigodDoSlowPatch
    {
        private static bool Prefix(CharacterStatModifiers __instance)
        {
            return !Immunity.Any || !Immunity.Immune(DemigodPatchUtil.Of(__instance));
        }
    }

    // already-applied slows get scrubbed
    [HarmonyPatch(typeof(ModdingUtils.MonoBehaviours.ReversibleEffect), "ApplyModifiers")]
    internal static class DemigodReversibleSlowPatch
    {
        /// <summary>
        /// Runs before ApplyModifiers, so a multiplier below 1 has already been raised to 1 when
        /// the effect applies. For example, 0.6 becomes 1 and 1.3 is left alone, which keeps
        /// speed-ups but drops slowdowns.
        /// </summary>
        private static void Prefix(ModdingUtils.MonoBehaviours.ReversibleEffect __instance)
        {
            if (!Immunity.Any || __instance == null) return;
            // Any exception is swallowed; because this prefix returns void, the original
            // ApplyModifiers still runs either way.
            try
            {
                if (!Immunity.Immune(__instance.player)) return;
                var m = __instance.characterStatModifiersModifier;
                if (m == null) return;
                if (m.movementSpeed_mult < 1f) m.movementSpeed_mult = 1f;
                if (m.jump_mult < 1f) m.jump_mult = 1f;
            }
            catch { }
        }
    }
    // Struck enemies get kicked back by their own shots for a few seconds.
    public class RecoilKickRound : BulletMod
    {
        /// <summary>
        /// Reuses an existing RecoilKickHit on the bullet if there is one, and adds it to the hit
        /// effects list only if it is not already there, so a repeated start does not register it
        /// twice.
        /// </summary>
        protected override void OnBulletStart()
        {
            var hit = bullet.GetComponentInChildren<ProjectileHit>();
            if (hit == null) return;
            var k = bullet.GetComponent<RecoilKickHit>() ?? bullet.AddComponent<RecoilKickHit>();
            k.shooter = shooter;
            if (hit.effects != null && !hit.effects.Contains(k)) hit.effects.Add(k);
        }
    }

    /// <summary>
    /// Per-bullet hit effect that marks struck enemies; the marks live in static dictionaries
    /// shared by every instance and read by RecoilKickPatch.
    /// </summary>
    public class RecoilKickHit : RayHitEffect
    {
        public Player shooter;
        /// <summary>
        /// A mark lasts Duration seconds; Cooldown counts from when the mark ends, so the same
        /// victim can be re-marked at the earliest 6 s after the previous mark.
        /// </summary>
        public const float Duration = 3f;
        public const float Cooldown = 3f;
        public const float Kick = 50f;
        /// <summary>
        /// Kick and KickTime are passed straight to ZenLaunch.Launch when a marked player attacks.
        /// </summary>
        public const float KickTime = 0.2f;
        // kicks closer together than this are dropped
        public const float MinGap = 0.1f;
        internal static readonly Color Col = new Color(0.95f, 0.55f, 0.2f, 1f);
        // when the effect on each victim runs out
        internal static readonly Dictionary<int, float> until = new Dictionary<int, float>();
        // and when they were last kicked
        internal static readonly Dictionary<int, float> lastKick = new Dictionary<int, float>();
        private static bool hooked;

        /// <summary>
        /// True only while the current time is before the stored end time; expired entries stay in
        /// the dictionary until a reset clears them.
        /// </summary>
        internal static bool Active(int id)
        {
            float t;
            return until.TryGetValue(id, out t) && Time.time < t;
        }

        /// <summary>
        /// The hooked flag ensures the reset handler is subscribed once, however many RPCs arrive.
        /// </summary>
        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            ZenCleanup.OnReset += () => { until.Clear(); lastKick.Clear(); };
        }

        /// <summary>
        /// Per-instance frame stamp, so several hit callbacks in one frame count as a single
        /// strike.
        /// </summary>
        private int lastFrame = -1;
        // one hit is one strike
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            // Only the client that owns the shooter decides on a mark; other clients learn of it
            // through the RPC.
            if (hit == null || hit.transform == null || shooter == null || !ZenUtil.IsMine(shooter))
                return HasToReturn.canContinue;
            // the vanilla hook also fires when the hit lands on ground or a wall,
            // so only act on a real player being struck
            Player p = hit.transform.GetComponentInParent<Player>();
            if (p == null || p.teamID == shooter.teamID || !ZenUtil.IsActive(p))
                return HasToReturn.canContinue;
            // still affected or on cooldown: leave them be
            float t;
            // Example: a mark set at t=10 ends at 13, and further hits are ignored until t=16.
            if (until.TryGetValue(p.playerID, out t) && Time.time < t + Cooldown)
                return HasToReturn.canContinue;
            // The end time is written locally before the RPC, so a second hit before the RPC lands
            // is already refused by the cooldown check.
            until[p.playerID] = Time.time + Duration;
            // Only the victim id is sent; each receiver computes its own end time from its local
            // clock.
            NetworkingManager.RPC(typeof(RecoilKickHit), nameof(RPCA_Recoil), p.playerID);
            return HasToReturn.canContinue;
        }

        [UnboundRPC]
        private static void RPCA_Recoil(int victimId)
        {
            // The reset hook is installed lazily, on the first mark a client receives.
            Hook();
            Player v = ZenUtil.GetPlayer(victimId);
            if (v == null) return;
            until[victimId] = Time.time + Duration;
            // The icon and burst use the same orange colour and the same Duration as the mark.
            TrickIcon.Show(v, Duration, Col, "recoil", 0f);
            ZenFx.Burst(v.transform.position, Col, 0.3f, 2f, 0.25f);
        }
    }

    // A marked player who attacks gets kicked back along their aim.
    [HarmonyPatch(typeof(Gun), "DoAttack")]
    internal static class RecoilKickPatch
    {
        /// <summary>
        /// Count is checked first; expired entries keep it above zero, so Active does the real time
        /// check.
        /// </summary>
        private static void Prefix(Gun __instance)
        {
            // most of the time nobody is marked and the whole body is skipped
            if (RecoilKickHit.until.Count == 0 || __instance == null) return;
            // the muzzle object belongs to the holder, so no GetComponentInParent walk
            Player s = __instance.player;
            if (s == null || s.data == null || !RecoilKickHit.Active(s.playerID))
                return;
            // only the owning client kicks, and at most once per MinGap
            if (!ZenUtil.IsMine(s) || !ZenUtil.IsActive(s)) return;
            // Example: attacks at 5.00 s and 5.05 s are 0.05 s apart, below MinGap, so only the
            // first kicks.
            if (RecoilKickHit.lastKick.TryGetValue(s.playerID, out float last) && Time.time - last < RecoilKickHit.MinGap)
                return;
            RecoilKickHit.lastKick[s.playerID] = Time.time;
            // With no input or a near-zero aim, the kick falls back to the facing side, taken from
            // the sign of the horizontal scale.
            Vector2 outward = s.data.input != null ? (Vector2)s.data.input.aimDirection : Vector2.zero;
            if (outward.sqrMagnitude < 0.01f)
                outward = Vector2.right * (s.transform.localScale.x >= 0f ? 1f : -1f);
            // straight back along the aim
            ZenLaunch.Launch(s, -outward.normalized, RecoilKickHit.Kick, RecoilKickHit.KickTime, false, true);
        }
    }

    // ---------------------------------------------------------------
    // ROUND MODIFIERS (bullet)
    // ---------------------------------------------------------------
    // base for round style cards: fires at the moment the bullet dies.
    public abstract class ImpactRound : BulletMod
    {
        /// <summary>
        /// Refreshed on start and every flying frame, so OnDestroy still knows the last position
        /// and heading once the bullet is gone.
        /// </summary>
        protected Vector2 lastPos;
        protected Vector2 lastDir;

        protected abstract void OnImpact(Vector2 at, Vector2 dir);

        protected override void OnBulletStart()
        {
            lastPos = bullet.transform.position;
            // A speed under 0.1 (squared 0.01) has no usable direction, so right is used instead.
            lastDir = ((Vector2)move.velocity).sqrMagnitude > 0.01f ? ((Vector2)move.velocity).normalized : Vector2.right;
            OnImpactStart();
        }

        protected override void OnBulletUpdate()
        {
            lastPos = bullet.transform.position;
            if (((Vector2)move.velocity).sqrMagnitude > 0.01f) lastDir = ((Vector2)move.velocity).normalized;
            OnFlying();
        }

        // for cards that change how the bullet flies rather than what it does
        protected virtual void OnImpactStart() { }
        protected virtual void OnFlying() { }

        /// <summary>
        /// The impact fires from Unity's OnDestroy. It is skipped when the mod is not Live, the
        /// shooter is gone, the bullet is younger than 0.03 s, or the application is no longer
        /// playing, as happens during shutdown. Errors from OnImpact are logged rather than thrown.
        /// </summary>
        private void OnDestroy()
        {
            if (!Live || shooter == null || age < 0.03f || !UnityEngine.Application.isPlaying) return;
            try { OnImpact(lastPos, lastDir); }
            catch (Exception e) { UnityEngine.Debug.LogWarning("[EvtaLix] impact: " + e.Message); }
        }

        /// <summary>
        /// Keeps only enemies this client owns, so each player's velocity is changed by the client
        /// that controls them.
        /// </summary>
        protected static IEnumerable<Player> MyEnemiesNear(Player shooter, Vector2 at, float range)
        {
            foreach (Player p in ZenUtil.Enemies(shooter, at, range, false)) if (ZenUtil.IsMine(p)) yield return p;
        }
    }

    // ---- Attractor Rounds ----
    // Your bullets home in on enemies, and where they end up a pull goes off.
    public class MagnetRound : ImpactRound
    {
        /// <summary>
        /// SeekRange and TurnRate drive homing in flight; PullRange and PullSpeed drive the impact
        /// pull.
        /// </summary>
        public const float SeekRange = 9f;
        public const float TurnRate = 110f;
        public const float PullRange = 4f;
        public const float PullSpeed = 44f;

        protected override void OnFlying()
        {
            // No steering during the first 0.08 s, so the bullet leaves the barrel on its fired
            // line.
            if (age < 0.08f) return;
            Player target = null;
            // Takes the first enemy the query yields and stops looking.
            foreach (Player p in ZenUtil.Enemies(shooter, lastPos, SeekRange, true))
            {
                target = p; break;
            }
            if (target == null) return;
            Vector2 flying = move.velocity;
            Vector2 toIt = (Vector2)target.transform.position - lastPos;
            float cur = Mathf.Atan2(flying.y, flying.x) * Mathf.Rad2Deg;
            float want = Mathf.Atan2(toIt.y, toIt.x) * Mathf.Rad2Deg;
            // The turn per frame scales with copies. For example, 2 copies give 220°/s, about 3.7°
            // per frame at 60 fps. MoveTowardsAngle never overshoots the wanted angle.
            float ang = Mathf.MoveTowardsAngle(cur, want, TurnRate * Copies * Time.deltaTime) * Mathf.Deg2Rad;
            // keep its speed, only change the way it is pointing
            move.velocity = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f) * flying.magnitude;
        }

        protected override void OnImpact(Vector2 at, Vector2 dir)
        {
            foreach (Player p in MyEnemiesNear(shooter, at, PullRange))
            {
                // The vector points from the enemy toward the impact point; enemies within 0.2
                // units (squared 0.04) are skipped, because their direction would be near zero.
                Vector2 toItem = at - (Vector2)p.transform.position;
                if (toItem.sqrMagnitude < 0.04f) continue;
                // The pull is added to the enemy's current velocity rather than replacing it.
                ZenUtil.AddVelocity(p, toItem.normalized * PullSpeed);
            }
            ZenFx.Burst(at, new Color(0.85f, 0.3f, 0.35f, 0.5f), 3.6f, 0.2f, 0.25f);
        }
    }

    // ---- Black Hole Rounds ----
    // Where your bullets end up a dark hole stands and sucks enemies in for a while.
    public class BlackHoleRound : ImpactRound
    {
        protected override void OnImpact(Vector2 at, Vector2 dir)
        {
            // Only the shooter's client checks and marks the cooldown, so one impact yields at
            // most one spawn request every 3 s.
            if (!ZenUtil.IsMine(shooter)) return;
            if (!BlackHole.Ready(shooter.playerID)) return;
            BlackHole.MarkUsed(shooter.playerID);
            NetworkingManager.RPC(typeof(BlackHoleRound), nameof(RPCA_Spawn), shooter.playerID, at.x, at.y, Copies);
        }

        [UnboundRPC]
        private static void RPCA_Spawn(int ownerId, float x, float y, int copies)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            // Receivers also mark the cooldown, so every client holds the same spawn time for this
            // owner.
            BlackHole.MarkUsed(ownerId);
            BlackHole.Spawn(owner, new Vector2(x, y), copies);
        }
    }

    /// <summary>
    /// A temporary vortex that pulls nearby enemies toward its centre each frame. The static maps
    /// cap how many each owner has alive and record when each owner last spawned one.
    /// </summary>
    public class BlackHole : MonoBehaviour
    {
        public const float Radius = 5f;
        public const float Life = 2f;
        public const float PullNear = 150f;
        public const float PullFar = 40f;
        public const float MaxSpeed = 56f;
        public const float Cooldown = 3f;
        /// <summary>
        /// Spawning a fourth hole destroys the oldest first, so at most three per owner exist at
        /// once.
        /// </summary>
        public const int MaxPerPlayer = 3;
        private static readonly Color Rim = new Color(0.55f, 0.3f, 0.95f, 0.85f);
        private static readonly Dictionary<int, float> lastSpawn = new Dictionary<int, float>();
        private static readonly Dictionary<int, List<BlackHole>> live = new Dictionary<int, List<BlackHole>>();
        private static bool hooked;

        internal static bool Ready(int id)
        {
            float t;
            return !lastSpawn.TryGetValue(id, out t) || Time.time - t >= Cooldown;
        }

        internal static void MarkUsed(int id) { lastSpawn[id] = Time.time; }

        public static void Spawn(Player owner, Vector2 at, int copies)
        {
            if (!hooked)
            {
                hooked = true;
                ZenCleanup.OnReset += ClearAll;
            }
            // Entries already destroyed by Unity compare equal to null and are pruned before the
            // cap is counted.
            if (!live.TryGetValue(owner.playerID, out List<BlackHole> list)) live[owner.playerID] = list = new List<BlackHole>();
            list.RemoveAll(h => h == null);
            while (list.Count >= MaxPerPlayer)
            {
                if (list[0] != null) Destroy(list[0].gameObject);
                list.RemoveAt(0);
            }
            GameObject go = new GameObject("Zen_BlackHole");
            go.transform.SetParent(ZenSprites.Root, false);
            go.transform.position = at;
            BlackHole bh = go.AddComponent<BlackHole>();
            bh.owner = owner;
            // Extra copies lengthen the life; for example, 3 copies give 2 + 0.5 × 2 = 3 s.
            bh.life = Life + 0.5f * (copies - 1);
            bh.core = ZenSprites.MakeSprite("Zen_BlackHoleCore", ZenSprites.Circle, at, new Color(0.03f, 0f, 0.08f, 0.9f), 14);
            bh.core.transform.SetParent(go.transform, true);
            bh.ring = ZenSprites.MakeSprite("Zen_BlackHoleRing", ZenSprites.Load("Spr_ZenRing.png", 1f), at, Rim, 15);
            bh.ring.transform.SetParent(go.transform, true);
            list.Add(bh);
        }

        /// <summary>
        /// Runs on reset: destroys every live hole and forgets all cooldowns.
        /// </summary>
        private static void ClearAll()
        {
            foreach (var list in live.Values)
                foreach (var h in list) if (h != null) Destroy(h.gameObject);
            live.Clear();
            lastSpawn.Clear();
        }

        private Player owner;
        private float age, life;
        private SpriteRenderer core, ring;

        private void Update()
        {
            age += Time.deltaTime;
            // The hole removes itself once it reaches its life or loses its owner.
            if (age >= life || owner == null) { Destroy(gameObject); return; }
            float grow = Mathf.Clamp01(age / 0.15f);
            float fade = Mathf.Clamp01((life - age) / 0.2f);
            // The scale grows over the first 0.15 s and shrinks over the last 0.2 s. For example,
            // at life 2 and age 1.9, fade is 0.5 and the scale is 0.65.
            float s = 1.3f * grow * fade;
            if (core != null) core.transform.localScale = Vector3.one * s;
            if (ring != null)
            {
                ring.transform.localScale = Vector3.one * s * 1.4f;
                ring.transform.Rotate(0f, 0f, -540f * Time.deltaTime);
            }
            // On about 35% of frames, a puff spawns at 80% of the radius.
            if (UnityEngine.Random.value < 0.35f)
            {
                Vector2 edge = UnityEngine.Random.insideUnitCircle.normalized * Radius * 0.8f;
                ZenFx.Puff((Vector2)transform.position + edge, Rim, 1, 0.5f, 0.08f, 0.3f);
            }
            Vector2 me = transform.position;
            foreach (Player p in ZenUtil.Enemies(owner, me, Radius, false))
            {
                if (!ZenUtil.IsMine(p)) continue;
                Vector2 toMe = me - (Vector2)p.transform.position;
                float d = toMe.magnitude;
                if (d < 0.3f) continue;
                // The pull is strongest at the centre and weakens with distance; at d = 2.5 it is
                // halfway, 95 units per second squared.
                float pull = Mathf.Lerp(PullNear, PullFar, d / Radius);
                Vector2 v = ZenUtil.GetVelocity(p) + toMe / d * pull * Time.deltaTime;
                // hard cap on the inward speed
                if (Vector2.Dot(v, toMe / d) > MaxSpeed)
                    v -= toMe / d * (Vector2.Dot(v, toMe / d) - MaxSpeed);
                ZenUtil.SetVelocity(p, v);
            }
        }
    }

    // ---- Repulsor Rounds ----
    // Where your bullets end up a blast spawns, the same shockwave the vanilla Shockwave card uses.
    public class RepulsorRound : ImpactRound
    {
        protected override void OnImpact(Vector2 at, Vector2 dir)
        {
            // The impact simply spawns the borrowed shockwave blast at the bullet's last position.
            VanillaShockwave.Spawn(shooter, at);
        }
    }

    // Borrows the blast object the base game's 0 cards/Shockwave uses instead of making its own.
    public static class VanillaShockwave
    {
        private static GameObject[] cached;
        private static bool looked;

        /// <summary>
        /// The looked flag makes the search run once; later calls return the cached array, which
        /// stays null if the search failed.
        /// </summary>
        internal static GameObject[] Get()
        {
            if (looked) return cached;
            looked = true;
            try
            {
                // First tries the resource path directly, then scans loaded CardInfo objects for
                // one named shockwave, ignoring case and surrounding spaces.
                GameObject pickup = Resources.Load<GameObject>("0 cards/Shockwave");
                CharacterStatModifiers stats = pickup != null ? pickup.GetComponent<CharacterStatModifiers>() : null;
                if (stats == null)
                    foreach (var c in Resources.FindObjectsOfTypeAll<CardInfo>())
                        if (c != null && c.cardName != null && c.cardName.Trim().ToLower() == "shockwave")
                        {
                            stats = c.GetComponent<CharacterStatModifiers>();
                            if (stats != null) break;
                        }
                // The blast prefabs are the objectToSpawn list of the SpawnObjects found under the
                // card's AddObjectToPlayer object.
                GameObject obj = stats != null ? stats.AddObjectToPlayer : null;
                SpawnObjects spawner = obj != null ? obj.GetComponentInChildren<SpawnObjects>(true) : null;
                if (spawner != null && spawner.objectToSpawn != null && spawner.objectToSpawn.Length > 0)
                    cached = spawner.objectToSpawn;
                if (cached == null) Debug.LogWarning("[EvtaLix] Repulsor Rounds: couldn't find the vanilla Shockwave blast.");
            }
            catch (Exception e) { Debug.LogWarning("[EvtaLix] Repulsor Rounds: " + e.Message); }
            return cached;
        }

        internal static void Spawn(Player owner, Vector2 at)
        {
            GameObject[] objs = Get();
            if (objs == null || owner == null) return;
            foreach (var o in objs)
            {
                if (o == null) continue;
                GameObject go = UnityEngine.Object.Instantiate(o, new Vector3(at.x, at.y, 0f), Quaternion.identity);
                // Each instance gets a SpawnedAttack naming the owner as spawner at attack level
                // 1, creating the component if the prefab lacks one.
                var sa = go.GetComponent<SpawnedAttack>() ?? go.AddComponent<SpawnedAttack>();
                sa.spawner = owner;
                sa.attackLevel = 1;
            }
        }
    }
    // Outbursts of bullets, outward from where they come from.
    // A counter counts shots since the last ring. Each shot the owner fires
    // adds to it: once it reaches `Every` the counter resets to nothing and the
    // whole ring spawns at their position, heading outward, and damages.
    // Each extra copy adds four bullets to the ring, up to 16.
    public class BulletHell : StackingEffect
    {
        public const int Every = 3;
        /// <summary>
        /// The tag given to ring bullets through BulletCopy, so the self-hit patch can recognise
        /// them.
        /// </summary>
        public const int RingKind = 7;
        public const int RingSize = 8;
        public const float RingDamage = 0.5f;
        private Player player;
        private Gun gun;
        private int shots;
        private int lastFrame = -1;

        /// <summary>
        /// Subscribes to the gun's projectile event and to reset; OnDestroy removes both handlers.
        /// </summary>
        private void Start()
        {
            player = GetComponentInParent<Player>();
            gun = player != null ? player.data.weaponHandler.gun : null;
            if (gun != null) gun.ShootPojectileAction += OnShot;
            ZenCleanup.OnReset += ResetCount;
        }

        private void OnDestroy()
        {
            if (gun != null) gun.ShootPojectileAction -= OnShot;
            ZenCleanup.OnReset -= ResetCount;
        }

        // a fresh round starts over at 0
        private void ResetCount() { shots = 0; }

        private void OnShot(GameObject obj)
        {
            if (player == null || !ZenUtil.IsMine(player)) return;
            // a spread fires this once per pellet in the same frame,
            // so a frame counts as one shot
            if (lastFrame == Time.frameCount) return;
            lastFrame = Time.frameCount;
            shots++;
            // With Every at 3, the third counted shot fires a ring and restarts the count from
            // zero.
            if (shots < Every) return;
            shots = 0;
            // The ring size grows by four per extra copy and caps at 16: 1 stack gives 8, 2 give
            // 12, and 3 or more give 16.
            int n = Mathf.Min(16, RingSize + 4 * (Stacks - 1));
            Vector2 at = player.transform.position;
            // A random phase of up to one gap rotates the whole ring. For example, with n = 8 the
            // bullets sit 45° apart, starting anywhere from 0° to 45°.
            float phase = UnityEngine.Random.Range(0f, 360f / n);
            for (int i = 0; i < n; i++)
            {
                float a = (phase + i * 360f / n) * Mathf.Deg2Rad;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                // start past the player's own box so the ring never hits them
                BulletCopy.Fire(player, at + d * 0.8f, d, RingDamage, RingKind);
            }
        }
    }

    // Stops the ring hitting whoever fired it.
    [HarmonyPatch(typeof(ProjectileHit), "Hit")]
    internal static class BulletHellNoSelfHitPatch
    {
        /// <summary>
        /// Returning false skips the game's Hit only when the struck player is the bullet's own
        /// player and the bullet root carries the ring tag. Every other case, including any
        /// exception, lets the hit proceed.
        /// </summary>
        private static bool Prefix(ProjectileHit __instance, HitInfo hit)
        {
            try
            {
                if (__instance == null || hit == null || hit.transform == null || __instance.ownPlayer == null) return true;
                Player hitPlayer = hit.transform.GetComponentInParent<Player>();
                if (hitPlayer == null || hitPlayer != __instance.ownPlayer) return true;
                GameObject root = __instance.transform.root.gameObject;
                return !(BulletCopy.Kind(root) == BulletHell.RingKind);
            }
            catch { return true; }
        }
    }

    // Every few seconds your next shot is swapped for a saw blade.
    // Each copy shortens the cooldown.
    public class SawShot : StackingEffect
    {
        public const float Every = 7f;
        private Player player;
        private Gun gun;
        private float timer;
        private SawCountdown countdown;

        /// <summary>
        /// The cooldown divides by stacks, with a floor of 1; for example, 2 copies give 7 / 2 =
        /// 3.5 s.
        /// </summary>
        private float Cooldown { get { return Every / Mathf.Max(1, Stacks); } }
        internal bool Ready { get { return timer >= Cooldown; } }
        internal float Left { get { return Mathf.Max(0f, Cooldown - timer); } }

        private void Start()
        {
            player = GetComponentInParent<Player>();
            gun = player != null ? player.data.weaponHandler.gun : null;
            if (gun != null) gun.ShootPojectileAction += OnShot;
            ZenCleanup.OnReset += ResetTimer;
        }

        private void OnDestroy()
        {
            if (gun != null) gun.ShootPojectileAction -= OnShot;
            ZenCleanup.OnReset -= ResetTimer;
            if (countdown != null) Destroy(countdown.gameObject);
        }

        private void ResetTimer()
        {
            timer = 0f;
            SawBlade.MarkReset();
        }

        private void Update()
        {
            if (player == null) return;
            // The timer advances only while the player is active, and stops once ready until a
            // launch resets it.
            if (ZenUtil.IsActive(player) && !Ready) timer += Time.deltaTime;
            // The countdown display is created lazily and recreated if it is ever destroyed.
            if (countdown == null) countdown = SawCountdown.Make(this, player);
        }

        private int armedFrame = -1;
        private void OnShot(GameObject obj)
        {
            if (obj == null || player == null || !ZenUtil.IsMine(player) || !Ready) return;
            // A spread fires several projectiles in one frame; only the first becomes the saw.
            if (armedFrame == Time.frameCount) return;
            armedFrame = Time.frameCount;
            MoveTransform m = obj.GetComponentInChildren<MoveTransform>();
            // The blade heads along the bullet's velocity, or along the player's aim when the
            // bullet is nearly still.
            Vector2 dir = (m != null && ((Vector2)m.velocity).sqrMagnitude > 0.01f)
                ? ((Vector2)m.velocity).normalized : ZenUtil.AimDirection(player);
            Vector2 at = obj.transform.position;
            PhotonView pv = obj.GetComponent<PhotonView>();
            // A view id of 0 means there is no networked bullet for Launch to remove.
            int viewId = pv != null ? pv.ViewID : 0;
            // A random positive id is chosen once here and sent to every client, so each passes
            // the same value to SawBlade.Fly.
            int id = UnityEngine.Random.Range(1, int.MaxValue);
            // In offline mode, Launch is called directly instead of going through the RPC.
            if (PhotonNetwork.OfflineMode)
            {
                Launch(player.playerID, viewId, at.x, at.y, dir.x, dir.y, id);
                return;
            }
            NetworkingManager.RPC(typeof(SawShot), nameof(RPCA_Launch), player.playerID, viewId, at.x, at.y, dir.x, dir.y, id);
        }

        [UnboundRPC]
        private static void RPCA_Launch(int ownerId, int viewId, float x, float y, float dx, float dy, int id)
        {
            Launch(ownerId, viewId, x, y, dx, dy, id);
        }

        private static void Launch(int ownerId, int viewId, float x, float y, float dx, float dy, int id)
        {
            Player owner = ZenUtil.GetPlayer(ownerId);
            if (owner == null) return;
            SawShot shot = ZenUtil.GetEffect<SawShot>(owner);
            // Each client zeroes the owner's timer, so Ready turns false and the following shots
            // stay normal bullets.
            if (shot != null) shot.timer = 0f;
            PhotonView pv = viewId != 0 ? PhotonNetwork.GetPhotonView(viewId) : null;
            // The fired bullet is destroyed by its view id, so the saw blade takes its place.
            if (pv != null) UnityEngine.Object.Destroy(pv.gameObject);
            SawBlade.Fly(owner, new Vector2(x, y), new Vector2(dx, dy), id);
        }
    }
}
