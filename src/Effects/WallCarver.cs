using System;
using System.Collections.Generic;
using EvtaLix.Core;
using UnityEngine;

namespace EvtaLix.Effects
{
    /// <summary>
    /// Breaks one-way walls and platforms apart. The wall part that was hit is hidden and built
    /// again as pieces around the holes cut into it. Each piece keeps the wall's collider material,
    /// look and shading mask, so the wall keeps its colour and style.
    /// </summary>
    public static class WallCarver
    {
        /// <summary>
        /// Corners in the wall collider's local space, with x0 and y0 the low edge and x1 and y1
        /// the high edge. Solid relies on x0 &lt;= x1 and y0 &lt;= y1.
        /// </summary>
        internal struct Box
        {
            public float x0, y0, x1, y1;
            public Box(float a, float b, float c, float d) { x0 = a; y0 = b; x1 = c; y1 = d; }
        }
        private class Carved
        {
            public BoxCollider2D box;
            public SpriteRenderer look;
            public SpriteMask mask;
            public readonly List<Box> holes = new List<Box>();
            public GameObject pieces;
            public bool prepared;
        }

        /// <summary>
        /// Keyed by the instance ID of the collider's transform, which is also the grandparent of
        /// every piece built for it. Entries and their holes are never removed.
        /// </summary>
        private static readonly Dictionary<int, Carved> carved = new Dictionary<int, Carved>();
        /// <summary>
        /// Name of the object under a broken wall that holds its pieces. A hit on one of those
        /// pieces is traced back to the wall it came from, so the next break cuts that same wall.
        /// </summary>
        private const string PiecesName = "Zen_Breached";

        internal static bool Carve(Collider2D hit, Vector2 at, float radius)
        {
            try
            {
                Carved c = null;
                // a hit on a piece of an earlier break counts as a hit on the wall it came from
                Transform piece = hit.transform;
                // Pieces sit under a group named PiecesName, and that group sits under the wall's
                // transform, so the grandparent's ID finds the wall's entry.
                if (piece.parent != null && piece.parent.name == PiecesName && piece.parent.parent != null)
                    carved.TryGetValue(piece.parent.parent.GetInstanceID(), out c);
                if (c == null)
                {
                    // only the standing pieces of a platform or one way wall break, anything else
                    // is left to stop the hit like it always did
                    BoxCollider2D b = hit as BoxCollider2D;
                    // Once a wall has been rebuilt, its own collider is disabled, and only its
                    // pieces take further hits.
                    if (b == null || !b.enabled)
                        return false;
                    Rigidbody2D rb = b.attachedRigidbody;
                    if (rb != null && rb.bodyType == RigidbodyType2D.Dynamic)
                        return false;

                    // An entry whose collider has been destroyed is replaced by a fresh one, which
                    // drops its old holes.
                    if (!carved.TryGetValue(b.transform.GetInstanceID(), out c) || c.box == null)
                    {
                        // a broken wall is one object holding more than one standing wall part,
                        // the center point has to live in the part that was actually hit
                        c = new Carved { box = b };
                        carved[b.transform.GetInstanceID()] = c;
                    }
                }
                // A piece can still point to an entry whose wall has since been destroyed.
                if (c.box == null)
                    return false;
                Transform t = c.box.transform;
                // Holes are kept in the collider's local space. The radius is divided by the world
                // scale so that the hole spans the same world size on a scaled wall. With radius 2
                // and scale x 4, rx is 0.5. The 0.0001 floor avoids dividing by a zero scale.
                Vector2 p = t.InverseTransformPoint(at);
                Vector3 s = t.lossyScale;
                float rx = radius / Mathf.Max(0.0001f, Mathf.Abs(s.x));
                float ry = radius / Mathf.Max(0.0001f, Mathf.Abs(s.y));
                // a wide, a square and a tall box together cut a rounded hole around the hit
                c.holes.Add(new Box(p.x - rx, p.y - ry * 0.45f, p.x + rx, p.y + ry * 0.45f));
                c.holes.Add(new Box(p.x - rx * 0.8f, p.y - ry * 0.8f, p.x + rx * 0.8f, p.y + ry * 0.8f));
                c.holes.Add(new Box(p.x - rx * 0.45f, p.y - ry, p.x + rx * 0.45f, p.y + ry));
                // Every hole cut so far is applied again, so overlapping hits keep adding to one
                // outline.
                Rebuild(c);
                return true;
            }
            catch (Exception ex) { Debug.LogWarning("[EvtaLix] Breacher couldn't break a wall: " + ex.Message); return false; }
        }

