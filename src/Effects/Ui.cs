/*
 * Provides shared drawing helpers backed by textures that are built or loaded once and cached in
 * static fields: rounded-rect styles per radius, one radial glow, and sprites by file name. Round
 * draws a nine-sliced rounded texture, while ImgH and Number size sprites from their aspect ratio.
 * Tints multiply the current GUI.color, so an outer alpha still applies.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>The shared art toolkit: rounded shapes, glows, sprites, bold numbers.</summary>
    internal static class Ui
    {
        private static readonly Dictionary<int, GUIStyle> rounds = new Dictionary<int, GUIStyle>();
        private static Texture2D glow;
        private static readonly Dictionary<string, Texture> imgs = new Dictionary<string, Texture>();

        /// <summary>A rounded rect in the given color, with antialiased corners.</summary>
        public static void Round(Rect r, Color c, float radius)
        {
            // Only repaint events draw, and empty or negative rects are skipped.
            if (Event.current == null || Event.current.type != EventType.Repaint ||
                r.width <= 0f || r.height <= 0f) return;
            // The radius is capped at half the smaller side and kept in 1..40, so radius 22 on a
            // 30 px tall rect becomes 15.
            var style = Style(Mathf.Clamp(Mathf.RoundToInt(Mathf.Min(radius, r.width / 2f, r.height / 2f)), 1, 40));
            var prev = GUI.color;
            GUI.color = c * prev;
            style.Draw(r, false, false, false, false);
            GUI.color = prev;
        }

        private static GUIStyle Style(int rad)
        {
            GUIStyle s;
            if (rounds.TryGetValue(rad, out s) && s != null && s.normal.background != null) return s;
            // A 2 px flat middle plus rad pixels of curve on each side, so rad = 3 makes an 8x8
            // texture.
            var size = rad * 2 + 2;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            var px = new Color32[size * size];
            var rr = rad;
            for (var y = 0; y < size; y++)
            for (var x = 0; x < size; x++)
            {
                // Distance is measured from a 2x2 central square, so those pixels count as 0 and
                // the corner curve starts around them.
                var dx = Mathf.Max(0f, Mathf.Abs(x + 0.5f - size / 2f) - 1f);
                var dy = Mathf.Max(0f, Mathf.Abs(y + 0.5f - size / 2f) - 1f);
                var d = Mathf.Sqrt(dx * dx + dy * dy);
                // Alpha falls from 1 to 0 over one pixel around distance rad, which antialiases
                // the edge.
                var a = Mathf.Clamp01(rr - d + 0.5f);
                px[y * size + x] = new Color32(255, 255, 255, (byte)(a * 255));
            }
            tex.SetPixels32(px);
            tex.Apply();
            // Borders equal to the radius keep the corners unscaled while the flat middle
            // stretches to any rect size.
            s = new GUIStyle
            {
                normal = { background = tex },
                border = new RectOffset(rad, rad, rad, rad),
            };
            rounds[rad] = s;
            return s;
        }

        /// <summary>A radial glow sprite (white, soft falloff) for burst/halo effects.</summary>
        public static Texture2D GlowTex
        {
            get
            {
                if (glow != null) return glow;
                var n = 128;
                glow = new Texture2D(n, n, TextureFormat.RGBA32, false)
                {
                    wrapMode = TextureWrapMode.Clamp,
                };
                var px = new Color32[n * n];
                for (var y = 0; y < n; y++)
                for (var x = 0; x < n; x++)
                {
                    // Coordinates run from -1 to 1 across the texture, so d is 0 at the center and
                    // 1 at the edge midpoints.
                    var dx = (x + 0.5f) / n * 2f - 1f;
                    var dy = (y + 0.5f) / n * 2f - 1f;
                    var d = Mathf.Sqrt(dx * dx + dy * dy);
                    var a = Mathf.Clamp01(1f - d);
                    // Squaring the falloff softens the glow; beyond d = 1, including the corners,
                    // alpha is 0.
                    px[y * n + x] = new Color32(255, 255, 255, (byte)(a * a * 255));
                }
                glow.SetPixels32(px);
                glow.Apply();
                return glow;
            }
        }

        /// <summary>Sprite texture by file name, cached.</summary>
        public static Texture Tex(string name)
        {
            Texture t;
            // Null results are cached but fail this check, so a missing sprite is retried on each
            // call.
            if (imgs.TryGetValue(name, out t) && t != null) return t;
            var s = ZenSprites.Load(name, 1f);
            t = s != null ? s.texture : null;
            imgs[name] = t;
            return t;
        }

        public static void Img(Rect r, string name, Color c) { Img(r, Tex(name), c); }

        public static void Img(Rect r, Texture t, Color c)
        {
            if (t == null) return;
            var prev = GUI.color;
            GUI.color = c * prev;
            GUI.DrawTexture(r, t, ScaleMode.StretchToFill);
            GUI.color = prev;
        }

        /// <summary>Image drawn at a given height, aspect preserved; returns its width.</summary>
        public static float ImgH(string name, float x, float y, float h, Color c, bool center)
        {
            var t = Tex(name);
            if (t == null || t.height == 0) return 0f;
            // Width follows the aspect ratio: h = 40 on a 200x100 texture gives 80.
            var w = h * t.width / t.height;
            Img(new Rect(center ? x - w / 2f : x, y, w, h), t, c);
            return w;
        }

        public static float TextW(string text, GUIStyle st)
        {
            return st.CalcSize(new GUIContent(text)).x;
        }

        /// <summary>Draws a number from the digit sprites; returns total width.</summary>
        public static float Number(int n, float x, float y, float h, Color c, bool center, bool measureOnly = false)
        {
            var s = Mathf.Max(0, n).ToString();
            var total = 0f;
            // Neighbouring digits overlap by 6% of the height; with h = 100 and three digits each
            // half as wide as tall, total = 50 + 44 + 44 = 138.
            var overlap = -0.06f * h;
            var ww = new Texture[s.Length];
            for (var i = 0; i < s.Length; i++)
            {
                ww[i] = Tex("Ui_Mg_D" + s[i] + ".png");
                if (ww[i] != null) total += h * ww[i].width / ww[i].height + (i > 0 ? overlap : 0f);
            }
            if (measureOnly) return total;
            var px = center ? x - total / 2f : x;
            for (var i = 0; i < s.Length; i++)
            {
                // A missing digit sprite is skipped and adds no width.
                if (ww[i] == null) continue;
                var w = h * ww[i].width / ww[i].height;
                Img(new Rect(px, y, w, h), ww[i], c);
                px += w + overlap;
            }
            return total;
        }
    }
}
