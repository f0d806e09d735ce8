// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, VertexGradient, TextAlignmentOptions):
// text components that store what is set (as properties, since code finds `text`/`richText` by reflection).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Midline = 4610, Baseline = 2562
    }

    [Serializable]
    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;
        public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }
        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        { topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// These are plain stored values, so setting them lays out or draws nothing, whereas
        /// TextMesh Pro rebuilds its text mesh after such a change.
        /// </summary>
        public virtual string text { get; set; } = "";
        public bool richText { get; set; } = true;
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
