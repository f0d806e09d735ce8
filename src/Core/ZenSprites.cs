using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace EvtaLix.Core
{
    /// <summary>
    /// Shared sprites for spell effects.
    /// </summary>
    public static class ZenSprites
    {
        // Loaded sprites, keyed by file name and world width.
        private static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();
        private static Sprite circle;
        private static Material lineMaterial;
        private static Transform root;
        // Log prefix, written as "[EvtaLix]".
        public const string Tag = "EvtaLix";

        /// <summary>Persistent parent so effect objects outlive the cards that spawned them.</summary>
        public static Transform Root
        {
            get
            {
                if (root != null) return root;
                var holder = new GameObject("EvtaLix_Effects");
                UnityEngine.Object.DontDestroyOnLoad(holder);
                root = holder.transform;
                return root;
            }
        }

        /// <summary>Loads a texture embedded in this plugin. 'worldWidth' is how many Unity units wide the sprite
        /// spans; lower it to render the art smaller.</summary>
        public static Sprite Load(string fileName, float worldWidth = 1f)
        {
            string key = fileName + "@" + worldWidth;
            // A destroyed Unity sprite compares equal to null, so a stale cache entry is rebuilt
            // rather than returned.
            if (cache.TryGetValue(key, out Sprite cached) && cached != null) return cached;

            byte[] bytes = ReadResource(fileName);
            // A missing or undecodable file falls back to the shared disc, so callers always get a
            // sprite. The fallback is not cached, so every call retries the load.
            if (bytes == null) return Circle;
            // 2x2 is only a starting size; LoadImage resizes the texture to the image.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!tex.LoadImage(bytes)) return Circle;

            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;

            // Sizing by width: a 256px-wide image at worldWidth 2 gives 128 pixels per unit, so it
            // spans 2 units. Zero or negative widths are clamped to 0.01.
            float pixelsPerUnit = tex.width / Mathf.Max(0.01f, worldWidth);
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), pixelsPerUnit);
            cache[key] = sprite;
            return sprite;
        }

        internal static byte[] ReadResource(string fileName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(fileName))
            {
                if (stream == null)
                {
                    Debug.LogError($"[EvtaLix] Missing embedded file '{fileName}'.");
                    return null;
                }
                // Read may return fewer bytes than asked, so the loop keeps reading until the
                // buffer is full.
                var buffer = new byte[stream.Length];
                int read = 0;
                while (read < buffer.Length) read += stream.Read(buffer, read, buffer.Length - read);
                return buffer;
            }
        }

        /// <summary>Soft-edged white disc.
        /// Tint this towards the spell's colour so every effect matches its card.</summary>
        public static Sprite Circle
        {
            get
            {
                if (circle != null) return circle;
                var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                const float radius = 32f;

                // Fade only over the outer ~17% so the disc keeps a solid core. A falloff
                // that starts at the centre makes every spell look hollow.
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // Normalised distance from the centre, measured at pixel centres: 0 at the
                        // middle, 1 at the rim, above 1 in the corners.
                        float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f),
                            new Vector2(radius, radius)) / radius;
                        // Alpha stays 1 up to d = 5/6 and reaches 0 at d = 1; the corners clamp to
                        // 0.
                        float a = Mathf.Clamp01((1f - d) * 6f);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                    }
                tex.Apply();
                // 64 pixels per unit makes the disc exactly 1 unit wide.
                circle = Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64f);
                return circle;
            }
        }

        public static Material LineMaterial
        {
            get
            {
                if (lineMaterial != null) return lineMaterial;
                // The second shader is tried only when the first is not found.
                Shader shader = Shader.Find("Sprites/Default")
                    ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply");
                lineMaterial = new Material(shader);
                return lineMaterial;
            }
        }

        public static SpriteRenderer MakeSprite(string name, Sprite sprite, Vector3 position, Color color, int order = 10)
        {
            var go = new GameObject(name);
            go.transform.SetParent(Root, false);
            go.transform.position = position;
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            renderer.color = color;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = order;
            return renderer;
        }
    }
}
