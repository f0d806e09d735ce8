/*
 * Draws flat-colored shapes with IMGUI by tinting one lazily built 1x1 white texture through
 * GUI.color. Box is the primitive, and Panel, Bar and Block each layer several Boxes, with later
 * ones painting over earlier ones. Tex draws any texture scaled to fit, and every draw puts
 * GUI.color back afterwards.
 */
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Flat-color drawing helpers for the mini-games.
    /// </summary>
    internal static class Draw
    {
        private static Texture2D white;
        private static Texture2D White
        {
            get
            {
                // Built on first use and then reused; Unity's null check is also true for a
                // destroyed texture, so a lost one is rebuilt.
                if (white == null)
                {
                    white = new Texture2D(1, 1);
                    white.SetPixel(0, 0, Color.white);
                    white.Apply();
                }
                return white;
            }
        }

        public static void Box(Rect r, Color c)
        {
            var prev = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, White);
            // Restoring the color keeps later GUI draws from picking up this tint.
            GUI.color = prev;
        }

        public static void Panel(Rect r, Color accent)
        {
            Box(new Rect(r.x - 4f, r.y - 4f, r.width + 8f, r.height + 8f), new Color(0f, 0f, 0f, 0.6f));
            Box(r, new Color(0.08f, 0.08f, 0.12f, 0.96f));
            Box(new Rect(r.x, r.y, r.width, 6f), accent);
            Box(new Rect(r.x, r.yMax - 6f, r.width, 6f), accent * 0.7f);
        }

        public static void Bar(Rect r, float f, Color c)
        {
            Box(r, new Color(1f, 1f, 1f, 0.12f));
            // The fill fraction is clamped, so f = 1.3 fills the full width and a negative f draws
            // no fill.
            Box(new Rect(r.x, r.y, r.width * Mathf.Clamp01(f), r.height), c);
        }

        /// <summary>A 3D-looking block: colored face, light top edge, dark bottom edge.</summary>
        public static void Block(Rect r, Color c)
        {
            Box(r, c);
            Box(new Rect(r.x, r.y, r.width, 4f), Color.Lerp(c, Color.white, 0.45f));
            Box(new Rect(r.x, r.y, 4f, r.height), Color.Lerp(c, Color.white, 0.25f));
            Box(new Rect(r.x, r.yMax - 4f, r.width, 4f), Color.Lerp(c, Color.black, 0.4f));
            Box(new Rect(r.xMax - 4f, r.y, 4f, r.height), Color.Lerp(c, Color.black, 0.3f));
        }

        public static void Tex(Rect r, Texture t, Color c)
        {
            if (t == null) return;
            var prev = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, t, ScaleMode.ScaleToFit);
            GUI.color = prev;
        }
    }
}
