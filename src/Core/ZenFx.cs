/*
 * Spawns short-lived effects under ZenSprites.Root: rising text, single expanding bursts, and
 * rings of falling particles. Particles come from a stack of inactive FxMover objects capped at
 * 600. Take reuses one or builds a new pooled sprite; the caller sets motion fields and then calls
 * Begin to record the starting scale and colour. FxMover.Update moves, scales and fades the object
 * until its life ends, then hands it to Release or destroys it. Text objects are not pooled and
 * are destroyed when their life ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvtaLix.Core
{
    // Cheap floating combat text and generic particles.
    public static class ZenFx
    {
        /// <summary>
        /// Loaded on the first FloatText call and reused afterwards.
        /// </summary>
        private static Font font;

        public static void FloatText(string text, Vector3 position, Color color, float size = 1f, float life = 1.2f)
        {
            if (font == null) font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            GameObject go = new GameObject("Zen_Text");
            go.transform.SetParent(ZenSprites.Root, false);
            go.transform.position = position;
            TextMesh tm = go.AddComponent<TextMesh>();
            tm.font = font;
            tm.text = text;
            tm.fontSize = 64;
            // A large fontSize paired with a small characterSize keeps world-space text small;
            // size 1 gives a characterSize of 0.06.
            tm.characterSize = 0.06f * size;
            tm.anchor = TextAnchor.MiddleCenter;
            tm.alignment = TextAlignment.Center;
            tm.fontStyle = FontStyle.Bold;
            tm.color = color;
            MeshRenderer mr = go.GetComponent<MeshRenderer>();
            // The TextMesh draws through its MeshRenderer, which needs the font's material to show
            // glyphs.
            mr.material = font.material;
            mr.sortingLayerName = "MostFront";
            mr.sortingOrder = 30;
            FxMover m = go.AddComponent<FxMover>();
            // Text rises at 1.6 units per second with no gravity, because gravity is left at 0.
            m.velocity = new Vector3(0f, 1.6f, 0f);
            m.life = life;
            m.text = tm;
            // Begin is not called here; FxMover.Start calls it before the first Update.
            m.popScale = true;
        }

        /// <summary>
        /// Above this many idle movers, Release destroys the extra ones instead of keeping them.
        /// </summary>
        private const int PoolMax = 600;

        private static readonly System.Collections.Generic.Stack<FxMover> pool =
            new System.Collections.Generic.Stack<FxMover>();

        // Pop a pooled particle (or make one). Bursts fire constantly in a fight
        // and each used to be a fresh GameObject + SpriteRenderer, piling up as
        // garbage the collector then had to chase.
        private static FxMover Take(Vector3 position, Color color, int order)
        {
            // Popped entries can be null because ZenCleanup.ClearAll destroys non-persistent
            // children of ZenSprites.Root, idle pooled movers included. Those entries are skipped.
            while (pool.Count > 0)
            {
                FxMover m = pool.Pop();
                if (m == null) continue;
                Transform t = m.transform;
                // Reattaching and repositioning happen before activation, so the mover never shows
                // at its old spot.
                t.SetParent(ZenSprites.Root, false);
                t.position = position;
                m.sprite.color = color;
                m.sprite.sortingOrder = order;
                m.gameObject.SetActive(true);
                return m;
            }
            SpriteRenderer sr = ZenSprites.MakeSprite("Zen_Fx", ZenSprites.Circle, position, color, order);
            FxMover created = sr.gameObject.AddComponent<FxMover>();
            created.sprite = sr;
            // Only movers created here are marked pooled, so only they go back through Release.
            created.pooled = true;
            return created;
        }

        internal static void Release(FxMover m)
        {
            // When the pool is full the mover is destroyed rather than deactivated.
            if (pool.Count >= PoolMax)
            {
                Object.Destroy(m.gameObject);
                return;
            }
            m.gameObject.SetActive(false);
            pool.Push(m);
        }

        public static void Burst(Vector3 position, Color color, float startSize, float endSize, float life = 0.35f)
        {
            // Sorting order 12 draws bursts above Puff particles, which use 11.
            FxMover fm = Take(position, color, 12);
            fm.transform.localScale = Vector3.one * startSize;
            fm.velocity = Vector3.zero;
            fm.gravity = 0f;
            fm.life = life;
            // Update scales the burst from startSize to endSize over its life.
            fm.growTo = endSize;
            fm.Begin();
        }

        public static void Puff(Vector3 position, Color color, int count, float speed, float size = 0.18f, float life = 0.5f)
        {
            for (int i = 0; i < count; i++)
            {
                // Angles are spaced evenly round a circle with up to ±0.3 radians of jitter. Five
                // particles, for example, start from 72° steps. A count of 0 skips the loop, so
                // the division never runs.
                float a = i / (float)count * Mathf.PI * 2f + Random.Range(-0.3f, 0.3f);
                FxMover fm = Take(position, color, 11);
                fm.transform.localScale = Vector3.one * size * Random.Range(0.7f, 1.3f);
                fm.velocity = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * speed * Random.Range(0.6f, 1.2f);
                fm.life = life * Random.Range(0.8f, 1.2f);
                // A gravity of 6 pulls the scattered particles downward.
                fm.gravity = 6f;
                // -1 turns growth off, so particles keep their random size.
                fm.growTo = -1f;
                fm.Begin();
            }
        }
    }

    public class FxMover : MonoBehaviour
    {
        public Vector3 velocity;
        public float life = 1f;
        public float gravity;
        public float growTo = -1f;
        public bool popScale;
        public SpriteRenderer sprite;
        public TextMesh text;

        internal bool pooled;
        private float age;
        private float startScale;
        private Color startColor;
        private bool begun;

        /// <summary>
        /// Resets age and records the scale and colour the caller just set, so it must run after
        /// those are assigned. A reused mover needs this explicit call because Start runs only once
        /// per component.
        /// </summary>
        internal void Begin()
        {
            begun = true;
            age = 0f;
            startScale = transform.localScale.x;
            if (sprite != null) startColor = sprite.color;
            if (text != null) startColor = text.color;
        }

        /// <summary>
        /// Covers movers such as FloatText that were never started through Begin.
        /// </summary>
        private void Start()
        {
            if (!begun) Begin();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Progress through life, clamped to the range 0 to 1.
            float t = Mathf.Clamp01(age / life);

            velocity += Vector3.down * gravity * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
            // A growTo of zero or less leaves the scale alone.
            if (growTo > 0f) transform.localScale = Vector3.one * Mathf.Lerp(startScale, growTo, t);
            if (popScale)
                transform.localScale = Vector3.one * (t < 0.12f ? Mathf.Lerp(0.3f, 1.25f, t / 0.12f) : Mathf.Lerp(1.25f, 1f, (t - 0.12f) * 4f));

            Color c = startColor;
            // Alpha fades as 1 − t², so it is still 75% at half life and reaches 0 at the end.
            c.a = startColor.a * (1f - t * t);
            if (sprite != null) sprite.color = c;
            if (text != null) text.color = c;

            if (age >= life)
            {
                // Pooled movers are deactivated for reuse; others are destroyed.
                if (pooled) ZenFx.Release(this);
                else Destroy(gameObject);
            }
        }
    }
}
