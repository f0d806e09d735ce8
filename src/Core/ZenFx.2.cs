/*
 * Spawns short-lived visuals, namely floating text, an expanding ring and a scatter of particles,
 * each under ZenSprites.Root. The helpers only configure an FxMover. The FxMover records the
 * starting scale and colour in Start. Then, every frame, it moves the object under optional
 * gravity, scales it, fades its alpha and destroys it once its life is over.
 */
using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>Small, dependency-free visual effects so cards read at a glance.</summary>
    public static class ZenFx
    {
        /// <summary>
        /// Loaded on the first FloatText call and reused afterwards.
        /// </summary>
        private static Font font;

        /// <summary>A floating world-space text that rises and fades out.</summary>
        public static void FloatText(string text, Vector3 position, Color color, float size = 1f, float life = 1.2f)
        {
            if (font == null) font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            var go = new GameObject("Zen_Text");
            go.transform.SetParent(ZenSprites.Root, false);
            go.transform.position = position;
            var tm = go.AddComponent<TextMesh>();
            tm.font = font;
            tm.text = text;
            tm.fontSize = 64;
            tm.characterSize = 0.06f * size;
            tm.anchor = TextAnchor.MiddleCenter;
            tm.alignment = TextAlignment.Center;
            tm.fontStyle = FontStyle.Bold;
            tm.color = color;
            var mr = go.GetComponent<MeshRenderer>();
            // The text mesh draws from the font's glyph texture, so its renderer needs the font's
            // own material.
            mr.material = font.material;
            mr.sortingLayerName = "MostFront";
            mr.sortingOrder = 30;

            var mover = go.AddComponent<FxMover>();
            mover.velocity = new Vector3(0f, 1.6f, 0f);
            mover.life = life;
            mover.text = tm;
            mover.popScale = true;
        }

        /// <summary>A brief ring that expands and fades — used for hit impacts.</summary>
        public static void Burst(Vector3 position, Color color, float startSize, float endSize, float life = 0.35f)
        {
            var sr = ZenSprites.MakeSprite("Zen_Burst", ZenSprites.Circle, position, color, 12);
            sr.transform.localScale = Vector3.one * startSize;
            var mover = sr.gameObject.AddComponent<FxMover>();
            mover.life = life;
            mover.sprite = sr;
            mover.growTo = endSize;
        }

        /// <summary>A handful of small particles bursting out from a point.</summary>
        public static void Puff(Vector3 position, Color color, int count, float speed, float size = 0.18f, float life = 0.5f)
        {
            for (int i = 0; i < count; i++)
            {
                // Angles are spread evenly round the circle, then jittered by up to 0.3 rad; a
                // count of 5 gives base steps of 72°.
                float angle = (float)i / count * Mathf.PI * 2f + Random.Range(-0.3f, 0.3f);
                var sr = ZenSprites.MakeSprite("Zen_Puff", ZenSprites.Circle, position, color, 11);
                sr.transform.localScale = Vector3.one * size * Random.Range(0.7f, 1.3f);
                var mover = sr.gameObject.AddComponent<FxMover>();
                mover.velocity = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * speed * Random.Range(0.6f, 1.2f);
                mover.life = life * Random.Range(0.8f, 1.2f);
                mover.sprite = sr;
                // Gravity bends each particle's path downward into an arc.
                mover.gravity = 6f;
            }
        }
    }

    /// <summary>Moves, scales and fades whatever it is attached to, then destroys itself.</summary>
    public class FxMover : MonoBehaviour
    {
        public Vector3 velocity;
        public float life = 1f;
        public float gravity;
        public float growTo = -1f;          // scale reached at the end of the life; negative keeps the scale
        public bool popScale;
        public SpriteRenderer sprite;
        public TextMesh text;
        private float age;
        private float startScale;
        private Color startColor;

        private void Start()
        {
            // Only x is read, so a uniform scale is expected; Start runs after the spawning helper
            // has already set the scale and colour.
            startScale = transform.localScale.x;
            if (sprite != null) startColor = sprite.color;
            if (text != null) startColor = text.color;
        }

        private void Update()
        {
            age += Time.deltaTime;
            float u = Mathf.Clamp01(age / life);
            velocity += Vector3.down * gravity * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;

            // popScale is applied after this line, so it wins when both are set.
            if (growTo > 0f) transform.localScale = Vector3.one * Mathf.Lerp(startScale, growTo, u);
            if (popScale)
                transform.localScale = Vector3.one * (u < 0.12f
                    ? Mathf.Lerp(0.3f, 1.25f, u / 0.12f)
                    : Mathf.Lerp(1.25f, 1f, (u - 0.12f) * 4f));

            var c = startColor;
            // Alpha falls with u squared, so three quarters remains at half life and none at the
            // end.
            c.a = startColor.a * (1f - u * u);
            if (sprite != null) sprite.color = c;
            if (text != null) text.color = c;

            if (age >= life) Destroy(gameObject);
        }
    }
}
