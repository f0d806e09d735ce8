using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Stupefy: red shock on a hit — a second of stun, 15% of a bullet, and a short knockback.
    /// </summary>
    public class Stupefy : HomingSpell
    {
        /// <summary>
        /// Also sets how long the star aura lasts.
        /// </summary>
        public const float StunTime = 1.0f;
        public const float DamageFrac = 0.15f;
        public const float Push = 22f;

        internal static readonly Color Red = new Color(0.95f, 0.12f, 0.08f, 1f);

        /// <summary>
        /// Kind must be unique among HomingSpell subclasses, because the RPCs use it to find the
        /// component.
        /// </summary>
        protected override int Kind { get { return 1; } }
        protected override Color Main { get { return Red; } }
        protected override Color Core { get { return new Color(1f, 0.85f, 0.7f, 1f); } }

        /// <summary>
        /// Runs only on the caster's machine. A bullet of 40 deals 6.
        /// </summary>
        protected override void OnHitOwner(Player v)
        {
            // Stun aside, it still deals the 15% it says it does.
            ZenUtil.Damage(Owner, v, Gun * DamageFrac, (Vector2)v.transform.position - (Vector2)Owner.transform.position);
        }

        protected override void OnHitAll(Player v)
        {
            // Stun and launch are applied on every machine.
            if (v.data.stunHandler != null) { v.data.stunHandler.AddStun(StunTime); }
            ZenLaunch.Launch(v, Away(v, 0.45f), Push, DamageFrac, false, true);
            SpellAura.Give(v, SpellAura.Style.Stars, StunTime, new Color(1f, 0.9f, 0.4f, 1f));
            ZenAudio.Play("Sfx_Zap.wav", 0.07f, 0.8f);
        }
    }

    /// <summary>
    /// Depulso: blue shock on a hit — a long hard launch, a visible blast and 10% of a bullet.
    /// </summary>
    public class Depulso : HomingSpell
    {
        public const float Launch = 65f;
        public const float LaunchTime = 0.4f;
        public const float DamageFrac = 0.10f;

        internal static readonly Color Blue = new Color(0.35f, 0.65f, 1f, 1f);

        /// <summary>
        /// Must differ from Stupefy's 1.
        /// </summary>
        protected override int Kind { get { return 2; } }
        protected override Color Main { get { return Blue; } }
        protected override Color Core { get { return new Color(0.85f, 0.95f, 1f, 1f); } }

        protected override void OnHitOwner(Player v)
        {
            // A bullet of 40 deals 4, on the caster's machine only.
            ZenUtil.Damage(Owner, v, Gun * DamageFrac, (Vector2)v.transform.position - (Vector2)Owner.transform.position);
        }

        protected override void OnHitAll(Player v)
        {
            var at = (Vector2)v.transform.position;
            for (int i = 0; i < 3; i++)
            {
                // Three rings with alpha 0.6, 0.45 and 0.3, and sizes 3, 4.6 and 6.2.
                ZenFx.Burst(at, new Color(Blue.r, Blue.g, Blue.b, 0.6f - i * 0.15f), 0.3f, 3f + i * 1.6f, 0.25f + i * 0.08f);
            }
            ZenLaunch.Launch(v, Away(v, 0.6f), Launch, LaunchTime, false, true);
            ZenAudio.Play("Sfx_Pop.wav", 0.08f, 0.7f);
        }
    }
}
