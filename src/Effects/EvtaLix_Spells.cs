/*
 * Four homing spells, each a HomingSpell subclass that sets its kind number and colours, can
 * change size, speed or turn rate, draws a trail each frame in Fly, and reacts to a hit.
 * OnHitOwner deals the direct damage, scaled by Gun or by the victim's max health. OnHitAll adds
 * the lasting effects: reversed controls, or poison paired with a matching aura lasting the same
 * time. Sectumsempra passes its delayed slashes to a SlashSequence object placed under
 * ZenSprites.Root. That object runs on its own Update and removes its ZenCleanup.OnReset handler
 * when destroyed.
 */
using System;
using UnityEngine;
using EvtaLix.Core;

// Homing spells: Confundo, Incendio, Sectumsempra, Avada Kedavra.

namespace EvtaLix.Effects
{
// ---- Confundo ---------------------------------------------------------

public class Confundo : HomingSpell
{
    internal static readonly Color Gold = new Color(1f, 0.78f, 0.2f, 1f);
    public const float ConfuseTime = 2.5f;
    protected override int Kind => 3;
    protected override Color Main => Gold;
    protected override Color Core => new Color(1f, 0.97f, 0.8f, 1f);
    protected override void Fly(Spell s, Vector2 pos)
    {
        // Sparkle trail.
        float a = s.age * 18f;
        ZenFx.Puff(pos + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.35f, Gold, 1, 0.5f, 0.06f, 0.3f);
    }
    protected override void OnHitAll(Player v)
    {
        // Controls are reversed for a beat.
        InputTricks.reverseUntil[v.playerID] = Time.time + ConfuseTime;
        SpellAura.Give(v, SpellAura.Style.Confusion, ConfuseTime, Gold);
        ZenAudio.Play("Sfx_Wiggle.wav", 0.07f, 1.2f);
    }
}

// ---- Incendio ---------------------------------------------------------

public class Incendio : HomingSpell
{
    internal static readonly Color Fire = new Color(1f, 0.45f, 0.08f, 1f);
    public const float HitFrac = 0.10f, BurnFrac = 0.35f, BurnTime = 3f;
    protected override int Kind => 4;
    protected override Color Main => Fire;
    protected override Color Core => new Color(1f, 0.9f, 0.45f, 1f);
    protected override void Fly(Spell s, Vector2 pos)
    {
        ZenFx.Puff(pos + UnityEngine.Random.insideUnitCircle * 0.15f,
            UnityEngine.Random.value < 0.5f ? Fire : new Color(1f, 0.8f, 0.2f, 1f),
            1, 1.6f, UnityEngine.Random.Range(0.08f, 0.14f), 0.35f);
    }
    protected override void OnHitOwner(Player v)
    {
        // The hit direction is taken from owner to victim, and the damage is Gun × 0.10, for
        // example 5 when Gun is 50.
        ZenUtil.Damage(Owner, v, Gun * HitFrac, v.transform.position - Owner.transform.position);
    }
    protected override void OnHitAll(Player v)
    {
        ZenFx.Puff(v.transform.position, Fire, 12, 5f, 0.16f, 0.5f);
        // The burn uses the owner's bullet damage, not Gun. A bullet damage of 50 passes 50 × 0.35
        // = 17.5 as the poison amount over 3 s.
        ZenUtil.Poison(Owner, v, ZenUtil.BulletDamage(Owner) * BurnFrac, BurnTime, Fire);
        SpellAura.Give(v, SpellAura.Style.Flames, BurnTime, Fire);
    }
}

// ---- Sectumsempra -----------------------------------------------------

public class Sectumsempra : HomingSpell
{
    internal static readonly Color Pale = new Color(0.92f, 0.94f, 1f, 1f);
    internal static readonly Color Blood = new Color(0.55f, 0.02f, 0.04f, 1f);
    public const float SlashFrac = 0.05f, BleedFrac = 0.10f, BleedTime = 3f;
    /// <summary>
    /// This is the number of seconds between slashes. Slash k fires once t ≥ k × 0.12, so the three
    /// land at 0, 0.12 and 0.24 s.
    /// </summary>
    public const float Gap = 0.12f;
    public const int Slashes = 3;
    protected override int Kind => 5;
    protected override Color Main => Pale;
    protected override Color Core => Color.white;
    protected override float Size => 0.45f;
    protected override float Speed => 34f;
    protected override void OnHitAll(Player v)
    {
        var go = new GameObject("Zen_Sectumsempra");
        go.transform.SetParent(ZenSprites.Root, false);
        // Init has to supply both players. Without them, Update sees null players and destroys the
        // object before any slash.
        go.AddComponent<SlashSequence>().Init(Owner, v);
        ZenUtil.Poison(Owner, v, ZenUtil.BulletDamage(Owner) * BleedFrac, BleedTime, Blood);
        SpellAura.Give(v, SpellAura.Style.Blood, BleedTime, Blood);
    }
}

// Three crescent slashes in quick succession, each dealing a share of max health.
public class SlashSequence : MonoBehaviour
{
    private Player owner, victim;
    private float t;
    private int done;
    /// <summary>
    /// The reset subscription lets a round reset destroy a sequence that is still running.
    /// OnDestroy removes the handler again.
    /// </summary>
    public void Init(Player o, Player v) { owner = o; victim = v; ZenCleanup.OnReset += Kill; }
    private void OnDestroy() => ZenCleanup.OnReset -= Kill;
    private void Kill() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

