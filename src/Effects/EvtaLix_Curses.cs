using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib.GameModes;
using EvtaLix.Core;

// Timed conditions, the Protego block shield, and the Levicorpus and Rictusempra spells.

namespace EvtaLix.Effects
{
// ---- Shared curse base ------------------------------------------------

// Conditions live on GameObjects that exist only for their duration, so
// nothing persists between rounds. Renewal keeps one alive, extends its time,
// and Has() answers for hooks that read.
public abstract class Curse : MonoBehaviour
{
    /// <summary>
    /// One entry is kept per condition type per player. The key is type name plus playerID, such as
    /// "Hoisted3".
    /// </summary>
    private static readonly Dictionary<string, Curse> live = new Dictionary<string, Curse>();

    // Conditions demigods are immune to simply do not take hold.
    private static readonly HashSet<Type> BlockedByDemigod = new HashSet<Type> { typeof(Choked), typeof(Hoisted) };
    internal static T Give<T>(Player victim, float seconds) where T : Curse
    {
        if (victim == null) return default(T);
        // Immune players get null back, so callers must not assume a condition was applied.
        if (BlockedByDemigod.Contains(typeof(T)) && Immunity.Blocks(victim)) return default(T);
        string key = typeof(T).Name + victim.playerID;
        // The Unity null check skips an entry that is destroyed but whose OnDestroy has not yet
        // run.
        if (live.TryGetValue(key, out var existing) && existing != null)
        {
            // Renewal never shortens. A 1 s renewal on 2.5 s left keeps 2.5 s.
            existing.left = Mathf.Max(existing.left, seconds);
            return (T)existing;
        }
        var go = new GameObject("Zen_" + typeof(T).Name);
        go.transform.SetParent(ZenSprites.Root, false);
        var c = go.AddComponent<T>();
        // These fields are set before Begin, because Begin reads p and left.
        c.p = victim; c.left = seconds; c.key = key;
        // The condition is registered before Begin, so Has<T> is already true inside Begin.
        live[key] = c;
        ZenCleanup.OnReset += c.Kill;
        c.Begin();
        return c;
    }

    // Lets hooks ask whether a player currently carries a given condition.
    internal static bool Has<T>(Player victim) where T : Curse
    {
        return victim != null && live.TryGetValue(typeof(T).Name + victim.playerID, out var c) && c != null;
    }

    protected Player p;
    protected float left, age;
    private string key;

    protected bool Mine => ZenUtil.IsMine(p);
    protected virtual void Begin() { }
    protected virtual void Tick() { }
    protected virtual void FixedTick() { }
    protected virtual void Finish() { }

    private void Kill() { if (this != null) UnityEngine.Object.Destroy(gameObject); }
    private void OnDestroy()
    {
        ZenCleanup.OnReset -= Kill;
        // Only this object's own entry is removed. A newer condition may already sit under the
        // same key.
        if (live.TryGetValue(key, out var cur) && cur == this) live.Remove(key);
        // Finish runs on expiry, reset and loss of the player alike. Its exceptions are swallowed
        // so they cannot break the teardown.
        try { Finish(); } catch { }
    }

    private void Update()
    {
        left -= Time.deltaTime;
        age += Time.deltaTime;
        // Time is spent before the check, so Tick never runs on the frame the condition ends. It
        // also ends as soon as the player is inactive.
        if (p == null || left <= 0f || !ZenUtil.IsActive(p))
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        Tick();
    }

    private void FixedUpdate()
    {
        // This repeats Update's guard, because a physics step can come before Update has destroyed
        // an ended condition.
        if (p != null && left > 0f && ZenUtil.IsActive(p)) FixedTick();
    }

    // A one-segment sprite line for chains and ties.
    protected static LineRenderer Line(Transform parent, Color a, Color b, float width, int order = 13)
    {
        var go = new GameObject("Zen_CurseLine");
        go.transform.SetParent(parent, false);
        var lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.material = ZenSprites.LineMaterial;
        lr.positionCount = 2;
        lr.startWidth = width; lr.endWidth = width * 0.7f;
        lr.numCapVertices = 2;
        lr.startColor = a; lr.endColor = b;
        lr.sortingLayerName = "MostFront";
        lr.sortingOrder = order;
        return lr;
    }
}

// ---- Protego -----------------------------------------------------------

public class Protego : BlockAbility
{
    internal static readonly Color Shield = new Color(0.72f, 0.88f, 1f, 1f);
    public const float Duration = 1.5f;
    public const float PerExtraCopy = 0.25f;
    protected override float BaseCooldown => 0f;
    protected override bool ShowPip => false;

