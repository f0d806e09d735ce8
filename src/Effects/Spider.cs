using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Sticky Spider — six legs that find holds on nearby terrain and step in tripods,
    /// never more than three moving at once and never two neighbours together.
    ///
    /// While a leg holds a wall or something overhead, the player hangs instead of falling.
    /// Holding up climbs: along a ceiling, up onto a ledge above, or up a side wall.
    /// Holding down while hanging from a wall lowers the player along it; holding down on
    /// the ground squats. The key folds the legs in or lets them out again.
    ///
    /// Enemies in range get whipped by the front legs and knocked back.
    /// </summary>
    public class Spider : KeyAbility
    {
        // ------- tuning -------
        public const int Legs = 6;
        public const float Reach = 3f;          // how far a leg searches for a hold
        public const float Seg = 1.7f;          // segment, so two segments have a chord to bend on
        public const float ClimbReach = 6f;      // over the head, to a ledge above
        public const float Lift = 0.9f;          // grip point above the feet
        public const float ClimbSpeed = 11f;
        public const float ClimbUpSpeed = 18f;
        public const float SquatSpeed = 3.5f;
        public const float StepTime = 0.13f;
        public const float SwipeRange = 4.6f;
        public const float SwipeEvery = 0.3f;
        public const float SwipeTime = 0.3f;
        public const float VictimCooldown = 0.9f;
        public const float Knockback = 60f;

        private bool retracted, climbing, hanging, built;
        private float squat, hangY, swipeTimer, evalTimer, lastClimbY;

        protected override KeyCode Key => Plugin.SpiderKey.Value;
        protected override float BaseCooldown => 0f;
        protected override bool ShowPip => false;

        /// <summary>
        /// Mirrored players can have a negative x scale, hence the absolute value. Below 0.6 the
        /// legs still use 0.6.
        /// </summary>
        private float Scale => player != null ? Mathf.Max(0.6f, Mathf.Abs(player.transform.localScale.x)) : 1f;
        private float BodyR => 0.5f * Scale;
        /// <summary>
        /// Squat 0 holds the body BodyR + 0.9 above the ground and squat 1 holds it BodyR + 0.1. At
        /// scale 1 that is 1.4 down to 0.6.
        /// </summary>
        private float StandHeight => Mathf.Lerp(BodyR + 0.9f * Scale, BodyR + 0.1f * Scale, squat);

        protected override void Start()
        {
            base.Start();
            for (int i = 0; i < Legs; i++)
                legs[i] = new Leg();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            DestroyLines();
        }

        protected override bool OnActivateOwner()
        {
            // Retracted flips in RPCA_Retract when the call arrives, not here.
            NetworkingManager.RPC(typeof(Spider), nameof(RPCA_Retract), player.playerID, !retracted);
            return false;
        }

        [UnboundRPC]
        private static void RPCA_Retract(int ownerId, bool on)
        {
            var s = ZenUtil.GetEffect<Spider>(ZenUtil.GetPlayer(ownerId));
            if (s == null) return;
            s.retracted = on;
            s.hanging = false;
            foreach (var l in s.legs)
                if (l != null) { l.holding = false; l.stepT = 1f; }
            if (s.player != null)
                ZenFx.Puff(s.player.transform.position, Black, 6, 3f, 0.14f, 0.35f);
        }

        [UnboundRPC]
        private static void RPCA_Climb(int ownerId, bool on)
        {
            var s = ZenUtil.GetEffect<Spider>(ZenUtil.GetPlayer(ownerId));
            // The owner sets its own flag in SetClimb, which sends only to others.
            if (s != null && !ZenUtil.IsMine(s.player)) s.climbing = on;
        }

        [UnboundRPC]
        private static void RPCA_Swipe(int ownerId, int leg, int victimId, float dx, float dy)
        {
            var s = ZenUtil.GetEffect<Spider>(ZenUtil.GetPlayer(ownerId));
            var victim = ZenUtil.GetPlayer(victimId);
            if (victim == null) return;
            // The leg index comes off the network, so it is range-checked before use.
            if (s != null && leg >= 0 && leg < Legs && s.legs[leg] != null)
            {
                var l = s.legs[leg];
                l.swipeT = 0f; l.victim = victim; l.holding = false; l.stepT = 1f;
            }
            ZenAudio.Play("Sfx_Whip.wav", 0.45f, Random.Range(0.9f, 1.1f));
            // The sound and leg animation play on every client. Only the victim's own client
            // applies the knockback, and not while the victim is blocking.
            if (!ZenUtil.IsMine(victim) || !ZenUtil.IsActive(victim)) return;
            if (victim.data.block != null && victim.data.block.IsBlocking()) return;
            Vector2 dir = new Vector2(dx, dy).normalized;
            ZenLaunch.Launch(victim, dir, Knockback, 0.3f, true, true);
        }

        protected override void ResetSpawns()
        {
            hanging = false;
            foreach (var l in legs)
                if (l != null) { l.holding = false; l.swipeT = -1f; l.stepT = 1f; l.kneeSet = false; }
            DestroyLines();
        }

        // ------------------------------------------------------------------
        // SURFACE — ground casts that ignore triggers, players and hits right at the origin.
        // ------------------------------------------------------------------
        private static bool Solid(RaycastHit2D h) =>
            h.collider != null && !h.collider.isTrigger
            && h.collider.GetComponentInParent<Player>() == null;

        private static RaycastHit2D Cast(Vector2 from, Vector2 dir, float len)
        {
            var hits = Physics2D.RaycastAll(from, dir, len, ZenUtil.GroundMask);
            RaycastHit2D r = default; float best = float.MaxValue;
            foreach (var h in hits)
                if (Solid(h) && h.distance > 0.02f && h.distance < best) { r = h; best = h.distance; }
            return r;
        }

        // True when nothing solid lies between the two points.
        private static bool ClearLine(Vector2 a, Vector2 b)
        {
            var d = b - a;
            // A near-zero segment counts as clear, and a zero vector is never normalized.
            if (d.sqrMagnitude < 0.0001f) return true;
            return Cast(a, d.normalized, d.magnitude).collider == null;
        }

        private static Vector2 Dir(float deg) => new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad),
                                                              Mathf.Sin(deg * Mathf.Deg2Rad));

        /// <summary>
        /// A floor is any surface whose normal lies within about 57° of straight up.
        /// </summary>
        private static bool IsFloor(Vector2 normal) => normal.y >= 0.55f;

        // The climbable edge over the spider's head: an upward-facing surface above it.
        private bool ReachUp(Vector2 p, out Vector2 grip, out Vector2 bodyTarget)
        {
            float s = Scale;
            float reach = ClimbReach * s;
            // Find an edge, not the wall itself: cast a strip of downward rays from up high and
            // take the nearest surface facing up within reach, then stand the body on top of it.
            float pick = float.MaxValue;
            bool found = false;
            grip = p; bodyTarget = p;
            for (int k = -6; k <= 6; k++)
            {
                // Thirteen columns 0.5 × scale apart are cast, spanning 3 × scale to each side.
                // Each is cast down from reach above the body to 0.3 × scale above it.
                var down = Cast(new Vector2(p.x + k * 0.5f * s, p.y + reach), Vector2.down, reach - 0.3f * s);
                if (down.collider == null || down.normal.y < 0.7f) continue;
                // Edges less than 0.4 × scale above the body, or farther than reach, are not
                // climbed to.
                if (down.point.y < p.y + 0.4f * s || Vector2.Distance(p, down.point) > reach) continue;
                var target = down.point + Vector2.up * (BodyR + 0.25f * s);
                if (!ClearLine(p, target)) continue;
                // The score is distance plus 0.05 per column away from centre, so among equal
                // ledges the one straight above wins.
                float sc = Vector2.Distance(p, target) + Mathf.Abs(k) * 0.05f;
                if (sc < pick) { pick = sc; grip = down.point; bodyTarget = target; found = true; }
            }
            if (found) return true;
            // No ledge — fan a few rays forward and up and take the nearest surface they hit.
            var hit = default(RaycastHit2D);
            float bestFan = float.MaxValue;
            for (int i = 0; i < 7; i++)
            {
                // Seven rays run from 50° to about 130°, covering up-right through up-left.
                var h = Cast(p, Dir(50f + i * 13.3f), reach);
                if (h.collider != null && h.distance < bestFan) { bestFan = h.distance; hit = h; }
            }
            if (hit.collider == null) return false;
            grip = hit.point;
            var away = (hit.point - p).normalized;
            // The target backs off along the ray, so the body stops short of the surface it hit.
            bodyTarget = hit.point - away * (BodyR + 0.7f * s);
            return true;
        }

        // ------------------------------------------------------------------
        // CLIMB — crawl along a ceiling, up onto a ledge, or up a side wall.
        // ------------------------------------------------------------------
        // Nearest wall to either side, within a few degrees of horizontal.
        private RaycastHit2D SideWall(Vector2 p, float reach)
        {
            RaycastHit2D win = default; float best = float.MaxValue;
            for (int i = 0; i < 5; i++)
                foreach (float f in new[] { 0f, 180f })
                {
                    // Five rays go to each side, from −30° to +30° around horizontal, 15° apart.
                    var h = Cast(p, Dir(f + (i - 2) * 15f), reach);
                    // Only surfaces whose normal is mostly horizontal count as walls.
                    if (h.collider == null || Mathf.Abs(h.normal.x) < 0.6f) continue;
                    if (h.distance < best) { best = h.distance; win = h; }
                }
            return win;
        }

        /// <summary>
        /// The cases are tried in order: ceiling overhead, ledge above, side wall. Returning false
        /// lets FixedUpdate fall through to hanging or standing.
        /// </summary>
        private bool Climb(Vector2 p, ref Vector2 v, Vector2 input,
                           out Vector2 grip, out Vector2 gripNormal)
        {
            float s = Scale;
            grip = p; gripNormal = Vector2.up;
            bool out_ = Mathf.Abs(input.x) > 0.3f;
            var wall = SideWall(p, Reach * s * 0.8f);

            // A ceiling right overhead: crawl sideways toward the nearest spot with open
            // space above it, and hold the height meanwhile.
            var held = Cast(p, Vector2.up, BodyR + 0.55f * s);
            if (held.collider != null)
            {
                float dir = 0f;
                // The sideways probe steps 0.4 × scale at a time, right before left, for up to
                // SegPts steps (4.8 at scale 1). Break only leaves the inner loop, so the loop
                // condition ends the search once a direction is set.
                for (int i = 1; i <= SegPts && dir == 0f; i++)
                    foreach (float d in new[] { 1f, -1f })
                    {
                        var step = new Vector2(p.x + d * i * 0.4f * s, p.y);
                        if (!ClearLine(p, step)) continue;
                        if (Cast(step, Vector2.up, BodyR + 0.9f * s).collider == null) { dir = d; break; }
                    }
                if (dir == 0f && wall.collider == null) return false;   // nothing holds and nothing's left
                if (!out_ && dir != 0f) v.x = dir * ClimbSpeed * 0.8f;  // round what it's stuck on
                // Under a ceiling, height is held whether or not the body crawls.
                v.y = 0f;
                grip = held.point; gripNormal = held.normal;
                return true;
            }

            // A ledge above: head for the spot standing on top of it.
            if (ReachUp(p, out Vector2 reach, out Vector2 target) && ClearLine(p, target))
            {
                var toward = target - p;
                if (toward.magnitude > 0.25f)          // nearly on top of it: just don't sink
                {
                    var d = toward.normalized * ClimbUpSpeed;
                    // The boost applies only to upward motion.
                    v.y = d.y > 0f ? d.y + upBoost : d.y;
                    if (!out_ && wall.collider == null) v.x = d.x;  // steer only when not against a wall or steering yourself
                }
                else v.y = Mathf.Max(v.y, 0f);
                grip = reach; gripNormal = Vector2.up;
                // Against a wall, the ledge approach never rises slower than a plain wall climb.
                if (wall.collider != null) v.y = Mathf.Max(v.y, ClimbUpSpeed + upBoost);
                return true;
            }

            // Nothing overhead reaches it, but a wall does: go straight up its face.
            if (wall.collider != null)
            {
                v.y = ClimbUpSpeed + upBoost;
                grip = wall.point;
                gripNormal = wall.normal;
                return true;
            }
            return false;
        }

        private void FixedUpdate()
        {
            if (player == null || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player) || player.data.dead)
            {
                hanging = false;
                SetClimb(false);
                return;
            }
            // While folded, nothing holds the body and the squat drops at once.
            if (retracted) { hanging = false; squat = 0f; SetClimb(false); return; }

            float s = Scale;
            float dt = Time.fixedDeltaTime;
            Vector2 pos = player.transform.position;
            Vector2 v = ZenUtil.GetVelocity(player);
            Vector2 input = player.data.input != null ? (Vector2)player.data.input.direction : Vector2.zero;
            bool up = input.y > 0.3f;
            bool down = input.y < -0.3f;

            // ANCHOR: hanging by a leg is the same as standing on a floor — you don't
            // fall while you're holding on to a wall or something at or above you.
            bool anchored = false;
            Vector2 anchorPos = pos, anchorNormal = Vector2.up;
            // A holding leg anchors only when it is not mid-swipe and grips a wall or ceiling, or
            // a floor at or above the body's centre. A floor below does not count. When several
            // legs qualify, the last one in index order supplies the anchor.
            foreach (var l in legs)
                if (l != null && l.holding && l.swipeT < 0
                    && (!IsFloor(l.normal) || l.to.y >= pos.y))
                { anchored = true; anchorPos = l.to; anchorNormal = l.normal; }

            // Squat while holding down on the ground.
            var squatHit = Cast(pos, Vector2.down, BodyR + 0.9f * s + 0.6f);
            // Squatting needs down held, ground below and no hanging. It eases in or out at
            // SquatSpeed per second, so a full squat takes about 0.29 s.
            squat = Mathf.MoveTowards(squat, down && squatHit.collider != null && !hanging ? 1f : 0f,
                                      SquatSpeed * dt);

            // The 0.3 of slack lets the spring catch the body a little above stand height.
            bool standing = squatHit.collider != null && squatHit.distance <= StandHeight + 0.3f;
            float rise = (pos.y - lastClimbY) / dt;
            // This is feedback on the climb boost. The rise since the last step is compared with
            // ClimbUpSpeed, the error is capped at ±10, and 0.3 of it is added, with upBoost kept
            // within 0..30. Rising at 12 against 18 adds 1.8 per step.
            if (wasClimbingUp) upBoost = Mathf.Clamp(
                upBoost + Mathf.Clamp(ClimbUpSpeed - rise, -10f, 10f) * 0.3f, 0f, 30f);
            lastClimbY = pos.y;
            wasClimbingUp = false;

            if (up && Climb(pos, ref v, input, out Vector2 grip, out Vector2 gripNormal))
            {
                // Only an upward climb feeds the boost on the next step. Crawling under a ceiling
                // sets v.y to 0 and leaves the boost alone.
                wasClimbingUp = v.y > 1f;
                SetClimb(true);
                // Any hang starts at the height where climbing stops.
                hangY = pos.y;
                hanging = true;
                ZenUtil.SetVelocity(player, v);
                player.data.TouchGround(grip, gripNormal, null, null);
                return;
            }
            SetClimb(false);

            if (!standing && anchored)
            {
                // Only a wall lets it lower itself along the grip.
                bool walkable = Mathf.Abs(anchorNormal.x) > 0.5f;
                if (down && walkable)
                {
                    // The target height restarts when it has drifted more than 0.5 above the body,
                    // so the descent doesn't yank the body back up.
                    if (!hanging || hangY > pos.y + 0.5f) hangY = pos.y;
                    // The target sinks at ClimbUpSpeed and the body chases it with gain 20, capped
                    // at −23.4 / +9. With a 0.02 s step the target drops 0.36 per step.
                    hangY -= ClimbUpSpeed * dt;
                    v.y = Mathf.Clamp((hangY - pos.y) * 20f, -23.4f, 9f);
                    hanging = true;                    // it's descending
                    descending = true;
                }
                else if (down)
                    hanging = false;                   // let go and drop
                else if (v.y > 6f || (v.y > 3f && !hanging))
                {
                    hanging = false;                // moving up fast: don't hold it back
                    hangY = pos.y;
                }
                else
                {
                    if (!hanging || descending)       // just caught hold or stopped descending:
                    {                                 // hold where you are
                        hangY = pos.y;
                        hanging = true;
                        descending = false;
                    }
                    // This springs the body back to the held height with gain 12, capped at ±8.
                    // Sitting 0.5 below the mark gives 6 upward.
                    v.y = Mathf.Clamp((hangY - pos.y) * 12f, -8f, 8f);
                }
                if (hanging)
                {
                    ZenUtil.SetVelocity(player, v);
                    player.data.TouchGround(anchorPos, anchorNormal, null, null);
                }
                return;
            }
            hanging = false;

            if (ZenUtil.GetEffect<Patrick>(player) != null) return;   // Patrick owns the floor
            if (squatHit.collider == null || !standing) return;
            float dist = squatHit.distance;
            // Rising off the ground: don't pull it back down.
            if (v.y > 3f && dist > StandHeight - 0.2f) return;

            // The standing spring pushes toward StandHeight at gain 14, or keeps 20% of the
            // current vertical speed, whichever is higher. At scale 1 with no squat, StandHeight
            // is 1.4, so ground 1.2 below gives 2.8 upward.
            v.y = Mathf.Clamp(Mathf.Max(v.y * 0.2f, (StandHeight - dist) * 14f), -12f, 16f);
            ZenUtil.SetVelocity(player, v);
            player.data.TouchGround(squatHit.point, squatHit.normal, squatHit.rigidbody, null);
        }

        private void SetClimb(bool on)
        {
            // The RPC is sent only when the state changes, not on every fixed step.
            if (climbing == on || player == null) return;
            climbing = on;
            NetworkingManager.RPC_Others(typeof(Spider), nameof(RPCA_Climb), player.playerID, on);
        }

        protected override void Update()
        {
            base.Update();
            if (player == null || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player) || player.data.dead)
                return;
            swipeTimer -= Time.deltaTime;
            if (swipeTimer > 0f) return;

            var body = (Vector2)player.transform.position;
            foreach (var e in ZenUtil.Enemies(player, body, SwipeRange * Scale, false))
            {
                if (lastHit.TryGetValue(e.playerID, out float t) && Time.time - t < VictimCooldown)
                    continue;
                if (!ClearLine(body, e.transform.position)) continue;
                // The front leg pointing most nearly at him swipes.
                var to = (Vector2)e.transform.position - body;
                int pick = -1; float best = float.MaxValue;
                // Only legs 0–3 can swipe.
                for (int k = 0; k < 4; k++)
                {
                    if (legs[k] == null || legs[k].swipeT >= 0) continue;
                    float d = Vector2.Angle(Dir(Home[k]), to);
                    if (d < best) { best = d; pick = k; }
                }
                // With no free front leg, the scan ends for this frame. swipeTimer stays expired,
                // so the check runs again next frame.
                if (pick < 0) return;
                // There is at most one swipe per SwipeEvery overall, and each victim is hit at
                // most once per VictimCooldown.
                lastHit[e.playerID] = Time.time;
                swipeTimer = SwipeEvery;
                // A target straight to the right gets (0.89, 0.45), about 27° above horizontal.
                var tap = (to.normalized + Vector2.up * 0.5f).normalized;   // lifted, so it tips him over
                NetworkingManager.RPC(typeof(Spider), nameof(RPCA_Swipe), player.playerID,
                                      pick, e.playerID, tap.x, tap.y);
                return;
            }
        }

        // ------- drawing -------
        // Two segments bending around a knee, drawn as one continuous curve. The knee eases
        // toward its target each frame so the legs don't snap when the body moves.

        private void DestroyLines()
        {
            foreach (var l in legs)
                if (l != null)
                {
                    if (l.outer != null) Object.Destroy(l.outer.gameObject);
                    if (l.inner != null) Object.Destroy(l.inner.gameObject);
                    l.outer = l.inner = null;
                }
            built = false;
        }

        private void Build()
        {
            var body = (Vector2)player.transform.position;
            for (int i = 0; i < Legs; i++)
            {
                var l = legs[i];
                l.outer = EffectKit.Line(ZenSprites.Root, "Zen_SpiderLeg", 0.2f, Black.linear, 3, 4);
                l.inner = EffectKit.Line(ZenSprites.Root, "Zen_SpiderSheen", 0.05f, Sheen.linear, 4, 2);
                foreach (var r in new[] { l.outer, l.inner })
                {
                    r.sharedMaterial = Patrick.SpriteMaterial();
                    // Draw writes exactly Pts points into each renderer, so this count must stay
                    // equal to it.
                    r.positionCount = Pts;
                }
                l.tip = l.to = Rest(body, i, Scale, 0f);
                l.holding = false; l.stepT = 1f; l.kneeSet = false;
            }
            built = true;
        }

        // Each leg's home direction out of the body, in degrees.
        private static readonly float[] Home = { 150f, 30f, 192f, -12f, 238f, 302f };

        private Vector2 Shoulder(Vector2 body, int i, float s) =>
            body + Dir(Home[i]) * 0.28f * s + Vector2.up * 0.05f * s;

        private Vector2 Rest(Vector2 body, int i, float s, float t)
        {
            // Each leg sways ±10° with its own phase.
            float wobble = Mathf.Sin(t * 2.3f + i * 1.7f) * 10f;
            // Rear legs reach farther at rest: 0.45 of Reach for legs 0–1, 0.5 for legs 2–3, 0.55
            // for legs 4–5.
            float prot = i >= 4 ? 0.55f : (i >= 2 ? 0.5f : 0.45f);
            return Shoulder(body, i, s)
                 + Dir(Home[i] + wobble) * Reach * prot * s
                 + Vector2.down * 0.2f * s;
        }

        private static readonly int[] Side = { -1, 1, -1, 1, -1, 1 };
        /// <summary>
        /// Legs alternate sides by index, so a neighbour is the next leg on the same side: 0–2,
        /// 2–4, 1–3 and 3–5.
        /// </summary>
        private static bool Neighbour(int a, int b) => Side[a] == Side[b] && Mathf.Abs(a - b) == 2;

        /// <summary>
        /// This is only called for a leg that is not stepping, so the count never includes the leg
        /// itself.
        /// </summary>
        private bool CanStep(int i)
        {
            int moving = 0;
            for (int k = 0; k < Legs; k++)
            {
                if (legs[k].stepT < 1f)
                {
                    moving++;
                    if (Neighbour(i, k)) return false;   // an adjacent leg is already moving
                }
            }
            return moving < 3;                           // and never more than one tripod at once
        }

        private void StartStep(Leg l, Vector2 to, Vector2 normal)
        {
            // The step starts from the drawn tip, so it doesn't jump from a rest or part-eased
            // position.
            l.from = l.tip; l.to = to; l.normal = normal;
            l.holding = true; l.stepT = 0f;
        }

        // Fan out around the leg's home direction and take the hit nearest its ideal spot.
        private RaycastHit2D FindHold(Vector2 origin, int i, Vector2 ideal, float reach)
        {
            RaycastHit2D win = default; float best = float.MaxValue;
            // Seven rays fan from 54° before to 54° past the home direction, 18° apart.
            for (int k = -3; k <= 3; k++)
            {
                var h = Cast(origin, Dir(Home[i] + k * 18f), reach);
                if (h.collider == null) continue;
                float d = Vector2.Distance(h.point, ideal);
                if (d < best) { best = d; win = h; }
            }
            return win;
        }

        private readonly Leg[] legs = new Leg[Legs];
        // Extra upward speed while climbing, adjusted so the actual rise keeps up with ClimbUpSpeed.
        private float upBoost = 8f;
        private readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();

        internal static readonly Color Black = new Color(0.04f, 0.04f, 0.06f, 1f);
        internal static readonly Color Sheen = new Color(0.24f, 0.26f, 0.34f, 1f);
        private const int SegPts = 12;   // per segment; the two still meet end to end at the knee
        /// <summary>
        /// stepT of 1 means the leg is not stepping; swipeT of −1 means it is not swiping.
        /// </summary>
        private class Leg { public LineRenderer outer, inner; public Vector2 tip, from, to; public Vector2 normal; public Vector2 knee; public bool holding, kneeSet; public Player victim; public float stepT = 1f, swipeT = -1f; }
        private const int Pts = SegPts * 2 + 1;   // both segments plus the end point
        private bool wasClimbingUp, descending;
        
        private void LateUpdate()
        {
            if (player == null) return;
            if (!ZenUtil.IsActive(player) || player.data.dead)
            {
                // Lines are removed while the player is inactive or dead, and rebuilt on return.
                if (built) DestroyLines();
                return;
            }
            if (!built || legs[0].outer == null) Build();

            float s = Scale;
            float dt = Time.deltaTime;
            float t = Time.time;
            float reach = Reach * s;
            Vector2 pos = player.transform.position;
            // Lead the footholds a little in the direction of travel.
            Vector2 centre = pos + Vector2.ClampMagnitude(ZenUtil.GetVelocity(player) * 0.12f,
                                                           reach * 0.4f);

            // Footholds are re-evaluated every 0.05 s.
            evalTimer -= dt;
            bool eval = evalTimer <= 0f;
            if (eval) evalTimer = 0.05f;

            if (retracted)
            {
                for (int i = 0; i < Legs; i++)
                {
                    var l = legs[i];
                    l.holding = false; l.stepT = 1f;
                    l.to = Shoulder(pos, i, s) + Dir(Home[i]) * 0.5f * s
                                               + Vector2.up * 0.2f * s;
                }
            }
            else if (eval)
            {
                // While climbing, the two legs whose shoulders are nearest the ledge above
                // reach for it, one to each side of the grip point.
                int overA = -1;
                int overB = -1;
                var bodyFwd = pos;
                // The grip point lands in bodyFwd; the body target is unused here.
                if (climbing && ReachUp(pos, out bodyFwd, out Vector2 ignore))
                {
                    float d1 = float.MaxValue, d2 = float.MaxValue;
                    for (int i = 0; i < Legs; i++)
                    {
                        var l = legs[i];
                        if (l.swipeT >= 0) continue;
                        float d = Vector2.Distance(Shoulder(pos, i, s), bodyFwd);
                        // This keeps the two nearest shoulders: overA is the nearest and overB the
                        // second.
                        if (d < d1) { d2 = d1; overB = overA; d1 = d; overA = i; }
                        else if (d < d2) { d2 = d; overB = i; }
                    }
                    for (int j = 0; j < 2; j++)
                    {
                        int i = j == 0 ? overA : overB;
                        if (i < 0) continue;
                        var l = legs[i];
                        // Each of the two legs aims 0.35 × scale to one side of the grip, with the
                        // side mirrored for even-numbered legs.
                        var up = bodyFwd + new Vector2((j == 0 ? -0.35f : 0.35f) * Mathf.Sign(i % 2 == 0 ? -1 : 1) * s, 0f);
                        if (l.holding && Vector2.Distance(l.to, up) <= 0.6f * s) continue;
                        if (l.stepT < 1f) continue;
                        StartStep(l, up, Vector2.up);
                    }
                }
                for (int i = 0; i < Legs; i++)
                {
                    if (i == overA || i == overB) continue;   // already reaching for it, above
                    var l = legs[i];
                    if (l.swipeT >= 0 || l.stepT < 1f)
                        continue;

                    var shoulder = Shoulder(pos, i, s);
                    var ideal = centre + Dir(Home[i]) * reach * 0.75f;

                    // A hold is replaced once it is past 1.05 × reach from the shoulder, more than
                    // 80° off the home direction, or more than 0.85 × reach from the ideal spot.
                    bool tooFar = l.holding && Vector2.Distance(shoulder, l.to) > reach * 1.05f;
                    // the hold has swung round too far from the leg's home direction
                    bool behind = l.holding && Vector2.Angle(Dir(Home[i]), l.to - pos) > 80f;
                    // the hold has fallen too far behind where the body is heading
                    bool trailing = l.holding && Vector2.Distance(l.to, ideal) > reach * 0.85f;
                    if (l.holding && !tooFar && !behind && !trailing)
                        continue;                             // grip is still good

                    // Three in flight is the gait — three stay planted while three move

                    if (!CanStep(i)) { if (l.holding && Vector2.Distance(shoulder, l.to) > reach * 1.3f) l.holding = false; continue; }  // can't step yet: keep the grip unless it's far out of reach

                    var hit = FindHold(centre, i, ideal, reach);
                    // The fan casts from the lead centre, not the shoulder, so the hit is checked
                    // against shoulder reach with 10% slack.
                    if (hit.collider != null && Vector2.Distance(shoulder, hit.point) <= reach * 1.1f)
                        StartStep(l, hit.point, hit.normal);
                    else
                    {
                        // A hold that is only trailing is kept when no new hold is found.
                        if ((tooFar || behind) && l.holding) l.holding = false;   // stretched to its limit
                    }
                }
            }

            for (int i = 0; i < Legs; i++)
            {
                var l = legs[i];
                var shoulder = Shoulder(pos, i, s);

                if (l.holding && l.stepT < 1f)
                {
                    // A step lasts StepTime, 0.13 s, which is about 8 frames at 60 fps.
                    l.stepT = Mathf.Min(1f, l.stepT + dt / StepTime);
                    // Smoothstep 3u² − 2u³ eases the step in and out. The tip also lifts off along
                    // the normal by sin(u·π) × 0.55 × scale, peaking halfway.
                    float u = l.stepT, e = u * u * (3f - 2f * u);
                    // A zero normal falls back to the direction from the hold toward the body.
                    var n = l.normal.sqrMagnitude > 0.01f ? l.normal : (Vector2)(pos - l.to);
                    var nm = n.normalized;
                    l.tip = Vector2.Lerp(l.from, l.to, e) + nm * Mathf.Sin(u * Mathf.PI) * 0.55f * s;
                }
                else if (l.holding)
                    l.tip = l.to;
                else
                {
                    // retracted legs draw in close to the shoulder
                    var reachTarget = retracted
                        ? shoulder + Dir(Home[i]) * 0.5f * s + Vector2.up * 0.2f * s
                        : Rest(pos, i, s, t);
                    l.tip = Vector2.Lerp(l.tip, reachTarget, Mathf.Clamp01(dt * 9f));
                }

                // The kick: the tip snaps to the victim and back. The body never moves.
                var draw = l.tip;
                if (l.swipeT >= 0)
                {
                    l.swipeT += dt / SwipeTime;
                    var aim = l.victim != null ? (Vector2)l.victim.transform.position : l.tip;
                    // The swipe reaches out over the first 40% of SwipeTime (0.12 s) and comes
                    // back over the remaining 60%.
                    float a = l.swipeT < 0.4f ? Mathf.SmoothStep(0f, 1f, l.swipeT / 0.4f)
                                              : Mathf.SmoothStep(1f, 0f, (l.swipeT - 0.4f) / 0.6f);
                    draw = Vector2.Lerp(l.tip, aim, a);
                    // This is true only on the frame swipeT crosses 0.4, so the hit effect plays
                    // once per swipe.
                    if (l.swipeT >= 0.4f && l.swipeT - dt / SwipeTime < 0.4f && l.victim != null)
                    {
                        ZenFx.Burst(aim, new Color(0.3f, 0.3f, 0.38f, 0.8f), 0.3f, 2.2f, 0.2f);
                        ZenFx.Puff(aim, Black, 8, 6f, 0.15f, 0.35f);
                    }
                    // −1 marks the leg as free. Any value of 0 or more keeps it out of stepping,
                    // anchoring and further swipes.
                    if (l.swipeT >= 1f) { l.swipeT = -1f; l.victim = null; }
                }

                Draw(l, shoulder, draw, i, s, dt, t);
            }
        }

        private void Draw(Leg l, Vector2 sh, Vector2 tip, int i, float s, float dt, float t)
        {
            if (l.outer == null || l.inner == null) return;
            float seg = Seg * s;
            var chord = tip - sh;
            // The floor on the length prevents a divide by zero when the tip sits on the shoulder.
            float len = Mathf.Max(0.001f, chord.magnitude);
            var dir = chord / len;
            var perp = new Vector2(-dir.y, dir.x);
            var wantP = (Dir(Home[i]) * (i >= 4 ? 0.9f : 0.5f) + Vector2.up).normalized;
            // The knee bends toward the leg's outward-and-up direction, not into the body.
            if (Vector2.Dot(perp, wantP) < 0f) perp = -perp;
            // Knee height comes from the half-chord: two segments of length seg meeting over a
            // chord len rise sqrt(seg² − (len/2)²). With seg 1.7 and len 2.4 that is sqrt(2.89 −
            // 1.44) ≈ 1.2. At len 3.4 or more the root reaches zero.
            float lift = Mathf.Sqrt(Mathf.Max(0f, seg * seg - len * len * 0.25f));
            // A floor of 0.18 × scale keeps the knee off the chord when the leg is fully
            // stretched, so the bend side chosen above still shows.
            lift = Mathf.Max(lift, 0.18f * s);
            var knee = (sh + tip) * 0.5f + perp * lift;
            // The first draw after a build places the knee directly instead of easing it from
            // zero.
            if (!l.kneeSet) { l.knee = knee; l.kneeSet = true; }
            // The knee eases at ClimbUpSpeed per second, about 0.3 of the gap per frame at 60 fps.
            l.knee = Vector2.Lerp(l.knee, knee, Mathf.Clamp01(dt * ClimbUpSpeed));
            var kn = l.knee;
            // These are phantom control points: the knee mirrored through the shoulder, and below
            // it through the tip. The spline then leaves the shoulder and reaches the tip along
            // the segment directions.
            var inElbow = sh - (kn - sh);
            var inA = sh;
            var inB = kn;
            var outB = tip; var outC = tip + (tip - kn);
            float phase = t * 3f + i * 1.3f;
            int k = 0;
            for (int leg = 0; leg < 2; leg++)
            {
                var a = leg == 0 ? inElbow : inA;
                var b = leg == 0 ? inA : inB;
                var c = leg == 0 ? inB : outB;
                var d = leg == 0 ? outB : outC;
                // The first segment writes SegPts points (u from 0 to 11/12) and the second writes
                // SegPts + 1 (ending at u = 1). The knee is written once, for 2 × 12 + 1 = 25
                // points, which matches Pts.
                int n = SegPts + (leg == 1 ? 1 : 0);
                for (int w = 0; w < n; w++)
                {
                    float u = w / (float)SegPts;
                    var p = CatmullRom(a, b, c, d, u);
                    // f runs from 0 to 1 over the whole leg. The sin(f·π) envelope keeps the
                    // ripple at zero at both the shoulder and the tip.
                    float f = (leg + u) * 0.5f;
                    if (!l.holding)
                        p += perp * Mathf.Sin(f * Mathf.PI * 3f + phase) * 0.04f * s * Mathf.Sin(f * Mathf.PI);
                    l.outer.SetPosition(k, p);
                    l.inner.SetPosition(k, p + perp * 0.025f * s);
                    k++;
                }
            }
            l.outer.startWidth = 0.2f * s;     l.outer.endWidth = 0.035f * s;
            l.inner.startWidth = 0.06f * s;   l.inner.endWidth = 0.008f * s;
        }

        private static Vector2 CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            // This is uniform Catmull-Rom: it passes through p1 at t = 0 and p2 at t = 1.
            return 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
                          + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }
    }
}
