using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // The shape of the scaling cards: a value computed from how many cards their owner holds,
    // carried by some mechanism that is corrected whenever the count changes.
    // The count is watched every frame rather than waiting for an event.
    public abstract class PerCardEffect : StackingEffect
    {
        protected Player player;
        /// <summary>
        /// Step count last applied; it starts at 0.
        /// </summary>
        protected int given;

        // How many steps the mechanism is owed right now, given cards in hand. Applying the step
        // is then just applying the difference from last time, in either direction.
        protected abstract int StepsFor(int cards);

        // Puts the mechanism from one step count to another.
        protected abstract void Apply(int from, int to);

        protected virtual void Start()
        {
            player = this.GetComponentInParent<Player>();
        }

        protected virtual void Update()
        {
            if (Retired || player == null || player.data == null || player.data.currentCards == null) return;

            // Steps are compared, not cards, so a card change that leaves the step count the same
            // never calls Apply.
            int now = StepsFor(player.data.currentCards.Count);
            if (now == given) return;
            // An exception in Apply is ignored and the new count is recorded anyway.
            try { Apply(given, now); } catch { }
            given = now;
        }
    }
}
