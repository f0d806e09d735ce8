/*
 * A homing spell that, on hitting a player, puffs scarlet particles, throws a spinning wand sprite
 * away from the caster and silences the victim for a time that grows with Stacks. The wand is a
 * FlyingWand under the shared sprite root: a two-point line renderer moved by hand each frame
 * under gravity. It fades out and destroys itself after 1.2 seconds, or sooner when ZenCleanup
 * raises its reset event.
 */
using System;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    public class Expelliarmus : HomingSpell
    {
        internal static readonly Color Scarlet = new Color(0.9f, 0.1f, 0.08f, 1f);

        public const float SilenceSeconds = 2f;
        public const float SilencePerExtraCopy = 0.5f;

        protected override int Kind { get { return 7; } }
        protected override Color Main { get { return Scarlet; } }
        protected override Color Core { get { return new Color(1f, 0.82f, 0.72f, 1f); } }
        protected override float CastVolume { get { return 0.12f; } }

        /// <summary>
        /// Two seconds plus half a second per copy beyond the first. Stacks 3 gives 2 + 0.5 × 2 = 3
        /// s, while Stacks 0 or 1 both give 2 s.
        /// </summary>
        private float Silence { get { return SilenceSeconds + SilencePerExtraCopy * Mathf.Max(0, Stacks - 1); } }

        protected override void OnHitAll(Player victim)
        {
            Vector2 at = victim.transform.position;
            ZenFx.Puff(at, Scarlet, 10, 5f, 0.14f, 0.45f);

            GameObject go = new GameObject("Zen_DisarmedWand");
            go.transform.SetParent(ZenSprites.Root, false);
            // Side is +1 when the victim stands at or to the right of the owner, so the wand is
            // thrown away from the caster.
            go.AddComponent<FlyingWand>().Init(at, at.x >= Owner.transform.position.x ? 1f : -1f);
            ZenAudio.Play("Sfx_Silence.wav", 0.2f);

            try
            {
                // Silence is skipped when the victim has no silence handler. A throw is only
                // logged, so the effects already played stay.
                if (victim.data.silenceHandler != null)
                    victim.data.silenceHandler.RPCA_AddSilence(Silence);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[EvtaLix] Expelliarmus silence failed: " + e.Message);
            }
        }
    }

    public class FlyingWand : MonoBehaviour
    {
        private LineRenderer lr;
        private Vector2 pos;
        private Vector2 vel;
        private float age;
        private float spin;

        public void Init(Vector2 at, float side)
        {
            pos = at + Vector2.up * 0.4f;
            vel = new Vector2(side * 7f, 11f);
            // Spins at 900 degrees per second, clockwise when thrown right and counter-clockwise
            // when thrown left.
            spin = side * -900f;
            lr = gameObject.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.material = ZenSprites.LineMaterial;
            lr.positionCount = 2;
            lr.startWidth = 0.12f;
            lr.endWidth = 0.08f;
            lr.startColor = new Color(0.32f, 0.2f, 0.1f, 1f);
            lr.endColor = new Color(0.5f, 0.33f, 0.18f, 1f);
            lr.sortingLayerName = "MostFront";
            lr.sortingOrder = 17;
            // Subscribed here and removed in OnDestroy, so a reset never calls into a destroyed
            // wand.
            ZenCleanup.OnReset += Kill;
        }

        private void OnDestroy()
        {
            ZenCleanup.OnReset -= Kill;
        }

        private void Kill()
        {
            // Unity's overloaded null check skips a wand that is already destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            age += Time.deltaTime;
            vel += Vector2.down * 25f * Time.deltaTime;
            pos += vel * Time.deltaTime;
            float a = age * spin * Mathf.Deg2Rad;
            // Half-length 0.45, so the wand is a 0.9-unit line turning about its centre.
            Vector2 axis = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.45f;
            lr.SetPosition(0, pos - axis);
            lr.SetPosition(1, pos + axis);
            // Alpha stays 1 until age 0.9, then falls to 0 at 1.2. For example, at age 1.05, k =
            // 0.15 / 0.3 = 0.5.
            float k = Mathf.Clamp01((1.2f - age) / 0.3f);
            lr.startColor = new Color(0.32f, 0.2f, 0.1f, k);
            lr.endColor = new Color(0.5f, 0.33f, 0.18f, k);
            if (age > 1.2f) Destroy(gameObject);
        }
    }
}