        /// <summary>
        /// True for another solid part of the wall (a different object with a collider that is
        /// not a trigger). Its look and mask belong to it and are left alone.
        /// </summary>
        private static bool OtherPiece(GameObject go, GameObject self)
        {
            // The wall's own object never counts as another piece, even though it carries the
            // collider.
            if (go == self)
                return false;
            foreach (Collider2D col in go.GetComponents<Collider2D>())
                if (col != null && !col.isTrigger)
                    return true;
            return false;
        }

        /// <summary>
        /// Picks out the way the wall part looks and its shading mask, then hides all of its
        /// looks and masks. The broken pieces put their own part of these back.
        /// </summary>
        private static void Prepare(Carved c)
        {
            // This is set first, so the hiding below runs only once per wall, however many times
            // the wall is rebuilt.
            c.prepared = true;
            GameObject go = c.box.gameObject;
            List<SpriteRenderer> renderers = new List<SpriteRenderer>();
            foreach (SpriteRenderer r in go.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // Skips the pieces of an earlier rebuild and any group of pieces nested lower
                // down.
                if (r == null || (c.pieces != null && r.transform.IsChildOf(c.pieces.transform)))
                    continue;
                if (OtherPiece(r.gameObject, go) || r.transform.parent?.name == PiecesName)
                    continue;
                renderers.Add(r);
            }
            // If the parent's renderer is used here, it is also hidden below.
            if (renderers.Count == 0 && go.transform.parent != null)
            {
                // the collider sometimes sits below the object that carries the art
                SpriteRenderer sib = go.transform.parent.GetComponent<SpriteRenderer>();
                if (sib != null)
                    renderers.Add(sib);
            }
            // the main look is the widest visible layer, preferring the wall part's own sprite
            float best = float.MinValue;
            foreach (SpriteRenderer r in renderers)
            {
                if (r.sprite == null)
                    continue;
                Vector3 s = r.bounds.size;
                // The bonuses outweigh area. A faint 3 x 2 sprite on the wall's own object scores
                // 10,000,006, and an opaque 50 x 50 child scores 1,002,500. If every sprite is
                // null, look stays null and pieces get colliders only.
                float score = s.x * s.y + (r.color.a > 0.5f ? 1000000f : 0f) + (r.gameObject == go ? 10000000f : 0f);
                if (score > best)
                {
                    best = score;
                    c.look = r;
                }
            }
            // prefer the mask of the wall's own shape, otherwise any mask this part uses
            foreach (SpriteMask m in go.GetComponentsInChildren<SpriteMask>(true))
            {
                if (m == null || OtherPiece(m.gameObject, go))
                    continue;
                // The first mask found is kept, unless a mask on the wall's own object comes
                // later.
                if (c.mask == null || m.gameObject == go)
                    c.mask = m;
            }
            foreach (SpriteRenderer r in renderers)
                r.enabled = false;
            foreach (SpriteMask m in go.GetComponentsInChildren<SpriteMask>(true))
                if (m != null && !OtherPiece(m.gameObject, go))
                    m.enabled = false;
            // the wall's SFPolygon parts are switched off along with its look
            Type poly = Type.GetType("SFPolygon, Assembly-CSharp");
            // The type is looked up by name. If no type by that name can be found, this step is
            // skipped.
            if (poly != null)
                foreach (Component poly2 in go.GetComponentsInChildren(poly, true))
                    if (poly2 is Behaviour b)
                        b.enabled = false;
        }

