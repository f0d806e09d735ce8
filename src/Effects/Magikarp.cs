/*
 * A player ability that throws a fish which, after flopping for a while, turns into a serpent that
 * fires a pushing, damaging water beam. The owning client starts it in OnActivateOwner, which
 * broadcasts RPCA_Throw so every client builds its own FishFlop from the same start point,
 * velocity and random seed. After FlopTime the owner's fish broadcasts RPCA_Evolve, and each
 * client swaps the fish for a SerpentFx that runs a fixed timeline: flash, rise, roar, beam, sink.
 * The owner's serpent picks the aim and streams it to the others through RPCA_Aim, deals the
 * damage, and starts the real cooldown when it finishes. The fish and serpent fields on Magikarp
 * are the shared state, and while either is alive cooldownLeft sits at the Busy value above
 * Cooldown.
 */
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects;

/// <summary>
/// Throw a fish that flops for five seconds and then evolves into a water serpent. It
/// roars, locks on to the nearest enemy and blasts a water beam that pushes and hurts,
/// then sinks away and the ability goes on cooldown.
/// </summary>
public class Magikarp : KeyAbility
{
    /// <summary>
    /// CooldownSeconds feeds BaseCooldown, so it is the wait after a completed beam, not after a
    /// throw.
    /// </summary>
    public const float CooldownSeconds = 10f;
    public const float ThrowSpeed = 17f;
    public const float FlopTime = 5f;
    public const float BeamTime = 3f;
    /// <summary>
    /// Damage is dealt in steps of Tick, so each hit is BeamDps * Tick = 8 * 0.25 = 2, four times a
    /// second.
    /// </summary>
    public const float BeamDps = 8f;
    public const float Tick = 0.25f;
    /// <summary>
    /// Applied with ForceMode2D.Force on every physics step, so the push a victim feels builds up
    /// over the whole time they stay in the beam.
    /// </summary>
    public const float PushForce = 45000f;
    public const float SfxVolume = 0.3f;
    /// <summary>
    /// In degrees per second; OwnerAim triples it before the beam starts, giving 330.
    /// </summary>
    public const float TurnSpeed = 110f;

    // Until the evolution actually lands, the ability is "in use".
    internal const float Busy = 999f;
    /// <summary>
    /// Used with its alpha replaced for the puff when the serpent rises.
    /// </summary>
    internal static readonly Color Water = new Color(0.16f, 0.43f, 0.75f, 1f);

    protected override KeyCode Key => Plugin.MagikarpKey.Value;
    protected override float BaseCooldown => CooldownSeconds;
    protected override Color PipColor => new Color(0.75f, 0.42f, 0.16f, 1f);

    internal FishFlop fish;
    internal SerpentFx serpent;

    /// <summary>
    /// While a fish or serpent exists the press is refused. Both paths return false; the ability
    /// instead controls its cooldown through cooldownLeft, set to Busy here and lowered later by
    /// Finished, Update or ResetSpawns.
    /// </summary>
    protected override bool OnActivateOwner()
    {
        if (fish != null || serpent != null)
        {
            return false;
        }
        Vector2 from = (Vector2)player.transform.position + Vector2.up * 0.6f;
        Vector2 dir = ZenUtil.AimPoint(player) - from;
        // If the aim point is within 0.1 units of the throw origin there is no usable direction,
        // so the throw goes right.
        dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.right;
        // The extra upward 5 gives an arc; aiming straight right gives a velocity of (17, 5).
        Vector2 vel = dir * ThrowSpeed + Vector2.up * 5f;
        cooldownLeft = Busy;
        // The seed travels with the throw so each client's FishFlop draws the same sequence of hop
        // values.
        NetworkingManager.RPC(typeof(Magikarp), nameof(RPCA_Throw), player.playerID, from.x, from.y, vel.x, vel.y, UnityEngine.Random.Range(1, 1000000));
        return false;
    }

    /// <summary>
    /// Called from SerpentFx.OnDestroy only after its timeline has completed; only the owner's
    /// client changes the cooldown.
    /// </summary>
    internal void Finished()
    {
        if (player != null && ZenUtil.IsMine(player))
        {
            cooldownLeft = Cooldown;
        }
    }

    /// <summary>
    /// Seconds spent busy with neither a fish nor a serpent present on the owner's client.
    /// </summary>
    float lostFor;

