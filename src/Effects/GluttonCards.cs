using ModdingUtils.RoundsEffects;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    // Maximum health tracks my card count; current health keeps its share of
    // the maximum when it changes.
    public class Glutton : PerCardEffect
    {
        public const float PerCard = 0.10f;
        protected override int StepsFor(int cards) { return cards; }

        protected override void Apply(int from, int to)
        {
            CharacterData data = player.data;
            // Dividing out the old multiplier recovers the base maximum, e.g. 130 held at from=3
            // gives 100, and to=4 then makes it 140.
            float frac = data.maxHealth / (1f + PerCard * from);
            // A zero maximum counts as full health, which avoids dividing by zero.
            float health = data.maxHealth > 0f ? Mathf.Clamp01(data.health / data.maxHealth) : 1f;
            data.maxHealth = frac * (1f + PerCard * to);
            // Health keeps its share of the new maximum and never drops below 1, so a change in
            // card count cannot kill.
            data.health = Mathf.Max(1f, health * data.maxHealth);
        }
    }

    // One extra block for every six cards held.
    public class DeckBuilder : PerCardEffect
    {
        public const int CardsPerBlock = 6;
        protected override int StepsFor(int cards) { return cards / CardsPerBlock; }

        protected override void Apply(int from, int to)
        {
            Block block = player.data.block;
            // Only the change in steps is added, and the count never goes below zero.
            if (block != null) block.additionalBlocks = Mathf.Max(0, block.additionalBlocks + (to - from));
        }
    }
}
