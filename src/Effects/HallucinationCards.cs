using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvtaLix.Core;


namespace EvtaLix.Effects;


/// <summary>
/// Spawns phantom copies of opposing players around the local player while they are
/// hallucinating, and clears every phantom and its leftover parts when the battle stops.
/// </summary>
public class HallucinationDirector : MonoBehaviour, IZenPersistent
{
    public const int MaxAtOnce = 3;
    private static HallucinationDirector instance;

    private readonly List<Phantom> phantoms = new();
    // Counts down before the FIRST spawn too.
    private float spawnTimer = 2f;

    internal static readonly List<ProjectileHit> Bullets = new();
    private static readonly List<GameObject> bodies = new();

    /// <summary>Registers an object a Phantom instantiated so it is destroyed when the battle ends.</summary>
    internal static void Track(GameObject go) => bodies.Add(go);

    public static void Ensure()
    {
        if (instance != null) return;
        var go = new GameObject("Zen_HallucinationDirector");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<HallucinationDirector>();
    }


    private void Update()
    {
        phantoms.RemoveAll(p => p == null);

        var victim = LocalVictim();
        if (victim == null || !PoltergeistDriver.BattleRunning())
        {
            foreach (var p in phantoms)
                if (p != null) Destroy(p.gameObject);
            phantoms.Clear();

            // Reap every tracked clone and gun copy as well.
            foreach (var g in bodies)
                if (g != null) Destroy(g);
            bodies.Clear();
            // The timer is reset here so the first phantom of the next battle shows up 1.5 to 3
            // seconds after it starts.
            spawnTimer = Random.Range(1.5f, 3f);
            return;
        }

        // Bullets are gathered once per frame for all phantoms to share, and only while a phantom
        // exists, which avoids a scene-wide search otherwise.
        Bullets.Clear();
        if (phantoms.Count > 0)
            foreach (var p in FindObjectsOfType<ProjectileHit>())
                if (p != null && p.ownPlayer == victim) Bullets.Add(p);


        var sources = PlayerManager.instance.players.Where(p =>
            p != null && p != victim && p.teamID != victim.teamID && ZenUtil.IsActive(p)).ToList();
        if (sources.Count == 0) return;

        // At most MaxAtOnce phantoms exist at once; with a single opponent the cap is 2.
        int cap = Mathf.Min(MaxAtOnce, sources.Count + 1);


        spawnTimer -= Time.deltaTime;
        if (spawnTimer > 0f || phantoms.Count >= cap) return;

        // The next spawn is scheduled before Create is called, so a failed spawn spot still waits
        // a full interval before retrying.
        spawnTimer = Random.Range(2.5f, 5f);

        var phantom = Phantom.Create(sources[Random.Range(0, sources.Count)], victim);
        if (phantom != null) phantoms.Add(phantom);
    }

    /// <summary>The first active, locally owned player that a hallucination card targets.</summary>
    private static Player LocalVictim()
    {
        foreach (var h in Hallucinations.All)
        {
            if (h == null || h.victimId < 0) continue;
            var p = ZenUtil.GetPlayer(h.victimId);
            if (p != null && ZenUtil.IsMine(p) && ZenUtil.IsActive(p)) return p;
        }
        return null;
    }
}


/// <summary>
/// A fake opponent cloned from another player: it walks toward the victim, aims a copied gun,
/// fires harmless shots, and pops after its life runs out or enough of the victim's bullets hit it.
/// </summary>
public class Phantom : MonoBehaviour
{
    public const int Health = 2;

    // Inactive parent the clones are instantiated under.
    private static GameObject holder;

    private readonly List<Limb> limbs = new();
    private readonly List<KeyValuePair<Transform, Vector3>> gunUi = new();
    private readonly List<Quaternion> gunUiRot = new();
    private Player victim;
    private Transform gun;
    private Vector3 gunOffset;
    private Vector3 gunScale;
    private Quaternion gunRot;
    private float gunAim;       // the source's aim angle at copy time, degrees
    private bool gunAimedLeft;  // whether that aim pointed left
    private bool gunFlipX;      // mirror along local X rather than local Y
    private float walkPhase;
    private float radius;
    private float feet;
    private float life;
    private float shootTimer;
    private float jumpTimer;
    private float wanderX;
    private Vector2 vel;

    private Vector3 baseScale;

