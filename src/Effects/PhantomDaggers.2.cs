/*
 * A block ability that runs a three-state cycle for one player's daggers. A block while Idle
 * broadcasts RPCA_Summon, and each client's instance spawns DaggerCount daggers on an arc above
 * the aim point. While Hovering, they bob, pulse and turn toward the aim. The owner sends
 * RPCA_Fire with its current aim through a block, a fresh shield press, or the AutoFireAfter
 * timeout. Each client then fixes the dagger directions, turns the daggers, and launches them one
 * after another in a straight line. Only the owner's client tests hits; it applies damage and
 * broadcasts the hit effects and poison. When every dagger has flown MaxTravel, the ability
 * returns to Idle. ClearDaggers resets the cycle from any state.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    /// <summary>
    /// Ghostly daggers are summoned to hover at the aim point. Pressing the shield button
    /// again, or waiting four seconds, sends them flying at where you're aiming then.
    /// </summary>
    public class PhantomDaggers : BlockAbility
    {
        /// <summary>
        /// Tints the daggers, their trails, the bursts and the cooldown pip.
        /// </summary>
        private static readonly Color GhostColor = new Color(0.75f, 0.55f, 1f, 1f);
        private enum State { Idle, Hovering, Flying }
        private State state = State.Idle;
        /// <summary>
        /// Seconds since the last change to Hovering or Flying. Summon and Fire reset it.
        /// </summary>
        private float stateTime;
        /// <summary>
        /// Ensures the early-press path and the timeout path together send at most one fire RPC per
        /// hover. Summon clears it.
        /// </summary>
        private bool autoFireSent;
        /// <summary>
        /// The aim point at summon time. It is the fixed centre of the hover arc and the origin for
        /// non-owner aim.
        /// </summary>
        private Vector2 anchor;
        private readonly List<Dagger> daggers = new List<Dagger>();

        // Daggers sit evenly spaced on an arc centred above the anchor; the arc widens
        // and its radius grows with the count, and the whole arc sits a touch lower.
        private Vector2 HoverOffset(int i, int count)
        {
            // t runs from 0 to 1 across the daggers, and a single dagger sits at the middle. With
            // 3 daggers, the spread is 50 + 42 = 92°, the angles are 136°, 90° and 44°, and the
            // radius is 1.25. The middle dagger therefore sits at (0, 0.95). The 150° cap applies
            // from 8 daggers.
            float t = count == 1 ? 0.5f : (float)i / (count - 1);
            float deg = Mathf.Min(150f, HoverSpreadMinDegrees + count * HoverSpreadDegreesPerDagger);
            float angle = (90f + deg * 0.5f - t * deg) * Mathf.Deg2Rad;
            float radius = HoverRadius + count * HoverRadiusPerDagger;
            return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius - 0.3f);
        }

        public const float CooldownSeconds = 5f;
        public const float DamagePerDagger = 25f;
        public const float PoisonDamage = 20f;
        public const float PoisonSeconds = 3f;
        public const float DaggerSize = 0.84f;
        public const float Speed = 42f;
        public const float MaxTravel = 45f;
        public const float TurnTime = 0.18f;
        public const float AutoFireAfter = 4f;
        public const int BaseDaggers = 3;
        public const int DaggersPerExtraCopy = 2;

        private const float HoverSpreadMinDegrees = 50f;
        private const float HoverSpreadDegreesPerDagger = 14f;
        private const float HoverRadius = 1.1f;
        private const float HoverRadiusPerDagger = 0.05f;
        private const float AimDistance = 10f;
        private const float OrbitTurnDegreesPerSecond = 540f;
        private const float AutoFireMinHover = 0.15f;
        private const float FireTurnDegreesPerSecond = 1400f;
        private const float FirePreTurnTremor = 0.03f;
        private const float DaggerHitSearchRadius = 4f;
        private const float DaggerHitPadding = 0.5f;

        /// <summary>
        /// One stack gives 3 daggers, and each extra stack adds 2, so 3 stacks give 7. The Max
        /// keeps zero stacks at 3.
        /// </summary>
        private int DaggerCount { get { return BaseDaggers + DaggersPerExtraCopy * Mathf.Max(0, Stacks - 1); } }

        protected override float BaseCooldown { get { return CooldownSeconds; } }
        protected override Color PipColor { get { return GhostColor; } }
        protected override bool IgnoresCooldown()
        {
            // While they are hovering, the block fires them regardless of cooldown.
            return state == State.Hovering;
        }
        /// <summary>
        /// The aim point sent with RPCA_Fire. Daggers turn toward it before launch.
        /// </summary>
        private Vector2 fireTarget;

        protected override bool OnBlockOwner()
        {
            // Idle summons, and Hovering fires and reports true. While Flying, a block does
            // nothing and reports false.
            Vector2 aim = ZenUtil.AimPoint(player);
            if (state == State.Idle)
            {
                NetworkingManager.RPC(typeof(PhantomDaggers), "RPCA_Summon", player.playerID, aim.x, aim.y);
                return false; // cooldown starts on the fire button, not now
            }
            if (state == State.Hovering)
            {
                NetworkingManager.RPC(typeof(PhantomDaggers), "RPCA_Fire", player.playerID, aim.x, aim.y);
                return true;
            }
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Summon(int ownerId, float x, float y)
        {
            // The static RPC finds this player's instance. If the player or the effect is missing
            // on this client, nothing happens.
            PhantomDaggers fx = ZenUtil.GetEffect<PhantomDaggers>(ZenUtil.GetPlayer(ownerId));
            if (fx != null) fx.Summon(new Vector2(x, y));
        }
        [UnboundRPC]
        private static void RPCA_Fire(int ownerId, float x, float y)
        {
            PhantomDaggers fx = ZenUtil.GetEffect<PhantomDaggers>(ZenUtil.GetPlayer(ownerId));
            if (fx != null) fx.Fire(new Vector2(x, y));
        }

        private void Summon(Vector2 at)
        {
            // Any earlier daggers are destroyed first, so a repeated summon replaces the volley
            // instead of adding to it.
            ClearDaggers();
            anchor = at;
            state = State.Hovering;
            stateTime = 0f;
            autoFireSent = false;
            Sprite sprite = ZenSprites.Load("Spr_Dagger.png", DaggerSize);
            int count = DaggerCount;
            for (int i = 0; i < count; i++)
            {
                Vector2 offset = HoverOffset(i, count);
                SpriteRenderer sr = ZenSprites.MakeSprite("Zen_PhantomDagger", sprite, at + offset, GhostColor, 15);
                // Sprite points down at rest, so up is the tip.
                sr.transform.up = Vector3.down;
                // Light trail, emitting only once they fire so the hover stays clean.
                TrailRenderer trail = sr.gameObject.AddComponent<TrailRenderer>();
                trail.material = ZenSprites.LineMaterial;
                // The trail lasts exactly TurnTime.
                trail.time = TurnTime;
                trail.startWidth = 0.56f;
                trail.endWidth = 0f;
                trail.startColor = new Color(GhostColor.r, GhostColor.g, GhostColor.b, 0.7f);
                trail.endColor = new Color(GhostColor.r, GhostColor.g, GhostColor.b, 0f);
                // Behind the sprite: a solid trail hides the dagger's own yellow tip.
                trail.sortingLayerName = "MostFront";
                trail.sortingOrder = 14;
                trail.emitting = false;
                // The summon-time delay only records order; Fire replaces it. The offset is kept
                // so Update can reposition each dagger every frame.
                daggers.Add(new Dagger { sr = sr, trail = trail, delay = i * 0.07f, offset = offset });
                ZenFx.Burst(sr.transform.position, GhostColor, 0.2f, 1.4f, 0.3f);
            }
        }

        private void Fire(Vector2 target)
        {
            // A fire RPC that arrives after the state has already left Hovering has no effect.
            if (state != State.Hovering) return;
            state = State.Flying;
            stateTime = 0f;
            fireTarget = target;
            for (int i = 0; i < daggers.Count; i++)
            {
                Dagger d = daggers[i];
                Vector2 pos = d.sr.transform.position;
                // Each direction is fixed from the dagger's position at this moment. A dagger
                // within 0.1 units of the target flies straight down.
                d.direction = ((target - pos).sqrMagnitude > 0.01f) ? (target - pos).normalized : Vector2.down;
                // Every dagger starts turning at once; the stagger is the launch, not the turning.
                d.delay = TurnTime + i * Mathf.Min(0.07f, 0.35f / daggers.Count);
            }
        }

        // The owner's own client follows its live aim point; the others point from the
        // anchor along the player's aim direction.
        private Vector2 AimTarget()
        {
            // The non-owner target lies AimDistance, 10 units, from the anchor.
            return ZenUtil.IsMine(player) ? ZenUtil.AimPoint(player) : anchor + ZenUtil.AimDirection(player) * AimDistance;
        }

        /// <summary>
        /// Rotates the dagger's up axis, its tip, toward the target by at most degreesPerSecond·dt
        /// along the shorter arc. At 540°/s and 60 fps, that is 9° per frame. Within 0.1 units of
        /// the target the dagger is left as is.
        /// </summary>
        private static void TurnToward(Dagger d, Vector2 target, float degreesPerSecond)
        {
            Vector2 pos = d.sr.transform.position;
            Vector2 to = target - pos;
            if (to.sqrMagnitude < 0.01f) return;
            float current = Mathf.Atan2(d.sr.transform.up.y, d.sr.transform.up.x) * Mathf.Rad2Deg;
            float goal = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
            float a = Mathf.MoveTowardsAngle(current, goal, degreesPerSecond * Time.deltaTime) * Mathf.Deg2Rad;
            d.sr.transform.up = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
        }

        protected override void Update()
        {
            base.Update();
            if (player == null) return;
            stateTime += Time.deltaTime;
            // If any dagger's sprite was destroyed by something other than its own flight ending,
            // the whole volley is dropped and the state returns to Idle.
            if (daggers.Exists(d => d.sr == null && !d.done)) { ClearDaggers(); return; }

            if (state == State.Hovering)
            {
                for (int i = 0; i < daggers.Count; i++)
                {
                    float bob = Mathf.Sin(Time.time * 4f + i) * 0.12f;
                    // Positions come from the anchor every frame, plus a bob of up to 0.12. Alpha
                    // pulses between 0.4 and 0.9.
                    daggers[i].sr.transform.position = (Vector2)(anchor + daggers[i].offset) + new Vector2(0f, bob);
                    Color c = GhostColor;
                    c.a = 0.65f + Mathf.Sin(Time.time * 8f + i) * 0.25f;
                    daggers[i].sr.color = c;
                    TurnToward(daggers[i], AimTarget(), OrbitTurnDegreesPerSecond);
                }
                // Early fire by pressing the card's own button again. Only on a real new
                // press edge; the initial hold of the button that summoned is ignored.
                if (ZenUtil.IsMine(player) && !autoFireSent && stateTime > AutoFireMinHover && player.data.input != null
                    && player.data.input.shieldWasPressed)
                {
                    // This path does not go through OnBlockOwner, so it sets the cooldown directly
                    // before broadcasting the fire.
                    autoFireSent = true;
                    cooldownLeft = Cooldown;
                    Vector2 aim = ZenUtil.AimPoint(player);
                    NetworkingManager.RPC(typeof(PhantomDaggers), "RPCA_Fire", player.playerID, aim.x, aim.y);
                }
                // After four seconds the owner's client fires automatically, unless the early
                // press already did.
                if (stateTime >= AutoFireAfter && !autoFireSent && ZenUtil.IsMine(player))
                {
                    autoFireSent = true;
                    cooldownLeft = Cooldown;
                    Vector2 aim = ZenUtil.AimPoint(player);
                    NetworkingManager.RPC(typeof(PhantomDaggers), "RPCA_Fire", player.playerID, aim.x, aim.y);
                }
            }
            else if (state == State.Flying)
            {
                bool allDone = true;
                bool mine = ZenUtil.IsMine(player);
                foreach (Dagger d in daggers)
                {
                    if (d.done) continue;
                    allDone = false;
                    // Until its launch time, a dagger turns at 1400°/s and jitters by up to 0.03
                    // units per frame.
                    if (stateTime < d.delay)
                    {
                        // Turn in place, fast: they all let go together, the stagger is the launch off.
                        TurnToward(d, fireTarget, FireTurnDegreesPerSecond);
                        // While they wait for the turn to finish, wobble a little so it
                        // reads as the last beat of the hover, not as a sticking point.
                        d.sr.transform.position += (Vector3)(Random.insideUnitCircle * FirePreTurnTremor);
                        continue;
                    }
                    // On the first moving frame, the dagger snaps to its exact direction and the
                    // trail starts.
                    if (!d.trail.emitting) { d.sr.transform.up = d.direction; d.trail.emitting = true; }
                    // At 42 units/s, a 45-unit flight lasts about 1.07 s. Distance counts only
                    // from launch.
                    float step = Speed * Time.deltaTime;
                    d.sr.transform.position += (Vector3)(d.direction * step);
                    d.travelled += step;
                    d.sr.color = GhostColor;
                    // Hit tests run only on the owner's client. Each dagger's hit set lets it
                    // damage a given enemy once, but separate daggers can each strike the same
                    // enemy, and a hit does not stop the dagger.
                    if (mine)
                    {
                        Vector2 pos = d.sr.transform.position;
                        foreach (Player enemy in ZenUtil.Enemies(player, pos, DaggerHitSearchRadius))
                        {
                            if (d.hit.Contains(enemy.playerID)) continue;
                            if (Vector2.Distance(pos, enemy.transform.position) <= ZenUtil.HitRadius(enemy) + DaggerHitPadding)
                            {
                                d.hit.Add(enemy.playerID);
                                ZenUtil.Damage(player, enemy, DamagePerDagger, d.direction);
                                NetworkingManager.RPC(typeof(PhantomDaggers), "RPCA_HitFx", enemy.playerID);
                                // Damage is applied locally, while the hit effect and the poison
                                // are broadcast to every client.
                                NetworkingManager.RPC(typeof(PhantomDaggers), "RPCA_Poison", player.playerID, enemy.playerID);
                            }
                        }
                    }
                    // Reaching MaxTravel is the only thing that ends a dagger's flight.
                    if (d.travelled >= MaxTravel)
                    {
                        d.done = true;
                        Destroy(d.sr.gameObject);
                    }
                }
                // Idle is restored only after every dagger has finished, which re-enables
                // summoning.
                if (allDone) { daggers.Clear(); state = State.Idle; }
            }
        }

        [UnboundRPC]
        private static void RPCA_Poison(int ownerId, int victimId)
        {
            Player attacker = ZenUtil.GetPlayer(ownerId);
            Player victim = ZenUtil.GetPlayer(victimId);
            if (attacker == null || victim == null) return;
            // Passes PoisonDamage and PoisonSeconds along with a violet tint.
            ZenUtil.Poison(attacker, victim, PoisonDamage, PoisonSeconds, new Color(0.7f, 0.35f, 1f, 1f));
        }
        [UnboundRPC]
        private static void RPCA_HitFx(int victimId)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            ZenFx.Burst(victim.transform.position, GhostColor, 0.3f, 1.8f, 0.25f);
        }

        protected override void ResetSpawns()
        {
            ClearDaggers();
        }
        /// <summary>
        /// Destroys any surviving dagger objects, which removes their trails too, then empties the
        /// list and returns to Idle. Cooldown is left untouched.
        /// </summary>
        private void ClearDaggers()
        {
            foreach (Dagger d in daggers)
                if (d.sr != null) Destroy(d.sr.gameObject);
            daggers.Clear();
            state = State.Idle;
        }

        /// <summary>
        /// Per-dagger state. hit holds the player IDs this dagger has already damaged.
        /// </summary>
        private class Dagger
        {
            public SpriteRenderer sr;
            public TrailRenderer trail;
            public Vector2 direction;
            public Vector2 offset;
            public float delay;
            public float travelled;
            public bool done;
            public readonly HashSet<int> hit = new HashSet<int>();
        }
    }
}
