using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Homing spell: hits freeze the enemy in place for 1.5s (hard lock, no slow).
    public class PetrificusTotalus : HomingSpell
    {
        public const float StoneTime = 1.5f;
        /// <summary>
        /// Shown as "5s" on the card; change both together.
        /// </summary>
        public const float CooldownSeconds = 5f;

        // pale stone-blue look
        internal static readonly Color Stone = new Color(0.72f, 0.82f, 1f, 1f);

        /// <summary>
        /// Kind, Main and Core are the values HomingSpell reads to set up this spell.
        /// </summary>
        protected override int Kind => 14;
        protected override Color Main => Stone;
        protected override Color Core => new Color(0.95f, 0.97f, 1f, 1f);
        protected override float BaseCooldown => CooldownSeconds;

        // Hover pip so the player always sees when Petrificus Totalus is ready
        protected override bool ShowPip => true;
        protected override Color PipColor => Stone;

        /// <summary>
        /// Runs for each enemy the spell hits, so every victim gets its own 1.5s curse and clank.
        /// </summary>
        protected override void OnHitAll(Player v)
        {
            Curse.Give<Petrified>(v, StoneTime);
            ZenAudio.Play("Sfx_Clank.wav", 0.07f, 0.7f);
        }
    }
}
