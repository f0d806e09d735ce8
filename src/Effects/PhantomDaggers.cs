using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Phantom Daggers. Blocking summons a hovering cluster of ghostly daggers at your aim.
    /// On the next block, every dagger turns toward your aim and flies in a straight line
    /// (trailing a violet line), hitting each enemy it passes for damage plus Poison.
    /// Cooldown 5s. If you ignore them, they fire on their own.
    /// </summary>
    public class PhantomDaggers : BlockAbility
    {
        public const float CooldownSeconds = 5f;
        public const float DamagePerDagger = 25f;
        public const float PoisonDamage = 20f;
        public const float PoisonSeconds = 3f;
        public const float DaggerSize = 0.84f;
        public const float Speed = 42f;

        public const float TurnTime = 0.18f;
        public const float MaxTravel = 45f;
        public const float AutoFireAfter = 4f;
        public const int BaseDaggers = 5;
        public const int DaggersPerExtraCopy = 2;

        // Purple—they are ghosts.
        static readonly Color GhostColor = new Color(0.75f, 0.55f, 1f, 1f);

        // An arc of daggers above the anchor, spread evenly and capped at
        // 150 degrees.
        Vector2 HoverOffset(int i, int count)
        {
            // t runs from 0 to 1 across the arc, and a lone dagger sits at the middle. With 5
            // daggers t is 0, 0.25, 0.5, 0.75, 1.
            float t = count == 1 ? 0.5f : (float)i / (count - 1);
            // Five daggers spread 50 + 70 = 120 degrees, seven spread 148, and eight or more hit
            // the 150 cap.
            float spread = Mathf.Min(150f, 50f + count * 14f);
            // Angles run from 90 + spread/2 down to 90 - spread/2, so index 0 is the leftmost.
            // Five daggers sit at 150, 120, 90, 60 and 30 degrees.
            float deg = 90f + spread * 0.5f - t * spread;
            float rad = deg * Mathf.Deg2Rad;

            // The radius grows with the count, and the arc is nudged down a little.
            float r = 1.1f + count * 0.05f;
            // Five daggers give r = 1.35.
            return new Vector2(Mathf.Cos(rad) * r, Mathf.Sin(rad) * r - 0.3f);
        }
        enum State { Idle, Hovering, Flying }

        /// <summary>
        /// One copy gives 5 daggers, two give 7 and three give 9. Stacks of 0 or less still give 5.
        /// </summary>
        int DaggerCount => BaseDaggers + DaggersPerExtraCopy * Mathf.Max(0, Stacks - 1);

        class Dagger
        {
            public SpriteRenderer sr;
            public TrailRenderer trail;
            public Vector2 direction;
            public Vector2 offset;
            public float delay;
            public float travelled;
            public bool done;
            /// <summary>
            /// Holds player IDs so that each dagger damages a given enemy at most once.
            /// </summary>
            public readonly HashSet<int> hit = new HashSet<int>();
        }

        State state = State.Idle;
        readonly List<Dagger> daggers = new List<Dagger>();
        float stateTime;
        bool autoFireSent;
        Vector2 anchor;
        Vector2 fireTarget;

        protected override float BaseCooldown => CooldownSeconds;
        protected override Color PipColor => GhostColor;

        // While they are waiting, the ability is not recharging at all.
        protected override bool IgnoresCooldown() => state == State.Hovering;

        protected override bool OnBlockOwner()
        {
            // Summon first, if they are not already out.
            Vector2 aim = ZenUtil.AimPoint(player);
            if (state == State.Idle)
            {
                // State changes only when the RPC arrives, so every client builds the cluster from
                // the same aim point.
                NetworkingManager.RPC(typeof(PhantomDaggers), nameof(RPCA_Summon), player.playerID, aim.x, aim.y);
                return false;
            }
            if (state == State.Hovering)
            {
                NetworkingManager.RPC(typeof(PhantomDaggers), nameof(RPCA_Fire), player.playerID, aim.x, aim.y);
                return true;
            }
            return false;
        }

        [UnboundRPC]
        static void RPCA_Summon(int ownerId, float x, float y)
        {
            // If the player or effect is missing on this client, the call does nothing.
            var eff = ZenUtil.GetEffect<PhantomDaggers>(ZenUtil.GetPlayer(ownerId));
            if (eff != null) eff.Summon(new Vector2(x, y));
        }

        [UnboundRPC]
        static void RPCA_Fire(int ownerId, float x, float y)
        {
            var eff = ZenUtil.GetEffect<PhantomDaggers>(ZenUtil.GetPlayer(ownerId));
            if (eff != null) eff.Fire(new Vector2(x, y));
        }

        void Summon(Vector2 at)
        {
            // Clearing first keeps a repeat summon from leaving the old sprites behind.
            ClearDaggers();
            anchor = at;
            state = State.Hovering;
            stateTime = 0f;
            // Each new cluster gets its own single fire RPC.
            autoFireSent = false;

            Sprite sprite = ZenSprites.Load("Spr_Dagger.png", DaggerSize);
            int count = DaggerCount;
            for (int i = 0; i < count; i++)
            {
                SpriteRenderer sr = ZenSprites.MakeSprite("Zen_PhantomDagger", sprite, at + HoverOffset(i, count), GhostColor, 15);
                sr.transform.up = Vector3.down; // point downward

                // A violet streak behind the blade, switched on when it launches.
                TrailRenderer trail = sr.gameObject.AddComponent<TrailRenderer>();
                trail.material = ZenSprites.LineMaterial;
                // At Speed 42 a trail lasting 0.18 s streaks about 7.6 units behind the blade.
                trail.time = TurnTime;
                trail.startWidth = 0.56f;
                trail.endWidth = 0f;
                trail.startColor = new Color(GhostColor.r, GhostColor.g, GhostColor.b, 0.7f);
                trail.endColor = new Color(GhostColor.r, GhostColor.g, GhostColor.b, 0f);
                trail.sortingLayerName = "MostFront";
                trail.sortingOrder = 14; // behind the blade, which is +15
                trail.emitting = false;  // only once it is launched

                // Fire overwrites this delay. The offset is kept so the bobbing holds the arc
                // shape.
                daggers.Add(new Dagger { sr = sr, trail = trail, delay = i * 0.07f, offset = HoverOffset(i, count) });
                ZenFx.Burst(sr.transform.position, GhostColor, 0.2f, 1.4f, 0.3f);
            }
        }

        void Fire(Vector2 target)
        {
            // A second fire RPC for the same cluster does nothing once it is flying.
            if (state != State.Hovering) return;
            state = State.Flying;
            stateTime = 0f;
            fireTarget = target;

            int count = daggers.Count;
            for (int i = 0; i < count; i++)
            {
                Dagger d = daggers[i];
                Vector2 from = d.sr.transform.position;
                // An aim within 0.1 units of the dagger has no usable direction, so it falls back
                // to straight down.
                d.direction = (target - from).sqrMagnitude > 0.01f ? (target - from).normalized : Vector2.down;

                // Staggered so they launch one after another instead of all
                // together.
                d.delay = TurnTime + i * Mathf.Min(0.07f, 0.35f / count);
            }
        }

        Vector2 AimTarget()
        {
            // Only the owner knows the exact aim point. Other clients project 10 units along the
            // aim direction, which affects only the hover turning, because Fire uses the sent
            // target.
            if (ZenUtil.IsMine(player)) return ZenUtil.AimPoint(player);
            return anchor + ZenUtil.AimDirection(player) * 10f;
        }

        static void TurnToward(Dagger d, Vector2 target, float degreesPerSecond)
        {
            Vector2 from = d.sr.transform.position;
            Vector2 dir = target - from;
            // Within 0.1 units the angle to the target is undefined, so the facing is left alone.
            if (dir.sqrMagnitude < 0.01f) return;

            // Turn from the current facing toward the target by the shortest way.
            float current = Mathf.Atan2(d.sr.transform.up.y, d.sr.transform.up.x) * Mathf.Rad2Deg;
            float wanted = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // The turn rate is per second. At 540 and 60 fps that is 9 degrees per frame.
            float next = Mathf.MoveTowardsAngle(current, wanted, degreesPerSecond * Time.deltaTime) * Mathf.Deg2Rad;
            d.sr.transform.up = new Vector3(Mathf.Cos(next), Mathf.Sin(next), 0f);
        }

        protected override void Update()
        {
            base.Update();
            if (player == null) return;
            stateTime += Time.deltaTime;

            // Something destroyed the sprites underneath us—the map changing,
            // say.
            if (daggers.Exists(d => d.sr == null && !d.done))
            {
                ClearDaggers();
                return;
            }

            if (state == State.Hovering)
            {
                // Bob in place around the anchor.
                for (int i = 0; i < daggers.Count; i++)
                {
                    float bob = Mathf.Sin(Time.time * 4f + i) * 0.12f;
                    daggers[i].sr.transform.position = anchor + daggers[i].offset + new Vector2(0f, bob);
                    // A soft throb rather than a strobe.
                    Color c = GhostColor;
                    c.a = 0.65f + Mathf.Sin(Time.time * 8f + i) * 0.25f;
                    daggers[i].sr.color = c;

                    // They turn through the wait, so by the time the block lands
                    // each one is already lining up on the aim.
                    TurnToward(daggers[i], AimTarget(), 540f);
                }

                // The blocking player fires on their own block input.
                if (ZenUtil.IsMine(player) && !autoFireSent && stateTime > 0.15f
                    && player.data.input != null && player.data.input.shieldWasPressed)
                {
                    autoFireSent = true;
                    // Only the owner's client sets the cooldown, at the moment it sends the fire.
                    cooldownLeft = Cooldown;
                    Vector2 aim = ZenUtil.AimPoint(player);
                    NetworkingManager.RPC(typeof(PhantomDaggers), nameof(RPCA_Fire), player.playerID, aim.x, aim.y);
                }

                // Otherwise they fire on their own after a moment.
                if (stateTime >= AutoFireAfter && !autoFireSent && ZenUtil.IsMine(player))
                {
                    autoFireSent = true;
                    cooldownLeft = Cooldown;
                    Vector2 aim = ZenUtil.AimPoint(player);
                    NetworkingManager.RPC(typeof(PhantomDaggers), nameof(RPCA_Fire), player.playerID, aim.x, aim.y);
                }
            }
            else if (state == State.Flying)
            {
                bool allDone = true;
                // Only the owner's client tests hits and sends the damage and poison RPCs. Other
                // clients only animate, so each hit counts once.
                bool dealDamage = ZenUtil.IsMine(player);
                foreach (Dagger d in daggers)
                {
                    if (d.done) continue;
                    allDone = false;
                    if (stateTime < d.delay)
                    {
                        // Still winding up—turn on the spot before we move at all.
                        TurnToward(d, fireTarget, 1400f);
                        d.sr.transform.position += (Vector3)(Random.insideUnitCircle * 0.03f); // tremble while turning
                        continue;
                    }

                    // Snap to the launch direction and start the trail.
                    if (!d.trail.emitting)
                    {
                        // Snapping discards any leftover turn error, so the flight follows
                        // d.direction exactly.
                        d.sr.transform.up = d.direction;
                        d.trail.emitting = true;
                    }

                    // No homing while moving: once launched it flies in a
                    // straight line.
                    float step = Speed * Time.deltaTime;
                    d.sr.transform.position += (Vector3)(d.direction * step);
                    d.travelled += step;
                    d.sr.color = GhostColor;

                        if (dealDamage)
                    {
                        Vector2 pos = d.sr.transform.position;
                        // 4 is a coarse search radius. The real test below is HitRadius + 0.5.
                        foreach (Player p in ZenUtil.Enemies(player, pos, 4f))
                        {
                                // A dagger overlaps an enemy for several frames, and this keeps it
                                // to one hit.
                                if (d.hit.Contains(p.playerID)) continue;
                                if (Vector2.Distance(pos, p.transform.position) <= ZenUtil.HitRadius(p) + 0.5f)
                                {
                                    d.hit.Add(p.playerID);
                                    ZenUtil.Damage(player, p, PhantomDaggers.DamagePerDagger, d.direction);
                                    NetworkingManager.RPC(typeof(PhantomDaggers), nameof(RPCA_HitFx), p.playerID);
                                    NetworkingManager.RPC(typeof(PhantomDaggers), nameof(RPCA_Poison), player.playerID, p.playerID);
                                }
                            }
                        }
                        // Gone once it has flown its full range.
                        if (d.travelled >= MaxTravel) { d.done = true; Destroy(d.sr.gameObject); }
                }

                if (allDone)
                {
                    // The sprites are already destroyed, so the list is simply emptied.
                    daggers.Clear();
                    state = State.Idle;
                }
            }
        }

        [UnboundRPC]
        static void RPCA_Poison(int ownerId, int victimId)
        {
            Player owner = ZenUtil.GetPlayer(ownerId), victim = ZenUtil.GetPlayer(victimId);
            if (owner == null || victim == null) return;
            ZenUtil.Poison(owner, victim, PhantomDaggers.PoisonDamage, PhantomDaggers.PoisonSeconds,
                new Color(0.7f, 0.35f, 1f, 1f));
        }

        [UnboundRPC]
        static void RPCA_HitFx(int victimId)
        {
            Player victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            ZenFx.Burst(victim.transform.position, PhantomDaggers.GhostColor, 0.3f, 1.8f, 0.25f);
        }

        protected override void ResetSpawns() => ClearDaggers();

        void ClearDaggers()
        {
            foreach (Dagger d in daggers) if (d.sr != null) Destroy(d.sr.gameObject);
            daggers.Clear();
            state = State.Idle;
        }
    }
}
