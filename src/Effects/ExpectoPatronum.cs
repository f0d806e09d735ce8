/*
 * A single slow stag spell that homes on one foe, goes through walls and pierces, and clears enemy
 * bullets from its path. Only one may be alive at a time. Decorate builds the stag sprite once.
 * Fly then animates it every frame, sheds silver puffs, and at most every 0.05 s per spell
 * destroys enemy bullets near it. A hit deals damage scaled by Gun, then knocks the target away
 * with a burst and a sound.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A glowing stag bounds out of the wand — a slow single-target spell that follows
    /// one foe, passes through walls and swallows enemy bullets it runs into.
    /// </summary>
    public class ExpectoPatronum : HomingSpell
    {
        public const float DamageFrac = 0.15f;
        public const float Launch = 150f;
        public const float StagWidth = 6f;
        internal static readonly Color Silver = new Color(0.75f, 0.9f, 1f, 1f);

        protected override int Kind => 10;
        protected override Color Main => Silver;
        protected override Color Core => new Color(0.95f, 0.98f, 1f, 1f);
        protected override float Speed => 9f; // slow, and walls do not stop it
        protected override float TurnRate => 70f;
        protected override float Size => 2.6f;
        protected override float Life => 3.7f;
        protected override int MaxAlive => 1;
        protected override float HomeDelay => 0.3f;
        protected override bool PassWalls => true;
        internal override bool Pierces => true;
        protected override float GlowAlpha => 0f; // the stag is the whole spell
        protected override bool ShowTrail => false;
        protected override bool ShowCore => false;
        protected override float CastVolume => 0.1f;

        /// <summary>
        /// Maps a spell id to the Time.time before which that spell's bullet sweep is skipped.
        /// </summary>
        private readonly Dictionary<int, float> nextEat = new Dictionary<int, float>();

        protected override void Decorate(Spell s)
        {
            s.look = ZenSprites.MakeSprite("Zen_Patronus",
                ZenSprites.Load("Spr_Patronus.png", StagWidth),
                s.glow.transform.position, new Color(1f, 1f, 1f, 0.92f), 17);
            // The true flag keeps the sprite's world position. From then on it moves with the
            // glow.
            s.look.transform.SetParent(s.glow.transform, true);
            ZenFx.Burst(s.glow.transform.position, new Color(Silver.r, Silver.g, Silver.b, 0.5f),
                1f, StagWidth, 0.45f);
        }

        protected override void Fly(Spell s, Vector2 pos)
        {
            if (s.look != null)
            {
                // mirror it when heading left
                bool right = Mathf.Cos(s.heading * Mathf.Deg2Rad) >= 0f;
                // Lean is the heading's tilt from horizontal, clamped to ±30°. When the stag faces
                // left the tilt is measured from 180° and negated, because the sprite is mirrored.
                // For example, heading 200° gives a DeltaAngle of 20, so the lean is -20.
                float lean = Mathf.Clamp(right ? Mathf.DeltaAngle(0f, s.heading)
                    : Mathf.DeltaAngle(180f, s.heading), -30f, 30f);
                if (!right) lean = -lean;
                float gs = s.glow.transform.localScale.x;
                float gallop = Mathf.Sin(s.age * 10f);
                // Dividing by the glow's scale cancels the parent's scaling, so the stag keeps its
                // own size. The 0.01 floor avoids dividing by zero.
                s.look.transform.localScale = new Vector3(right ? 1f : -1f, 1f + gallop * 0.03f, 1f) / Mathf.Max(0.01f, gs);
                s.look.transform.localRotation = Quaternion.Euler(0f, 0f, lean + gallop * 2f);
                s.look.transform.position = (Vector3)pos + new Vector3(0f, Mathf.Abs(gallop) * 0.15f, 0f);
                // Fades in over the first 0.35 s and out over the last 0.6 s of the 3.7 s Life. At
                // age 3.4 this gives 1 × (0.3 / 0.6) = 0.5.
                float fade = Mathf.Min(1f, s.age / 0.35f) * Mathf.Clamp01((Life - s.age) / 0.6f);
                s.look.color = new Color(1f, 1f, 1f, 0.92f * fade * (0.9f + Mathf.Sin(s.age * 17f) * 0.08f));
            }

            for (int i = 0; i < 2; i++)
                ZenFx.Puff(pos + new Vector2(Random.Range(-2.6f, 2.6f), Random.Range(-1.6f, 1.8f)),
                    Random.value < 0.5f ? Silver : Color.white, 1, 0.6f,
                    Random.Range(0.05f, 0.12f), 0.6f);

            // it is a ghost animal — it walks through bullets, swallowing them rather than
            // stopping
            if (nextEat.TryGetValue(s.id, out var t) && Time.time < t) return;
            // Throttles the sweep to about 20 checks a second per spell.
            nextEat[s.id] = Time.time + 0.05f;
            float cohort = Size * 1.1f; // a little taller than its body
            foreach (var b in ZenUtil.Bullets())
            {
                // Bullets with no owner, or fired by the caster's own team, are left alone.
                if (b == null || b.ownPlayer == null || b.ownPlayer.teamID == Owner.teamID) continue;
                if (Vector2.Distance(b.transform.position, pos) > cohort) continue;
                ZenFx.Puff(b.transform.position, Silver, 4, 4f, 0.07f, 0.25f);
                // Destroys the whole root object so nothing of the bullet remains.
                Object.Destroy(b.transform.root.gameObject);
            }
        }

        protected override void OnHitOwner(Player v)
        {
            // With Gun at 40 this deals 40 × 0.15 = 6, pushed along the line from the caster to
            // the target.
            ZenUtil.Damage(Owner, v, Gun * DamageFrac, v.transform.position - Owner.transform.position);
        }

        protected override void OnHitAll(Player v)
        {
            ZenLaunch.Launch(v, Away(v, 0.55f), Launch, 0.35f, false, true);
            ZenFx.Burst(v.transform.position, new Color(1f, 1f, 1f, 0.6f), 0.5f, 4.5f, 0.35f);
            ZenFx.Puff(v.transform.position, Silver, 14, 6f, 0.1f, 0.5f);
            ZenAudio.Play("Sfx_Pop.wav", 0.07f, 0.55f);
        }
    }
}
