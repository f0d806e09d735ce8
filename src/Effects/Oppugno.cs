using System.Linq;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A flock of canaries: five small homing birds out of a wide fan, each pecking the
    /// foe it reaches for a little damage and knockback.
    /// </summary>
    public class Oppugno : HomingSpell
    {
        public const float DamageFrac = 0.08f;
        public const float Peck = 8f;          // knockback per bird
        internal static readonly Color Canary = new Color(1f, 0.88f, 0.15f, 1f);

        protected override int Kind => 13;
        protected override Color Main => Canary;
        protected override Color Core => new Color(1f, 0.97f, 0.7f, 1f);
        protected override int Count => 5;
        /// <summary>
        /// Five birds leave spread over a 65° fan.
        /// </summary>
        protected override float Fan => 65f;
        protected override float Speed => 24f;
        protected override float TurnRate => 320f; // a swift drop on a target right ahead, not a wide sweep
        protected override float Size => 0.4f;     // a bird, not a bullet
        protected override float Life => 4f;
        protected override float HomeDelay => 0.22f;
        // each bird carries very little light of its own — five over-lapping glows would
        // bloom the whole fight into one yellow wash
        protected override float GlowAlpha => 0.18f;
        protected override float TrailAlpha => 0.35f; // a slipstream is all they have, not a trail of flame
        protected override bool ShowCore => false;

        protected override void Decorate(Spell s)
        {
            // a little bird, pointing where it is going
            s.look = ZenSprites.MakeSprite("Zen_Canary", ZenSprites.Load("Spr_Canary.png", 0.7f),
                s.glow.transform.position, Color.white, 17);
            s.look.transform.SetParent(s.glow.transform, true);
        }

        protected override void Fly(Spell s, Vector2 pos)
        {
            if (s.look != null)
            {
                bool right = Mathf.Cos(s.heading * Mathf.Deg2Rad) >= 0f;
                float gs = s.glow.transform.localScale.x;
                // a wing-beat, offset per bird so the flock does not flap in step
                float flap = Mathf.Sin(s.age * 40f + s.id);
                s.look.transform.localScale = new Vector3(right ? 1f : -1f,
                    0.75f + 0.25f * Mathf.Abs(flap), 1f) / Mathf.Max(0.01f, gs);
                // bank into the turn, a little, so the spiral in on a target reads as agile
                float lean = right ? Mathf.DeltaAngle(0f, s.heading) : -Mathf.DeltaAngle(180f, s.heading);
                s.look.transform.localRotation = Quaternion.Euler(0f, 0f,
                    Mathf.Clamp(lean, -50f, 50f));
            }
            if (Random.value < 0.08f)
                ZenFx.Puff(pos, Canary, 1, 0.8f, 0.05f, 0.3f);
        }

        protected override void OnHitOwner(Player v)
        {
            // Each bird deals 8% of Gun, so all five landing deal 40%.
            ZenUtil.Damage(Owner, v, Gun * DamageFrac, v.transform.position - Owner.transform.position);
        }

        protected override void OnHitAll(Player v)
        {
            // Knockback of 8 per bird, so it only adds up when several land.
            ZenLaunch.Launch(v, Away(v, 0.4f), Peck, DamageFrac, false, true);
            ZenFx.Puff(v.transform.position, Canary, 5, 3f, 0.07f, 0.4f);
            // Pitch varies between 1.6 and 1.9 so overlapping pecks do not sound the same.
            ZenAudio.Play("Sfx_Pop.wav", 0.04f, Random.Range(1.6f, 1.9f));
        }
    }
}
