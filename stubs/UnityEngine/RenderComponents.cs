// Stand-in for UnityEngine's renderer components (Renderer, SpriteRenderer, LineRenderer, TrailRenderer, MeshRenderer,
// MeshFilter, SpriteMask, TextMesh, ParticleSystem) and SortingLayer: they store what is set; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment, Static }
    public enum LineAlignment { View, TransformZ }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    // Sorting layers by name; unknown names are added at the end (value = position in the list).
    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default", "Background", "MapParticle", "Map", "Player", "Front", "MostFront", "UI" };
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }
        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
        public static int GetLayerValueFromID(int id) => id >= 0 && id < names.Count ? id : 0;
        public static int GetLayerValueFromName(string name) => NameToID(name);
        public int id;
        public string name => IDToName(id);
        public int value => id;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        Material shared;
        bool ownsMaterial;
        // material hands out this renderer's own copy of the shared material (made on first read), as Unity does
        public Material material
        {
            get { if (!ownsMaterial && shared != null) { shared = new Material(shared); ownsMaterial = true; } return shared; }
            set { shared = value; ownsMaterial = true; }
        }
        public Material sharedMaterial { get => shared; set { shared = value; ownsMaterial = false; } }
        /// <summary>
        /// Only one material slot is kept, so these arrays hold at most one entry and any later
        /// entries of a set array are dropped; Unity keeps one material per slot.
        /// </summary>
        public Material[] materials { get => shared == null ? new Material[0] : new[] { material }; set => material = value != null && value.Length > 0 ? value[0] : null; }
        public Material[] sharedMaterials { get => shared == null ? new Material[0] : new[] { shared }; set => sharedMaterial = value != null && value.Length > 0 ? value[0] : null; }
        /// <summary>
        /// Here this means enabled and active in the hierarchy, whereas Unity reports whether any
        /// camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        /// <summary>
        /// A zero-size box at the transform stands in for the rendered extent that Unity computes.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public SpriteDrawMode drawMode;
        public SpriteMaskInteraction maskInteraction;
        Vector2 _size;
        public Vector2 size { get => drawMode == SpriteDrawMode.Simple && sprite != null ? (Vector2)sprite.bounds.size : _size; set => _size = value; }
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Vector3 s = transform.lossyScale, c = sprite.bounds.center, e = drawMode == SpriteDrawMode.Simple ? sprite.bounds.size : (Vector3)_size;
                Vector3 off = transform.rotation * Vector3.Scale(new Vector3(flipX ? -c.x : c.x, flipY ? -c.y : c.y, 0f), s);
                return new Bounds(transform.position + off, new Vector3(Mathf.Abs(e.x * s.x), Mathf.Abs(e.y * s.y), 0f));
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { }

    public class SpriteMask : Renderer
    {
        public Sprite sprite;
        public float alphaCutoff = 0.2f;
        public bool isCustomRangeActive;
        public int frontSortingLayerID, frontSortingOrder, backSortingLayerID, backSortingOrder;
    }

    // Shared part of LineRenderer and TrailRenderer.
    public abstract class LineLikeRenderer : Renderer
    {
        public float startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public int numCapVertices, numCornerVertices;
        public LineTextureMode textureMode;
        public LineAlignment alignment;
        public Gradient colorGradient
        {
            get { var g = new Gradient(); g.SetKeys(new[] { new GradientColorKey(startColor, 0f), new GradientColorKey(endColor, 1f) }, new[] { new GradientAlphaKey(startColor.a, 0f), new GradientAlphaKey(endColor.a, 1f) }); return g; }
            // Only the colours at 0 and 1 are kept, so the getter rebuilds a two-key gradient,
            // whereas Unity keeps every key.
            set { if (value == null) return; startColor = value.Evaluate(0f); endColor = value.Evaluate(1f); }
        }
    }

    public class LineRenderer : LineLikeRenderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace = true, loop;
        public int positionCount
        {
            get => points.Length;
            set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(points, p, Math.Min(points.Length, p.Length)); points = p; }
        }
        public void SetPosition(int index, Vector3 pos)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            var p = (Vector3[])points.Clone(); p[index] = pos; points = p;
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < points.Length ? points[index] : Vector3.zero;
        public void SetPositions(Vector3[] positions)
        {
            var p = new Vector3[points.Length];
            Array.Copy(positions, p, Math.Min(positions.Length, p.Length));
            points = p;
        }
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Length);
            Array.Copy(points, positions, n);
            return n;
        }
    }

    public class TrailRenderer : LineLikeRenderer
    {
        public float time = 5f, minVertexDistance = 0.1f;
        public bool emitting = true, autodestruct;
        /// <summary>
        /// No trail points are recorded, so the count is always 0 and Clear has nothing to remove.
        /// </summary>
        public int positionCount => 0;
        public void Clear() { }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public TextAlignment alignment;
        public TextAnchor anchor;
        public float characterSize = 1f, lineSpacing = 1f, offsetZ;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public bool richText = true;
    }

    public class ParticleSystem : Component
    {
        bool playing = true, emitting = true;
        public bool isPlaying => playing;
        public bool isEmitting => playing && emitting;
        public bool isStopped => !playing;
        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = emitting = true; if (withChildren) Each(p => p.Play(false)); }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        // nothing is simulated, so both behaviours end with the system stopped
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            playing = emitting = false;
            if (withChildren) Each(p => p.Stop(false, stopBehavior));
        }
        public void Clear(bool withChildren = true) { }
        void Each(Action<ParticleSystem> f)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) f(p);
        }
    }
}