    protected override void Update()
    {
        base.Update();
        // The watchdog runs only for the owner and only while cooldownLeft is above Cooldown,
        // meaning the ability is in use.
        if (player == null || !ZenUtil.IsMine(player) || cooldownLeft <= Cooldown)
        {
            lostFor = 0f;
            return;
        }
        // If both forms are gone and we never finished, give the pip back after a beat.
        bool alive = fish != null || serpent != null;
        lostFor = alive ? 0f : lostFor + Time.deltaTime;
        // For example a fish that falls below y = -28 destroys itself without evolving; just over
        // a second later this starts the normal cooldown.
        if (lostFor > 1f)
        {
            lostFor = 0f;
            cooldownLeft = Cooldown;
        }
    }

    /// <summary>
    /// Because Destroy is deferred, the serpent's OnDestroy runs after its reference is cleared
    /// here, so it does not call Finished; a busy ability is instead made ready at once by zeroing
    /// cooldownLeft.
    /// </summary>
    protected override void ResetSpawns()
    {
        if (fish != null)
        {
            Destroy(fish.gameObject);
        }
        if (serpent != null)
        {
            Destroy(serpent.gameObject);
        }
        fish = null;
        serpent = null;
        if (cooldownLeft > Cooldown)
        {
            cooldownLeft = 0f;
        }
    }

    [UnboundRPC]
    static void RPCA_Throw(int ownerId, float x, float y, float vx, float vy, int seed)
    {
        Player owner = ZenUtil.GetPlayer(ownerId);
        Magikarp m = ZenUtil.GetEffect<Magikarp>(owner);
        // If the player or their Magikarp can't be found on this client, nothing is spawned.
        if (owner == null || m == null)
        {
            return;
        }
        if (m.fish != null)
        {
            Destroy(m.fish.gameObject);
        }
        SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Fish", ZenSprites.Load("Spr_Fish.png", 1.7f), new Vector2(x, y), Color.white, order: 15);
        m.fish = sr.gameObject.AddComponent<FishFlop>();
        m.fish.Init(owner, m, new Vector2(vx, vy), seed);
    }

    [UnboundRPC]
    internal static void RPCA_Evolve(int ownerId, float x, float y)
    {
        Player owner = ZenUtil.GetPlayer(ownerId);
        Magikarp m = ZenUtil.GetEffect<Magikarp>(owner);
        if (owner == null || m == null)
        {
            return;
        }
        // The serpent faces the way the fish last faced; flipX is set from the throw and toggled
        // by each hop. With no fish on this client it defaults to right.
        bool right = true;
        if (m.fish != null)
        {
            right = !m.fish.GetComponent<SpriteRenderer>().flipX;
            Destroy(m.fish.gameObject);
        }
        // Cleared at once because Destroy only takes effect at the end of the frame.
        m.fish = null;
        if (m.serpent != null)
        {
            Destroy(m.serpent.gameObject);
        }
        GameObject go = new GameObject("Zen_Serpent");
        go.transform.SetParent(ZenSprites.Root, false);
        m.serpent = go.AddComponent<SerpentFx>();
        m.serpent.Init(owner, m, new Vector2(x, y), right);
    }

    [UnboundRPC]
    internal static void RPCA_Aim(int ownerId, float ax, float ay)
    {
        // Sent with RPC_Others, so this only writes netAim on clients that don't own the serpent.
        Magikarp m = ZenUtil.GetEffect<Magikarp>(ZenUtil.GetPlayer(ownerId));
        if (m != null && m.serpent != null)
        {
            m.serpent.netAim = new Vector2(ax, ay);
        }
    }
}

/// <summary>The thrown fish: it arcs, lands and hops about for five seconds, then
/// asks everyone to evolve it.</summary>
public class FishFlop : MonoBehaviour
{
    /// <summary>
    /// Downward acceleration in units per second squared while airborne.
    /// </summary>
    public const float Gravity = 30f;

    Player owner;
    Magikarp ability;
    Vector2 vel;
    System.Random rnd;
    float age, hopTimer, spin;
    bool grounded;
    /// <summary>
    /// Makes the evolve broadcast happen once; the fish stays, frozen, until RPCA_Evolve destroys
    /// it.
    /// </summary>
    bool sent;
    SpriteRenderer sr;

