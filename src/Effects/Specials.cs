/*
 * Bullet modifiers and pick-phase hooks for a card mod. The projectile classes either move their
 * own object each frame or drive ZenBolt instances by setting the velocity that reaches a target
 * point within one frame. ShadowRound records its bullet's positions over time so that followers
 * can replay them later. FerrisRound keeps riders on rotating seats around its bullet, and
 * YoYoRound swings its bullet's speed back and forth along a fixed line. DoubleJeopardy and
 * Mulligan hook the end of the pick phase: the first gives a newly picked card a second time, and
 * the second runs queued extra picks one after another. Tether marks a foe, links it to the next
 * foe hit, pulls the pair together by RPC and stuns both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using ModdingUtils.Extensions;
using EvtaLix.Cards;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // ===================================================================
    // FAKE SHOT — a harmless decoy round that bursts on walls or its target
    // ===================================================================
    public class FakeShot : MonoBehaviour
    {
        /// <summary>
        /// Seconds left before the decoy removes itself, even if it never touches anything.
        /// </summary>
        private float life = 1.4f;
        private Vector2 vel;
        private Player victim;

        /// <summary>
        /// Builds a small sprite with a short fading trail and attaches the mover. No damage is
        /// dealt anywhere in this class, so a hit only produces a puff. A null victim means only
        /// walls or the lifetime can end it.
        /// </summary>
        public static void Fire(Vector2 from, Vector2 velocity, Player victim)
        {
            var obj = ZenSprites.MakeSprite("Zen_FakeShot", ZenSprites.Circle, from,
                new Color(1f, 0.9f, 0.55f, 1f), 15);
            obj.transform.localScale = Vector3.one * 0.35f;
            var trail = obj.gameObject.AddComponent<TrailRenderer>();
            trail.material = ZenSprites.LineMaterial;
            trail.time = 0.08f;
            trail.startWidth = 0.3f;
            trail.endWidth = 0f;
            trail.startColor = new Color(1f, 0.9f, 0.6f, 0.7f);
            trail.endColor = new Color(1f, 0.9f, 0.6f, 0f);
            trail.sortingLayerName = "MostFront";
            trail.sortingOrder = 14;
            var f = obj.gameObject.AddComponent<FakeShot>();
            f.vel = velocity;
            f.victim = victim;
        }

        private void Update()
        {
            life -= Time.deltaTime;
            if (life <= 0f) { Destroy(gameObject); return; }
            var a = (Vector2)transform.position;
            var b = a + vel * Time.deltaTime;
            // The segment is cast from the current position to the next one so that a fast decoy
            // still meets a thin wall it would otherwise step over in one frame.
            var hit = Physics2D.Linecast(a, b, ZenUtil.GroundMask);
            // The victim is tested only at the projected end point, against that player's hit
            // radius.
            bool struck = victim != null && Vector2.Distance(b, victim.transform.position) < ZenUtil.HitRadius(victim);
            // Colliders that belong to a Player don't count as walls. Only scenery, or coming
            // within the victim's radius, stops the decoy. The puff appears at the wall contact
            // when there is one, otherwise at the end point.
            if ((hit.collider != null && hit.collider.GetComponentInParent<Player>() == null) || struck)
            {
                ZenFx.Puff(hit.collider != null ? hit.point : b, new Color(1f, 0.95f, 0.8f, 0.6f),
                    3, 3f, 0.1f, 0.2f);
                Destroy(gameObject);
            }
            else
                transform.position = b;
        }
    }

    /// <summary>
    /// Holds a ZenBolt on a moving point by rewriting its velocity every frame until `active` is
    /// cleared.
    /// </summary>
    public class BoltSteer : MonoBehaviour
    {
        internal ZenBolt bolt;
        internal Vector2 target;
        internal bool active = true;

        private void Update()
        {
            if (bolt == null) { Destroy(this); return; }
            if (!active) return; // released: flies as it was flying
            float dt = Mathf.Max(Time.deltaTime, 0.001f);
            // The velocity covers the remaining offset in one frame of the current length. For
            // example, 0.5 units at a 0.016 s frame gives about 31 units/s. The 0.001 floor avoids
            // dividing by a zero frame time.
            bolt.velocity = (target - (Vector2)bolt.transform.position) / dt;
        }
    }

    // ===================================================================
    // SHADOW ROUND — delayed replicas mirror your flight path
    // ===================================================================
    public class ShadowRound : BulletMod
    {
        /// <summary>
        /// Copy i trails the bullet by Delay*i seconds, so two copies run 0.3 s and 0.6 s behind.
        /// </summary>
        public const float Delay = 0.3f;
        /// <summary>
        /// Each shadow deals 40% of the bullet's damage, so 50 becomes 20.
        /// </summary>
        public const float DamageFactor = 0.4f;

        /// <summary>
        /// Samples of (bullet age, position). The same list object is handed to every follower, so
        /// followers see samples added after they were created.
        /// </summary>
        private readonly List<KeyValuePair<float, Vector2>> path = new
            List<KeyValuePair<float, Vector2>>();
        private readonly List<ShadowFollower> shadows = new List<ShadowFollower>();

        protected override void OnBulletStart()
        {
            StraightShot.Look(bullet, out var color, out var width);
            // Darkens the colour and shifts it toward blue, so white (1,1,1) becomes (0.45, 0.35,
            // 0.85) at 0.85 alpha.
            color = new Color(color.r * 0.45f, color.g * 0.35f, color.b * 0.6f + 0.25f, 0.85f);
            var ph = bullet.GetComponentInChildren<ProjectileHit>();
            // Uses the bullet's own hit damage if it has a ProjectileHit child, otherwise the
            // shooter's bullet damage.
            float dmg = (ph != null ? ph.damage : ZenUtil.BulletDamage(shooter)) * DamageFactor;
            var start = (Vector2)shooter.transform.position;
            // The first sample is the shooter's position at time 0, so the shadows start from the
            // shooter rather than from the bullet's spawn point.
            path.Add(new KeyValuePair<float, Vector2>(0f, start));
            // A Copies value of zero or less creates no shadows.
            int n = Mathf.Min(Copies, 2); // keep the ghosts manageable
            for (int i = 1; i <= n; i++)
            {
                // Shadows start with no velocity because the follower steers them. They ignore
                // walls and live up to 10 s so that the replay, not the bolt, decides when they
                // end.
                var bolt = ZenBolt.Fire(shooter, start, Vector2.zero, dmg, color, width * 0.9f);
                bolt.stopAtWalls = false;
                bolt.life = 10f;
                var f = bolt.gameObject.AddComponent<ShadowFollower>();
                f.bolt = bolt;
                f.path = path;
                f.delay = Delay * i;
                var sr = bolt.GetComponent<SpriteRenderer>();
                if (sr != null) sr.enabled = false; // hidden until their delay elapses
                shadows.Add(f);
            }
        }

        protected override void OnBulletUpdate()
        {
            // One sample per update, keyed by the mod's age, which is the time base the followers
            // compare against.
            path.Add(new KeyValuePair<float, Vector2>(age, bullet.transform.position));
        }

        private void OnDestroy()
        {
            // Tells each follower that no more samples will come, so it removes itself once it
            // reaches the last one instead of waiting there.
            foreach (var f in shadows)
                if (f != null) f.sourceDone = true;
        }
    }

    public class ShadowFollower : MonoBehaviour
    {
        internal ZenBolt bolt;
        internal List<KeyValuePair<float, Vector2>> path;
        internal float delay;
        internal bool sourceDone;

        private float t;
        private int idx;
        private SpriteRenderer sr;

        private void Start() { sr = GetComponent<SpriteRenderer>(); }

        private void Update()
        {
            // Without its bolt or its path, the follower destroys the whole object.
            if (bolt == null || path == null) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            float local = t - delay;
            // Until its delay has passed, the shadow is held in place and kept invisible.
            if (local < 0f) { bolt.velocity = Vector2.zero; return; }
            if (sr != null && !sr.enabled) sr.enabled = true;

            while (idx < path.Count - 1 && path[idx + 1].Key <= local) idx++;
            // At this point idx is the last sample whose time is not after local. Because idx
            // never decreases, each frame's scan resumes where the previous one stopped. Being at
            // the final sample means the shadow has caught up with the live bullet.
            if (idx >= path.Count - 1)
            {
                // With the source gone the replay is over; otherwise the shadow waits for the next
                // sample.
                if (sourceDone) { Destroy(gameObject); return; }
                bolt.velocity = Vector2.zero;
                return;
            }
            var a = path[idx];
            var b = path[idx + 1];
            // For samples at 0.30 s and 0.32 s with local at 0.31 s, frac is 0.5, giving the
            // midpoint. The floor guards against two samples with equal times.
            float frac = Mathf.Clamp01((local - a.Key) / Mathf.Max(0.0001f, b.Key - a.Key));
            var target = Vector2.Lerp(a.Value, b.Value, frac);
            // Uses the same one-frame catch-up velocity as BoltSteer.
            bolt.velocity = (target - (Vector2)bolt.transform.position) / Mathf.Max(Time.deltaTime, 0.001f);
        }
    }

    // ===================================================================
    // FERRIS ROUND — a line that carries a wheel of circling chips
    // ===================================================================
    public class FerrisRound : BulletMod, IStraightShot
    {
        /// <summary>
        /// Three riders spaced 360/3 = 120° apart, on a radius of 1.6 units, turning at 420°/s,
        /// each dealing 45% of the bullet's damage.
        /// </summary>
        public const int Riders = 3;
        public const float Radius = 1.6f;
        public const float Spin = 420f;
        public const float RiderDamage = 0.45f;

        private readonly List<BoltSteer> riders = new List<BoltSteer>();
        private Vector2 dir;

        protected override void OnBulletStart()
        {
            // The main bullet is locked to the crosshair line with no gravity.
            dir = CrosshairDirection();
            SnapToLine(dir);
            move.gravity = 0f;
            move.velocity = dir * startSpeed;
            StraightShot.Look(bullet, out var color, out var width);
            var ph = bullet.GetComponentInChildren<ProjectileHit>();
            float dmg = (ph != null ? ph.damage : ZenUtil.BulletDamage(shooter)) * RiderDamage;
            for (int i = 0; i < Riders; i++)
            {
                // Each rider is spawned directly on its seat so that its first steer step is
                // short.
                var bolt = ZenBolt.Fire(shooter, Seat(i), Vector2.zero, dmg, color, width * 0.75f);
                bolt.stopAtWalls = false;
                bolt.life = 8f;
                StraightShot.CopyTrail(bullet, bolt.gameObject);
                var s = bolt.gameObject.AddComponent<BoltSteer>();
                s.bolt = bolt;
                s.target = Seat(i);
                riders.Add(s);
            }
        }

        private Vector2 Seat(int i)
        {
            // The rotation direction follows the sign of the horizontal travel: the angle
            // decreases when moving right and increases when moving left, and straight up or down
            // counts as right. For example, at age 0.5 s with rider 1 moving right, the angle is
            // -210 + 120 = -90°, which puts the seat directly below the bullet.
            float ang = (age * -Spin * Mathf.Sign(dir.x == 0 ? 1f : dir.x) + i * 360f / Riders)
                        * Mathf.Deg2Rad;
            return (Vector2)bullet.transform.position
                   + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * Radius;
        }

        protected override void OnBulletUpdate()
        {
            // Reapplying the speed every update overrides any other change to the bullet's
            // velocity.
            move.velocity = dir * startSpeed;
            for (int i = 0; i < riders.Count; i++)
                if (riders[i] != null) riders[i].target = Seat(i);
        }

        private void OnDestroy()
        {
            // When the wheel's bullet goes, each rider is released to coast on its last velocity,
            // is cut to 0.6 s of life and is stopped by walls again.
            foreach (var s in riders)
                if (s != null && s.bolt != null)
                {
                    s.active = false;
                    s.bolt.life = 0.6f;
                    s.bolt.stopAtWalls = true;
                }
        }
    }

    // ===================================================================
    // ZEN YO-YO — along your line, sweeping wider and doubling back
    // ===================================================================
    public class YoYoRound : BulletMod
    {
        /// <summary>
        /// The bullet is killed after Period*Swings = 1.65 s, which is three full cycles.
        /// </summary>
        public const int Swings = 3;
        public const float Period = 0.55f;

        private Vector2 dir;

        protected override void OnBulletStart()
        {
            dir = CrosshairDirection();
            SnapToLine(dir);
            move.gravity = 0f;
            // Lifetime is handled here, with Kill in the update ending the shot once its time is
            // up.
            KeepAlive();
            MakeUnbreakable();
        }

        protected override void OnBulletUpdate()
        {
            if (age > Period * Swings) { Kill(); return; }
            if (age < 0.1f) MakeUnbreakable();
            // The factor runs from 1.35 down to -0.65, so part of each cycle moves the bullet back
            // toward the shooter. At age 0 it is 1.35; half a period later, at 0.275 s, it is
            // -0.65. The cosine averages to zero over a cycle, so each swing gains a net
            // 0.35*startSpeed*0.55 along the line.
            float f = Mathf.Cos(age / Period * Mathf.PI * 2f) + 0.35f;
            move.velocity = dir * startSpeed * f;
        }
    }

    // ===================================================================
    // DOUBLE JEOPARDY — a pending second card of a duplicated card
    // ===================================================================
    public static class DoubleJeopardy
    {
        /// <summary>
        /// Keeps the hooks from being added more than once.
        /// </summary>
        private static bool registered;

        public static void Register()
        {
            if (registered) return;
            registered = true;
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, AfterPick);
            // Clears the counts at game start and end so that a previous game's cards don't carry
            // over.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, gm => { states.Clear(); return Empty(); });
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, gm => { states.Clear(); return Empty(); });
        }

        /// <summary>
        /// The hooks need an IEnumerator, so a coroutine that ends at once serves as a no-op.
        /// </summary>
        private static IEnumerator Empty()
        {
            yield break;
        }

        public static void Picked(Player player) { }

        /// <summary>
        /// A Jeopardy card is recognised only by carrying a DoubleJeopardyCard component.
        /// </summary>
        public static bool IsDoubleJeopardy(CardInfo c)
        {
            return c != null && c.GetComponent<DoubleJeopardyCard>() != null;
        }

        // while a Jeopardy is pending, the next card a player picks is
        // given to them a second time
        private static IEnumerator AfterPick(IGameModeHandler gm)
        {
            // Per player, seen is the number of Jeopardy cards counted last time, pending is the
            // number of duplications still owed, and count is the hand size that a new pick must
            // exceed.
            foreach (var p in PlayerManager.instance.players.ToArray())
            {
                var cards = p != null ? p.data.currentCards : null;
                if (cards == null) continue;
                if (!states.TryGetValue(p.playerID, out var s))
                    states[p.playerID] = s = new State { count = cards.Count };
                int jeps = cards.Count(IsDoubleJeopardy);
                // A newly gained Jeopardy card adds to pending and moves the baseline past itself,
                // so it isn't taken as the card to copy. For example, with 4 cards, picking a
                // Jeopardy card gives 5 cards, pending 1 and count 5.
                if (jeps > s.seen)
                {
                    s.pending += jeps - s.seen;
                    s.count = cards.Count;
                }
                s.seen = jeps;
                // With nothing owed, the baseline simply follows the hand size.
                if (s.pending <= 0) { s.count = cards.Count; continue; }
                if (cards.Count <= s.count) continue;
                // Only the last card in the hand is treated as the new pick.
                var added = cards[cards.Count - 1];
                s.count = cards.Count;
                // A Jeopardy card is never copied and uses up nothing that is owed.
                if (IsDoubleJeopardy(added)) continue;
                s.pending--;
                // The baseline is set one past the current size to allow for the copy being added.
                // For example, a sixth card sets count to 7, and the copy's arrival at 7 cards is
                // then skipped by the size check.
                s.count = cards.Count + 1;
                // Every client updates its counts, but only the master client, or an offline game,
                // adds the copy.
                if (PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient)
                {
                    ModdingUtils.Utils.Cards.instance.AddCardToPlayer(p, added,
                        false, "", 0f, 0f, true);
                    ModdingUtils.Utils.CardBarUtils.instance.ShowAtEndOfPhase(p, added);
                }
            }
            yield break;
        }

        private static readonly Dictionary<int, State> states = new Dictionary<int, State>();

        private class State
        {
            public int seen;
            public int pending;
            public int count;
        }

    }

    // Grants extra picks after the normal pick phase, optionally restricted
    // to a rarity or to a forced hand.
    public static class Mulligan
    {
        /// <summary>
        /// An entry with neither a rarity nor a hand is an unrestricted extra pick.
        /// </summary>
        private class Pending
        {
            public CardInfo.Rarity? only;
            public Func<Player, List<CardInfo>> hand;
        }

        private static bool registered;
        /// <summary>
        /// Entries queued per player ID and taken first in, first out.
        /// </summary>
        private static readonly Dictionary<int, List<Pending>> pending = new Dictionary<int, List<Pending>>();

        public static void Register()
        {
            if (registered) return;
            registered = true;
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickEnd, gm => ExtraPicks());
            // Game start also clears any forced hand left from an earlier game.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, gm => { pending.Clear(); ForcedHand.Clear(); return ExtraPicksNone(); });
        }

        private static IEnumerator ExtraPicksNone() { yield break; }

        private static List<Pending> ListFor(Player player)
        {
            if (!pending.TryGetValue(player.playerID, out var list))
                pending[player.playerID] = list = new List<Pending>();
            return list;
        }

        public static void Add(Player player, CardInfo.Rarity? only = null)
        {
            ListFor(player).Add(new Pending { only = only });
        }

        // grants an extra pick with a forced hand
        public static void AddHand(Player player, Func<Player, List<CardInfo>> hand)
        {
            ListFor(player).Add(new Pending { hand = hand });
        }

        /// <summary>
        /// Lets other code run the queued picks outside the pick-end hook.
        /// </summary>
        internal static IEnumerator RunPending()
        {
            return ExtraPicks();
        }

        private static IEnumerator ExtraPicks()
        {
            CardShark.Check();
            foreach (var player in PlayerManager.instance.players.ToArray())
            {
                // The queue is read again on every pass, so entries added during a pick are run in
                // the same call. Triggering pick-end below also runs every hook registered for it,
                // which includes this method and DoubleJeopardy.AfterPick once both are
                // registered.
                while (pending.TryGetValue(player.playerID, out var list) && list.Count > 0)
                {
                    var next = list[0];
                    list.RemoveAt(0);
                    if (next.only.HasValue)
                    {
                        // Rarity limits go through GoodPickSync for this player only. After the
                        // pick, only restrictPlayer is reset, to -1.
                        GoodPickSync.AddValidator();
                        GoodPickSync.restrictRarity = next.only.Value;
                        GoodPickSync.restrictVanilla = false;
                        GoodPickSync.restrictPlayer = player.playerID;
                    }
                    if (next.hand != null)
                    {
                        List<CardInfo> hand = null;
                        // If the hand factory throws, the failure is logged and a null hand is
                        // passed on.
                        try { hand = next.hand(player); }
                        catch (Exception e) { Debug.LogWarning("[EvtaLix] forced hand failed: " + e.Message); }
                        ForcedHand.Set(hand);
                    }
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
                    // The choice region is the player's index in the player list.
                    int region = Enumerable.Range(0, PlayerManager.instance.players.Count)
                        .First(i => PlayerManager.instance.players[i].playerID == player.playerID);
                    CardChoiceVisuals.instance.Show(region, true);
                    yield return CardChoice.instance.DoPick(1, player.playerID,
                        PickerType.Player);
                    // The forced hand is cleared right after the pick so it can't carry into later
                    // picks.
                    ForcedHand.Clear();
                    yield return new WaitForSecondsRealtime(0.1f);
                    if (next.only.HasValue) GoodPickSync.restrictPlayer = -1;
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd);
                    yield return new WaitForSecondsRealtime(0.1f);
                }
            }
        }
    }

    // ===================================================================
    // ZEN TETHER — a taut chain that pulls hit foes together and stuns them
    // ===================================================================
    public class TetherRound : BulletMod
    {
        protected override void OnBulletStart()
        {
            // Bullets without a ProjectileHit get no tether. An existing TetherHit is reused and
            // added to the effects only once.
            var ph = bullet.GetComponentInChildren<ProjectileHit>();
            if (ph == null) return;
            var th = bullet.GetComponent<TetherHit>() ?? bullet.AddComponent<TetherHit>();
            th.shooter = shooter;
            if (ph.effects != null && !ph.effects.Contains(th))
                ph.effects.Add(th);
        }
    }

    public class TetherHit : RayHitEffect
    {
        public Player shooter;
        private int lastFrame = -1;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Fires at most once per frame, even if several hits arrive in the same frame.
            if (lastFrame == Time.frameCount) return HasToReturn.canContinue;
            lastFrame = Time.frameCount;
            // Only the client that owns the shooter decides marks and links; the others learn of
            // them through the RPCs.
            if (hit == null || hit.transform == null || shooter == null ||
                !ZenUtil.IsMine(shooter))
                return HasToReturn.canContinue;
            var victim = hit.transform.GetComponentInParent<Player>();
            // Teammates and inactive players are ignored.
            if (victim == null || victim.teamID == shooter.teamID ||
                !ZenUtil.IsActive(victim))
                return HasToReturn.canContinue;
            Tether.OwnerHit(shooter, victim);
            return HasToReturn.canContinue;
        }
    }

    public class Tether : MonoBehaviour
    {
        /// <summary>
        /// A mark lasts 8 s, the pull moves players at 42 units/s, a slam is forced after 1.6 s of
        /// pulling, and the stun lasts 1 s.
        /// </summary>
        public const float MarkTime = 8f;
        public const float PullSpeed = 42f;
        public const float MaxPull = 1.6f;
        public const float Stun = 1f;

        internal static readonly Color Chain = new Color(0.42f, 0.42f, 0.48f, 1f);

        private class Mark
        {
            public int id;
            public float time;
        }

        private Player owner;
        private Player a;
        private Player b;
        private float age;
        private float stillFor;
        private bool done;
        private LineRenderer line;
        /// <summary>
        /// marks holds one marked foe per owner and is written only on the owner's client. links
        /// holds the live tethers so that the slam RPC can find them.
        /// </summary>
        private static readonly Dictionary<int, Mark> marks = new Dictionary<int, Mark>();
        private static readonly List<Tether> links = new List<Tether>();

        // called by the owner's hit effect
        internal static void OwnerHit(Player owner, Player victim)
        {
            // The first foe hit is marked. A different, active foe hit within 8 s is linked to the
            // marked one and the mark is removed. For example, hitting A at 2 s and B at 7 s links
            // them, while hitting B at 11 s instead makes B the new mark.
            if (marks.TryGetValue(owner.playerID, out var m))
            {
                var other = ZenUtil.GetPlayer(m.id);
                if (Time.time - m.time <= MarkTime && other != null &&
                    ZenUtil.IsActive(other) && other != victim)
                {
                    marks.Remove(owner.playerID);
                    NetworkingManager.RPC(typeof(Tether), nameof(RPCA_Link),
                        owner.playerID, other.playerID, victim.playerID);
                    return;
                }
                // Hitting the marked foe again within 8 s leaves the mark and its time unchanged.
                if (other == victim && Time.time - m.time <= MarkTime) return;
            }
            // If there is no mark, or it has expired, or the marked player is gone or inactive, or
            // the mark has no other case that applies, the victim becomes the owner's mark with
            // the current time.
            marks[owner.playerID] = new Mark { id = victim.playerID, time = Time.time };
            NetworkingManager.RPC(typeof(Tether), nameof(RPCA_Tag), victim.playerID);
        }

        [UnboundRPC]
        private static void RPCA_Tag(int victimId)
        {
            var p = ZenUtil.GetPlayer(victimId);
            if (p == null) return;
            ZenFx.Burst(p.transform.position, Chain, 0.3f, 2f, 0.25f);
            ZenFx.Puff(p.transform.position, new Color(0.7f, 0.7f, 0.75f, 0.8f),
                6, 4f, 0.12f, 0.4f);
        }

        /// <summary>
        /// Each client builds its own tether object. If any of the three players can't be found,
        /// the link is skipped.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_Link(int ownerId, int aId, int bId)
        {
            var owner = ZenUtil.GetPlayer(ownerId);
            var a = ZenUtil.GetPlayer(aId);
            var b = ZenUtil.GetPlayer(bId);
            if (owner == null || a == null || b == null) return;
            var obj = new GameObject("Zen_Tether");
            obj.transform.SetParent(ZenSprites.Root, false);
            var l = obj.AddComponent<Tether>();
            l.owner = owner;
            l.a = a;
            l.b = b;
            links.Add(l);
        }

        /// <summary>
        /// Runs after RPCA_Link has filled in the players, so both ends exist when the chain is
        /// drawn.
        /// </summary>
        private void Start()
        {
            line = gameObject.AddComponent<LineRenderer>();
            line.material = ZenSprites.LineMaterial;
            line.positionCount = 2;
            line.startWidth = line.endWidth = 0.16f;
            line.startColor = line.endColor = Chain;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = 12;
            ZenFx.Burst(a.transform.position, Chain, 0.3f, 2f, 0.2f);
            ZenFx.Burst(b.transform.position, Chain, 0.3f, 2f, 0.2f);
        }

        private void OnDestroy()
        {
            links.Remove(this);
        }

        private void Update()
        {
            if (done) return;
            age += Time.deltaTime;
            // The tether removes itself after MaxPull + 1 = 2.6 s if no slam has arrived.
            if (a == null || b == null || !ZenUtil.IsActive(a) || !ZenUtil.IsActive(b) ||
                age > MaxPull + 1f)
            {
                Destroy(gameObject);
                return;
            }
            var pa = (Vector2)a.transform.position;
            var pb = (Vector2)b.transform.position;
            if (line != null)
            {
                line.SetPosition(0, pa);
                line.SetPosition(1, pb);
            }
            // Points from a to b, and falls back to rightward when the two players overlap.
            var dir = (pb - pa).sqrMagnitude > 0.001f ? (pb - pa).normalized : Vector2.right;
            // Each client pushes only the players it controls, drawing each end toward the other.
            if (ZenUtil.IsMine(a)) ZenUtil.Shove(a, dir * PullSpeed);
            if (ZenUtil.IsMine(b)) ZenUtil.Shove(b, -dir * PullSpeed);

            // whoever holds the rope initiates the impact
            if (owner == null || !ZenUtil.IsMine(owner)) return;
            // The contact distance is the two hit radii plus 0.3, so radii of 0.5 each give 1.3
            // units.
            float ra = ZenUtil.HitRadius(a) + ZenUtil.HitRadius(b) + 0.3f;
            // Harmony's Traverse reads the non-public velocity field of each player's movement
            // component.
            var va = Traverse.Create(a.data.playerVel).Field("velocity").GetValue<Vector2>();
            var vb = Traverse.Create(b.data.playerVel).Field("velocity").GetValue<Vector2>();
            // After the first 0.2 s, time accumulates only while both players move slower than 6
            // units/s. If they stay slow for more than 0.15 s, for example when pinned against
            // walls, a slam follows.
            stillFor = age > 0.2f && va.magnitude < 6f && vb.magnitude < 6f
                ? stillFor + Time.deltaTime : 0f;
            if (Vector2.Distance(pa, pb) <= ra || stillFor > 0.15f || age > MaxPull)
            {
                // The message may be sent on several frames until Slam sets done, and the done
                // check in Slam makes later calls do nothing.
                NetworkingManager.RPC(typeof(Tether), nameof(RPCA_Slam), a.playerID, b.playerID);
            }
        }

        [UnboundRPC]
        private static void RPCA_Slam(int aId, int bId)
        {
            // Matches links by both IDs in the same order. It loops over a copy because destroying
            // a link removes it from the list.
            foreach (var l in links.ToArray())
                if (l != null && l.a != null && l.b != null &&
                    l.a.playerID == aId && l.b.playerID == bId)
                    l.Slam();
        }

        /// <summary>
        /// Stuns both ends for 1 s and stops the players this client controls, then ends the
        /// tether.
        /// </summary>
        private void Slam()
        {
            if (done) return;
            done = true;
            foreach (var pl in new[] { a, b })
            {
                if (pl == null) continue;
                pl.data.stunHandler.AddStun(Stun);
                ZenFx.Burst(pl.transform.position, Color.white, 0.4f, 2.6f, 0.25f);
                ZenFx.Puff(pl.transform.position, new Color(0.85f, 0.85f, 0.9f),
                    10, 7f, 0.2f, 0.4f);
                if (ZenUtil.IsMine(pl))
                    ZenUtil.SetVelocity(pl, Vector2.zero);
            }
            Destroy(gameObject);
        }
    }
}
