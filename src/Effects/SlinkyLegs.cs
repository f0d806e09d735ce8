/*
 * FixedUpdate runs only for the owner and steers the body's velocity with springs toward a
 * simulated foot anchor, feetX. It sends feetX to the other peers through SlinkyHit.RPCA_Feet, and
 * NetFeet stores it on arrival. LateUpdate runs on every peer: it hides limb renderers, springs
 * two feet toward ground targets around the anchor, and draws each leg as a helix along a curve.
 * The legs end when `until` passes, the player dies or goes inactive, or ZenCleanup.OnReset fires.
 * OnDestroy then re-enables the hidden renderers and removes the line objects.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;
namespace EvtaLix.Effects
{
    // Spring legs: on the owner the body rides springs toward procedurally planted feet and hops at
    // random; every peer hides the vanilla limbs and draws two steel coils.
    public class SlinkyLegs : MonoBehaviour
    {
        public const float LegMult = 3f;
        /// <summary>
        /// DampY also sets the maximum feet offset, maxDX = LegLen * DampY, in FixedUpdate.
        /// </summary>
        public const float SpringY = 70f, DampY = 1.1f;
        /// <summary>
        /// DampX is also the lower bound of the random slip interval.
        /// </summary>
        public const float SpringX = 26f, DampX = 0.45f, Wobble = 9f;
        public const float FeetSpeed = 8f;
        // Horizontal decay while airborne.
        public const float AirDrag = 2.5f;

        private Player player;
        private float until;
        /// <summary>
        /// Each line gets 11 * 12 + 1 = 133 points, which closes the last turn.
        /// </summary>
        private const int Coils = 11, PtsPerCoil = 12;
        private LineRenderer[] coil, rim;
        private bool placed;
        private bool physInit;
        private float feetX;        // simulated foot anchor on the ground
        private float bodyVx;       // preserved horizontal momentum: the springs only exchange with it
        /// <summary>
        /// The starting values delay the first slip by 0.4s and the first hop by 0.8s.
        /// </summary>
        private float slipTimer = 0.4f, boingTimer = 0.8f, netFeetX, sendTimer;
        private float born;         // phase-locks the wobble so every reset starts at x=0
        private bool haveNet;
        private readonly List<Renderer> hidden = new List<Renderer>();
        private readonly Vector2[] feet = new Vector2[2];
        private readonly Vector2[] footVel = new Vector2[2];

        internal static readonly Color Steel = new Color(0.6f, 0.62f, 0.67f, 1f);
        internal static readonly Color SteelDark = new Color(0.2f, 0.21f, 0.25f, 1f);
        internal static bool On(Player p) => p != null && p.GetComponentInChildren<SlinkyLegs>() != null;

        /// <summary>
        /// Called for every hit, so a repeat hit extends the lifetime and restarts the wobble
        /// phase. It also finds the player when it runs before Start.
        /// </summary>
        public void Begin(float seconds) { player = GetComponentInParent<Player>(); until = Time.time + seconds; born = Time.time; }

        void Start()
        {
            if (player == null) { player = GetComponentInParent<Player>(); }
            ZenCleanup.OnReset += Kill;
        }

        /// <summary>
        /// A Unity object that is already destroyed compares equal to null, so a late reset
        /// callback does nothing.
        /// </summary>
        private void Kill() { if (this != null) { Destroy(gameObject); } }

        void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            foreach (var r in hidden) { if (r != null) { r.enabled = true; } }
            hidden.Clear();
            foreach (var arr in new[] { coil, rim })
                if (arr != null) foreach (var lr in arr)
                        if (lr != null) Destroy(lr.gameObject);
            if (player != null) { ZenFx.Puff(player.transform.position + Vector3.down * 0.5f,
                new Color(0.7f, 0.72f, 0.78f, 0.7f), 6, 3f, 0.1f, 0.3f); }
        }

        internal void NetFeet(float x) { netFeetX = x; haveNet = true; }

        /// <summary>
        /// Returns the first hit whose collider is not under a Player, so the ray skips the
        /// player's own body and other players. It returns default, with a null collider, when none
        /// qualifies.
        /// </summary>
        private RaycastHit2D Ground(Vector2 from, float len)
        {
            foreach (var h in Physics2D.RaycastAll(from, Vector2.down, len, ZenUtil.GroundMask))
            { if (h.collider != null && h.collider.GetComponentInParent<Player>() == null) { return h; } }
            return default;
        }

        void FixedUpdate()
        {
            // Other peers only draw, using the feet position they receive.
            if (player == null || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player)) { return; }
            float dt = Time.fixedDeltaTime;
            Vector2 body = player.transform.position;
            Vector2 vel = ZenUtil.GetVelocity(player);
            // On the first step, the anchor starts under the body and the body's own horizontal
            // speed is taken over.
            if (!physInit) { physInit = true; feetX = body.x; bodyVx = vel.x;
                // Random initial push so the legs start moving right away.
                bodyVx += (UnityEngine.Random.value < 0.5f ? -1f : 1f) * 5f;
            }

            // At scale 1, BodyR is 0.5 and LegLen is 1.65, so StandHeight is 1.985 and the probe
            // reaches 3.185.
            var probe = Ground(body, StandHeight + 1.2f);
            float gap = probe.collider != null ? probe.distance : 999f;
            bool ascending = vel.y > 8f && gap > StandHeight;                // real jump: kinematics take over
            if (probe.collider == null || ascending)
            {
                // In the air the anchor drifts back under the body, so a landing starts centered.
                // The drag factor is exp(-2.5*0.02) ≈ 0.95 per 0.02s step.
                feetX = Mathf.Lerp(feetX, body.x, dt * 6f);
                vel.x *= Mathf.Exp(-AirDrag * dt);
                ZenUtil.SetVelocity(player, vel);
                bodyVx = vel.x;
                return;                                                      // airborne: body keeps its trajectory
            }
        
            slipTimer -= dt;
            if (slipTimer <= 0f)
            {
                slipTimer = UnityEngine.Random.Range(DampX, 1f);
                // The anchor jumps 55–100% of a leg length to a random side, 0.91–1.65 units at
                // scale 1.
                feetX += (UnityEngine.Random.value < 0.5f ? -1f : 1f) * UnityEngine.Random.Range(0.55f, 1f) * LegLen;
            }
            boingTimer -= dt;
            if (boingTimer <= 0f)
            {
                boingTimer = UnityEngine.Random.Range(0.7f, 1.4f);
                // Every 0.7–1.4s, a random hop adds 9–15 to the vertical velocity.
                vel.y += UnityEngine.Random.Range(9f, 15f);
            }
            float steer = player.data.input != null ? Mathf.Clamp(player.data.input.direction.x, -1f, 1f) : 0f;
            // movementSpeed is floored at 0.3. At speed 1 the feet walk 8 units per second in the
            // input direction.
            float pace = 8f * Mathf.Max(0.3f, player.data.stats.movementSpeed);
            float step = steer * pace * dt;
            if (Mathf.Abs(step) > 0f)
            {
                // Never walk the feet into a wall.
                var s = new Vector2(feetX, probe.point.y + 0.3f * Scale);
                var d = new Vector2(Mathf.Sign(step), 0f);
                // The ray starts 0.3 scale above the ground at the anchor and reaches the step
                // plus a 0.25 scale margin. A player in the way does not block the step.
                var w = Physics2D.Raycast(s, d, Mathf.Abs(step) + 0.25f * Scale, ZenUtil.GroundMask);
                var wc = w.collider;
                var wp = wc != null ? wc.GetComponentInParent<Player>() : null;
                if (wc == null || wp != null) { feetX += step; }
            }
            float maxDX = LegLen * DampY;
            // The anchor is kept within LegLen*1.1 of the body, 1.815 at scale 1, which bounds the
            // spring pull.
            feetX = Mathf.Clamp(feetX, body.x - maxDX, body.x + maxDX);
            float dx = feetX - body.x;

            // Horizontal: strong spring toward the feet + damping + sine wobble.
            bodyVx += (dx * SpringX - bodyVx * DampX + Mathf.Sin((Time.time - born) * Mathf.Sqrt(SpringX)) * Wobble) * dt;

            // Vertical: stand height follows a flattened half circle over the feet offset.
            float r = Mathf.Clamp(dx / Mathf.Max(0.01f, LegLen * 1.15f), -0.95f, 0.95f);
            float standY = BodyR + LegLen * 0.9f * Mathf.Sqrt(1f - r * r);
            vel.y += ((standY - gap) * SpringY - vel.y * DampY) * dt;
            // The upward speed is capped at SpringX, which is 26.
            vel.y = Mathf.Clamp(vel.y, -24f, SpringX);
            vel.x = bodyVx;
            ZenUtil.SetVelocity(player, vel);

            // Report ground contact while the legs hold the body up.
            if (gap <= standY + 0.3f)
            { player.data.TouchGround(probe.point, probe.normal, probe.rigidbody, null); }

            // Share the feet position with the other peers ~12Hz.
            sendTimer -= dt;
            if (sendTimer <= 0f)
            {
                // A send every 0.08s comes to about 12.5 updates per second.
                sendTimer = 0.08f;
                NetworkingManager.RPC_Others(typeof(SlinkyHit), nameof(SlinkyHit.RPCA_Feet), player.playerID, feetX);
            }
        }

        void LateUpdate()
        {
            if (player == null) { Destroy(gameObject); return; }
            if (Time.time >= until || !ZenUtil.IsActive(player) || player.data.dead) { Destroy(gameObject); return; }
            // The limbs are collected again each frame, so renderers that come back are hidden
            // again. `hidden` records what OnDestroy must re-enable.
            foreach (var r in Limbs.Collect(player, false))
            {
                if (r != null && r.enabled && !hidden.Contains(r)) { r.enabled = false; hidden.Add(r); }
            }

            if (coil == null) { Build(); }
            float s = Scale;
            // dt is capped at 0.05 so that a long frame cannot make the stiff foot spring
            // overshoot.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            Vector2 body = player.transform.position;
            Vector2 vel = ZenUtil.GetVelocity(player);
            // Feet anchor: the owner's simulated feet, else the last received one, else a lagged guess.
            float simX = ZenUtil.IsMine(player) ? (physInit ? feetX : body.x)
                : (haveNet ? netFeetX : body.x - vel.x * 0.15f);

            var probe = Ground(body, LegLen + BodyR + 0.8f);
            for (int i = 0; i < 2; i++)
            {
                Vector2 hip = Hip(body, i, s);
                float maxReach = LegLen * 1.3f;
                Vector2 tar;
                if (probe.collider != null)
                {
                    // The feet straddle the anchor at ±0.3 scale. Each foot takes its own ground
                    // ray and falls back to the body probe's height.
                    float fx = simX + (i == 0 ? -0.3f : 0.3f) * s;
                    var h = Ground(new Vector2(fx, body.y), LegLen + BodyR + 1.5f);
                    tar = new Vector2(fx, h.collider != null ? h.point.y : probe.point.y);
                }
                else
                {
                    // With no ground below, the feet dangle under the hips, trailing the motion
                    // and swaying on a sine.
                    tar = hip + new Vector2(
                        -vel.x * 0.06f + Mathf.Sin(Time.time * 7f + i * 2f) * 0.2f * s,
                        -LegLen * 0.85f - vel.y * 0.03f);
                }
                // On the first frame the feet snap to their targets, so they do not spring in from
                // the origin.
                if (!placed) { feet[i] = tar; footVel[i] = Vector2.zero; }
                // Feet spring toward their target.
                footVel[i] += ((tar - feet[i]) * 160f) * dt;
                footVel[i] *= Mathf.Exp(-10f * dt);
                feet[i] += footVel[i] * dt;
                var v = feet[i] - hip;
                // Reach is capped at 1.3 leg lengths, 2.145 at scale 1, so a fast foot cannot
                // stretch the coil.
                if (v.magnitude > maxReach) { feet[i] = hip + v.normalized * maxReach; }
            }
            placed = true;
            for (int i = 0; i < 2; i++)
            {
                Vector2 hip = Hip(body, i, s);
                // Bow the coil against the motion and outward per leg.
                var mid = (hip + feet[i]) * 0.5f - new Vector2(vel.x, 0f) * 0.05f * s + new Vector2(i == 0 ? -0.15f : 0.15f, 0f) * s;
                Draw(coil[i], hip, mid, feet[i], 0.15f * s, 0.045f * s);
                Draw(rim[i], hip, mid, feet[i], 0.15f * s, 0.085f * s);
            }
        }

        private void Build()
        {
            coil = new LineRenderer[2]; rim = new LineRenderer[2];
            for (int i = 0; i < 2; i++)
            {
                // Each leg gets a wider dark line and a narrower light line. Draw traces both
                // along the same path at widths 0.085 and 0.045 scale.
                rim[i] = EffectKit.Line(ZenSprites.Root, "Zen_SlinkyRim", 0.08f, SteelDark.linear, 4, 0);
                coil[i] = EffectKit.Line(ZenSprites.Root, "Zen_SlinkyCoil", 0.045f, Steel.linear, 5, 0);
                foreach (var lr in new[] { rim[i], coil[i] })
                { lr.sharedMaterial = Patrick.SpriteMaterial(); lr.positionCount = Coils * PtsPerCoil + 1; lr.numCapVertices = 0; }
            }
        }

        /// <summary>
        /// Each sample point lies on the quadratic curve a→c→b. It is offset along the normal by
        /// cos(angle)*radius and along the tangent by 0.35*sin(angle)*radius, so t running from 0
        /// to 1 winds Coils full turns. A near-zero tangent falls back to straight down.
        /// </summary>
        private static void Draw(LineRenderer lr, Vector2 a, Vector2 c, Vector2 b, float radius, float width)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)(n - 1), u = 1f - t;
                var p = u * u * a + 2f * u * t * c + t * t * b;
                var tan = 2f * u * (c - a) + 2f * t * (b - c);
                tan = tan.sqrMagnitude > 0.0001f ? tan.normalized : Vector2.down;
                var nor = new Vector2(-tan.y, tan.x);
                float ang = t * Coils * Mathf.PI * 2f;
                lr.SetPosition(i, p + nor * (Mathf.Cos(ang) * radius) + tan * (Mathf.Sin(ang) * radius * 0.35f));
            }
            lr.startWidth = lr.endWidth = width;
        }

        /// <summary>
        /// The hips sit ±0.24 scale to each side and 0.6 BodyR below the body's center.
        /// </summary>
        private Vector2 Hip(Vector2 body, int i, float s) => body + new Vector2((i == 0 ? -0.24f : 0.24f) * s, -BodyR * 0.6f);
        /// <summary>
        /// The absolute x scale is used, so a flipped player is still measured correctly. It is
        /// floored at 0.6.
        /// </summary>
        private float Scale => Mathf.Max(0.6f, Mathf.Abs(player.transform.localScale.x));
        private float LegLen => 0.55f * LegMult * Scale;
        private float BodyR => 0.5f * Scale;
        private float StandHeight => BodyR + LegLen * 0.9f;
    }
}