    /// <summary>
    /// The shield lasts 1.5 s plus 0.25 s per copy beyond the first. Three copies give 2.0 s, and
    /// zero or one copy give 1.5 s.
    /// </summary>
    private float Dur => Duration + PerExtraCopy * Mathf.Max(0, Stacks - 1);

    private Block blk;
    private float until;
    private ProtegoDome dome;

    protected override void Start()
    {
        base.Start();
        if (player == null) return;
        // The delegate fires the instant a block happens, so the window is
        // already open when the damage lands rather than the next tick.
        blk = player.data.block;
        blk.BlockAction += Raise;
    }

    protected override void OnDestroy()
    {
        if (blk != null) blk.BlockAction -= Raise;
        base.OnDestroy();
    }

    protected override bool OnBlockOwner() { return false; }

    private void Raise(BlockTrigger.BlockTriggerType trigger)
    {
        if (player == null || !ZenUtil.IsActive(player)) return;
        // Only the first block in a window plays the sound.
        bool fresh = Time.time >= until;
        until = Time.time + Dur;
        // One dome is reused and re-held for the whole window.
        if (dome == null) dome = ProtegoDome.Make(player);
        dome.Hold(Dur);
        if (fresh) ZenAudio.Play("Sfx_Spell.wav", 0.07f, 0.65f);
    }

    // Keep the block fresh every frame while the window is open and the
    // player is alive.
    private void LateUpdate()
    {
        if (blk == null || player == null) return;
        // The clamp applies only above 0.05, so a newer block's smaller sinceBlock is left
        // untouched.
        if (Time.time < until && ZenUtil.IsActive(player) && blk.sinceBlock > 0.05f)
            blk.sinceBlock = 0.05f;
    }

    protected override void ResetSpawns()
    {
        // Clearing until ensures a new round never starts with the block still held open.
        until = 0f;
        if (dome != null) UnityEngine.Object.Destroy(dome.gameObject);
        dome = null;
    }
}

public class ProtegoDome : MonoBehaviour
{
    private Player p;
    private SpriteRenderer dome, lattice, ripple;
    private float left, age;

    internal static ProtegoDome Make(Player p)
    {
        var go = new GameObject("Zen_ProtegoDome");
        go.transform.SetParent(ZenSprites.Root, false);
        go.transform.position = p.transform.position;
        var d = go.AddComponent<ProtegoDome>();
        d.p = p;
        // Three layered parts: body, lattice and ripple.
        d.dome = Part(go.transform, "Zen_ProtegoBody", ZenSprites.Load("Spr_Protego.png", 1f), 19);
        d.lattice = Part(go.transform, "Zen_ProtegoLattice", ZenSprites.Load("Spr_ProtegoLattice.png", 1f), 20);
        // The ripple reuses the lattice sprite. Sort orders put it behind the body (18), which is
        // behind the lattice (20).
        d.ripple = Part(go.transform, "Zen_ProtegoRipple", ZenSprites.Load("Spr_ProtegoLattice.png", 1f), 18);
        ZenCleanup.OnReset += d.Kill;
        return d;
    }

    private static SpriteRenderer Part(Transform parent, string name, Sprite sprite, int order)
    {
        var r = ZenSprites.MakeSprite(name, sprite, parent.position, Color.white, order);
        r.transform.SetParent(parent, false);
        r.transform.localPosition = Vector3.zero;
        return r;
    }

    // A block while the dome is still up extends it without restarting the swell.
    internal void Hold(float seconds)
    {
        // A dome with 0.05 s or less left counts as gone, so its swell replays from the start.
        if (left <= 0.05f) age = 0f;
        left = seconds;
    }

    /// <summary>
    /// The dome never shrinks below the size for a 0.7 scale body.
    /// </summary>
    private float Scale => Mathf.Max(0.7f, p != null ? p.transform.localScale.x : 1f);

    private void Kill() { if (this != null) Destroy(gameObject); }
    private void OnDestroy() { ZenCleanup.OnReset -= Kill; }

    private static Color Shield => EvtaLix.Effects.Protego.Shield;