        private static void Rebuild(Carved c)
        {
            if (!c.prepared)
                Prepare(c);
            BoxCollider2D box = c.box;
            // This is the collider's full rectangle in its own local space, the same space as the
            // holes.
            Box full = new Box(box.offset.x - box.size.x * 0.5f, box.offset.y - box.size.y * 0.5f,
                               box.offset.x + box.size.x * 0.5f, box.offset.y + box.size.y * 0.5f);
            // the pieces go on a spare empty object of their own, built again from all holes so far
            if (c.pieces != null)
                UnityEngine.Object.Destroy(c.pieces);
            // Pieces share the wall's layer, so they collide with whatever the wall collided with.
            GameObject group = new GameObject(PiecesName) { layer = box.gameObject.layer };
            // Keeping local values puts the group at the wall's origin with the wall's scale, so
            // piece coordinates match the hole boxes.
            group.transform.SetParent(box.transform, false);
            c.pieces = group;
            SpriteRenderer look = c.look;
            // the piece art is cut the same way as the collider, the sprite is scaled to fit each piece
            Vector2 q = Vector2.one;
            Vector2 sq = Vector2.zero;
            if (look != null && look.sprite != null)
            {
                // In Simple mode, pieces stretch the whole sprite, whose bounds centre can sit off
                // the pivot. In Sliced and Tiled modes, the renderer is simply given the piece
                // size.
                q = look.drawMode == SpriteDrawMode.Simple ? (Vector2)look.sprite.bounds.size : look.size;
                sq = look.drawMode == SpriteDrawMode.Simple ? (Vector2)look.sprite.bounds.center : Vector2.zero;
            }
            float qx = Mathf.Max(0.0001f, q.x);
            float qy = Mathf.Max(0.0001f, q.y);
            foreach (Box s in Solid(full, c.holes))
            {
                float w = s.x1 - s.x0, h = s.y1 - s.y0;
                // Slivers under 0.01 local units on either side get no piece.
                if (w < 0.01f || h < 0.01f)
                    continue;
                GameObject part = new GameObject("Piece") { layer = box.gameObject.layer };
                part.transform.SetParent(group.transform, false);
                Vector2 ctr = new Vector2((s.x0 + s.x1) * 0.5f, (s.y0 + s.y1) * 0.5f);
                BoxCollider2D col = part.AddComponent<BoxCollider2D>();
                col.sharedMaterial = box.sharedMaterial;
                if (look != null && look.sprite != null && look.drawMode == SpriteDrawMode.Simple)
                {
                    // For a 2 x 1 sprite centred at (0, 0.5) and a 1 x 3 piece, the scale is (0.5,
                    // 3) and the object moves down 1.5. The collider then covers exactly 1 x 3
                    // around the piece centre.
                    Vector3 ps = new Vector3(w / qx, h / qy, 1f);
                    part.transform.localScale = ps;
                    part.transform.localPosition = (Vector2)(ctr - new Vector2(sq.x * ps.x, sq.y * ps.y));
                    col.offset = sq;
                    col.size = new Vector2(qx, qy);
                }
                else
                {
                    part.transform.localPosition = ctr;
                    col.size = new Vector2(w, h);
                }
                if (look != null)
                {
                    // the art sits on the same plane as the look it was cut from, no change of
                    // depth swings it in front of or behind the platforms
                    Vector3 lp = part.transform.position;
                    // Only the depth is changed, so the x and y set above stay the same.
                    part.transform.position = new Vector3(lp.x, lp.y, look.transform.position.z);
                }
                if (look != null && look.sprite != null)
                {
                    SpriteRenderer sr = part.AddComponent<SpriteRenderer>();
                    sr.sprite = look.sprite;
                    sr.color = look.color;
                    sr.sharedMaterial = look.sharedMaterial;
                    sr.sortingLayerID = look.sortingLayerID;
                    sr.sortingOrder = look.sortingOrder;
                    sr.maskInteraction = look.maskInteraction;
                    sr.flipX = look.flipX;
                    sr.flipY = look.flipY;
                    if (look.drawMode != SpriteDrawMode.Simple)
                    {
                        sr.drawMode = look.drawMode;
                        sr.size = new Vector2(w, h);
                    }
                }
                // Masks are only built for Simple-mode pieces, because a mask shows the whole
                // sprite and cannot take a sliced size.
                if (c.mask != null && look != null && look.sprite != null && look.drawMode == SpriteDrawMode.Simple)
                {
                    SpriteMask m = part.AddComponent<SpriteMask>();
                    m.sprite = look.sprite;
                    m.alphaCutoff = c.mask.alphaCutoff;
                    m.isCustomRangeActive = c.mask.isCustomRangeActive;
                    m.frontSortingLayerID = c.mask.frontSortingLayerID;
                    m.frontSortingOrder = c.mask.frontSortingOrder;
                    m.backSortingLayerID = c.mask.backSortingLayerID;
                    m.backSortingOrder = c.mask.backSortingOrder;
                    m.sortingLayerID = c.mask.sortingLayerID;
                    m.sortingOrder = c.mask.sortingOrder;
                    if (!c.mask.isCustomRangeActive)
                    {
                        // a mask without a range of its own only reaches the map particle layer
                        int mapParticle = SortingLayer.NameToID("MapParticle");
                        m.isCustomRangeActive = true;
                        m.frontSortingLayerID = mapParticle;
                        m.frontSortingOrder = 1;
                        m.backSortingLayerID = mapParticle;
                        m.backSortingOrder = 0;
                    }
                }
            }
            // The original collider is turned off last. From then on, hits land on the pieces and
            // are routed back through the lookup in Carve.
            box.enabled = false;
        }

