using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Kamehameha v2. Charge = a tight ball of plasma at the caster's hand that
    // swells and draws light in, with webbing arcs lashing off it. One beam of
    // light with a violent flaring head racing ahead of it
    public class KameFx : MonoBehaviour
    {
        private Player owner;
        internal Vector2 aim;

        private float fireAge;
        private Vector2 from;
        private Vector2 dir;
        private float length;

        private SpriteRenderer ballGlow;
        private SpriteRenderer ballMid;
        private SpriteRenderer ballCore;
        private SpriteRenderer ballSpark;

        private LineRenderer haze;
        private LineRenderer outer;
        private LineRenderer glowL;
        private LineRenderer core;
        private SpriteRenderer muzzle;
        private SpriteRenderer impact;

        private LineRenderer warnFill;
        private LineRenderer warnEdgeA;
        private LineRenderer warnEdgeB;
        private LineRenderer warnCapA;
        private LineRenderer warnCapB;

        private float sparkTimer;
        private float arcTimer;
        private float ringTimer;

        public float Age { get; private set; }
        public bool Firing { get; private set; }

        // the hand: just ahead of the body along the aim
        public Vector2 BallPos
        {
            get
            {
                // With no owner the ball sits at the world origin; the hand sits 0.95 body-widths
                // ahead, and the width is floored at 0.8 so a shrunken or mirrored (negative x
                // scale) player still gets the ball outside the body.
                return owner == null
                    ? Vector2.zero
                    : (Vector2)owner.transform.position + aim * (0.95f * Mathf.Max(0.8f, Mathf.Abs(owner.transform.localScale.x)));
            }
        }

        private readonly List<LineRenderer> arcs = new List<LineRenderer>();
        private readonly List<Transform> streaks = new List<Transform>();
        private readonly HashSet<int> hit = new HashSet<int>();

        public void Init(Player o, Vector2 a)
        {
            owner = o;
            // A near-zero aim would normalize to garbage, so anything under 0.1 in length falls
            // back to facing right.
            aim = a.sqrMagnitude > 0.01f ? a.normalized : Vector2.right;

            // the charge ball: three nested sprites, drawn from the same disc
            // and stacked so the edge is soft: a dark shell, a bright core, a
            // white-hot centre
            ballGlow = Ball(
                "Zen_KameGlow",
                new Color(Kamehameha.Blue.r, Kamehameha.Blue.g, Kamehameha.Blue.b, 0.28f),
                12
            );
            ballMid = Ball("Zen_KameMid", new Color(0.45f, 0.75f, 1f, 0.7f), 13);
            ballCore = Ball("Zen_KameCore", new Color(0.85f, 0.95f, 1f, 1f), 14);
            // a four-point star drawn around the ball and spun fast so it reads
            // as a burst of spinning light
            ballSpark = ZenSprites.MakeSprite(
                "Zen_KameStar",
                ZenSprites.Load("Spr_KameStar.png", 1f),
                BallPos,
                new Color(0.8f, 0.92f, 1f, 0.8f),
                15
            );
            ballSpark.transform.SetParent(transform, true);

            // webbing: short arcs that leap off the ball and fade, re-rolled a
            // few times a second so the ball reads as alive and discharging
            for (var i = 0; i < 3; i++)
            {
                var arc = EffectKit.Line(transform, "Zen_KameArc", 0.05f, new Color(0.7f, 0.9f, 1f, 0.8f), 15, 1);
                arc.positionCount = 6;
                arcs.Add(arc);
            }

            // the warning: a faint filled strip with drawn edges and caps
            var blue = new Color(0.45f, 0.75f, 1f, 1f);
            warnFill = EffectKit.Line(transform, "Zen_KameWarnFill", 2.6f, new Color(blue.r, blue.g, blue.b, 0.08f), 9, 0);
            warnEdgeA = EffectKit.Line(transform, "Zen_KameWarnEdge", 0.07f, blue, 10, 0);
            warnEdgeB = EffectKit.Line(transform, "Zen_KameWarnEdge", 0.07f, blue, 10, 0);
            warnCapA = EffectKit.Line(transform, "Zen_KameWarnCap", 0.07f, blue, 10, 0);
            warnCapB = EffectKit.Line(transform, "Zen_KameWarnCap", 0.07f, blue, 10, 0);

            // Subscribing here means every Init must be matched by the unsubscribe in OnDestroy,
            // or a reset would call Kill on a destroyed effect.
            ZenCleanup.OnReset += Kill;
        }

        // a gradient'd ball about the charge-up point
        private SpriteRenderer Ball(string n, Color c, int order)
        {
            var s = ZenSprites.MakeSprite(n, ZenSprites.Circle, BallPos, c, order);
            s.transform.SetParent(transform, true);
            // Starts at zero scale so nothing shows until the first Charge frame sizes it.
            s.transform.localScale = Vector3.zero;
            return s;
        }

        // dying any other way (map end, arena swap) must still hand the block
        // back to the caster
        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
            // Runs on every destroy path (reset, owner gone, beam finished), so the caster's
            // Kamehameha is always told the effect ended.
            var k = owner != null ? owner.GetComponentInChildren<Kamehameha>() : null;
            if (k != null)
            {
                k.FxDone(this);
            }
        }

        private void Kill()
        {
            // Unity's overloaded null check: the reset event can fire after the object is already
            // destroyed but before OnDestroy unsubscribed it.
            if (this == null)
            {
                return;
            }

            Destroy(gameObject);
        }

        public void Fire(Vector2 origin, Vector2 d)
        {
            Firing = true;
            from = origin;
            dir = d;

            // the warning is almost gone by now; clear whatever it left
            foreach (var w in new[] { warnFill, warnEdgeA, warnEdgeB, warnCapA, warnCapB })
            {
                if (w != null)
                {
                    Destroy(w.gameObject);
                }
            }

            // Length is fixed at fire time; the beam does not re-measure if the caster moves.
            length = EffectKit.LengthToEdge(from, dir, 10f);

            // haze > body > bright core, all the same geometry
            haze = EffectKit.Line(transform, "Zen_KameHaze", 1f, new Color(Kamehameha.Blue.r, Kamehameha.Blue.g, Kamehameha.Blue.b, 0.14f), 11, 8);
            outer = EffectKit.Line(transform, "Zen_KameOuter", 1f, new Color(Kamehameha.Blue.r, Kamehameha.Blue.g, Kamehameha.Blue.b, 0.4f), 12, 8);
            glowL = EffectKit.Line(transform, "Zen_KameGlowLine", 1f, new Color(0.45f, 0.78f, 1f, 0.85f), 13, 8);
            core = EffectKit.Line(transform, "Zen_KameCoreLine", 1f, new Color(0.88f, 0.96f, 1f, 1f), 14, 8);

            muzzle = ZenSprites.MakeSprite("Zen_KameMuzzle", ZenSprites.Circle, from, new Color(0.7f, 0.88f, 1f, 0.9f), 15);
            muzzle.transform.SetParent(transform, true);

            impact = ZenSprites.MakeSprite("Zen_KameImpact", ZenSprites.Circle, from + dir * length, new Color(0.6f, 0.85f, 1f, 0.7f), 15);
            impact.transform.SetParent(transform, true);

            // light streaks travelling along the beam, racing outward from the head
            for (var s = 0; s < 14; s++)
            {
                var st = ZenSprites.MakeSprite("Zen_KameStreak", ZenSprites.Circle, from, new Color(0.85f, 0.95f, 1f, 0.6f), 15);
                st.transform.SetParent(transform, true);
                streaks.Add(st.transform);
            }

            foreach (var a in arcs)
            {
                a.enabled = false;
            }

            ZenFx.Burst(from, new Color(0.7f, 0.9f, 1f, 0.9f), 0.5f, 6f, 0.35f);
            ZenFx.Burst(from, new Color(Kamehameha.Blue.r, Kamehameha.Blue.g, Kamehameha.Blue.b, 0.6f), 1f, 10f, 0.5f);
            EffectKit.Shake(dir * (owner != null && owner.IsMine() ? 3f : 1.5f));
        }

        void Update()
        {
            // Also covers a dead or inactive owner, so neither phase needs its own null check on
            // owner.
            if (owner == null || !owner.IsActive())
            {
                Destroy(gameObject);
                return;
            }

            var dt = Time.deltaTime;
            Age += dt;

            if (!Firing)
            {
                Charge(dt);
                return;
            }

            Beam(dt);
        }

        // === phase 1 =========================================================
        // The ball swells at the hand while motes are drawn into it and arcs
        // lash off it
        private void Charge(float dt)
        {
            // t reaches 1 after 1.5 s; f is an ease-out of it, e.g. t = 0.5 gives f = 0.75, so the
            // ball swells fast then settles.
            var t = Mathf.Clamp01(Age / 1.5f);
            var f = 1f - (1f - t) * (1f - t);
            var at = BallPos;

            // Sin at 50 rad/s wobbles the outer layers by ±6%; the core is left steady so the
            // centre does not jitter.
            var pulse = 1f + Mathf.Sin(Age * 50f) * 0.06f;
            Place(ballGlow, at, (0.4f + 2.6f * f) * pulse);
            Place(ballMid, at, (0.25f + 1.4f * f) * pulse);
            Place(ballCore, at, 0.12f + 0.75f * f);
            ballSpark.transform.position = at;
            ballSpark.transform.localScale = Vector3.one * (0.4f + 1.6f * f);
            ballSpark.transform.rotation = Quaternion.Euler(0f, 0f, Age * 400f);

            // motes drawn INTO the ball: they appear around it and are pulled
            // in, so the energy visibly flows into the hand
            sparkTimer -= dt;
            if (sparkTimer <= 0f)
            {
                // About 55 motes a second; each one removes itself within 0.4 s, so the count
                // stays bounded.
                sparkTimer = 0.018f;
                var a0 = Random.value * Mathf.PI * 2f;
                var d0 = Random.Range(2.5f, 4.5f);
                var mote = ZenSprites.MakeSprite(
                    "Zen_KameMote",
                    ZenSprites.Circle,
                    at + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * d0,
                    new Color(0.6f, 0.85f, 1f, 0.85f),
                    13
                );
                mote.transform.localScale = Vector3.one * Random.Range(0.08f, 0.18f);
                mote.gameObject.AddComponent<Inward>().Init(this, Random.Range(0.25f, 0.4f));
            }

            // race webbing around the ball: new random arcs a few times a second
            arcTimer -= dt;
            if (arcTimer <= 0f)
            {
                arcTimer = 0.05f;
                foreach (var arc in arcs)
                {
                    var a0 = Random.value * Mathf.PI * 2f;
                    var u = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0));
                    var side = new Vector2(-u.y, u.x);
                    var rr = (0.6f + 1.4f * f) * Random.Range(0.7f, 1.3f);
                    for (var i = 0; i < arc.positionCount; i++)
                    {
                        // u0 runs 0..1 across the six points; the first point gets no sideways
                        // jitter so every arc stays attached to the ball.
                        var u0 = i / (float)(arc.positionCount - 1);
                        arc.SetPosition(i, at + u * rr * u0 + side * Random.Range(-0.18f, 0.18f) * (i == 0 ? 0f : 1f));
                    }

                    // Early in the charge only 40% of arcs show each roll, rising to all of them
                    // at full charge.
                    arc.enabled = Random.value < 0.4f + 0.6f * t;
                }
            }

            // gathering energy out of the air while it charges
            ringTimer -= dt;
            if (ringTimer <= 0f)
            {
                // Rings come every 0.28 s at the start and every 0.12 s at full charge.
                ringTimer = 0.28f - 0.16f * t;
                ZenFx.Burst(
                    owner.transform.position,
                    new Color(Kamehameha.Blue.r, Kamehameha.Blue.g, Kamehameha.Blue.b, 0.35f),
                    4f,
                    1f,
                    0.25f
                );
            }

            // a faint tremor for the caster while it gathers
            if (owner.IsMine())
            {
                EffectKit.Shake(Random.insideUnitCircle * 0.25f * t);
            }

            Warning(at, t);
        }

        // === phase 1.5: the warning ==========================================
        // Straight lines down the danger line, for everybody: a filled strip,
        // two edges, two caps
        private void Warning(Vector2 start, float t)
        {
            if (warnFill == null)
            {
                return;
            }

            // Same fallback as in Init, so the strip follows aim even if aim is changed after
            // Init.
            var d = aim.sqrMagnitude > 0.01f ? aim.normalized : Vector2.right;
            var len = EffectKit.LengthToEdge(start, d, 10f);
            var end = start + d * len;
            // 1.3 either side gives a 2.6 wide strip, matching warnFill's width and the beam's
            // peak width.
            var w = new Vector2(-d.y, d.x) * 1.3f;

            // flashing faster as the charge builds
            var hz = Mathf.Lerp(4f, 18f, t * t);
            // The flash rate ramps from 4 to 18 half-cycles per second with t squared, so it
            // speeds up mostly near the end.
            var flash = 0.55f + 0.45f * Mathf.Sin(Age * hz * Mathf.PI);
            // fading up over the first fifth of a second, and brighter as the
            // charge builds; it turns red near the end
            var up = Mathf.Clamp01(Age / 0.2f) * Mathf.Lerp(0.45f, 1f, t) * flash;
            // Past 75% of the charge (1.125 s in) the strip switches to the red colour.
            var amber = t > 0.75f;
            var c = amber ? new Color(1f, 0.45f, 0.35f, 1f) : new Color(0.45f, 0.75f, 1f, 1f);

            warnFill.SetPosition(0, start);
            warnFill.SetPosition(1, end);
            warnFill.startColor = warnFill.endColor = new Color(c.r, c.g, c.b, 0.1f * up);

            warnEdgeA.SetPosition(0, start + w);
            warnEdgeA.SetPosition(1, end + w);
            warnEdgeB.SetPosition(0, start - w);
            warnEdgeB.SetPosition(1, end - w);

            warnCapA.SetPosition(0, start + w);
            warnCapA.SetPosition(1, start - w);
            warnCapB.SetPosition(0, end + w);
            warnCapB.SetPosition(1, end - w);

            foreach (var l in new[] { warnEdgeA, warnEdgeB, warnCapA, warnCapB })
            {
                l.startColor = l.endColor = new Color(c.r, c.g, c.b, 0.8f * up);
            }
        }

        // a soft disc at a point
        private static void Place(SpriteRenderer s, Vector2 at, float size)
        {
            s.transform.position = at;
            s.transform.localScale = Vector3.one * size;
        }

        // === phase 2 =========================================================
        private void Beam(float dt)
        {
            fireAge += dt;

            var life = 1.1f;
            if (fireAge > life)
            {
                Destroy(gameObject);
                return;
            }

            // The beam reaches full width in 0.08 s and fades over its last 0.3 s of a 1.1 s life.
            var up = Mathf.Clamp01(fireAge / 0.08f);
            var fade = Mathf.Clamp01((life - fireAge) / 0.3f);
            var width = 2.6f * up * fade * (1f + Mathf.Sin(fireAge * 45f) * 0.05f);

            // The head covers the full length in 0.12 s, and the hit test uses this tip, so
            // targets farther out are only hit once it arrives.
            var headT = Mathf.Clamp01(fireAge / 0.12f);
            var extend = Mathf.Lerp(0f, length, headT);
            var tip = from + dir * extend;

            Set(haze, tip, width * 1.6f);
            Set(outer, tip, width * 1.05f);
            Set(glowL, tip, width * 0.7f);
            Set(core, tip, width * 0.35f);

            // the ball keeps bleeding into the beam at the muzzle
            Place(ballGlow, from, width * 1.6f);
            Place(ballMid, from, width * 1.05f);
            Place(ballCore, from, width * 0.6f);
            ballSpark.transform.position = from;
            ballSpark.transform.localScale = Vector3.one * width * 1.2f;
            ballSpark.transform.rotation = Quaternion.Euler(0f, 0f, fireAge * 700f);

            Place(muzzle, from, width * (1.3f + Mathf.Sin(fireAge * 30f) * 0.2f));
            Place(impact, tip, width * 1.4f * (1f + Mathf.Sin(fireAge * 25f) * 0.25f));

            // light racing down the beam, snapping off it sideways a little
            var side = new Vector2(-dir.y, dir.x);
            for (var i = 0; i < streaks.Count; i++)
            {
                // Each streak is offset by i/count along the beam and wraps with Repeat, so all 14
                // stay spread out and loop about 2.2 times a second.
                var u = Mathf.Repeat(fireAge * 2.2f + i / (float)streaks.Count, 1f);
                var off = Mathf.Sin(i * 2.3f + fireAge * 9f) * width * 0.32f;
                streaks[i].position = from + dir * extend * u + side * off;
                streaks[i].localScale = new Vector3(0.22f, 0.22f, 1f) * (0.6f + width * 0.25f);
            }

            // a tremor, but only for the caster, and for them only WHILE FIRING
            if (owner.IsMine())
            {
                EffectKit.Shake(Random.insideUnitCircle * 0.5f * fade);
            }

            Hurt(tip, width);

            if (Random.value < 0.5f)
            {
                ZenFx.Puff(tip, new Color(0.7f, 0.9f, 1f, 0.8f), 3, 12f, 0.12f, 0.3f);
            }
        }

        private void Set(LineRenderer lr, Vector2 tip, float w)
        {
            lr.SetPosition(0, from);
            lr.SetPosition(1, tip);
            lr.startWidth = w;
            lr.endWidth = w * 0.92f;
        }

        // enemies close to the beam's line out to its current tip are hit,
        // each once
        private void Hurt(Vector2 tip, float w)
        {
            // Floored at 0.3 so the thin beam at the start and end still hits.
            var reach = Mathf.Max(0.3f, w * 0.5f);

            // Only the caster's client deals damage and sends the knockback RPC; every client runs
            // the visuals.
            if (owner.IsMine())
            {
                foreach (var p in ZenUtil.Enemies(owner, from, 9999f, false))
                {
                    // hit is keyed by playerID and never cleared, so each enemy takes damage at
                    // most once per beam.
                    if (hit.Contains(p.playerID))
                    {
                        continue;
                    }

                    var seg = EffectKit.SegDist(p.transform.position, from, tip, out _);
                    if (seg > reach + ZenUtil.HitRadius(p) * 0.8f)
                    {
                        continue;
                    }

                    hit.Add(p.playerID);
                    ZenUtil.Damage(owner, p, ZenUtil.BulletDamage(owner) * 3f, dir);
                    // Knockback gets a small upward bias of 0.25 on top of the beam direction.
                    NetworkingManager.RPC(typeof(Kamehameha), "RPCA_Knock", p.playerID, dir.x, dir.y + 0.25f, 150f);
                }
            }

            // and it EATS incoming projectiles, because without that a player
            // mostly shooting you never has to stop
            foreach (var ph in FindObjectsOfType<ProjectileHit>())
            {
                // Projectiles are removed on every client locally, not through an RPC; the owner's
                // team is skipped so allies' shots pass through.
                if (ph == null || ph.ownPlayer == null || ph.ownPlayer.teamID == owner.teamID)
                {
                    continue;
                }

                if (EffectKit.SegDist(ph.transform.position, from, tip, out _) > reach)
                {
                    continue;
                }

                ZenFx.Puff(ph.transform.position, new Color(0.7f, 0.9f, 1f, 0.8f), 4, 5f, 0.08f, 0.2f);
                // Destroys the root, so the whole projectile object goes, not only the hit
                // component.
                Destroy(ph.transform.root.gameObject);
            }
        }

        // live threads of light being drawn back INTO the charge ball. They start a
        // step or two out, and follow the ball (which keeps moving around) as they
        // go. They're the thing that makes the charging read as energy FLOWING
        // inward, rather than dots sitting still around a ball that then appears
        private class Inward : MonoBehaviour
        {
            private KameFx fx;
            private float life;
            private float age;

            private SpriteRenderer sr;
            private Vector2 start;

            public void Init(KameFx f, float l)
            {
                fx = f;
                life = l;
                sr = GetComponent<SpriteRenderer>();
                start = transform.position;
            }

            void Update()
            {
                age += Time.deltaTime;
                // Motes die once the beam fires, so none drift into the muzzle after the ball is
                // gone.
                if (fx == null || fx.Firing || age >= life)
                {
                    Destroy(gameObject);
                    return;
                }

                var e = age / life;
                // lerp to the live ball position so this never trails behind it,
                // rather than a fixed vector
                transform.position = Vector2.Lerp(start, fx.BallPos, e * e);
                var c = sr.color;
                c.a = 0.9f * (1f - e * 0.5f);
                sr.color = c;
            }
        }
    }
}