    public void Init(Player o, Magikarp m, Vector2 v, int seed)
    {
        owner = o;
        ability = m;
        vel = v;
        // Same seed on every client, so R returns the same values in the same order everywhere.
        rnd = new System.Random(seed);
        sr = GetComponent<SpriteRenderer>();
        sr.flipX = v.x < 0f;
        // The first hop comes 0.3 seconds after landing.
        hopTimer = 0.3f;
        // Unsubscribed in OnDestroy, so a reset destroys the fish and leaves no dangling handler.
        ZenCleanup.OnReset += Kill;
    }

    void OnDestroy() => ZenCleanup.OnReset -= Kill;

    void Kill()
    {
        // Unity's overloaded null check skips a component that has already been destroyed.
        if (this != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Uniform value from a up to, but not including, b.
    /// </summary>
    float R(float a, float b) => a + (float)rnd.NextDouble() * (b - a);

    void Update()
    {
        if (owner == null)
        {
            Destroy(gameObject);
            return;
        }
        float dt = Time.deltaTime;
        age += dt;
        // From here on the fish no longer moves or hops.
        if (age >= Magikarp.FlopTime)
        {
            // Everyone runs the transformation locally off the same broadcast.
            if (!sent && ZenUtil.IsMine(owner))
            {
                sent = true;
                NetworkingManager.RPC(typeof(Magikarp), nameof(Magikarp.RPCA_Evolve), owner.playerID, transform.position.x, transform.position.y);
            }
            return;
        }
        // Lie there flopping, or fall and hop again.
        if (grounded)
        {
            hopTimer -= dt;
            if (hopTimer <= 0f)
            {
                hopTimer = R(0.35f, 0.75f);
                // Each hop gets a sideways speed of up to 3.5, an upward speed of 5 to 9 and a
                // spin of up to 720 degrees per second either way.
                vel = new Vector2(R(-3.5f, 3.5f), R(5f, 9f));
                spin = R(-720f, 720f);
                sr.flipX = !sr.flipX;
                grounded = false;
                ZenAudio.Play("Sfx_Flop.wav", 0.35f * Magikarp.SfxVolume, R(0.85f, 1.2f));
                ZenFx.Puff(transform.position + Vector3.down * 0.3f, new Color(0.45f, 0.6f, 0.75f, 0.7f), 3, 3f, 0.09f, 0.3f);
            }
            // A wiggle around upright, swinging up to 12 degrees either side, eased toward each
            // frame.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0f, 0f, Mathf.Sin(age * 25f) * 12f), dt * 12f);
            return;
        }
        vel.y -= Gravity * dt;
        Vector2 pos = transform.position;
        Vector2 step = vel * dt;
        // The ray spans this frame's step plus a 0.38 margin, the distance the fish keeps from
        // surfaces. A hit on a player collider is treated as no hit, so the fish passes through
        // players.
        RaycastHit2D hit = Physics2D.Raycast(pos, step.normalized, step.magnitude + 0.38f, ZenUtil.GroundMask);
        if (hit.collider != null && hit.collider.GetComponentInParent<Player>() == null)
        {
            pos = hit.point + hit.normal * 0.38f;
            // A mostly upward normal while falling counts as landing. Anything else bounces at 40%
            // speed: hitting a wall with velocity (10, 2) and normal (-1, 0) reflects to (-10, 2)
            // * 0.4 = (-4, 0.8).
            if (hit.normal.y > 0.5f && vel.y < 0f)
            {
                vel = Vector2.zero;
                grounded = true;
                ZenAudio.Play("Sfx_Flop.wav", 0.4f * Magikarp.SfxVolume, 0.9f);
            }
            else
            {
                vel = Vector2.Reflect(vel, hit.normal) * 0.4f;
            }
        }
        else
        {
            pos += step;
        }
        transform.position = pos;
        // Before the first hop spin is zero, so the roll follows the sideways speed; after that
        // the hop's spin is used.
        transform.Rotate(0f, 0f, (spin != 0f ? spin : -vel.x * 40f) * dt);
        if (pos.y < -28f)
        {
            Destroy(gameObject);
        }
    }
}

/// <summary>
/// The evolution and then the beam: the fish strobes and bursts, the serpent rises from
/// the ground, roars, turns to track the nearest enemy and fires a widening lane of water
/// that pushes and damages; blockers are spared.
/// </summary>
public class SerpentFx : MonoBehaviour
{
    /// <summary>
    /// Timeline in seconds: flash 0 to 1.1, rise to 1.55, roar to 2.35, beam to 5.35 (BeamTime 3),
    /// sink to 5.85.
    /// </summary>
    const float FlashT = 1.1f, RiseT = 0.45f, RoarT = 0.8f, SinkT = 0.5f;
    const float BodyW = 2.6f, HeadW = 2.8f;

    Player owner;
    Magikarp ability;
    Vector2 baseAt, aim;
    internal Vector2 netAim;
    float age, tick, aimTimer;
    bool faceRight, roared, beamOn, done;

    SpriteRenderer flash, body, head, splash;
    LineRenderer outer, mid, core;
    float beamLen;
    Vector2 beamFrom, beamDir;

    float BodyH => 5.0142856f;
    float BeamStart => FlashT + RiseT + RoarT;
    float BeamEnd => BeamStart + Magikarp.BeamTime;

    public void Init(Player o, Magikarp m, Vector2 at, bool right)
    {
        owner = o;
        ability = m;
        faceRight = right;
        // Rise out of the actual ground of the arena, not the player's feet.
        baseAt = ZenUtil.GroundBelow(at + Vector2.up * 0.5f, 6f);
        // Slightly upward, toward the side the fish faced.
        aim = right ? new Vector2(1f, 0.15f).normalized : new Vector2(-1f, 0.15f).normalized;
        netAim = aim;

        // The flash: the fish itself, strobing and growing till it bursts.
        flash = ZenSprites.MakeSprite("Zen_EvolveFlash", ZenSprites.Load("Spr_Fish.png", 1.7f), at, Color.white, 16);
        // The world position is kept when the sprite is parented, so it stays where the fish was.
        flash.transform.SetParent(transform, true);
        flash.flipX = !right;

        body = ZenSprites.MakeSprite("Zen_SerpentBody", EffectKit.LoadPivot("Spr_SerpentBody.png", BodyW, new Vector2(0.5f, 0f)), baseAt, Color.white, order: 13);
        body.transform.SetParent(transform, true);
        body.flipX = !right;
        // Body and head stay hidden until the flash ends.
        body.enabled = false;
        head = ZenSprites.MakeSprite("Zen_SerpentHead", EffectKit.LoadPivot("Spr_SerpentHead.png", HeadW, new Vector2(0.09375f, 0.46086955f)), baseAt, Color.white, order: 14);
        head.transform.SetParent(transform, true);
        head.enabled = false;

        ZenAudio.Play("Sfx_Evolve.wav", 0.4f * Magikarp.SfxVolume, 1f);
        ZenCleanup.OnReset += Kill;
    }

    /// <summary>
    /// Acts only if the ability still points at this serpent. Finished runs only when done is set,
    /// which happens when the sink completes; destruction through a reset or a missing owner starts
    /// no cooldown here.
    /// </summary>
    void OnDestroy()
    {
        ZenCleanup.OnReset -= Kill;
        if (ability != null && ability.serpent == this)
        {
            ability.serpent = null;
            if (done)
            {
                ability.Finished();
            }
        }
    }

    void Kill()
    {
        if (this != null)
        {
            Destroy(gameObject);
        }
    }

    // Neck base is the top of the body plate (pivot (0.5, 0) = bottom centre of the art).
    Vector2 Neck(float rise) => baseAt + Vector2.up * (BodyH * 0.935f * rise);

    Vector2 Mouth()
    {
        // Mouth tip, in the head's local space.
        float ps = head.transform.localScale.y;
        // The vertical offset uses the head's y scale, which is negative when aiming left, so the
        // mouth point mirrors with the flip.
        Vector2 local = new Vector2(2.18f, -0.28f * ps);
        return (Vector2)head.transform.position + (Vector2)(head.transform.rotation * local);
    }

    void Update()
    {
        if (owner == null || done)
        {
            Destroy(gameObject);
            return;
        }
        float dt = Time.deltaTime;
        age += dt;

        // ——— the flash ———
        if (age < FlashT)
        {
            Flash();
            return;
        }
        if (flash != null)
        {
            Destroy(flash.gameObject);
            flash = null;
        }

        // rise and sink run 0 to 1 over their phases. Halfway through rising EaseOutBack gives
        // about 1.088, a brief overshoot; halfway through sinking the scale is 1 - 0.25 = 0.75.
        float rise = Mathf.Clamp01((age - FlashT) / RiseT);
        float sink = age > BeamEnd ? Mathf.Clamp01((age - BeamEnd) / SinkT) : 0f;
        float scale = EaseOutBack(rise) * (1f - sink * sink);
        // Setting done first makes OnDestroy hand the cooldown back through Finished.
        if (age > BeamEnd + SinkT)
        {
            done = true;
            Destroy(gameObject);
            return;
        }

        // Runs on the first frame after the flash, revealing the serpent with a splash.
        if (!body.enabled)
        {
            body.enabled = head.enabled = true;
            ZenFx.Puff(baseAt, new Color(Magikarp.Water.r, Magikarp.Water.g, Magikarp.Water.b, 0.85f), 18, 9f, 0.22f, 0.6f);
            ZenFx.Burst(baseAt, new Color(0.5f, 0.75f, 0.95f, 0.6f), 0.5f, 5f, 0.4f);
        }

        // ——— the serpent ———
        body.transform.position = baseAt;
        // The scale is kept at least 0.01 so the sprite never collapses to zero.
        body.transform.localScale = new Vector3(1f, Mathf.Max(0.01f, scale), 1f);
        // A slow living sway.
        float sway = Mathf.Sin(age * 2.2f) * 0.12f;
        body.transform.rotation = Quaternion.Euler(0f, 0f, sway * 8f);

        if (ZenUtil.IsMine(owner))
        {
            OwnerAim(dt);
        }
        else
        {
            // Other clients ease toward the last aim received, which arrives about every 0.06
            // seconds.
            aim = Vector2.Lerp(aim, netAim, Mathf.Clamp01(dt * 15f)).normalized;
        }
        // Before it fires, it faces the way the fish was thrown, whatever the beast is doing.
        if (age < BeamStart - 0.4f)
        {
            aim = faceRight ? new Vector2(1f, 0.15f).normalized : new Vector2(-1f, 0.15f).normalized;
        }

        Vector2 np = Neck(scale) + new Vector2(sway, 0f);
        float ang = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
        // Aiming left mirrors the head through a negative y scale instead of a flip.
        bool flip = aim.x < 0f;
        head.transform.position = new Vector3(np.x, np.y, 0f);
        head.transform.rotation = Quaternion.Euler(0f, 0f, ang);
        head.transform.localScale = new Vector3(1f, flip ? -1f : 1f, 1f) * Mathf.Max(0.01f, scale);
        body.flipX = flip;

        // Roar, then the charge-up shake and the water wind-up at the mouth.
        if (age >= FlashT + RiseT && !roared)
        {
            roared = true;
            ZenAudio.Play("Sfx_Roar.wav", 0.5f * Magikarp.SfxVolume, 1f);
            EffectKit.Shake(Vector2.up * 2.5f);
        }
        // Jitter is added after the head is placed, so it is fresh each frame and never builds up.
        if (roared && age < BeamStart)
        {
            head.transform.position += (Vector3)(UnityEngine.Random.insideUnitCircle * 0.06f);
            if (UnityEngine.Random.value < 0.2f)
            {
                ZenFx.Burst(Mouth(), new Color(0.75f, 0.85f, 0.9f, 0.35f), 0.4f, 3.5f, 0.35f);
            }
        }

        // ——— the beam ———
        if (age >= BeamStart && age < BeamEnd)
        {
            Beam(dt);
        }
        else if (beamOn)
        {
            StopBeam();
        }
    }

    void Flash()
    {
        // The strobe speeds up from 4 to 22 cycles per second over the flash.
        float t = age / FlashT;
        float freq = Mathf.Lerp(4f, 22f, t);
        bool bright = Mathf.Repeat(age * freq, 1f) > 0.5f;
        flash.color = new Color(1f, 1f, 1f, 0.95f);
        // It bursts upward as the strobe quickens.
        flash.transform.localScale = Vector3.one * (bright ? 1.25f + t * 0.9f : 1f);
        flash.transform.position = Vector2.Lerp(flash.transform.position, baseAt + Vector2.up * 0.9f, Time.deltaTime * 4f);
        flash.transform.rotation = Quaternion.identity;
        if (UnityEngine.Random.value < 0.35f)
        {
            ZenFx.Puff(flash.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 1.4f, new Color(0.9f, 0.95f, 1f, 0.8f), 1, 1.5f, 0.07f, 0.4f);
        }
    }

    void OwnerAim(float dt)
    {
        // Turn toward the nearest enemy, faster while still winding up.
        Vector2 from = head != null ? Mouth() : Neck(1f);
        Player target = null;
        // Enemies 9999 units or more away are never picked as the target.
        float best = 9999f;
        foreach (Player p in ZenUtil.Enemies(owner, from))
        {
            float d = Vector2.Distance(from, p.transform.position);
            if (d < best) { best = d; target = p; }
        }
        if (target != null)
        {
            Vector2 want = ((Vector2)target.transform.position - from).normalized;
            float cur = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            float goal = Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg;
            // At 60 frames per second the head turns 110 / 60, about 1.83 degrees a frame, or
            // about 5.5 before the beam starts.
            float step = Magikarp.TurnSpeed * dt * (age < BeamStart ? 3f : 1f);
            float next = Mathf.MoveTowardsAngle(cur, goal, step);
            float r = next * Mathf.Deg2Rad;
            aim = new Vector2(Mathf.Cos(r), Mathf.Sin(r));
        }
        aimTimer -= dt;
        if (aimTimer <= 0f)
        {
            // The aim is sent about 16 times a second rather than every frame.
            aimTimer = 0.06f;
            NetworkingManager.RPC_Others(typeof(Magikarp), nameof(Magikarp.RPCA_Aim), owner.playerID, aim.x, aim.y);
        }
    }

    // The beam widens with distance from the mouth, up to a cap.
    static float WidthAt(float d) => Mathf.Min(4.6f, 0.7f + d * 0.16f);

    void Beam(float dt)
    {
        if (!beamOn)
        {
            beamOn = true;
            outer = EffectKit.Line(transform, "Zen_WaterOuter", 1f, new Color(0.1f, 0.3f, 0.6f, 0.45f).linear, 11);
            mid = EffectKit.Line(transform, "Zen_WaterMid", 1f, new Color(0.2f, 0.48f, 0.8f, 0.8f).linear, 12);
            core = EffectKit.Line(transform, "Zen_WaterCore", 1f, new Color(0.62f, 0.8f, 0.92f, 0.9f).linear, 13);
            splash = ZenSprites.MakeSprite("Zen_WaterSplash", ZenSprites.Circle, Mouth(), new Color(0.55f, 0.75f, 0.92f, 0.55f), 13);
            splash.transform.SetParent(transform, true);
            ZenAudio.Play("Sfx_Water.wav", 0.4f * Magikarp.SfxVolume, 1f);
            ZenFx.Burst(Mouth(), new Color(0.6f, 0.8f, 0.95f, 0.8f), 0.5f, 3f, 0.3f);
        }
        float life = age - BeamStart;
        // Brightness envelope: rises from 0 to 1 over the first 0.15 seconds and falls over the
        // last 0.25. At 2.9 seconds into the beam it is 0.1 / 0.25 = 0.4.
        float fire = Mathf.Clamp01(life / 0.15f) * Mathf.Clamp01((Magikarp.BeamTime - life) / 0.25f);
        Vector2 from = Mouth();
        Vector2 dir = aim.normalized;
        float target = EffectKit.LengthToEdge(from, dir, 4f);
        // The beam extends at 90 units per second but snaps back at once when the reachable length
        // shrinks.
        beamLen = Mathf.MoveTowards(beamLen, target, 90f * dt);
        if (beamLen > target)
        {
            beamLen = target;
        }
        Vector2 to = from + dir * beamLen;
        float shimmer = 1f + Mathf.Sin(age * 40f) * 0.06f;
        // Three stacked lines, outer widest and core thinnest, all widening toward the far end.
        SetLine(outer, from, to, WidthAt(0f) * 1.5f * fire * shimmer, WidthAt(beamLen) * 1.3f * fire * shimmer);
        SetLine(mid, from, to, WidthAt(0f) * fire, WidthAt(beamLen) * 0.95f * fire);
        SetLine(core, from, to, WidthAt(0f) * 0.45f * fire, WidthAt(beamLen) * 0.35f * fire);
        splash.transform.position = from;
        splash.transform.localScale = Vector3.one * (1.2f + Mathf.Sin(age * 30f) * 0.2f) * fire;
        if (UnityEngine.Random.value < 0.8f)
        {
            ZenFx.Puff(to, new Color(0.55f, 0.75f, 0.92f, 0.75f), 3, 9f, 0.16f, 0.35f);
        }
        if (UnityEngine.Random.value < 0.5f)
        {
            // Droplets along the length, ballooning with the beam.
            float at = UnityEngine.Random.value;
            Vector2 side = new Vector2(-dir.y, dir.x) * UnityEngine.Random.Range(-0.5f, 0.5f) * WidthAt(beamLen * at);
            ZenFx.Puff(from + dir * beamLen * at + side, new Color(0.75f, 0.88f, 0.98f, 0.7f), 1, 2f, 0.08f, 0.25f);
        }
        // Camera shake happens only on the owner's client.
        if (ZenUtil.IsMine(owner))
        {
            EffectKit.Shake(UnityEngine.Random.insideUnitCircle * 0.25f);
        }
        // The push runs in FixedUpdate, but the aim is current this frame, so the
        // geometry is handed over.
        beamFrom = from;
        beamDir = dir;
        if (ZenUtil.IsMine(owner))
        {
            // Damage is dealt only from the owner's client, so it is applied once even though
            // every client draws the beam.
            Hurt(from, dir, dt);
        }
    }

    bool InBeam(Player p, Vector2 from, Vector2 dir)
    {
        Vector2 rel = (Vector2)p.transform.position - from;
        float along = Vector2.Dot(rel, dir);
        // The beam's reach gets 0.5 units of slack at each end.
        if (along < -0.5f || along > beamLen + 0.5f)
        {
            return false;
        }
        float side = Mathf.Abs(Vector2.Dot(rel, new Vector2(-dir.y, dir.x)));
        // The allowed sideways distance is half the beam width at that point plus 60% of the
        // player's hit radius.
        return side <= WidthAt(Mathf.Max(0f, along)) * 0.5f + ZenUtil.HitRadius(p) * 0.6f;
    }

    static bool Blocking(Player p) => p.data.block != null && p.data.block.IsBlocking();

    /// <summary>
    /// Pushes locally owned enemies caught in the beam on physics frames, along the
    /// current aim, so the push is framerate independent. Blockers are exempt.
    /// </summary>
    void FixedUpdate()
    {
        // beamOn is set on every client, but only players this client owns are pushed, so each
        // victim is pushed by their own client.
        if (!beamOn || owner == null || PlayerManager.instance == null)
        {
            return;
        }
        foreach (Player p in PlayerManager.instance.players)
        {
            if (p == null || p.teamID == owner.teamID || !ZenUtil.IsMine(p) || !ZenUtil.IsActive(p))
            {
                continue;
            }
            if (!InBeam(p, beamFrom, beamDir) || Blocking(p))
            {
                continue;
            }
            // The push follows the beam direction, tilted slightly upward.
            p.data.healthHandler.TakeForce((beamDir + Vector2.up * 0.15f) * Magikarp.PushForce, ForceMode2D.Force, false, false, 0.3f);
        }
    }

    void Hurt(Vector2 from, Vector2 dir, float dt)
    {
        // tick starts at zero, so the first damage lands on the beam's first frame.
        tick -= dt;
        if (tick > 0f)
        {
            return;
        }
        tick = Magikarp.Tick;
        foreach (Player p in ZenUtil.Enemies(owner, from))
        {
            if (InBeam(p, from, dir) && !Blocking(p))
            {
                ZenUtil.Damage(owner, p, Magikarp.BeamDps * Magikarp.Tick, dir);
            }
        }
    }

    void StopBeam()
    {
        // Clearing beamOn also stops the pushes in FixedUpdate.
        beamOn = false;
        foreach (LineRenderer lr in new[] { outer, mid, core })
        {
            if (lr != null)
            {
                Destroy(lr.gameObject);
            }
        }
        if (splash != null)
        {
            Destroy(splash.gameObject);
        }
        outer = mid = core = null;
        splash = null;
    }

    static void SetLine(LineRenderer lr, Vector2 a, Vector2 b, float w0, float w1)
    {
        lr.SetPosition(0, a);
        lr.SetPosition(1, b);
        // Widths are kept at least 0.01 even while the envelope is zero.
        lr.startWidth = Mathf.Max(0.01f, w0);
        lr.endWidth = Mathf.Max(0.01f, w1);
    }

    /// <summary>
    /// Gives 0 at t = 0 and 1 at t = 1, overshooting above 1 in between so the rise springs past
    /// full size.
    /// </summary>
    static float EaseOutBack(float t)
    {
        const float s = 1.70158f;
        return 1f + (s + 1f) * Mathf.Pow(t - 1f, 3f) + s * Mathf.Pow(t - 1f, 2f);
    }
}
