/*
 * Gives the player long drawn legs and a spring that holds the body up off the ground.
 * FixedUpdate, on the owning client, eases the squat amount and rewrites vertical velocity toward
 * a target hip height measured by a downward ray. LateUpdate hides the vanilla limb renderers,
 * then places the feet, runs a two-foot stepping gait and draws each leg as a three-point skin
 * line, four woven strands, a boot strip and a heel sprite. Leg objects are built lazily on first
 * draw and destroyed whenever the effect pauses, the player dies, SlinkyLegs is on or a cleanup
 * reset happens; the reset also clears planted so both feet are re-placed. OnDestroy re-enables
 * exactly the renderers this effect disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Patrick: long drawn legs hang under your body and a spring holds you above the ground;
    // hold down to squat.
    public class Patrick : StackingEffect
    {
        // vanilla limb renderers we switched off, restored on destroy
        private readonly List<Renderer> hidden = new List<Renderer>();

        /// <summary>
        /// At scale 1, LegLen = 6 × 0.55 = 3.3 units.
        /// </summary>
        public const float NormalLeg = 0.55f;
        public const float LegMult = 6f;
        public const float Spring = 14f;
        /// <summary>
        /// Squat fraction per second, so going from standing to a full squat takes about 0.29 s.
        /// </summary>
        public const float SquatSpeed = 3.5f;

        internal static readonly Color Skin = new Color(0.66f, 0.40f, 0.38f, 1f);
        internal static readonly Color Leather = new Color(0.07f, 0.06f, 0.08f, 1f);

        private Player player;
        private LineRenderer[] skin, net, boot;
        private SpriteRenderer[] heel;
        private bool planted;
        private int nextFoot;
        private float squat;
        /// <summary>
        /// Current ankle positions in world space; index 0 uses the left hip offset, 1 the right.
        /// </summary>
        private readonly Vector2[] feet = new Vector2[2];
        /// <summary>
        /// Start and end of the current step for each foot.
        /// </summary>
        private readonly Vector2[] footFrom = new Vector2[2];
        private readonly Vector2[] footTo = new Vector2[2];
        /// <summary>
        /// Step progress per foot; 1 means the foot has settled.
        /// </summary>
        private readonly float[] stepT = { 1f, 1f };
        private float facing = 1f;
        private const int Threads = 4;            // woven strands per leg
        private const float NetCell = 0.4f;       // weave wavelength
        private const float NetWidth = 0.04f;     // strand thickness
        private const int NetPts = 64;            // points per strand
        private const float NetStart = 0.25f;     // fraction of the leg before the weave starts
        /// <summary>
        /// Shared by all instances and filled once by SpriteMaterial.
        /// </summary>
        private static Material spriteMat;

        /// <summary>
        /// Taken from the transform's x scale and floored at 0.6, so a shrunken player keeps usable
        /// legs.
        /// </summary>
        private float Scale { get { return Mathf.Max(0.6f, Mathf.Abs(player.transform.localScale.x)); } }
        private float LegLen { get { return LegMult * NormalLeg * Scale; } }
        private float BodyR { get { return 0.5f * Scale; } }
        // squatting lowers the hips toward the ground
        private float StandHeight { get { return Mathf.Lerp(BodyR + LegLen * 0.92f, BodyR + 0.12f * Scale, squat); } }

        private void Start()
        {
            player = GetComponentInParent<Player>();
            // Without a player there is nothing to attach to, so the component removes its own
            // GameObject.
            if (player == null) { Destroy(gameObject); return; }
            ZenCleanup.OnReset += Unplant;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Unplant;
            // Only renderers that this effect disabled are turned back on.
            foreach (Renderer r in hidden) if (r != null) r.enabled = true;
            hidden.Clear();
            DestroyLegs();
        }

        private void Unplant()
        {
            planted = false; // next frame re-places both feet under the body
            DestroyLegs();
        }

        private void DestroyLegs()
        {
            // The casts let the three LineRenderer arrays and the SpriteRenderer array share one
            // loop; each leg part has its own GameObject, so that GameObject is destroyed.
            foreach (Component[] list in new[] { (Component[])skin, (Component[])net, (Component[])boot, heel })
                if (list != null) for (int i = 0; i < list.Length; i++) if (list[i] != null) Object.Destroy(list[i].gameObject);
            // Nulling skin is what makes LateUpdate call BuildLegs again.
            skin = net = boot = null; heel = null;
        }

        // Hide vanilla limbs while we're active (re-asserted every LateUpdate);
        // restore them when we let go.
        private void HideVanillaLegs()
        {
            foreach (var r in Limbs.Collect(player, false))
            {
                if (r == null || hidden.Contains(r) || !r.enabled) continue; // never disable an already-off limb; we restore it
                r.enabled = false;
                hidden.Add(r);
            }
        }

        private Color LegColor()
        {
            // Uses the player's skin color with alpha forced to 1; a null result or any exception
            // falls back to Skin.
            try { PlayerSkin ps = PlayerSkinBank.GetPlayerSkinColors(player.playerID); if (ps != null) { Color c = ps.color; c.a = 1f; return c; } }
            catch { }
            return Skin;
        }

        // the default sprite material, probed once from a throwaway SpriteRenderer
        internal static Material SpriteMaterial()
        {
            if (spriteMat != null) return spriteMat;
            GameObject probe = new GameObject("Zen_MatProbe");
            // Takes the default material a new SpriteRenderer receives; the probe object is
            // destroyed right after.
            spriteMat = probe.AddComponent<SpriteRenderer>().sharedMaterial;
            Object.Destroy(probe);
            if (spriteMat == null) spriteMat = ZenSprites.LineMaterial; // fallback
            return spriteMat;
        }

        private void BuildLegs()
        {
            // Per leg: one skin line, Threads strands stored at index i * Threads + t, one boot
            // line and one heel sprite.
            skin = new LineRenderer[2]; net = new LineRenderer[2 * Threads]; boot = new LineRenderer[2];
            heel = new SpriteRenderer[2];
            for (int i = 0; i < 2; i++)
            {
                // Three points: hip, knee and heel.
                skin[i] = EffectKit.Line(ZenSprites.Root, "Zen_PatrickLeg", 0.20f, LegColor().linear, 4, 6);
                skin[i].positionCount = 3;
                for (int t = 0; t < Threads; t++) { net[i * Threads + t] = EffectKit.Line(ZenSprites.Root, "Zen_PatrickNet", NetWidth, Leather.linear, 6, 0); net[i * Threads + t].sharedMaterial = SpriteMaterial(); net[i * Threads + t].positionCount = NetPts; } // woven strands
                boot[i] = EffectKit.Line(ZenSprites.Root, "Zen_PatrickBoot", 0.20f, Leather, 7, 4);
                skin[i].sharedMaterial = boot[i].sharedMaterial = SpriteMaterial(); // solid shank + boot
                boot[i].startColor = boot[i].endColor = Leather.linear;
                // heel sprite (args: asset, px-per-unit, pivot)
                heel[i] = ZenSprites.MakeSprite("Zen_PatrickHeel", EffectKit.LoadPivot("Spr_Heel.png", 0.75f, new Vector2(0.17f, 0.05f)), player.transform.position, Color.white, 8);
            }
        }

        // physics step: eases the squat at a fixed rate, then springs toward the standing height
        private void FixedUpdate()
        {
            // Only the owning client moves the body.
            if (player == null || !ZenUtil.IsMine(player) || !ZenUtil.IsActive(player)) return;
            if (SlinkyLegs.On(player)) return;
            bool down = player.data.input != null && player.data.input.direction.y < -0.5f;
            // Holding down past -0.5 eases squat toward 1; releasing eases it back to 0.
            squat = Mathf.MoveTowards(squat, down ? 1f : 0f, SquatSpeed * Time.fixedDeltaTime);

            Vector2 feet = player.transform.position;
            // The ray reaches 0.6 beyond a fully stretched leg, 4.4 units at scale 1; with no
            // ground in range the spring does nothing and the player falls normally.
            RaycastHit2D hit = Ground(feet, BodyR + LegLen + 0.6f);
            if (hit.collider == null) return;
            float d = hit.distance;
            Vector2 v = ZenUtil.GetVelocity(player);
            // rising fast while already above standing height: leave the jump alone
            if (v.y > 3f && d > StandHeight - 0.2f) return;
            // spring toward the standing height
            float strength = (StandHeight - d) * Spring;
            // Standing at scale 1, StandHeight = 0.5 + 3.3 × 0.92 = 3.536, so at d = 3.0 the
            // spring gives 0.536 × 14 ≈ 7.5 upward. Taking the larger of that and a fifth of the
            // current speed cuts a fast fall such as v.y = -10 to -2, and the clamp bounds the
            // result to -12..16.
            v.y = Mathf.Clamp(Mathf.Max(v.y * 0.2f, strength), -12f, 16f);
            ZenUtil.SetVelocity(player, v);
            // Within 0.25 of the standing height, the player is reported as touching the surface
            // at the ray hit even while hovering.
            if (d <= StandHeight + NetStart) player.data.TouchGround(hit.point, hit.normal, hit.rigidbody);
        }

        // first ground ray hit that isn't a player
        private RaycastHit2D Ground(Vector2 from, float len)
        {
            // Player colliders are skipped, so the body and other players never count as ground.
            foreach (RaycastHit2D h in Physics2D.RaycastAll(from, Vector2.down, len, ZenUtil.GroundMask))
                if (h.collider != null && h.collider.GetComponentInParent<Player>() == null) return h;
            return default(RaycastHit2D);
        }

        // rendering only: the sim (above) moves the actual rigidbody
        private void LateUpdate()
        {
            if (player == null) return;
            HideVanillaLegs();
            // Pausing or dying tears down the legs and unplants, so the next draw rebuilds them
            // side by side.
            if (!ZenUtil.IsActive(player) || player.data.dead) { planted = false; DestroyLegs(); return; }
            if (SlinkyLegs.On(player)) { planted = false; DestroyLegs(); return; }
            if (skin == null) BuildLegs();
            float s = Scale;
            Vector2 body = player.transform.position, v = ZenUtil.GetVelocity(player);
            // Facing changes only above 0.5 horizontal speed, so it holds while the player stands
            // still.
            if (Mathf.Abs(v.x) > 0.5f) facing = Mathf.Sign(v.x);
            RaycastHit2D down = Ground(body, LegLen + BodyR + 0.5f);
            bool grounded = down.collider != null;
            // At scale 1, reach = 3.3 × 0.55 ≈ 1.815.
            float reach = LegLen * NormalLeg;
            for (int i = 0; i < 2; i++)
            {
                Vector2 hip = Hip(body, i, s);
                if (!grounded)
                {
                    // airborne: a soft dangle
                    feet[i] = hip + new Vector2(Mathf.Sin(Time.time * 6f + i * 3f) * (NetStart) * s - v.x * 0.02f, -LegLen * 0.97f);
                    stepT[i] = 1f;
                    // Any airborne frame means both feet are re-planted on landing.
                    planted = false;
                }
                else
                {
                    float groundY = down.point.y;
                    // fresh legs plant side by side under the body
                    if (!planted) { feet[i] = new Vector2(hip.x + (i == 0 ? -0.3f : 0.3f) * s, groundY); footTo[i] = feet[i]; stepT[i] = 1f; }
                    if (stepT[i] < 1f) // step arc
                    {
                        // A step lasts 0.18 s, and the sine lift peaks at 0.6·s halfway through.
                        stepT[i] = Mathf.Min(1f, stepT[i] + Time.deltaTime / 0.18f);
                        float u = stepT[i];
                        feet[i] = Vector2.Lerp(footFrom[i], footTo[i], u) + Vector2.up * Mathf.Sin(u * Mathf.PI) * 0.6f * s;
                    }
                    else feet[i] = new Vector2(feet[i].x, groundY);
                }
            }
            if (grounded)
            {
                planted = true;
                int swing = nextFoot; // feet take turns stepping
                // A new step starts only when both feet have settled, and nextFoot alternates each
                // time that holds, even when no step was needed.
                if (stepT[0] >= 1f && stepT[1] >= 1f)
                {
                    bool outOfReach = Mathf.Abs(feet[swing].x - body.x) > reach * 0.5f + 0.3f * s;
                    // At scale 1 a foot steps once it is more than 0.5 × 1.815 + 0.3 ≈ 1.21 units
                    // from the body horizontally, or more than 0.6 off the ground height.
                    if (outOfReach || Mathf.Abs(feet[swing].y - down.point.y) > (0.6f))
                    {
                        // step ahead in the direction of travel
                        float target = Mathf.Clamp(v.x * 0.12f, -reach * 0.6f, reach * 0.6f);
                        footFrom[swing] = feet[swing];
                        footTo[swing] = new Vector2(body.x + target + (swing == 0 ? -0.3f : 0.3f) * s, down.point.y);
                        stepT[swing] = 0f;
                    }
                    nextFoot = 1 - swing;
                }
            }
            for (int i = 0; i < 2; i++)
            {
                Vector2 hip = Hip(body, i, s), ankle = feet[i];
                float dist = Vector2.Distance(hip, ankle);
                float legLenNow = LegMult * NormalLeg * s;
                // This equals 0.5 × sqrt(L² − dist²): a fully stretched leg gives 0 and a straight
                // line, while at L = 3.3 and dist = 2.5 it is about 1.08, placing the knee about
                // 0.65 off the hip–ankle midpoint. The Max keeps the root defined when the foot is
                // farther than L.
                float knee = Mathf.Sqrt(Mathf.Max(0f, legLenNow * legLenNow * (NetStart) - dist * dist * (NetStart)));
                // A hip sitting on the ankle falls back to straight down.
                Vector2 along = dist > 0.001f ? (ankle - hip) / dist : Vector2.down;
                Vector2 fold = new Vector2(-along.y, along.x);
                if (i == 0 && fold.x > 0f || i == 1 && fold.x < 0f) fold = -fold; // knees bend outward
                Vector2 kneePt = (hip + ankle) * 0.5f + fold * knee * 0.6f;
                // The shank ends half a unit (scaled) above the ankle.
                Vector2 heelPt = ankle + Vector2.up * (0.5f) * s;
                skin[i].SetPosition(0, hip); skin[i].SetPosition(1, kneePt); skin[i].SetPosition(2, heelPt);
                for (int t = 0; t < Threads; t++)
                {
                    LineRenderer l = net[i * Threads + t];
                    // Phases 0, 1, 0.5 and 1.5: strands 0 and 1 are half a triangle period apart,
                    // so they cross each other, and strands 2 and 3 repeat that pair shifted by a
                    // quarter period.
                    Zig(l, hip, kneePt, heelPt, 0.3f * s, 0.17f * s, NetCell * s, t % 2 + (t >= 2 ? 0.5f : 0f));
                    l.startWidth = l.endWidth = NetWidth * s; // constant strand thickness
                }
                // The skin tapers from 0.3·s at the hip to 0.17·s at the heel, the same width
                // range passed to Zig.
                skin[i].startWidth = (0.3f) * s; skin[i].endWidth = (0.17f) * s;
                // boot strip over the lower shank
                Vector2 softTop = Vector2.Lerp(kneePt, heelPt, 0.35f);
                boot[i].SetPosition(0, softTop); boot[i].SetPosition(1, heelPt);
                boot[i].startWidth = 0.24f * s; boot[i].endWidth = 0.19f * s;
                // The heel sprite flips when facing left.
                heel[i].transform.position = ankle; heel[i].transform.localScale = Vector3.one * s; heel[i].flipX = facing < 0f;
            }
        }

        // triangle-wave strand along hip -> knee -> ankle, starting NetStart of the way down,
        // offset perpendicular to the local leg direction.
        private static void Zig(LineRenderer lr, Vector2 hip, Vector2 knee, Vector2 ankle, float w0, float w1, float cell, float phase)
        {
            // Hip, knee and the end point are treated as one two-segment polyline measured by
            // length.
            float hk = Vector2.Distance(hip, knee), ka = Vector2.Distance(knee, ankle);
            float total = Mathf.Max(0.001f, hk + ka);
            float start = total * NetStart, span = total - start;
            for (int j = 0; j < NetPts; j++)
            {
                // NetPts points are evenly spaced by length over the last 75% of the polyline.
                float dd = start + span * j / ((NetPts) - 1);
                Vector2 at; Vector2 dir;
                // Each sample uses the segment it falls on, so the perpendicular turns at the
                // knee.
                if (dd <= hk) { at = Vector2.Lerp(hip, knee, hk > 0 ? dd / hk : 0f); dir = knee - hip; }
                else { at = Vector2.Lerp(knee, ankle, ka > 0 ? (dd - hk) / ka : 0f); dir = ankle - knee; }
                dir = dir.sqrMagnitude > .0001f ? dir.normalized : Vector2.down;
                Vector2 perp = new Vector2(-dir.y, dir.x); // local perpendicular to the leg at this point
                // The half-amplitude narrows from w0 to w1 along the whole leg, then is scaled by
                // 0.45.
                float width = Mathf.Lerp(w0, w1, dd / total) * 0.45f;
                float tri = Mathf.Repeat((dd - start) / cell + phase, 2f);
                // Runs from 1 down to -1 over one cell and back up to 1 over the next.
                float down = tri < 1f ? (1f - 2f * tri) : (-1f + 2f * (tri - 1f)); // triangle wave
                lr.SetPosition(j, at + perp * width * down);
            }
        }

        /// <summary>
        /// Hips sit 0.24·s either side of center and 0.6 of the body radius below it.
        /// </summary>
        private Vector2 Hip(Vector2 body, int i, float s) { return body + new Vector2((i == 0 ? -0.24f : 0.24f) * s, -BodyR * 0.6f); }
    }
}