    private int hits;
    private readonly HashSet<int> seen = new();
    private bool popping;

    public static Phantom Create(Player source, Player victim)
    {
        if (!TryFindSpot(victim, out var spot)) return null;

        if (holder == null)
        {
            holder = new GameObject("Zen_PhantomHolder");
            holder.SetActive(false);
            DontDestroyOnLoad(holder);
        }

        // Snapshot particle states BEFORE instantiating, so the clone's emitters can be set to match.
        bool[] wasPlaying;
        GameObject clone;
        try
        {
            // The states are read in the same child order GetComponentsInChildren returns for the
            // clone, so index i on both sides is the same emitter.
            wasPlaying = source.GetComponentsInChildren<ParticleSystem>(true)
                               .Select(ps => ps.isPlaying).ToArray();
            // The clone is made under an inactive holder so none of its copied components run a
            // frame before Strip removes them.
            clone = Instantiate(source.gameObject, source.transform.position, source.transform.rotation, holder.transform);
        }
        catch { return null; }
        clone.name = "Zen_Phantom";
        HallucinationDirector.Track(clone);

        var phantom = clone.AddComponent<Phantom>();
        var holding = source.GetComponent<Holding>();
        var gunObj  = holding != null && holding.holdable != null ? holding.holdable.gameObject : null;

        // Collect limb data BEFORE stripping anything.
        try { phantom.CaptureLimbs(source, clone, gunObj); }
        catch { phantom.limbs.Clear(); }

        try { Strip(clone); }
        catch { }

        phantom.victim = victim;
        phantom.radius = ZenUtil.HitRadius(source);
        // Feet sits below the centre at 1.45 times the hit radius; with a radius of 1, the centre
        // rests 1.45 above the floor.
        phantom.feet = phantom.radius * 1.45f;

        try
        {
            if (gunObj != null)
            {
                // Copy the held weapon and attach it to the body.
                var src = gunObj;
                var g = Instantiate(src, src.transform.position, src.transform.rotation, holder.transform);
                Strip(g);
                g.transform.SetParent(clone.transform, true);

                // Canvas parts of the gun are detached and follow it unrotated in LateUpdate.
                foreach (var t in g.GetComponentsInChildren<Transform>(true))
                    if (t != g.transform
                        && !t.GetComponents<Component>().All(cp => cp.GetType().Name != "Canvas")
                        && !gunUiHasCanvasParent(t, g.transform))
                    { phantom.gunUi.Add(new KeyValuePair<Transform, Vector3>(t, t.position - src.transform.position)); phantom.gunUiRot.Add(t.rotation); }
                foreach (var kv in phantom.gunUi) kv.Key.SetParent(clone.transform, true);

                phantom.gun      = g.transform;
                phantom.gunOffset = (Vector3)(src.transform.position - source.transform.position);
                phantom.gunRot    = src.transform.rotation;

                phantom.gunScale = g.transform.localScale;

                // Remember the aim the copied pose was taken at, and which local axis mirrors it.
                var dir = ZenUtil.AimDirection(source);
                phantom.gunAim = Vector2.SignedAngle(Vector2.right, dir);
                phantom.gunAimedLeft = dir.x < 0f;
                // The aim direction is taken into the gun's own frame; whichever local axis it
                // lies closer to is the one that gets mirrored when the phantom aims across. For
                // example, a local direction of (0.2, 0.9) mirrors along X.
                var local = Quaternion.Inverse(phantom.gunRot) * new Vector3(dir.x, dir.y, 0f);
                phantom.gunFlipX = Mathf.Abs(local.y) > Mathf.Abs(local.x);

                // Hands are stored in the gun copy's local space so they follow it when it is re-posed.
                foreach (var limb in phantom.limbs.Where(l => !l.leg))
                    limb.gunLocal = g.transform.InverseTransformPoint(limb.end.position);
            }
        }
        catch { }

        // Parented last, so the spot we scanned is the spot the body lands on.
        clone.transform.SetParent(ZenSprites.Root, true);
        // The centre is set feet above the floor point, matching where Move keeps the body
        // resting.
        clone.transform.position = new Vector3(spot.x, spot.y + phantom.feet, source.transform.position.z);

        // Emitters play only if the source's were playing; the rest are stopped and cleared.
        var ps = clone.GetComponentsInChildren<ParticleSystem>(true);
        // Emitters beyond the snapshot length are stopped, so a mismatch in counts never starts an
        // extra effect.
        for (int i = 0; i < ps.Length; i++)
            if (i < wasPlaying.Length && wasPlaying[i]) ps[i].Play();
            else ps[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        phantom.baseScale = clone.transform.localScale;
        phantom.life = Random.Range(8f, 14f);
        phantom.shootTimer = Random.Range(0.6f, 1.2f);
        phantom.jumpTimer = Random.Range(0.8f, 2.5f);
        phantom.wanderX = PickSpot(victim);
        return phantom;
    }

    /// Removes every component except transforms, renderers, particle systems, UI parts and
    /// the Phantom itself, so the copy only draws.
    private static void Strip(GameObject root)
    {
        // Clones are deep — useWorldSpace points still hold the SOURCE's world coordinates,
        // so convert them before the parent/reposition that happens in Create().
        foreach (var lr in root.GetComponentsInChildren<LineRenderer>(true))
            if (lr.useWorldSpace)
            {
                var pts = new Vector3[lr.positionCount];
                lr.GetPositions(pts);
                for (int i = 0; i < pts.Length; i++) pts[i] = lr.transform.InverseTransformPoint(pts[i]);
                lr.useWorldSpace = false;
                lr.SetPositions(pts);
            }
        foreach (var tr in root.GetComponentsInChildren<TrailRenderer>(true))
            DestroyImmediate(tr);
        // Several passes are made because a component can refuse removal while another on the same
        // object still depends on it; each pass clears one more layer of dependents.
        for (int depth = 0; depth < 4; depth++)
            foreach (var c in root.GetComponentsInChildren<Component>(true))
            {
                if (c == null || Keep(c)) continue;
                try { DestroyImmediate(c); } catch { }
            }
    }

    private static readonly HashSet<string> UiParts = new() { "Canvas", "CanvasRenderer", "CanvasScaler", "RectMask2D" };

    private static bool gunUiHasCanvasParent(Transform t, Transform stop)
    {
        // Walks up to the gun's root, looking for a Canvas above this transform.
        for (var p = t.parent; p != null && p != stop; p = p.parent)
            if (p.GetComponents<Component>().Any(cp => cp.GetType().Name == "Canvas")) return true;
        return false;
    }

    private static bool Keep(Component c) =>
        c is Phantom
        or Transform or Renderer or MeshFilter or ParticleSystem
        or UnityEngine.UI.Graphic
        || UiParts.Contains(c.GetType().Name);

    // ---- where it came from -----------------------------------------------

    private static bool TryFindSpot(Player victim, out Vector2 spot)
    {
        var pos = (Vector2)victim.transform.position;
        for (int i = 0; i < 20; i++)
        {
            // Not too close, and inside the screen bounds with a margin.
            var offset = Random.Range(5f, 13f) * (Random.value < 0.5f ? -1f : 1f);
            float x = pos.x + offset;
            if (ZenUtil.ScreenBounds(out var min, out var max) && (x < min.x + 2f || x > max.x - 2f)) continue;

            // The cast starts 8 units above the victim and reaches 25, so floors from 8 above down
            // to 17 below can be found.
            var ray = Physics2D.Raycast(new Vector2(x, pos.y + 8f), Vector2.down, 25f, ZenUtil.GroundMask);
            if (ray.collider == null) continue;

            // A player's collider is not floor; spawning there would clip into them.
            if (ray.collider.GetComponentInParent<Player>() != null) continue;
            // A ground overlap 1.6 units above the floor point means the body would sit inside
            // geometry, so that spot is rejected.
            if (Physics2D.OverlapCircle(ray.point + Vector2.up * 1.6f, 0.8f, ZenUtil.GroundMask) != null) continue;

            spot = ray.point;
            return true;
        }
        // After 20 failed tries no phantom is made, and the victim's own position is returned only
        // to fill the out parameter.
        spot = pos;
        return false;
    }

    /// A wander target somewhere else near the victim.
    private static float PickSpot(Player victim) =>
        victim.transform.position.x + Random.Range(4f, 9f) * (Random.value < 0.5f ? -1f : 1f);

    private void Update()
    {
        // While popping, Update does nothing, so Pop never starts twice and the shrink animation
        // plays without interruption.
        if (popping) return;

        if (victim == null || !ZenUtil.IsActive(victim) || !PoltergeistDriver.BattleRunning())
        {
            Destroy(gameObject);
            return;
        }

        life -= Time.deltaTime;
        if (life <= 0f) { StartCoroutine(Pop(false)); return; }

        Move();
        Shoot();
        CheckHits();
    }

    private void Move()
    {
        var pos = (Vector2)transform.position;

        // It wanders to spots around the player, so it always stays near them.
        {
            // The small random chance picks a new target now and then, so a phantom does not stay
            // parked once it reaches a spot.
            if (Mathf.Abs(wanderX - pos.x) < 0.8f || Random.value < 0.004f) wanderX = PickSpot(victim);
            vel.x = Mathf.MoveTowards(vel.x, Mathf.Sign(wanderX - pos.x) * 9f, 60f * Time.deltaTime);
        }
        vel.y -= 45f * Time.deltaTime;

        // Walking into a wall jumps if grounded, reverses if not.
        var side = Physics2D.Raycast(pos, new Vector2(Mathf.Sign(vel.x), 0f), radius + 0.3f, ZenUtil.GroundMask);
        // Colliders that belong to a player are never treated as walls, floors or ceilings here,
        // so phantoms pass through bodies.
        if (side.collider != null && side.collider.GetComponentInParent<Player>() == null)
        {
            if (Grounded(pos)) vel.y = 22f;
            else { vel.x = -vel.x; wanderX = PickSpot(victim); }
        }

        jumpTimer -= Time.deltaTime;
        if (jumpTimer <= 0f && Grounded(pos))
        {
            vel.y = Random.Range(16f, 24f);
            jumpTimer = Random.Range(1f, 3f);
        }

        // Collide like a body, not a point: the centre rests a feet-height above any floor it lands on.
        var next = pos + vel * Time.deltaTime;

        if (vel.y <= 0f)
        {
            // The downward cast extends by this frame's fall distance, so a fast fall cannot pass
            // through a thin floor in a single step.
            var down = Physics2D.Raycast(pos, Vector2.down, feet + Mathf.Abs(vel.y * Time.deltaTime) + 0.05f, ZenUtil.GroundMask);
            if (down.collider != null && down.collider.GetComponentInParent<Player>() == null)
            {
                // Max only lifts the body onto the floor; it never pulls it down to it.
                next.y = Mathf.Max(next.y, down.point.y + feet);
                vel.y = 0f;
            }
        }
        else
        {
            var up = Physics2D.Raycast(pos, Vector2.up, radius + vel.y * Time.deltaTime, ZenUtil.GroundMask);
            if (up.collider != null && up.collider.GetComponentInParent<Player>() == null)
            {
                vel.y = 0f; next.y = pos.y;
            }
        }

        // Fell well below the screen.
        if (ZenUtil.ScreenBounds(out var min, out _) && next.y < min.y - 3f) { Destroy(gameObject); return; }

        transform.position = new Vector3(next.x, next.y, transform.position.z);

        // Grounded steps, mirrored onto the whole body so its proportions never change.
        var squash = Grounded(next) && Mathf.Abs(vel.x) > 1f ? Mathf.Abs(Mathf.Sin(Time.time * 14f)) * 0.06f : 0f;
        // Only the Y scale is stretched, by at most 6 percent, and always starting from baseScale,
        // so repeated frames never build up a change.
        transform.localScale = new Vector3(baseScale.x, baseScale.y * (1f + squash), baseScale.z);
    }

    private bool Grounded(Vector2 pos)
    {
        var hit = Physics2D.Raycast(pos, Vector2.down, feet + 0.15f, ZenUtil.GroundMask);
        return hit.collider != null && hit.collider.GetComponentInParent<Player>() == null;
    }

    // ---- body -------------------------------------------------------------

    /// <summary>Walks the source's leg renderers and matches every segment to the clone's own
    /// copy of it, reading each renderer's "segments" list once.</summary>
    private void CaptureLimbs(Player source, GameObject clone, GameObject srcGun)
    {
        var srcT = source.GetComponentsInChildren<Transform>(true);
        var dstT = clone.GetComponentsInChildren<Transform>(true);
        // Source and clone transforms are matched by index, so differing counts would pair the
        // wrong parts; limbs are skipped entirely instead.
        if (srcT.Length != dstT.Length) return;
        Transform hc(Transform t)
        {
            int i = System.Array.IndexOf(srcT, t);
            return i < 0 ? null : dstT[i];
        }

        var head = (Vector2)source.transform.position;
        float headRadius = ZenUtil.HitRadius(source);

        // A chain that starts below the body's centre or reaches well below it is a leg,
        // unless it is the one holding the gun.
        foreach (var src in source.GetComponentsInChildren<LegRenderer>(true))
        {
            if (src == null || src.start == null || src.mid == null || src.end == null) continue;
            var srcDots = HarmonyLib.Traverse.Create(src).Field("segments").GetValue<List<Transform>>();
            if (srcDots == null || srcDots.Count < 2) continue;

            var limb = new Limb
            {
                start = hc(src.start), mid = hc(src.mid), end = hc(src.end),
                dots  = srcDots.Select(hc).ToArray(),
            };
            if (limb.start == null || limb.mid == null || limb.end == null
                || limb.dots.Any(d => d == null)) continue;

            // An arm holding the gun ends near it.
            bool carriesGun = srcGun != null
                && Vector2.Distance(src.end.position, srcGun.transform.position) < headRadius * 1.1f;

            // With a head at y = 0 and a hit radius of 1, a chain counts as a leg if it starts
            // below 0 or ends below -0.5.
            limb.leg = !carriesGun
                && (src.start.position.y < head.y || src.end.position.y < head.y - headRadius * 0.5f);
            limb.length = Vector2.Distance(src.start.position, src.mid.position)
                        + Vector2.Distance(src.mid.position,  src.end.position);
            limbs.Add(limb);
        }
    }

    /// Legs step, arms hold the gun. Positions are pushed straight onto the transforms.
    private void AnimateLimbs()
    {
        if (limbs.Count == 0) return;

        bool grounded = Grounded(transform.position);
        float facing = Mathf.Abs(vel.x) > 0.5f ? Mathf.Sign(vel.x)
                     : victim != null ? Mathf.Sign(victim.transform.position.x - transform.position.x) : 1f;

        // Stride speed is divided by the radius, so bigger bodies step more slowly; the 0.3 floor
        // avoids dividing by a tiny radius.
        if (grounded) walkPhase += Mathf.Abs(vel.x) * Time.deltaTime * 2.4f / Mathf.Max(0.3f, radius);

        int leg = 0;
        foreach (var limb in limbs)
        {
            if (limb.start == null || limb.end == null) continue;
            var hip = limb.start.position;

            // Legs end on the ground; the mid is pushed off the line between them so
            // the segments bend visibly instead of lying flat.
            Vector3 end, mid;
            if (limb.leg)
            {
                float reach = limb.length * 0.9f;
                // Each further leg is offset by half a cycle, so two legs alternate.
                float a = walkPhase + (leg++) * Mathf.PI;
                if (!grounded)
                    end = hip + new Vector3(-facing * 0.2f, -0.65f, 0f) * reach;
                else if (Mathf.Abs(vel.x) > 1f)
                    end = hip + new Vector3(Mathf.Sin(a) * 0.45f * facing,
                                            -0.95f + Mathf.Max(0f, -Mathf.Cos(a)) * 0.3f, 0f) * reach;
                else
                    end = hip + Vector3.down * reach * 0.95f;

                mid = (hip + end) * 0.5f + new Vector3(facing * 0.18f * reach, 0f, 0f);
                limb.end.position = end;
                limb.mid.position = mid;
            }
            else
            {
                end = gun != null ? gun.TransformPoint(limb.gunLocal) : hip + Vector3.down * limb.length * 0.8f;
                limb.end.position = end;
                limb.mid.position = (hip + end) * 0.5f + Vector3.down * limb.length * 0.12f;
            }

            // Dots are set on the quadratic Bezier through these same points.
            var cp = limb.mid.position;
            int n = limb.dots.Length;
            for (int i = 0; i < n; i++)
            {
                if (limb.dots[i] == null) continue;
                float t = n > 1 ? (float)i / (n - 1) : 0f, it = 1f - t;
                // Each dot sits on a quadratic Bezier from the hip to the end with the mid as
                // control point; with 5 dots t runs 0, 0.25, 0.5, 0.75, 1.
                limb.dots[i].position = it * it * hip + 2f * it * t * cp + t * t * end;
            }
        }
    }

    private void LateUpdate()
    {
        // Aim runs before limbs so the arms follow the gun's pose for this frame.
        if (popping || victim == null) return;
        AimGun();
        AnimateLimbs();
    }

    // ---- gun --------------------------------------------------------------

    private Vector2 Muzzle => gun != null ? (Vector2)gun.position + AimAt() * 0.8f
                                                   : (Vector2)transform.position + AimAt() * radius * 1.4f;

    private Vector2 AimAt() => ((Vector2)victim.transform.position - (Vector2)transform.position).normalized;

    /// <summary>Turns the copied gun toward the victim, rotating by the difference from the aim it
    /// was copied at, and mirrors it when the aim crosses to the other side.</summary>
    private void AimGun()
    {
        if (gun == null) return;

        var angle = Vector2.SignedAngle(Vector2.right, AimAt());
        // Rotation is relative to the aim at copy time: copied at 30 degrees and now aiming at
        // 120, the gun and its offset turn by 90 degrees.
        var r = Quaternion.Euler(0f, 0f, angle - gunAim);
        gun.position = transform.position + r * gunOffset;
        gun.rotation = r * gunRot;

        // Mirroring happens only when the current aim is on the other side from the copied aim, so
        // a gun copied aiming left stays unmirrored while it keeps aiming left.
        bool flipped = (Mathf.Cos(angle * Mathf.Deg2Rad) < 0f) != gunAimedLeft;
        var scale = gunScale;
        if (flipped)
        {
            if (gunFlipX) scale.x = -scale.x;
            else scale.y = -scale.y;
        }
        gun.localScale = scale;

        for (int i = 0; i < gunUi.Count; i++)
        {
            var t = gunUi[i].Key; // destroyed children read as null
            if (t == null) continue;
            var off = gunUi[i].Value;
            // Canvas parts keep their stored rotation and only have their offset mirrored, so text
            // on the gun is never drawn upside down or backwards.
            if (flipped) off.x = -off.x;
            t.position = gun.position + off;
            t.rotation = gunUiRot[i];
        }
    }

    private void Shoot()
    {
        shootTimer -= Time.deltaTime;
        if (shootTimer > 0f) return;
        shootTimer = Random.Range(0.55f, 1.3f);

        var dir = Quaternion.Euler(0f, 0f, Random.Range(-6f, 6f)) * (Vector3)AimAt();   // slight cone
        FakeShot.Fire(Muzzle, (Vector2)dir * 55f, victim);
    }

    // ---- hits -------------------------------------------------------------

    private void CheckHits()
    {
        var pos = (Vector2)transform.position;
        foreach (var bullet in HallucinationDirector.Bullets)
        {
            if (bullet == null) continue;
            int id = bullet.gameObject.GetInstanceID();
            // Instance IDs in seen make sure a single bullet counts once, even though it stays in
            // range for several frames.
            if (seen.Contains(id) || Vector2.Distance(bullet.transform.position, pos) > radius + 0.35f) continue;

            seen.Add(id);
            hits++;
            ZenFx.Puff(pos, new Color(0.7f, 0.6f, 0.9f, 0.6f), 4, 3f, 0.15f, 0.3f);
            // Pop is started here only when hits reaches Health; Update then does nothing more
            // since popping is set.
            if (hits >= Health) { StartCoroutine(Pop(true)); return; }
        }
    }

    private IEnumerator Pop(bool shot)
    {
        popping = true;

        var start = transform.localScale;
        if (shot)
        {
            ZenAudio.Play("Sfx_Pop.wav", 0.3f, Random.Range(0.9f, 1.15f));
            ZenFx.Burst(transform.position, new Color(0.75f, 0.6f, 1f, 0.7f), 0.3f, 2.6f, 0.25f);
        }
        ZenFx.Puff(transform.position, new Color(0.6f, 0.55f, 0.75f, 0.5f), 10, 5f, 0.25f, 0.5f);

        // The shrink lasts 0.15 seconds, scaling linearly toward zero from the scale at the moment
        // the pop began.
        for (float t = 0f; t < 0.15f; t += Time.deltaTime)
        {
            transform.localScale = Vector3.Lerp(start, Vector3.zero, t / 0.15f);
            yield return null;
        }

        Destroy(gameObject);
    }

    private class Limb
    {
        public Transform start, mid, end;
        public Transform[] dots;
        public bool leg;
        public float length;
        /// <summary>For arms: the hand's position in the gun copy's local space.</summary>
        public Vector3 gunLocal;
    }
}
