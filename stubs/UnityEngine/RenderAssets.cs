// Stand-in for UnityEngine's render assets (Material, Shader, Texture, Texture2D, ImageConversion, Sprite, Font):
// they hold their data; Texture2D keeps real pixels, LoadImage takes the size from the PNG header.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        // every name answers (nothing is rendered); the same name gives the same Shader
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one, mainTextureOffset;
        public int renderQueue = -1;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; color = source.color; mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale; mainTextureOffset = source.mainTextureOffset;
            renderQueue = source.renderQueue; name = source.name;
            props = new Dictionary<string, object>(source.props);
        }

        public void SetColor(string prop, Color c) { if (prop == "_Color") color = c; else props[prop] = c; }
        public Color GetColor(string prop) => prop == "_Color" ? color : props.TryGetValue(prop, out var v) && v is Color c ? c : Color.clear;
        public void SetFloat(string prop, float f) => props[prop] = f;
        public float GetFloat(string prop) => props.TryGetValue(prop, out var v) && v is float f ? f : 0f;
        public void SetTexture(string prop, Texture t) { if (prop == "_MainTex") mainTexture = t; else props[prop] = t; }
        public bool HasProperty(string prop) => prop == "_Color" || prop == "_MainTex" || props.ContainsKey(prop);
    }

    public class Texture : Object
    {
        protected int w, h;
        public int width => w;
        public int height => h;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format;
        public int applyCount;   // how many times Apply ran

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Reinitialize(width, height);
        }

        public bool Reinitialize(int w, int h)
        {
            this.w = Math.Max(0, w); this.h = Math.Max(0, h);
            pixels = new Color[this.w * this.h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(1f, 1f, 1f, 1f);
            return true;
        }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return Color.clear;
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); }
            return pixels[y * width + x];
        }
        /// <summary>
        /// This reads the single nearest pixel, whereas Unity blends the four neighbouring pixels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel(Mathf.FloorToInt(u * width), Mathf.FloorToInt(v * height));
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size is too small");
            Array.Copy(colors, pixels, pixels.Length);
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: array size is too small");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i];
        }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color32[] GetPixels32()
        {
            var r = new Color32[pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = pixels[i];
            return r;
        }
        public void Apply() => applyCount++;
        /// <summary>
        /// Nothing is uploaded and makeNoLongerReadable is ignored, so the pixels stay readable,
        /// unlike Unity.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) => applyCount++;
    }

    public static class ImageConversion
    {
        static readonly byte[] PngSig = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // Reads width/height from the PNG IHDR chunk; the pixels are not decoded (left white). False if not a PNG.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (tex == null || data == null || data.Length < 24) return false;
            // JPG data, which Unity's LoadImage also accepts, returns false here.
            for (int i = 0; i < 8; i++) if (data[i] != PngSig[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            if (w <= 0 || h <= 0) return false;
            tex.Reinitialize(w, h);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }          // in pixels, as Unity
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) return null;
            var s = new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture.name };
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f);
            s.bounds = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f), size);
            return s;
        }
    }

    public class Font : Object
    {
        Material mat;
        public int fontSize;
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get => mat ??= new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" }; set => mat = value; }
    }
}
