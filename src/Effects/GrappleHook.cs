/*
 * Simulates and draws one grappling hook on each client. Each frame, Update runs the current state
 * and then Draw places the hand and core sprites and rebuilds the chain line. The states are
 * Flying under gravity with an optional lean toward a locked player, Pulling while following a
 * caught player, and Retracting toward the owner's arm origin. Catches and blocks are detected
 * only on the owner's client and announced through GrappleArm's RPCs, which call Grab or Bounce
 * here. The recorded flight path is handed to GrapplePull and reused to bend the taut rope around
 * ground.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>The grappling hook on its chain: a hand sprite
    /// (Spr_GrappleHand) with a glowing core, and a tiled chain line
    /// (Spr_GrappleChain) back to the owner. Flying, it leans toward a locked
    /// target; a player it touches is grabbed and pulled, a blocking foe or a
    /// wall sends it back home.</summary>
    public class GrappleHook : MonoBehaviour
    {
        private enum State
        {
            Flying,
            Pulling,
            Retracting
        }

        public const float RetractSpeed = 75f;
        public const float LeanRange = 9f;
        public const float LeanTurn = 85f;
        public const float GrabPad = 0.5f;
        public const float Hold = 1f;
        public const float MaxPull = 3f;
        /// <summary>
        /// A flight point is recorded only once the hook is at least 0.4 units from the last one,
        /// which bounds how many points WrappedRope has to linecast.
        /// </summary>
        public const float PathStep = 0.4f;

        private Player owner;
        private Player lockOn;
        private Player victim;
        private Vector2 lastDir = Vector2.right;
        private Vector2 pos;
        private Vector2 vel;
        private float gravity;
        private float age;
        private float travelled;
        private float pullAge;
        private float wobble = 1f;
        /// <summary>
        /// bestLeft and sinceProgress track the pull: the closest distance to the target so far,
        /// and how long it has been since that improved by more than 0.1.
        /// </summary>
        private float bestLeft = float.MaxValue;
        private float sinceProgress;
        private State state;
        private SpriteRenderer hand;
        private SpriteRenderer core;
        private LineRenderer chain;
        // The hook's path doubles as the hand's route back to the caster.
        internal readonly List<Vector2> path = new List<Vector2>();
        private readonly List<Vector3> pts = new List<Vector3>();

        // The chain band, loaded once per game and shared.
        private static Material chainMat;

        internal Player Owner => owner;

        public void Init(Player o, Vector2 from, Vector2 v, float grav, Player target)
        {
            owner = o;
            pos = from;
            vel = v;
            gravity = grav;
            lockOn = target;
            path.Add(from);
            // A near-zero launch velocity falls back to facing right, so the hand always has a
            // heading.
            lastDir = v.sqrMagnitude > 0.01f ? v.normalized : Vector2.right;

            hand = ZenSprites.MakeSprite("Zen_GrappleHand", ZenSprites.Load("Spr_GrappleHand.png", 1.75f),
                pos, Color.white, 18);
            core = ZenSprites.MakeSprite("Zen_GrappleCore", ZenSprites.Circle, pos,
                new Color(1f, 0.7f, 0.25f, 0.55f), 17);
            core.transform.localScale = Vector3.one * 1.1f;

            // The chain: a line tiled with the band texture.
            chain = EffectKit.Line(transform, "Zen_GrappleChain", 0.26f, Color.white, 16, 0);
            chain.material = ChainMaterial();
            chain.textureMode = LineTextureMode.Tile;
            chain.numCornerVertices = 2;

            GrappleFx.Launch(from, lastDir);
            // This subscription is removed in OnDestroy, so a destroyed hook is not called on
            // reset.
            ZenCleanup.OnReset += Kill;
            Draw();
        }

        /// <summary>The band texture tiled along the chain.
        /// Loaded once per game and shared.</summary>
        private static Material ChainMaterial()
        {
            // The material is static, so the first hook builds it and later hooks reuse it. If the
            // resource is missing or fails to decode, the chain keeps the plain line material with
            // no texture.
            if (chainMat != null)
            {
                return chainMat;
            }
            chainMat = new Material(ZenSprites.LineMaterial);
            byte[] bytes = ZenSprites.ReadResource("Spr_GrappleChain.png");
            if (bytes != null)
            {
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (ImageConversion.LoadImage(tex, bytes))
                {
                    tex.wrapMode = TextureWrapMode.Repeat;
                    tex.filterMode = FilterMode.Bilinear;
                    chainMat.mainTexture = tex;
                    chainMat.mainTextureScale = new Vector2(1.4285715f, 1f);
                }
            }
            return chainMat;
        }

        internal void Kill()
        {
            // Unity's overloaded null check makes this a no-op on a hook already destroyed.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            // The hand and core are separate sprite objects, so they are destroyed here along with
            // the hook.
            if (hand != null)
            {
                Destroy(hand.gameObject);
            }
            if (core != null)
            {
                Destroy(core.gameObject);
            }
        }

        /// <summary>
        /// With the owner gone, the anchor is the hook itself, giving a zero-length chain.
        /// </summary>
        private Vector2 Anchor() => owner != null ? ExtendoArmo.Origin(owner) : pos;

        private void Update()
        {
            // An owner who has left or gone inactive ends the hook.
            if (owner == null || !ZenUtil.IsActive(owner))
            {
                Kill();
                return;
            }

            float dt = Time.deltaTime;
            age += dt;
            switch (state)
            {
                case State.Flying:
                    Fly(dt);
                    break;
                case State.Pulling:
                    Pull(dt);
                    break;
                case State.Retracting:
                    Retract(dt);
                    break;
            }
            // Draw is skipped once a state step has destroyed the hook.
            if (this != null)
            {
                Draw();
            }
        }

        private void Fly(float dt)
        {
            // Lean toward the locked target at a fixed turn rate.
            if (lockOn != null && ZenUtil.IsActive(lockOn))
            {
                Vector2 toLock = (Vector2)lockOn.transform.position - pos;
                // The lean applies only within LeanRange of the target and within 40 degrees of
                // the current velocity. It turns at most 85 degrees per second, about 1.7 degrees
                // in a 0.02-second frame. RotateTowards returns a unit vector, so multiplying by
                // the old speed keeps the speed unchanged.
                if (toLock.magnitude < LeanRange && Vector2.Angle(vel, toLock) < 40f)
                {
                    float speed = vel.magnitude;
                    Vector2 slewed = Vector3.RotateTowards(vel.normalized, toLock.normalized,
                        LeanTurn * Mathf.Deg2Rad * dt, 0f);
                    vel = slewed * speed;
                }
            }

            Vector2 from = pos;
            vel.y -= gravity * dt;
            Vector2 step = vel * dt;
            Vector2 to = pos + step;

            // The segment travelled this frame is linecast against ground. Hits in the first 0.03
            // seconds are ignored; a later hit pins the hook at the contact point and starts the
            // retract.
            RaycastHit2D hit = Physics2D.Linecast(from, to, ZenUtil.GroundMask);
            if (hit.collider != null && age > 0.03f)
            {
                pos = hit.point;
                GrappleFx.WallSparks(pos, hit.normal);
                state = State.Retracting;
                return;
            }

            pos = to;
            travelled += step.magnitude;
            if (Vector2.Distance(path[path.Count - 1], pos) >= PathStep)
            {
                path.Add(pos);
            }
            if (vel.sqrMagnitude > 0.01f)
            {
                lastDir = vel.normalized;
            }
            GrappleFx.Thrust(pos, lastDir);

            // Catches are tested only on the owner's client, against the whole segment swept this
            // frame, so a fast hook cannot skip past a player between frames. The first player in
            // list order within hit radius plus GrabPad is taken, not the nearest.
            if (ZenUtil.IsMine(owner))
            {
                foreach (Player p in PlayerManager.instance.players)
                {
                    if (p == null || p == owner || !ZenUtil.IsActive(p))
                    {
                        continue;
                    }
                    Vector2 close;
                    float dist = EffectKit.SegDist(p.transform.position, from, pos, out close);
                    if (dist > ZenUtil.HitRadius(p) + GrabPad)
                    {
                        continue;
                    }

                    // A blocking foe sends RPCA_Knocked and leaves the state change to Bounce,
                    // which that RPC calls.
                    if (p.teamID != owner.teamID && p.data.block != null && p.data.block.IsBlocking())
                    {
                        NetworkingManager.RPC(typeof(GrappleArm), nameof(GrappleArm.RPCA_Knocked), owner.playerID, pos.x, pos.y);
                        return;
                    }

                    // The cooldown is set and the state switched locally at once; RPCA_Grab then
                    // calls Grab, which resets the pull timers on each client that receives it.
                    GrappleArm.GrabbedCooldown(owner);
                    NetworkingManager.RPC(typeof(GrappleArm), nameof(GrappleArm.RPCA_Grab), owner.playerID, p.playerID, pos.x, pos.y);
                    state = State.Pulling;
                    victim = p;
                    return;
                }
            }

            // Past the edges of the screen it comes back rather than flying
            // on forever.
            if (age > 0.5f && OffScreen(pos))
            {
                state = State.Retracting;
            }
        }

        /// <summary>
        /// The hook may go 12 units past the left, right and bottom edges and 40 above the top.
        /// Without screen bounds, fixed limits apply instead: y below -120 or |x| over 200.
        /// </summary>
        private static bool OffScreen(Vector2 p)
        {
            Vector2 lo, hi;
            if (!ZenUtil.ScreenBounds(out lo, out hi))
            {
                return p.y < -120f || Mathf.Abs(p.x) > 200f;
            }
            return p.x < lo.x - 12f || p.x > hi.x + 12f
                || p.y < lo.y - 12f || p.y > hi.y + 40f;
        }

        /// <summary>Switches the hook to pulling the caught player from where
        /// it caught them.</summary>
        internal void Grab(Player v, Vector2 at)
        {
            victim = v;
            pos = at;
            // The catch point is appended unless it is within 0.05 units of the last point, so the
            // route back starts at the victim.
            if (path.Count == 0 || Vector2.Distance(path[path.Count - 1], at) > 0.05f)
            {
                path.Add(at);
            }
            pullAge = 0f;
            wobble = 1f;
            bestLeft = float.MaxValue;
            sinceProgress = 0f;
            state = State.Pulling;
        }

        /// <summary>A blocked hook: knocked back home from where it was blocked.</summary>
        internal void Bounce(Vector2 at)
        {
            // A hook already heading home ignores further blocks, so repeated knocks do not replay
            // the sparks and sound.
            if (state == State.Retracting)
            {
                return;
            }
            pos = at;
            GrappleFx.WallSparks(at, -lastDir);
            ZenAudio.Play("Sfx_Clank.wav", 0.07f, 1.4f);
            state = State.Retracting;
        }

        private void Pull(float dt)
        {
            pullAge += dt;
            // A victim who is gone or inactive ends the pull at once.
            if (victim == null || !ZenUtil.IsActive(victim))
            {
                state = State.Retracting;
                return;
            }

            // The hand follows the victim: a held grip first, then the pull.
            pos = Vector2.Lerp(pos, victim.transform.position,
                1f - Mathf.Exp(-30f * dt));
            // Before this, the hand eases toward the victim independently of frame rate: at 60 fps
            // it closes 1 − e^(−0.5), about 39%, of the gap each frame. During the first Hold
            // second only sparse puffs play, and the release checks below wait until it ends.
            if (pullAge < Hold)
            {
                if (Random.value < 0.25f)
                {
                    ZenFx.Puff(pos, GrappleArm.Gold, 1, 1.5f, 0.07f, 0.3f);
                }
                return;
            }
            if (Random.value < 0.5f)
            {
                ZenFx.Puff(pos, GrappleArm.Gold, 1, 3f, 0.08f, 0.25f);
            }

            // Progress is measured against GrapplePull.Target, the spot the victim's client steers
            // to. An improvement must exceed 0.1 units to reset the stall timer.
            float left = Vector2.Distance(victim.transform.position, GrapplePull.Target(owner, victim));
            bool atTarget = left < 0.8f;
            if (left < bestLeft - 0.1f)
            {
                bestLeft = left;
                sinceProgress = 0f;
            }
            else
            {
                sinceProgress += dt;
            }

            // Let go once the victim has arrived, after the longest pull, or
            // when the pull has stalled.
            if (atTarget && pullAge > Hold + 0.15f
                || pullAge > Hold + MaxPull
                || (pullAge > Hold + 0.3f && sinceProgress > 0.5f))
            {
                // With Hold 1 and MaxPull 3, release comes after 4 seconds at the latest. It comes
                // earlier on arrival after 1.15 seconds, or after 1.3 seconds once 0.5 seconds
                // pass without progress.
                ZenFx.Burst(pos, new Color(1f, 0.85f, 0.4f, 0.8f), 0.3f, 1.4f, 0.2f);
                state = State.Retracting;
            }
        }

        private void Retract(float dt)
        {
            Vector2 a = Anchor();
            Vector2 toward = a - pos;
            float dist = toward.magnitude;
            // Retract speed grows with distance: 100 units away it is max(75, 160) = 160 units per
            // second. Within step + 0.3 of the anchor, the hook finishes with a puff and clank and
            // destroys itself.
            float step = Mathf.Max(RetractSpeed, dist * 1.6f) * dt;
            if (dist <= step + 0.3f)
            {
                ZenFx.Puff(a, GrappleArm.Fire, 5, 3f, 0.1f, 0.3f);
                ZenAudio.Play("Sfx_Clank.wav", 0.04f, 1.8f);
                Kill();
                return;
            }
            pos += toward / dist * step;
            if (Random.value < 0.3f)
            {
                ZenFx.Puff(pos, GrappleArm.Fire, 1, 1.5f, 0.07f, 0.2f);
            }
        }

        /// <summary>Hand at the end, chain back to the owner, core glowing in
        /// the grip.</summary>
        private void Draw()
        {
            Vector2 a = Anchor();
            Vector2 b = pos;
            Vector2 chainVec = b - a;
            float dist = chainVec.magnitude;
            // When the hand sits on the anchor, the chain direction falls back to the last flight
            // heading.
            Vector2 along = dist > 0.01f ? chainVec / dist : lastDir;
            Vector2 perp = new Vector2(-along.y, along.x);
            // While flying the hand faces its velocity; otherwise it faces along the chain, away
            // from the owner.
            Vector2 headDir = state == State.Flying ? lastDir : along;

            if (hand != null)
            {
                hand.transform.position = new Vector3(b.x, b.y, 0f);
                float headDeg = Mathf.Atan2(headDir.y, headDir.x) * Mathf.Rad2Deg;
                hand.transform.rotation = Quaternion.Euler(0f, 0f, headDeg);
                // squeezed while gripping, trembling during the hold
                float squash = state == State.Pulling
                    ? (pullAge < Hold ? 0.8f + 0.04f * Mathf.Sin(age * 45f) : 0.82f)
                    : 1f;
                hand.transform.localScale = new Vector3(1f, squash, 1f);
                // flipY keeps the hand upright when it points left, which rotation about z alone
                // would leave upside down.
                hand.flipY = headDir.x < 0f;
            }

            if (core != null)
            {
                // set back from the tip along the heading
                core.transform.position = new Vector3(b.x, b.y, 0f) - (Vector3)(headDir * 0.45f);
                float pulse = 0.85f + 0.25f * Mathf.Sin(age * 40f);
                core.transform.localScale = Vector3.one * (state == State.Flying ? 1.05f : 0.75f) * pulse;
                core.color = new Color(1f, 0.6f, 0.2f, state == State.Flying ? 0.5f : 0.3f);
            }

            // The chain's sway fades out over time.
            wobble = Mathf.MoveTowards(wobble, 0f, Time.deltaTime * 1.6f);

            // Wobble drops by 1.6 per second, so the 0.35-unit flying sway fades to nothing 0.625
            // seconds after launch.
            pts.Clear();
            if (state == State.Pulling)
            {
                // Taut rope the whole pull, wrapped around the ground between.
                foreach (Vector2 p in WrappedRope(a, b))
                {
                    pts.Add(p);
                }
                // Only the interior rope points jitter, by up to 0.07 units during the hold and
                // 0.03 during the pull; the endpoints stay fixed.
                float jitter = pullAge < Hold ? 0.07f : 0.03f;
                for (int i = 1; i < pts.Count - 1; i++)
                {
                    pts[i] += (Vector3)(Random.insideUnitCircle * jitter);
                }
            }
            else
            {
                float sway = state == State.Flying ? 0.35f * wobble : 0f;
                const int seg = 16;
                for (int i = 0; i < seg; i++)
                {
                    // Each of the 16 points moves sideways by weight sin(tπ), which is zero at t =
                    // 0 and t = 1, so only the middle sways. The last point lies 0.55 units behind
                    // the hand along the chain.
                    float t = i / (float)(seg - 1);
                    float weight = Mathf.Sin(t * Mathf.PI);   // anchored at both ends
                    float lateral = weight * (sway * Mathf.Sin(age * 22f + t * 7f)
                        + (Mathf.PerlinNoise(t * 9f, age * 30f) - 0.5f) * 0.04f);
                    Vector2 p = Vector2.Lerp(a, b - along * 0.55f, t) + perp * lateral;
                    pts.Add(p);
                }
            }

            if (chain != null)
            {
                chain.positionCount = pts.Count;
                for (int i = 0; i < pts.Count; i++)
                {
                    chain.SetPosition(i, pts[i]);
                }
            }
        }

        /// <summary>A taut rope from the hand (at the caster's origin) to the
        /// grapple: the hook's path reversed in blocker-wrapped steps —
        /// straight through air, bent around each thing between.</summary>
        private List<Vector2> WrappedRope(Vector2 from, Vector2 handPos)
        {
            List<Vector2> pts = new List<Vector2>();
            pts.Add(from);
            int mask = ZenUtil.GroundMask;
            // Starts by finding the path point nearest the hand; the rope may wrap only through
            // points up to that index.
            int last = path.Count - 1;
            int near = last;
            float best = float.MaxValue;
            for (int i = 0; i <= last; i++)
            {
                float d = (path[i] - handPos).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    near = i;
                }
            }
            Vector2 cur = from;
            int curIdx = -1;
            for (int guard = 0; guard < 24; guard++)
            {
                // Each pass adds one corner. If the current corner sees the hand, the rope is
                // done. Otherwise it walks back from near toward the last corner, checking at most
                // 30 points, and takes the first visible one, which is the furthest along the
                // path; if none is visible it advances one index, capped at near.
                if (Physics2D.Linecast(cur, handPos, mask).collider == null)
                {
                    break;   // straight through, hand to grapple
                }
                int wrap = -1;
                for (int i = near, steps = 0; i > curIdx && steps < 30; i--, steps++)
                {
                    if (Physics2D.Linecast(cur, path[i], mask).collider == null)
                    {
                        wrap = i;
                        break;
                    }
                }
                if (wrap < 0)
                {
                    wrap = Mathf.Min(near, curIdx + 1);
                }
                // The loop stops when no later index is available, and the guard caps the rope at
                // 24 corners.
                if (wrap <= curIdx)
                {
                    break;
                }
                curIdx = wrap;
                cur = path[curIdx];
                pts.Add(cur);
            }
            pts.Add(handPos);
            return pts;
        }
    }
}
