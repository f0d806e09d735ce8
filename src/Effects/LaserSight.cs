/*
 * Draws a predicted path for the local owner's next shot by stepping a simulated projectile every
 * frame. Each shot also gets a probe that reads the real bullet's movement values and hands them
 * back. The file also holds a bullet mod that flies along the crosshair line and a charge-and-fire
 * beam ability. LaserSight subscribes to the gun's projectile event in Start, and each local shot
 * gets a LaserProbe, which after a few frames calls Learn. Simulate uses the learned values only
 * while the gun's Signature still matches. Kamehameha sends a charge RPC, pins its owner in place,
 * streams aim to others and sends one fire RPC once the charge time has passed.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Targeting: simulated trajectory of the next shot, clipped at walls or
    // the first enemy. Once a fired bullet has been sampled, its real movement
    // values are used. The reticle pulses harder when the shot would hit an enemy.
    public class LaserSight : StackingEffect
    {
        /// <summary>
        /// Upper bound in seconds on simulated flight; Simulate lowers it to a positive
        /// RemoveAfterSeconds on the bullet or a positive destroyBulletAfter on the gun, whichever
        /// is smaller.
        /// </summary>
        public const float MaxSimTime = 4f;

        private Player player;
        private Gun gun;
        /// <summary>
        /// Bounce marker sprites, created on demand in Draw and reused; any beyond the current
        /// bounce count are disabled rather than destroyed.
        /// </summary>
        private readonly List<SpriteRenderer> marks = new List<SpriteRenderer>();
        private LineRenderer core, glow;
        private SpriteRenderer reticle, reticleDot;
        private readonly List<SpriteRenderer> pulses = new List<SpriteRenderer>();
        /// <summary>
        /// Polyline rebuilt by each Simulate call: the origin, every second step, each wall hit, an
        /// enemy hit point and at least one end point.
        /// </summary>
        private readonly List<Vector3> pts = new List<Vector3>();
        private float pathLen;
        /// <summary>
        /// Wall points where the simulated shot reflected; Draw shows one marker per entry.
        /// </summary>
        private readonly List<Vector2> bounces = new List<Vector2>();
        private bool onEnemy;
        internal static readonly Color Red = new Color(0.9f, 0.08f, 0.1f, 1f);

        /// <summary>
        /// Snapshot of a fired bullet's MoveTransform values together with the gun Signature taken
        /// when it was fired.
        /// </summary>
        internal class Probe
        {
            public float gravity, drag, dragMin, mult, sim;
            public int simGrav;
            public bool allowStop, straight;
            public Vector3 localForce, worldForce;
            public float sig;
        }
        /// <summary>
        /// Last reported probe; Simulate only uses it while its sig is within 0.001 of the current
        /// Signature.
        /// </summary>
        private Probe learned;

        /// <summary>
        /// Without a parent Player the component destroys its own GameObject; both subscriptions
        /// made here are removed again in OnDestroy.
        /// </summary>
        private void Start()
        {
            player = GetComponentInParent<Player>();
            if (player == null) { Destroy(gameObject); return; }
            gun = player.data.weaponHandler.gun;
            if (gun != null) gun.ShootPojectileAction += OnShot;
            ZenCleanup.OnReset += DestroyVisuals;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= DestroyVisuals;
            if (gun != null) gun.ShootPojectileAction -= OnShot;
            DestroyVisuals();
        }

        private void OnShot(GameObject obj)
        {
            // Only shots on the local owner's side get a probe, so learned values always come from
            // this player's own bullets.
            if (obj == null || player == null || !ZenUtil.IsMine(player)) return;
            obj.AddComponent<LaserProbe>().Init(this, Signature());
        }

        internal void Learn(Probe p) { learned = p; }

        // fingerprint of the gun's stats, tells whether a learned probe still applies
        private float Signature()
        {
            // Weighted sum of gun stats; for example projectileSpeed 1 and gravity 1 with
            // everything else zero gives 3.1 + 7.7 = 10.8, and changing any listed stat changes
            // the sum.
            return gun.projectileSpeed * 3.1f + gun.gravity * 7.7f + gun.drag * 1.3f
                + gun.projectielSimulatonSpeed * 5.3f + gun.dragMinSpeed * 0.7f
                + (gun.objectsToSpawn != null ? gun.objectsToSpawn.Length : 0) * 11f;
        }

        private void Build()
        {
            // Everything is parented under this one object, so DestroyVisuals can remove it all by
            // destroying core's parent.
            GameObject go = new GameObject("Zen_LaserSight");
            Transform t = go.transform;
            t.SetParent(ZenSprites.Root, false);
            glow = EffectKit.Line(t, "Zen_LaserGlow", 0.24f, new Color(Red.r, Red.g, Red.b, 0.16f), 6, 4);
            core = EffectKit.Line(t, "Zen_LaserCore", 0.055f, new Color(1f, 0.25f, 0.22f, 0.85f), 7, 4);
            reticle = ZenSprites.MakeSprite("Zen_LaserReticle", ZenSprites.Load("Spr_Reticle.png", 0.9f),
                Vector3.zero, new Color(1, 1, 1, 0.9f), 9);
            reticle.transform.SetParent(t, true);
            reticleDot = ZenSprites.MakeSprite("Zen_LaserDot", ZenSprites.Circle,
                Vector3.zero, new Color(1f, 0.3f, 0.25f, 0.95f), 10);
            reticleDot.transform.SetParent(t, true);
            // Four small dots that Draw moves along the path at even spacing.
            for (int i = 0; i < 4; i++)
            {
                SpriteRenderer s = ZenSprites.MakeSprite("Zen_LaserPulse", ZenSprites.Circle,
                    Vector3.zero, new Color(1f, 0.45f, 0.4f, 0.8f), 8);
                s.transform.SetParent(t, true);
                s.transform.localScale = Vector3.one * 0.16f;
                pulses.Add(s);
            }
        }

        private void Hide()
        {
            // Before Build has run there is nothing to hide.
            if (core == null) return;
            bool off;
            // The chained assignment leaves off false, so the next line turns the reticle and its
            // dot off as well.
            off = core.enabled = glow.enabled = false;
            reticle.enabled = reticleDot.enabled = off;
            foreach (SpriteRenderer m in marks) m.enabled = false;
            foreach (SpriteRenderer s in pulses) s.enabled = false;
        }

        private void DestroyVisuals()
        {
            // Bounce marks and pulses are children of the same parent, so clearing the lists
            // afterwards only drops references to destroyed sprites.
            if (core != null) Destroy(core.transform.parent.gameObject);
            core = glow = null;
            reticle = reticleDot = null;
            marks.Clear();
            pulses.Clear();
        }

        private void LateUpdate()
        {
            if (player == null || gun == null) return;
            // Visuals exist only for a local, active, living owner; otherwise they are torn down,
            // and core being null makes a later frame call Build again.
            if (!ZenUtil.IsMine(player) || !ZenUtil.IsActive(player) || player.data.dead) { DestroyVisuals(); return; }
            if (core == null) Build();
            // While reloading the visuals are hidden but kept for reuse.
            if (gun.isReloading) { Hide(); return; }
            Simulate();
            Draw();
        }

        private void Simulate()
        {
            pts.Clear();
            bounces.Clear();
            onEnemy = false;

            // The first projectile's spawn prefab provides MoveTransform and RayCastTrail; without
            // them the defaults are local force (0,0,40), gravity 30 and simulation speed 1.
            GameObject bullet = (gun.projectiles != null && gun.projectiles.Length > 0)
                ? gun.projectiles[0].objectToSpawn : null;
            MoveTransform move = bullet != null ? bullet.GetComponentInChildren<MoveTransform>(true) : null;
            RayCastTrail trail = bullet != null ? bullet.GetComponentInChildren<RayCastTrail>(true) : null;

            Vector3 vel = (move != null ? move.localForce : new Vector3(0f, 0f, 40f)) * gun.projectileSpeed;
            Vector3 worldVel = (move != null ? move.worldForce : Vector3.zero) * gun.gravity;
            float grav = (move != null ? move.gravity : 30f) * gun.gravity;
            // simulationSpeed is read by name through Harmony's Traverse.
            float sim = (move != null ? Traverse.Create(move).Field("simulationSpeed").GetValue<float>() : 1f) * gun.projectielSimulatonSpeed;
            float drag = Mathf.Clamp(gun.drag, 0f, 45f);
            float dragMin = gun.dragMinSpeed;
            float mult = move != null ? move.multiplier : 1f;
            int simGrav = move != null ? move.simulateGravity : 0;
            bool allowStop = move != null && move.allowStop;
            bool straight = false;

            // Learned values replace the prefab-derived ones as they are, so localForce and
            // worldForce are not scaled again by projectileSpeed or gun.gravity.
            if (learned != null && Mathf.Abs(learned.sig - Signature()) < 0.001f)
            {
                grav = learned.gravity; drag = learned.drag; dragMin = learned.dragMin;
                mult = learned.mult; sim = learned.sim; simGrav = learned.simGrav;
                allowStop = learned.allowStop; straight = learned.straight;
                vel = learned.localForce; worldVel = learned.worldForce;
            }

            Vector2 origin = ExtendoArmo.Origin(player);
            // Only the in-plane part of the muzzle direction is used; if that is nearly zero, the
            // aim direction is used instead.
            Vector3 muzzle = gun.shootPosition != null ? gun.shootPosition.forward : (Vector3)ZenUtil.AimDirection(player);
            muzzle.z = 0f;
            if (muzzle.sqrMagnitude < 0.0001f) muzzle = (Vector3)ZenUtil.AimDirection(player);
            // LookRotation turns the local force, which points along +z by default, into the
            // muzzle direction, then the world force is added.
            Vector3 v = Quaternion.LookRotation(muzzle.normalized) * vel + worldVel;

            if (straight) // IStraightShot component → laser flies the crosshair line
            {
                // An aim point closer than 0.5 units (squared length 0.25) falls back to the aim
                // direction; the speed is kept, while gravity and drag are zeroed.
                Vector2 d = ZenUtil.AimPoint(player) - origin;
                v = (Vector3)((d.sqrMagnitude > 0.25f ? d.normalized : ZenUtil.AimDirection(player)) * v.magnitude);
                grav = 0f; drag = 0f;
            }

            int mask = trail != null ? (int)trail.mask : ZenUtil.GroundMask;
            // A zero mask makes the wall raycast below be skipped entirely.
            if (gun.ignoreWalls) mask = 0;
            int bounce = gun.reflects;
            float speedMul = gun.speedMOnBounce;
            float maxLife = MaxSimTime;
            RemoveAfterSeconds g = bullet != null ? bullet.GetComponentInChildren<RemoveAfterSeconds>(true) : null;
            if (g != null && g.seconds > 0f) maxLife = Mathf.Min(maxLife, g.seconds);
            if (gun.destroyBulletAfter > 0f) maxLife = Mathf.Min(maxLife, gun.destroyBulletAfter);

            // The step is clamped between 1/240 and 1/30 s; at 60 fps with maxLife 4 this runs
            // about 240 steps, well under the 900-step cap.
            float dt = Mathf.Clamp(Time.smoothDeltaTime, 1f / 240f, 1f / 30f);
            Vector3 pos = origin;
            pts.Add(pos);
            float life = 0f;
            int steps = 0;
            // The enemy list is taken once per simulation and reused for every segment.
            List<Player> hunters = new List<Player>(ZenUtil.Enemies(player, origin, 9999f, false));
            while (life < maxLife && steps < 900)
            {
                steps++; life += dt;
                // Drag uses a step capped at 1/50 s, while gravity and movement use the full dt,
                // both scaled by the simulation speed.
                float stepDT = Mathf.Min(dt, 1f / 50f) * sim;
                float lifeDT = dt * sim;
                if (simGrav == 0) v += Vector3.down * grav * lifeDT * mult;
                float m = v.magnitude;
                // Drag applies only above dragMin, and below speed 2 only when allowStop is set;
                // the clamp keeps the removed fraction between 0 and 1, so velocity never
                // reverses.
                if ((m > 2f || allowStop) && m > dragMin)
                    v -= v * Mathf.Clamp01(drag * stepDT * Mathf.Clamp01(mult));
                Vector3 nextPos = pos + v * lifeDT * mult;
                Vector2 seg = (Vector2)(nextPos - pos);
                float segLen = seg.magnitude;
                // A segment of zero length ends the path if the velocity is also near zero;
                // otherwise life still advances and the loop tries again.
                if (segLen < 0.0001f) { if (v.sqrMagnitude < 0.01f) break; continue; }

                // first enemy on the segment, by distance along it
                float best = 2f;
                Vector2 hitPt = Vector2.zero;
                foreach (Player e in hunters)
                {
                    Vector2 cp;
                    float d = EffectKit.SegDist((Vector2)e.transform.position, (Vector2)pos, (Vector2)nextPos, out cp);
                    // An enemy counts only if the segment passes within 0.75 of its hit radius.
                    if (d > ZenUtil.HitRadius(e) * 0.75f) continue;
                    float along = Vector2.Dot(cp - (Vector2)pos, seg) / (segLen * segLen);
                    if (along < best) { best = along; hitPt = cp; }
                }
                RaycastHit2D wall = mask != 0 ? Physics2D.Raycast((Vector2)pos, seg / segLen, segLen, mask) : default(RaycastHit2D);
                // A wall counts only if it is not part of a player, lies beyond the start point
                // and comes before the nearest enemy on this segment.
                if (wall.collider != null && wall.collider.GetComponentInParent<Player>() == null
                    && wall.distance > 0.0001f && wall.distance / segLen < best)
                {
                    pts.Add(wall.point);
                    // Bounces count down from gun.reflects; at zero the path ends on the wall.
                    if (bounce <= 0) break;
                    bounce--;
                    v = Vector2.Reflect(v, wall.normal) * speedMul;
                    bounces.Add(wall.point);
                    // Restarting 0.1 units off the hit point along the new velocity keeps the next
                    // raycast from hitting the same surface at distance zero.
                    pos = (Vector3)wall.point + v.normalized * 0.1f;
                    continue;
                }
                // Reaching an enemy ends the path there and makes Draw show the enemy reticle.
                if (best <= 1f) { pts.Add(hitPt); onEnemy = true; break; }

                pos = nextPos;
                if (steps % 2 == 0) pts.Add(pos);
                // A fixed box around the play area ends the path once the point leaves it.
                if (pos.x < -47.56f || pos.x > 47.56f || pos.y < -32f || pos.y > 80f) break;
            }
            // Guarantees at least two points, so the lines and PointAt always have a segment.
            if (pts.Count < 2) pts.Add(pos);
        }

        private void Draw()
        {
            int n = pts.Count;
            core.positionCount = glow.positionCount = n;
            Vector3[] ar = pts.ToArray();
            core.SetPositions(ar);
            glow.SetPositions(ar);
            Gradient gb = new Gradient();
            gb.SetKeys(
                new[] { new GradientColorKey(new Color(1f, 0.3f, 0.25f), 0f), new GradientColorKey(new Color(0.9f, 0.1f, 0.12f), 1f) },
                new[] { new GradientAlphaKey(0.9f * 0.35f, 0f), new GradientAlphaKey(0.75f * 0.35f, 0.6f), new GradientAlphaKey(0.35f * 0.35f, 1f) });
            core.colorGradient = gb;
            // A factor between 0.7 and 1.0 that flickers the glow's alpha.
            float lp = 0.85f + Mathf.Sin(Time.time * 37f) * 0.15f;
            glow.startColor = new Color(Red.r, Red.g, Red.b, 0.2f * 0.35f * lp);
            glow.endColor = new Color(Red.r, Red.g, Red.b, 0.06f * 0.35f * lp);
            core.enabled = glow.enabled = true;

            pathLen = 0f;
            for (int i = 1; i < n; i++) pathLen += Vector3.Distance(ar[i - 1], ar[i]);
            for (int i = 0; i < pulses.Count; i++)
            {
                // Pulses are spaced pathLen/4 apart, move 26 units per second and wrap around; for
                // pathLen 20 they start at offsets 0, 5, 10 and 15.
                float d = Mathf.Repeat(Time.time * 26f + i * pathLen / pulses.Count, Mathf.Max(0.01f, pathLen));
                pulses[i].transform.position = PointAt(ar, d);
                // On paths of 1 unit or shorter the pulses are hidden.
                pulses[i].enabled = pathLen > 1f;
                pulses[i].color = new Color(1f, 0.5f, 0.45f, 0.35f * 0.75f);
            }
            // Markers are only ever added, never removed, so the pool grows to the largest bounce
            // count seen.
            while (marks.Count < bounces.Count)
            {
                SpriteRenderer r = ZenSprites.MakeSprite("Zen_LaserBounce", ZenSprites.Load("Spr_Reticle.png", 0.5f),
                    Vector3.zero, Color.white, 9);
                r.transform.SetParent(core.transform.parent, true);
                marks.Add(r);
            }
            for (int i = 0; i < marks.Count; i++)
            {
                bool show = i < bounces.Count;
                marks[i].enabled = show;
                if (!show) continue;
                marks[i].transform.position = bounces[i];
                marks[i].transform.localScale = Vector3.one * (0.75f + Mathf.Sin(Time.time * 9f + i) * 0.12f);
                marks[i].transform.rotation = Quaternion.Euler(0f, 0f, -Time.time * 120f);
                marks[i].color = new Color(1f, 0.75f, 0.7f, 0.35f * 0.75f);
            }
            Vector3 end = ar[n - 1];
            reticle.enabled = reticleDot.enabled = true;
            reticle.transform.position = end;
            reticleDot.transform.position = end;
            // On an enemy the reticle becomes larger, pulses faster and spins at 240 degrees per
            // second instead of 60.
            float pulse = onEnemy ? 1.25f + Mathf.Sin(Time.time * 16f) * 0.15f
                : 1f + Mathf.Sin(Time.time * 5f) * 0.06f;
            reticle.transform.localScale = Vector3.one * pulse;
            reticle.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * (onEnemy ? 240f : 60f));
            reticle.color = onEnemy ? new Color(1f, 0.85f, 0.8f, 0.35f) : new Color(1f, 1f, 1f, 0.8f * 0.35f);
            reticleDot.transform.localScale = Vector3.one * (onEnemy ? 0.22f : 0.14f);
            reticleDot.color = new Color(1f, 0.3f, 0.25f, 0.95f * 0.35f);
        }

        private static Vector3 PointAt(Vector3[] a, float d)
        {
            // Walks the segments, subtracting each length from d; for points (0,0), (3,0), (3,4)
            // and d=5 the first segment uses 3, leaving 2, which gives (3,2).
            for (int i = 1; i < a.Length; i++)
            {
                float seg = Vector3.Distance(a[i - 1], a[i]);
                if (d <= seg) return Vector3.Lerp(a[i - 1], a[i], seg > 0f ? d / seg : 0f);
                d -= seg;
            }
            // A distance beyond the path's end returns the last point.
            return a[a.Length - 1];
        }
    }

    // Attached to a fired bullet; a few frames later it reports the bullet's
    // movement values to the sight. The signature tells whether they still apply.
    public class LaserProbe : MonoBehaviour
    {
        private LaserSight sight;
        private float sig;
        private int frames;
        private Vector3 lf, wf;

        public void Init(LaserSight s, float signature)
        {
            sight = s;
            sig = signature;
            MoveTransform mt = GetComponent<MoveTransform>();
            // The forces are captured at Init, right when OnShot adds the probe, before the bullet
            // moves on later frames.
            if (mt != null) { lf = mt.localForce; wf = mt.worldForce; }
        }

        private void LateUpdate()
        {
            // The probe waits until its third LateUpdate, reports at most once and then removes
            // itself, even if it had nothing to report.
            if (++frames < 3) return;
            MoveTransform mt = GetComponent<MoveTransform>();
            if (sight != null && mt != null)
            {
                bool straight = false;
                // Any bullet mod marked IStraightShot on a gravity-free bullet makes the sight
                // trace the crosshair line with no gravity or drag.
                BulletMod[] mods = GetComponentsInChildren<BulletMod>(true);
                for (int i = 0; i < mods.Length; i++)
                    if (mods[i] is IStraightShot && mt.gravity <= 0.001f) { straight = true; break; }
                sight.Learn(new LaserSight.Probe
                {
                    gravity = mt.gravity, drag = mt.drag, dragMin = mt.dragMinSpeed,
                    mult = mt.multiplier, sim = Traverse.Create(mt).Field("simulationSpeed").GetValue<float>(),
                    simGrav = mt.simulateGravity, allowStop = mt.allowStop, straight = straight,
                    localForce = lf, worldForce = wf, sig = sig
                });
            }
            Destroy(this);
        }
    }

    // Marker on a BulletMod whose bullet flies the crosshair line, so the sight is drawn straight.
    public interface IStraightShot { }

    // A gravity-free bullet snapped onto the crosshair line, flying along the aim.
    public class StraightRound : BulletMod, IStraightShot
    {
        private Vector2 dir;

        protected override void OnBulletStart()
        {
            // Only gravity-free bullets are redirected; the speed is kept and only the direction
            // becomes the crosshair direction.
            if (move.gravity > 0.001f) return;
            dir = CrosshairDirection();
            SnapToLine(dir);
            move.velocity = (Vector3)(dir * move.velocity.magnitude);
        }
    }

    // Charge, then fire a beam in your aim direction.
    // Only you are locked in place while charging or firing.
    public class Kamehameha : KeyAbility
    {
        public const float ChargeTime = 1.5f;      // power-up
        public const float BeamTime = 1.1f;        // full beam
        public const float DamageFactor = 3f;
        public const float BeamWidth = 2.6f;
        public const float KnockSpeed = 150f;
        public const float CooldownSeconds = 20f;
        internal static readonly Color Blue = new Color(0.22f, 0.55f, 1f, 1f);

        private KameFx fx;
        /// <summary>
        /// Ensures the fire RPC is sent only once per charge.
        /// </summary>
        private bool fireSent;
        /// <summary>
        /// Throttles aim RPCs to at most one every 0.06 seconds.
        /// </summary>
        private float aimTimer;
        /// <summary>
        /// Position the owner is held at while an effect exists.
        /// </summary>
        private Vector2 anchor;

        protected override KeyCode Key { get { return Plugin.KameKey.Value; } }
        protected override float BaseCooldown { get { return CooldownSeconds; } }
        protected override Color PipColor { get { return Blue; } }

        protected override bool OnActivateOwner()
        {
            // a recharge stacked during charge/firing would double-spawn the beam
            if (fx != null) return false;
            // Records the owner's current aim and position before sending the charge RPC with that
            // aim.
            Vector2 dir = ZenUtil.AimDirection(player);
            anchor = player.transform.position;
            fireSent = false;
            NetworkingManager.RPC(typeof(Kamehameha), nameof(RPCA_Charge), player.playerID, dir.x, dir.y);
            return true;
        }

        protected override void Update()
        {
            base.Update();
            // Only the owner's client pins the player, and it does so every frame while an effect
            // exists, including while firing.
            if (fx == null || player == null || !ZenUtil.IsMine(player)) return;
            Vector2 lock_ = anchor;
            player.transform.position = new Vector3(lock_.x, lock_.y, player.transform.position.z);
            ZenUtil.SetVelocity(player, Vector2.zero);
            // Once the beam is firing, aim stops updating.
            if (fx.Firing) return;

            Vector2 aim = AimDir();
            fx.aim = aim;
            aimTimer -= Time.deltaTime;
            if (aimTimer <= 0f)
            {
                aimTimer = 0.06f;
                NetworkingManager.RPC_Others(typeof(Kamehameha), nameof(RPCA_Aim), player.playerID, aim.x, aim.y);
            }
            // After ChargeTime (1.5 s) of effect age, the fire RPC carries the ball position and
            // the current aim.
            if (fx.Age >= ChargeTime && !fireSent)
            {
                fireSent = true;
                Vector2 pos = fx.BallPos;
                NetworkingManager.RPC(typeof(Kamehameha), nameof(RPCA_Fire), player.playerID, pos.x, pos.y, aim.x, aim.y);
            }
        }

        private Vector2 AimDir()
        {
            Vector2 to = ZenUtil.AimPoint(player) - (Vector2)player.transform.position;
            // Uses the same 0.5-unit fallback to the raw aim direction as the straight shot in
            // LaserSight.
            return to.sqrMagnitude > 0.25f ? to.normalized : ZenUtil.AimDirection(player);
        }

        protected override void ResetSpawns()
        {
            if (fx != null) Destroy(fx.gameObject);
            fx = null;
            // Removing the id from NoShoot lets the player shoot again.
            if (player != null) ZenUtil.NoShoot.Remove(player.playerID);
        }

        private static Kamehameha On(Player p) { return p == null ? null : p.GetComponentInChildren<Kamehameha>(); }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Charge(int id, float ax, float ay)
        {
            Player p = ZenUtil.GetPlayer(id);
            Kamehameha k = On(p);
            if (k == null) return;
            // A second charge replaces any effect that is still running instead of stacking with
            // it.
            if (k.fx != null) Destroy(k.fx.gameObject);
            k.anchor = p.transform.position;
            GameObject go = new GameObject("Zen_Kamehameha");
            go.transform.SetParent(ZenSprites.Root, false);
            k.fx = go.AddComponent<KameFx>();
            k.fx.Init(p, new Vector2(ax, ay));
            // The id is added to NoShoot, and FxDone or ResetSpawns removes it again.
            ZenUtil.NoShoot.Add(id);
            ZenAudio.Play("Sfx_KameCharge.wav", 0.45f, 1f);
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Aim(int id, float ax, float ay)
        {
            Kamehameha k = On(ZenUtil.GetPlayer(id));
            // Aim updates that arrive after firing has begun are ignored.
            if (k != null && k.fx != null && !k.fx.Firing) k.fx.aim = new Vector2(ax, ay);
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Fire(int id, float x, float y, float ax, float ay)
        {
            Kamehameha k = On(ZenUtil.GetPlayer(id));
            // A fire RPC with no effect, or one that is already firing, is ignored, so duplicates
            // do nothing.
            if (k == null || k.fx == null || k.fx.Firing) return;
            k.fx.Fire(new Vector2(x, y), new Vector2(ax, ay).normalized);
            ZenAudio.Play("Sfx_KameBlast.wav", 0.55f, 1f);
        }

        internal void FxDone(KameFx f)
        {
            // fx is cleared only if it is the finished effect, so a newer charge is not dropped.
            if (fx == f) fx = null;
            if (player != null) ZenUtil.NoShoot.Remove(player.playerID);
        }

        [UnboundLib.Networking.UnboundRPC]
        internal static void RPCA_Knock(int victimId, float dx, float dy, float speed)
        {
            Player v = ZenUtil.GetPlayer(victimId);
            // Only the client that owns the victim applies the knockback, as direction times
            // speed.
            if (v == null || !ZenUtil.IsMine(v)) return;
            ZenUtil.AddVelocity(v, new Vector2(dx, dy) * speed);
        }
    }
}
