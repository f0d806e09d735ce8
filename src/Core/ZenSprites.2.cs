/*
 * Provides the shared graphics plumbing: it reads embedded resources into bytes and decodes images
 * into sprites sized in world units. It also supplies a generated soft circle, a line material and
 * Root, the parent of the sprites, text and sounds that the effect helpers spawn. Sprites are
 * cached per file and width. The circle, material and Root are built on first access and then
 * reused, and Root survives scene loads.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Core
{
    /// <summary>
    /// Embedded picture files (trap graphics, HUD icons, card art) loaded lazily and cached as
    /// Sprites.
    /// </summary>
    public static class ZenSprites
    {
        private static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();

        /// <summary>Load an embedded file (PNG/JPG) as a Sprite; worldWidth sets its size in Unity units.</summary>
        public static Sprite Load(string fileName, float worldWidth)
        {
            // Width is part of the key, so one file used at two sizes yields two sprites, e.g.
            // 'a.png@1' and 'a.png@2'.
            var key = fileName + "@" + worldWidth;
            if (cache.TryGetValue(key, out var cached) && cached != null) return cached;

            byte[] bytes = ReadResource(fileName);
            // Failures fall back to the circle without being cached, so the next call tries the
            // file again.
            if (bytes == null) return Circle;

            // The 2×2 size is a placeholder; LoadImage resizes the texture to the decoded image.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!ImageConversion.LoadImage(texture, bytes))
                return Circle;
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            // A 512-pixel-wide image with worldWidth 2 gets 256 pixels per unit, so it spans 2
            // units; the 0.01 floor avoids dividing by zero.
            float pixelsPerUnit = texture.width / Mathf.Max(0.01f, worldWidth);
            var sprite = Sprite.Create(texture,
                new Rect(0f, 0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f), pixelsPerUnit);
            cache[key] = sprite;
            return sprite;
        }

        internal static byte[] ReadResource(string fileName)
        {
            var asm = Assembly.GetExecutingAssembly();
            using (Stream s = asm.GetManifestResourceStream(fileName))
            {
                if (s == null)
                {
                    Debug.LogError($"[EvtaLix] Missing embedded file '{fileName}'.");
                    return null;
                }
                var bytes = new byte[s.Length];
                int read = 0;
                while (read < bytes.Length) read += s.Read(bytes, read, bytes.Length - read);
                return bytes;
            }
        }

        /// <summary>A soft-edged white circle, generated once; tinted by the renderer's color.</summary>
        public static Sprite Circle
        {
            get
            {
                if (circle != null) return circle;
                var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                float r = 32f;
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(r, r)) / r;
                        // d is the distance from the centre in radii, so alpha stays 1 until d ≈
                        // 0.83 and reaches 0 at the rim, giving a soft edge one sixth of the
                        // radius wide.
                        float a = Mathf.Clamp01((1f - d) * 6f);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                    }
                tex.Apply();
                // 64 pixels at 64 per unit makes the circle one unit across, so localScale equals
                // its world diameter.
                circle = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 64f);
                return circle;
            }
        }
        private static Sprite circle;

        /// <summary>World-space material for engine-drawn lines (TrailRenderer / LineRenderer).</summary>
        public static Material LineMaterial
        {
            get
            {
                if (lineMaterial != null) return lineMaterial;
                lineMaterial = new Material(Shader.Find("Sprites/Default")
                    ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply"));
                return lineMaterial;
            }
        }
        private static Material lineMaterial;

        public static Transform Root
        {
            get
            {
                if (root != null) return root;
                var go = new GameObject("EvtaLix_Effects");
                UnityEngine.Object.DontDestroyOnLoad(go);
                root = go.transform;
                return root;
            }
        }
        private static Transform root;

        /// <summary>Create a world-space sprite quad at a position.</summary>
        public static SpriteRenderer MakeSprite(string name, Sprite sprite, Vector3 position, Color color, int order = 10)
        {
            var go = new GameObject(name);
            go.transform.SetParent(Root, false);
            go.transform.position = position;
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.color = color;
            sr.sortingLayerName = "MostFront";
            sr.sortingOrder = order;
            return sr;
        }
    }
}