    private void LateUpdate()
    {
        if (p == null || !ZenUtil.IsActive(p))
        {
            Destroy(gameObject);
            return;
        }
        // Follows the body.
        transform.position = p.transform.position;
        // The parts are always present so the swell shows the moment the block opens
        // the window, then they simply hide once the window has run out.
        dome.enabled = lattice.enabled = ripple.enabled = left > 0f;
        // The negated test also stops on NaN.
        if (!(left > 0f)) return;

        age += Time.deltaTime;
        left -= Time.deltaTime;
        // A small swell then a settle.
        float swell = age < 0.12f ? Mathf.Lerp(0.3f, 1.1f, age / 0.12f)
                    : age < 0.22f ? Mathf.Lerp(1.1f, 1f, (age - 0.12f) / 0.1f) : 1f;
        // Alpha fades over the last 0.2 s. With 0.1 s left, appear is 0.5.
        float appear = Mathf.Clamp01(left / 0.2f);
        // A settled dome on a scale 1 body is 3.2 units, with a ±2% wobble.
        float size = 3.2f * Scale * swell * (1f + Mathf.Sin(age * 9f) * 0.02f);
        dome.transform.localScale = Vector3.one * size;
        lattice.transform.localScale = Vector3.one * size;
        lattice.transform.Rotate(0f, 0f, 35f * Time.deltaTime);

        dome.color = new Color(1f, 1f, 1f, 0.8f * appear);
        lattice.color = new Color(1f, 1f, 1f, (0.3f + 0.2f * Mathf.Abs(Mathf.Sin(age * 6f))) * appear);

        // Ripple: an expanding pale ring that fades as it grows.
        float r = (age * 2.2f) % 1f;
        ripple.transform.localScale = Vector3.one * size * Mathf.Lerp(0.35f, 1.0f, r);
        ripple.color = new Color(Shield.r, Shield.g, Shield.b, 0.35f * (1f - r) * appear);
    }
}

// ---- Levicorpus --------------------------------------------------------

public class Levicorpus : HomingSpell
{
    internal static readonly Color Teal = new Color(0.25f, 0.95f, 0.85f, 1f);
    public const float Duration = 3f, DamageFrac = 0.10f, Rise = 44f, MaxUp = 75f;
    protected override int Kind => 8;
    protected override Color Main => Teal;
    protected override Color Core => new Color(0.85f, 1f, 0.97f, 1f);
    protected override void Fly(Spell s, Vector2 pos)
    {
        float a = s.age * 22f;
        ZenFx.Puff(pos + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.3f, Teal, 1, 0.4f, 0.06f, 0.3f);
        ZenFx.Puff(pos - new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.3f, Core, 1, 0.4f, 0.05f, 0.3f);
    }
    protected override void OnHitOwner(Player v)
    {
        ZenUtil.Damage(Owner, v, Gun * DamageFrac, Vector2.up);
    }
    protected override void OnHitAll(Player v)
    {
        // Hoisted kicks the victim upward, then holds the height.
        Curse.Give<Hoisted>(v, Duration);
        ZenFx.Burst(v.transform.position, new Color(Teal.r, Teal.g, Teal.b, 0.6f), 0.4f, 3.5f, 0.3f);
        ZenAudio.Play("Sfx_Boing.wav", 0.06f, 1.3f);
    }
}

// Holds the victim floating, pinned under whatever is overhead.
public class Hoisted : Curse
{
    /// <summary>
    /// NaN means no target height has been taken yet.
    /// </summary>
    private float targetY = float.NaN;

    protected override void Begin()
    {
        // Initial upward kick, applied by the owning client.
        if (Mine) ZenUtil.SetVelocity(p, new Vector2(ZenUtil.GetVelocity(p).x * 0.4f, Levicorpus.MaxUp));
    }

    // A point well above the body, capped by the screen top and any ground overhead.
    private float TargetY()
    {
        Vector2 c0 = p.transform.position;
        float target = c0.y + Levicorpus.Rise;

        if (ZenUtil.ScreenBounds(out var lo, out var hi))
            target = Mathf.Min(target, hi.y - 3f);

        // The ray starts 1.1 units above the center and reaches 60 units up. Triggers and player
        // bodies are ignored, so another player overhead does not pin the victim.
        var hit = Physics2D.Raycast(c0 + Vector2.up * 1.1f, Vector2.up, 60f, ZenUtil.GroundMask);
        if (hit.collider != null && !hit.collider.isTrigger
            && hit.collider.GetComponentInParent<Player>() == null)
            target = Mathf.Min(target, hit.point.y - 1.8f * Mathf.Max(0.7f, p.transform.localScale.x));

        // The target is never set more than 0.5 below the current position.
        return Mathf.Max(target, c0.y - 0.5f);
    }

    protected override void FixedTick()
    {
        // Velocity not position, so the body moves smoothly and falls
        // naturally once the condition is lifted.
        if (!Mine) return;
        float want = TargetY();
        // The target only ever moves down.
        if (float.IsNaN(targetY) || want < targetY) targetY = want;
        var v = ZenUtil.GetVelocity(p);
        float gap = targetY - p.transform.position.y;
        // The body is pulled toward the target. 2 units short gives 16 up, upward speed is capped
        // at 75, and downward speed at 10.
        v.y = Mathf.Clamp(gap * 8f, -10f, Levicorpus.MaxUp);
        ZenUtil.SetVelocity(p, v);
    }

