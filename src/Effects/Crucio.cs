using HarmonyLib;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A crimson bolt: drains a share of the target's maximum health over three seconds,
    /// and for as long the victim cannot block.
    /// </summary>
    public class Crucio : HomingSpell
    {
        public const float Duration = 3f;
        public const float DrainFrac = 0.15f;
        internal static readonly Color Crimson = new Color(0.85f, 0.05f, 0.25f, 1f);

        protected override int Kind => 12;
        protected override Color Main => Crimson;
        protected override Color Core => new Color(1f, 0.75f, 0.8f, 1f);
        protected override float Speed => 28f;

        protected override void Fly(Spell s, Vector2 pos)
        {
            if (Random.value < 0.6f)
            {
                Vector2 from = pos + Random.insideUnitCircle * 0.4f;
                PetLine.Flash(from,
                    from + Random.insideUnitCircle * 0.8f,
                    new Color(1f, 0.3f, 0.45f, 0.9f), 0.05f, 0.07f);
            }
        }

        protected override void OnHitAll(Player v)
        {
            // the poison and the blocking curse end together (same duration)
            ZenUtil.Poison(Owner, v, v.data.maxHealth * DrainFrac, Duration, Crimson);
            Curse.Give<Tortured>(v, Duration); // and his blocks fail meanwhile
            ZenAudio.Play("Sfx_Zap.wav", 0.07f, 0.6f);
        }
    }

    /// <summary>
    /// Held under the Cruciatus: his blocks fail.
    /// </summary>
    [HarmonyPatch(typeof(Block), "TryBlock")]
    internal static class CrucioNoBlockPatch
    {
        private static bool Prefix(Block __instance)
        {
            // The Block may sit on the player object or on one of its children.
            var p = __instance.GetComponent<Player>() ?? __instance.GetComponentInParent<Player>();
            // Returning false skips the original TryBlock. With no player found, blocking runs as
            // normal.
            return p == null || !Curse.Has<Tortured>(p);
        }
    }

    /// <summary>Red sparks crackling around the tortured player while the curse lasts.</summary>
    public class Tortured : Curse
    {
        protected override void Tick()
        {
            // Sparks appear on about 45% of ticks.
            if (Random.value > 0.45f) return;
            Vector2 root = p.transform.position;
            // Scale is floored at 0.7 so the sparks stay visible around small players.
            float s = Mathf.Max(0.7f, p.transform.localScale.x);
            Vector2 a = root + Random.insideUnitCircle * 0.5f * s;
            Vector2 b = a + Random.insideUnitCircle * 0.7f * s;
            Vector2 c = b + Random.insideUnitCircle * 0.7f * s;
            PetLine.Flash(a, b, new Color(1f, 0.25f, 0.4f, 0.95f), 0.06f, 0.08f);
            PetLine.Flash(b, c, new Color(1f, 0.6f, 0.7f, 0.8f), 0.04f, 0.08f);
            if (Random.value < 0.3f)
                ZenFx.Puff(root, Crucio.Crimson, 1, 2f, 0.07f, 0.3f);
        }
    }
}