    private void Update()
    {
        // If either player object is gone, the slashes not yet fired are dropped.
        if (victim == null || owner == null)
        {
            Destroy(gameObject);
            return;
        }
        t += Time.deltaTime;
        // The loop catches up after a slow frame. If t jumps to 0.3 s, all three slashes fire in
        // the same frame instead of one per frame.
        while (done < Sectumsempra.Slashes && t >= done * Sectumsempra.Gap)
        {
            Vector2 at = victim.transform.position;
            // Even slashes lean at +35° and odd ones at −35°, each with ±15° jitter, so slashes in
            // a row cross each other.
            float ang = (done % 2 == 0 ? 35f : -35f) + UnityEngine.Random.Range(-15f, 15f);
            Vector2 dir = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
            // A diagonal slash, light first, then red with a slight y gap.
            PetLine.Flash(at - dir * 1.4f, at + dir * 1.4f, Color.white, 0.12f, 0.22f);
            PetLine.Flash(at - dir * 1.2f + new Vector2(0f, -0.06f), at + dir * 1.2f + new Vector2(0f, -0.06f), Sectumsempra.Blood, 0.07f, 0.4f);
            ZenFx.Puff(at, Sectumsempra.Blood, 5, 3f, 0.09f, 0.4f);
            ZenAudio.Play("Sfx_Whip.wav", 0.05f, UnityEngine.Random.Range(1.2f, 1.5f));
            // Every client shows the visuals, but damage is dealt only where the owner IsMine and
            // the victim is active. Each slash takes 5% of max health, so a victim with 100 max
            // health loses 15 in total.
            if (ZenUtil.IsMine(owner) && ZenUtil.IsActive(victim))
                ZenUtil.Damage(owner, victim, victim.data.maxHealth * Sectumsempra.SlashFrac, dir);
            done++;
        }
        if (done >= Sectumsempra.Slashes) Destroy(gameObject);
    }
}

// ---- Avada Kedavra ----------------------------------------------------

public class AvadaKedavra : HomingSpell
{
    internal static readonly Color Green = new Color(0.15f, 1f, 0.25f, 1f);
    public const float MaxHpFrac = 0.20f;
    protected override int Kind => 6;
    protected override Color Main => Green;
    protected override Color Core => new Color(0.85f, 1f, 0.85f, 1f);
    protected override float Speed => 22f;
    protected override float TurnRate => 200f;
    protected override float Size => 0.7f;
    protected override void Fly(Spell s, Vector2 pos)
    {
        // Beam filaments strobing on and off.
        if (UnityEngine.Random.value < 0.5f)
        {
            var a = pos + UnityEngine.Random.insideUnitCircle * 0.5f;
            var b = pos + UnityEngine.Random.insideUnitCircle * 0.9f;
            PetLine.Flash(a, b, new Color(0.5f, 1f, 0.55f, 0.9f), 0.05f, 0.08f);
        }
        if (UnityEngine.Random.value < 0.4f) ZenFx.Puff(pos, Green, 1, 1.4f, 0.09f, 0.3f);
    }
    protected override void OnHitOwner(Player v)
    {
        // The damage ignores Gun and is 20% of the victim's max health, for example 30 when max
        // health is 150.
        ZenUtil.Damage(Owner, v, v.data.maxHealth * MaxHpFrac, v.transform.position - Owner.transform.position);
    }
    protected override void OnHitAll(Player v)
    {
        Vector2 at = v.transform.position;
        ZenFx.Burst(at, new Color(Green.r, Green.g, Green.b, 0.7f), 0.5f, 6f, 0.45f);
        // MaxHpFrac is also passed here as a burst argument, so changing the damage fraction
        // changes this effect too.
        ZenFx.Burst(at, new Color(0.9f, 1f, 0.9f, 0.9f), 0.3f, 3f, MaxHpFrac);
        // Tendril lines radiating out and fading.
        for (int i = 0; i < 6; i++)
        {
            // Six tendrils spaced π/3 (60°) apart, each jittered by ±0.3 rad and given a random
            // length.
            float ang = i * Mathf.PI / 3f + UnityEngine.Random.Range(-0.3f, 0.3f);
            var far = at + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * UnityEngine.Random.Range(1.5f, 2.6f);
            PetLine.Flash(at, far, Green, 0.08f, 0.25f);
        }
        ZenAudio.Play("Sfx_KameBlast.wav", 0.06f, 1.4f);
    }
}
}
