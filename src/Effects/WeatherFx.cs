/*
 * Keeps the local Weatherman owner's weapon from firing while the storm bar holds the mouse, and
 * runs the lingering per-victim storm effects. A Harmony prefix on WeaponHandler.Attack reads the
 * static Weatherman.CapturingMouse and LocalOwner to decide whether an attack goes ahead.
 * WeatherFx.Attach builds one effect object under ZenSprites.Root for a victim. Burn, if called
 * afterwards, sets up damage over the effect's lifetime. Update then follows the victim each frame
 * until the victim is gone or inactive or the lifetime runs out. LightningStrike is a separate
 * one-shot bolt with sound that keeps no state.
 */
using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Suppressed while choosing the storm, otherwise every click on the bar fires.
    [HarmonyPatch(typeof(WeaponHandler), "Attack")]
    internal static class WeathermanHoldFire
    {
        /// <summary>
        /// Returning false skips the original Attack. The prefix lets the attack through unless
        /// capture is on, an owner is set and this handler's gun belongs to that owner; a handler
        /// with no gun also passes.
        /// </summary>
        private static bool Prefix(WeaponHandler __instance)
        {
            if (!Weatherman.CapturingMouse || Weatherman.LocalOwner == null)
            {
                return true;
            }
            Gun g = __instance.gun;
            return g == null || g.player != Weatherman.LocalOwner;
        }
    }

    // Lingering storm effect on the player who got hit.
    public class WeatherFx : MonoBehaviour
    {
        private Player victim;
        private Player burner;       // whoever gets credited for the burns
        private Weatherman.Kind kind;
        private float life;
        private float age;
        private float tick;
        private float kick;          // twister's next gust
        private float burnLeft;
        private float burnPerSec;
        private SpriteRenderer[] funnel;

        /// <summary>
        /// Sets life here, before any Burn call, because Burn divides by it. Calling Burn first
        /// would leave life at 0, and the rate would become total / 0.1.
        /// </summary>
        internal static WeatherFx Attach(Player v, Weatherman.Kind k, float seconds)
        {
            GameObject go = new GameObject("Zen_Weather_" + k);
            go.transform.SetParent(ZenSprites.Root, false);
            WeatherFx f = go.AddComponent<WeatherFx>();
            f.victim = v;
            f.kind = k;
            f.life = seconds;

            if (k == Weatherman.Kind.Twister)
            {
                // Six rings are made. Update spreads them with t = i / 5, so t runs 0, 0.2, 0.4
                // and so on up to 1 from the bottom ring to the top.
                f.funnel = new SpriteRenderer[6];
                for (int i = 0; i < f.funnel.Length; i++)
                {
                    f.funnel[i] = ZenSprites.MakeSprite("Zen_TwisterRing", ZenSprites.Load("Spr_ZenRing.png", 1f), v.transform.position,
                        new Color(0.85f, 0.88f, 0.95f, 0.75f), 16);
                    // Parented to this object so the rings go when it does.
                    f.funnel[i].transform.SetParent(go.transform, true);
                }
            }
            if (k == Weatherman.Kind.Earthquake)
            {
                ZenFx.Puff((Vector2)v.transform.position + Vector2.down * 1f, new Color(0.55f, 0.4f, 0.28f, 0.9f),
                    14, 7f, 0.15f, 0.6f);
            }

            // Cleared on reset, so none carries over into the next round.
            go.AddComponent<ResetKill>();
            // The ResetKill component also removes the child rings, since they are parented under
            // this object.
            return f;
        }

        // Damage spread over the effect's lifetime, credited to the owner.
        internal void Burn(Player owner, float total)
        {
            burner = owner;
            burnLeft = total;
            // The damage rate is total over lifetime, with a 0.1 s floor against a zero lifetime.
            // For example, 30 damage over 3 s gives 10 per second.
            burnPerSec = total / Mathf.Max(0.1f, life);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // A missing or inactive victim, or an age past life, ends the effect. Destroying the
            // object also removes any rings and the reset hook.
            if (victim == null || age >= life || !ZenUtil.IsActive(victim))
            {
                Destroy(gameObject);
                return;
            }
            Vector2 pos = victim.transform.position;
            transform.position = pos;

            switch (kind)
            {
                case Weatherman.Kind.Snow:
                    // Snow drifting down over whoever is buried in it.
                    if (Random.value < 0.5f)
                    {
                        ZenFx.Puff(pos + new Vector2(Random.Range(-1.2f, 1.2f), 1.6f),
                            new Color(0.95f, 0.98f, 1f, 0.9f), 1, 0.6f, 0.07f, 0.8f);
                    }
                    break;

                case Weatherman.Kind.SolarFlare:
                    // A tiny heat shimmer, plus the burn ticks from the owner's side.
                    if (Random.value < 0.7f)
                    {
                        ZenFx.Puff(pos + Random.insideUnitCircle * 0.5f,
                            new Color(1f, Random.Range(0.35f, 0.7f), 0.1f, 0.9f), 1, 2.5f, 0.1f, 0.4f);
                    }
                    // Burn damage is dealt only where ZenUtil.IsMine(burner) holds, so the damage
                    // comes from one side while every client still shows the shimmer.
                    if (burner != null && ZenUtil.IsMine(burner) && burnLeft > 0f)
                    {
                        tick += dt;
                        if (tick >= 0.25f)
                        {
                            // The damage scales with the time actually built up, so ticks that
                            // overshoot 0.25 s keep the rate, and the cap at burnLeft keeps the
                            // total at the amount given. At 10 per second, a 0.26 s tick deals
                            // 2.6.
                            float d = Mathf.Min(burnLeft, burnPerSec * tick);
                            tick = 0f;
                            burnLeft -= d;
                            // Amounts of 0.01 or less are still taken off burnLeft but are not
                            // dealt.
                            if (d > 0.01f)
                            {
                                ZenUtil.Damage(burner, victim, d, Vector2.up);
                            }
                        }
                    }
                    break;

                case Weatherman.Kind.Earthquake:
                    // Dust at the feet of whoever is in it.
                    if (Random.value < 0.4f)
                    {
                        ZenFx.Puff(pos + new Vector2(Random.Range(-1f, 1f), -0.9f),
                            new Color(0.5f, 0.38f, 0.27f, 0.8f), 1, 2f, 0.1f, 0.4f);
                    }
                    break;

                case Weatherman.Kind.Twister:
                    for (int i = 0; i < funnel.Length; i++)
                    {
                        if (funnel[i] == null)
                        {
                            continue;
                        }
                        // t runs from 0 to 1 up the funnel. Ring height goes from -0.9 to 1.5
                        // around the victim and width scale from 0.8 to 2.6, so the funnel widens
                        // upward, and each ring's phase offset i makes the wobble snake.
                        float t = (float)i / (funnel.Length - 1);
                        float wobble = Mathf.Sin(age * 9f + i) * 0.25f;
                        funnel[i].transform.position = pos + new Vector2(wobble, -0.9f + t * 2.4f);
                        funnel[i].transform.localScale = new Vector3(0.8f + 1.8f * t, 0.35f + 0.25f * t, 1f);
                        funnel[i].transform.Rotate(0f, 0f, 600f * dt);
                    }
                    if (Random.value < 0.6f)
                    {
                        ZenFx.Puff(pos + Random.insideUnitCircle * 1.5f,
                            new Color(0.8f, 0.82f, 0.88f, 0.7f), 1, 3f, 0.1f, 0.3f);
                    }
                    // Small steady gusts while held up.
                    kick -= dt;
                    // Gusts come only where the victim IsMine, every 0.35 s. The angle of 25 to
                    // 155 degrees has a positive sine, so each push has an upward part.
                    if (kick <= 0f && ZenUtil.IsMine(victim))
                    {
                        kick = 0.35f;
                        float a = Random.Range(25f, 155f) * Mathf.Deg2Rad;
                        ZenLaunch.Launch(victim, new Vector2(Mathf.Cos(a), Mathf.Sin(a)),
                            Random.Range(28f, 40f), 0.18f, false, true);
                    }
                    break;
            }
        }

        // One bolt hit.
        internal static void LightningStrike(Vector2 at)
        {
            // Falls back to a start 30 units straight up. When ScreenBounds succeeds, the bolt
            // starts 2 units above b.y with up to 2 units of sideways jitter.
            Vector2 from = at + Vector2.up * 30f;
            Vector2 a, b;
            if (ZenUtil.ScreenBounds(out a, out b))
            {
                from = new Vector2(at.x + Random.Range(-2f, 2f), b.y + 2f);
            }
            // The same path is drawn twice, a wide yellow bolt and then a thin white one over it.
            FxLines.Bolt(from, at, new Color(1f, 0.95f, 0.6f, 1f), 0.28f, 0.3f, 1.4f, 12);
            FxLines.Bolt(from, at, new Color(1f, 1f, 1f, 1f), 0.1f, 0.25f, 0.9f, 12);
            ZenFx.Burst(at, new Color(1f, 0.95f, 0.6f, 0.9f), 0.3f, 3.5f, 0.25f);
            ZenFx.Puff(at, new Color(1f, 1f, 0.8f, 1f), 12, 9f, 0.07f, 0.35f);
            ZenAudio.Play("Sfx_Zap.wav", 0.12f, 0.6f);
        }

        /// <summary>
        /// Subscribes in Start and unsubscribes in OnDestroy, so the static OnReset event never
        /// keeps a handler for a destroyed object. Kill's this != null uses Unity's
        /// destroyed-object check.
        /// </summary>
        private class ResetKill : MonoBehaviour
        {
            private void Start() { Core.ZenCleanup.OnReset += Kill; }
            private void OnDestroy() { Core.ZenCleanup.OnReset -= Kill; }
            private void Kill()
            {
                if (this != null)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
