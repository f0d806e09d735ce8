/*
 * Shared helpers for visual effects: cached sprites with a pivot, two-point lines, alpha changes,
 * screen shake, and geometry against a fixed arena border of ±35.56 by ±20 units.
 */
using System.Collections.Generic;
using UnityEngine;
using EvtaLix.Core;

namespace EvtaLix.Effects
{
    internal static class EffectKit
    {
        public const float BorderX = 35.56f;
        public const float BorderY = 20f;

        private static readonly Dictionary<string, Sprite> pivots = new Dictionary<string, Sprite>();

        // Sprites with an explicit pivot, cached per (file, world-size, pivot).
        public static Sprite LoadPivot(string file, float worldWidth, Vector2 pivot)
        {
            // The key joins the file, width and pivot, so the same PNG at another size or pivot
            // gets its own sprite.
            string key = file + "@" + worldWidth + "@" + pivot;
            if (pivots.TryGetValue(key, out var cached) && cached != null) return cached;
            var png = ZenSprites.ReadResource(file);
            // A missing or undecodable resource returns the shared circle sprite and is not
            // cached, so it is retried on the next call.
            if (png == null) return ZenSprites.Circle;
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!ImageConversion.LoadImage(tex, png)) return ZenSprites.Circle;
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            // Pixels per unit are the texture width divided by worldWidth, so the sprite spans
            // worldWidth units; 512 px at width 4 gives 128. The floor of 0.01 keeps a zero width
            // from dividing by zero.
            cached = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot,
                tex.width / Mathf.Max(0.01f, worldWidth));
            pivots[key] = cached;
            return cached;
        }

        // One two-point line on the shared line material.
        public static LineRenderer Line(Transform parent, string name, float width, Color c, int order, int caps = 8)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.material = ZenSprites.LineMaterial;
            lr.positionCount = 2;
            lr.numCapVertices = caps;
            lr.numCornerVertices = 3;
            lr.startWidth = lr.endWidth = width;
            lr.startColor = lr.endColor = c;
            lr.sortingLayerName = "MostFront";
            lr.sortingOrder = order;
            return lr;
        }

        public static void SetAlpha(LineRenderer lr, Color c, float a)
        {
            // The alpha is multiplied by a, not replaced: c.a 0.8 with a 0.5 gives 0.4.
            lr.endColor = lr.startColor = new Color(c.r, c.g, c.b, c.a * a);
        }

        // Screen shake through the game's GameFeel.
        public static void Shake(Vector2 v)
        {
            // Any exception from the shake call is swallowed, so the effect goes on without a
            // shake.
            try { GamefeelManager.GameFeel(v); } catch { }
        }

        // Distance from p to segment a-b, and the closest point on it.
        public static float SegDist(Vector2 p, Vector2 a, Vector2 b, out Vector2 closest)
        {
            var ab = b - a;
            // The projection is clamped to the segment: a=(0,0), b=(4,0), p=(6,3) gives t=1.5→1,
            // closest (4,0), distance √13≈3.61. A segment with a==b gives t=0.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(0.0001f, ab.sqrMagnitude));
            closest = a + ab * t;
            return Vector2.Distance(p, closest);
        }

        // Ray from 'from' along 'dir' until it leaves the border.
        public static float LengthToEdge(Vector2 from, Vector2 dir, float extra = 6f)
        {
            // Each axis with a nonzero direction gives the parameter at which the ray reaches that
            // side. The smallest positive one wins, and the result is capped at 200. Lengths are
            // in world units only if dir has unit length.
            float len = 200f;
            if (Mathf.Abs(dir.x) > 0.0001f)
            {
                float edge = dir.x > 0f ? BorderX : -BorderX;
                float t = (edge - from.x) / dir.x;
                if (t > 0f) len = Mathf.Min(len, t);
            }
            if (Mathf.Abs(dir.y) > 0.0001f)
            {
                float edge = dir.y > 0f ? BorderY : -BorderY;
                float t = (edge - from.y) / dir.y;
                if (t > 0f) len = Mathf.Min(len, t);
            }
            // From (0,0) with dir (1,0) this gives 35.56+6=41.56.
            return len + extra;
        }

        public static float BodyRadius(Player p)
        {
            // Half of the absolute x scale.
            return 0.5f * Mathf.Abs(p.transform.localScale.x);
        }
    }
}