        /// <summary>
        /// Splits a wall part's area into the boxes left standing once the holes are cut out:
        /// columns between the hole edges, each split into bands of solid wall, with neighbouring
        /// columns that have the same bands merged into one.
        /// </summary>
        private static List<Box> Solid(Box full, List<Box> holes)
        {
            // Columns are cut at every hole edge strictly inside the wall. Hole edges past the
            // wall's sides are clamped away.
            List<float> xs = new List<float>{ full.x0, full.x1 };
            foreach (Box h in holes)
            {
                if (h.x0 > full.x0 && h.x0 < full.x1) xs.Add(h.x0);
                if (h.x1 > full.x0 && h.x1 < full.x1) xs.Add(h.x1);
            }
            xs.Sort();
            List<(float from, float to, List<(float a, float b)> bands)> columns = new List<(float, float, List<(float, float)>)>();
            for (int i = 0; i < xs.Count - 1; i++)
            {
                float a = xs[i], b = xs[i + 1];
                // Equal edges give zero-width columns, which are skipped.
                if (b - a < 0.0001f) continue;
                // Every column edge is a hole edge, so a hole either spans the whole column or
                // misses it, and testing the midpoint is enough.
                float m = (a + b) * 0.5f;
                List<(float, float)> cuts = new List<(float, float)>();
                foreach (Box hole in holes)
                    if (m > hole.x0 && m < hole.x1)
                        cuts.Add((Mathf.Max(full.y0, hole.y0), Mathf.Min(full.y1, hole.y1)));
                cuts.Sort((p, q) => p.Item1.CompareTo(q.Item1));
                List<(float, float)> solid = new List<(float, float)>();
                float at = full.y0;
                foreach ((float c0, float c1) in cuts)
                {
                    if (c1 <= c0)
                        continue;
                    if (c0 > at)
                        solid.Add((at, c0));
                    // Taking the max merges overlapping cuts. On a wall from 0 to 4 with cuts 1..2
                    // and 1.5..3, the solid bands are 0..1 and 3..4.
                    at = Mathf.Max(at, c1);
                }
                if (at < full.y1)
                    solid.Add((at, full.y1));
                // merge with the column before wherever the cuts line up
                if (columns.Count > 0 && Same(columns[columns.Count - 1].bands, solid) && Mathf.Abs(columns[columns.Count - 1].to - a) < 0.0001f)
                    columns[columns.Count - 1] = (columns[columns.Count - 1].from, b, columns[columns.Count - 1].bands);
                else
                    columns.Add((a, b, solid));
            }
            // With no holes, the result is one box equal to the full wall. A hole covering the
            // wall leaves nothing.
            List<Box> result = new List<Box>();
            foreach ((float left, float right, List<(float a, float b)> bands) in columns)
                foreach ((float a, float b) in bands)
                    result.Add(new Box(left, a, right, b));
            return result;
        }

        private static bool Same(List<(float a, float b)> x, List<(float a, float b)> y)
        {
            // Both lists are built bottom to top, so the bands are compared in order with the same
            // 0.0001 tolerance.
            if (x.Count != y.Count)
                return false;
            for (int i = 0; i < x.Count; i++)
                if (Mathf.Abs(x[i].a - y[i].a) > 0.0001f || Mathf.Abs(x[i].b - y[i].b) > 0.0001f)
                    return false;
            return true;
        }
    }
}