    protected override void Tick()
    {
        Vector2 c = p.transform.position;
        float g = Mathf.Max(0.7f, p.transform.localScale.x);
        // Two swirling puff trails below the feet.
        float t = age * 14f;
        ZenFx.Puff(c + new Vector2(Mathf.Cos(t) * 0.9f * g, -1.0f * g + Mathf.Sin(t) * 0.15f), Levicorpus.Teal, 1, 0.3f, 0.08f, 0.35f);
        ZenFx.Puff(c + new Vector2(-Mathf.Cos(t) * 0.9f * g, -1.0f * g - Mathf.Sin(t) * 0.15f), Color.white, 1, 0.3f, 0.06f, 0.35f);
        if (UnityEngine.Random.value < 0.4f)
            ZenFx.Puff(c + new Vector2(UnityEngine.Random.Range(-0.7f, 0.7f) * g, -1.4f * g), Levicorpus.Teal, 1, 1.5f, 0.06f, 0.4f);
    }
}

// ---- Rictusempra -------------------------------------------------------

public class Rictusempra : HomingSpell
{
    internal static readonly Color Silver = new Color(0.78f, 0.8f, 1f, 1f);
    public const float Duration = 5f, DamageFrac = 0.10f, Spread = 0.30f, Push = 16f;
    protected override int Kind => 9;
    protected override Color Main => Silver;
    protected override Color Core => Color.white;
    protected override void Fly(Spell s, Vector2 pos)
    {
        if (UnityEngine.Random.value < 0.6f)
            ZenFx.Puff(pos + UnityEngine.Random.insideUnitCircle * Spread,
                UnityEngine.Random.value < 0.5f ? Silver : new Color(1f, 0.85f, 1f, 1f),
                1, 1f, 0.05f, 0.35f);
    }
    protected override void OnHitOwner(Player v)
    {
        ZenUtil.Damage(Owner, v, Gun * DamageFrac, v.transform.position - Owner.transform.position);
    }
    protected override void OnHitAll(Player v)
    {
        // A shove away, then the condition holds the laughter.
        ZenLaunch.Launch(v, Away(v, 0.7f), Push, 0.15f, false, true);
        Curse.Give<Giggles>(v, Duration);
        ZenFx.Puff(v.transform.position, Silver, 10, 4f, 0.08f, 0.4f);
        ZenAudio.Play("Sfx_Wiggle.wav", 0.07f, 1.6f);
    }
}

// Tickling: wider spread, and occasional sideways hops.
public class Giggles : Curse
{
    private Gun gun;
    private float added, nextHop;

    protected override void Begin()
    {
        gun = p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
        // The added amount is stored so Finish removes exactly it. Renewal does not add more,
        // because Begin runs once per object.
        if (gun != null) { added = 0.3f; gun.spread += added; }
        // At Begin, left equals the duration passed to Give.
        SpellAura.Give(p, SpellAura.Style.Stars, left, new Color(1f, 0.8f, 1f, 1f));
    }

    protected override void Finish()
    {
        // The added spread is removed once, and zeroing added stops a second Finish from removing
        // it again.
        if (gun != null && added != 0f) gun.spread -= added;
        added = 0f;
    }

    protected override void Tick()
    {
        if (UnityEngine.Random.value < 0.4f)
            ZenFx.Puff((Vector2)p.transform.position + UnityEngine.Random.insideUnitCircle * 0.7f,
                UnityEngine.Random.value < 0.5f ? Rictusempra.Silver : new Color(1f, 0.85f, 1f, 1f),
                1, 0.8f, 0.06f, 0.35f);
        // Hops happen only on the owner's client. nextHop starts at 0, so the first hop comes on
        // the first Tick.
        if (!Mine || age < nextHop) return;
        nextHop = age + UnityEngine.Random.Range(0.3f, 0.5f);
        // Sideways and a little up: a giggle hop, never a launch.
        var v = ZenUtil.GetVelocity(p);
        // The hop adds ±6 sideways. Vertical speed is raised to 6–10, but a faster rise already
        // under way is kept.
        ZenUtil.SetVelocity(p, new Vector2(v.x + UnityEngine.Random.Range(-6f, 6f), Mathf.Max(v.y, UnityEngine.Random.Range(6f, 10f))));
    }
}
}
