// Stand-in for UnityEngine IMGUI (GUI, GUIStyle, GUIStyleState, GUIContent, GUISkin, RectOffset, Event, EventType and
// the text/scale enums): nothing is drawn. Event.current is a settable static the host fills (type, mousePosition);
// GUI.Button answers true (and uses the event) when Event.current is a MouseDown inside its rect.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextClipping { Overflow, Clip }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }

    public class Event
    {
        // the event OnGUI sees; the host replaces it or sets its fields (mousePosition is in GUI screen
        // coordinates: y grows downwards). Starts as a Repaint.
        public static Event current { get; set; } = new Event { type = EventType.Repaint };

        public EventType type;
        public int button, clickCount;
        public KeyCode keyCode;
        public Vector2 delta;
        Vector2 screenMouse;
        // read inside a GUI.matrix / GUI.BeginGroup it is in their local space, as Unity
        public Vector2 mousePosition { get => GUI.ToLocal(screenMouse); set => screenMouse = GUI.ToScreen(value); }
        public bool shift, control, alt;
        public bool isMouse => type <= EventType.MouseDrag;
        public void Use() => type = EventType.Used;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIContent
    {
        public string text = "", tooltip = "";
        public Texture image;
        /// <summary>
        /// Each read gives a fresh instance here, while Unity's GUIContent.none is one shared
        /// static object.
        /// </summary>
        public static GUIContent none => new GUIContent("");
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState(),
            onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset(), margin = new RectOffset(), overflow = new RectOffset();
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public TextClipping clipping;
        public ImagePosition imagePosition;
        public bool wordWrap, richText = true, stretchWidth = true, stretchHeight;
        public float fixedWidth, fixedHeight;
        public Vector2 contentOffset;

        public static GUIStyle none => new GUIStyle { name = "none" };

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            clipping = other.clipping; imagePosition = other.imagePosition; wordWrap = other.wordWrap; richText = other.richText;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            contentOffset = other.contentOffset;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive);
            border = Copy(other.border); padding = Copy(other.padding); margin = Copy(other.margin); overflow = Copy(other.overflow);
        }
        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };
        static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        // No font metrics here: about half an em per character, 1.2 em per line.
        public Vector2 CalcSize(GUIContent content)
        {
            float em = fontSize > 0 ? fontSize : 13f;
            string t = content?.text ?? "";
            int lines = 1, longest = 0, run = 0;
            foreach (char ch in t) { if (ch == '\n') { lines++; run = 0; } else if (++run > longest) longest = run; }
            return new Vector2(longest * em * 0.5f + padding.horizontal, lines * em * 1.2f + padding.vertical);
        }
        /// <summary>
        /// The width and wordWrap are ignored here, so only explicit newlines add lines; Unity's
        /// CalcHeight wraps the text to the given width when the style word-wraps.
        /// </summary>
        public float CalcHeight(GUIContent content, float width) => CalcSize(content).y;
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
    }

    public class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle { name = "label", wordWrap = true, normal = { textColor = new Color(0.9f, 0.9f, 0.9f) } };
        public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.9f, 0.9f, 0.9f) } };
        public GUIStyle box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };
        public GUIStyle window = new GUIStyle { name = "window" };
    }

    public static class GUI
    {
        public static GUISkin skin { get => _skin ??= new GUISkin { name = "GameSkin" }; set => _skin = value; }
        static GUISkin _skin;
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static int depth;
        public static bool enabled = true, changed;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        static readonly Stack<Vector2> groups = new Stack<Vector2>();
        static Vector2 groupOffset;

        // screen <-> current GUI space (matrix: translation and scale only, plus BeginGroup offsets)
        internal static Vector2 ToLocal(Vector2 s)
        {
            float sx = matrix.m00 == 0f ? 1f : matrix.m00, sy = matrix.m11 == 0f ? 1f : matrix.m11;
            return new Vector2((s.x - matrix.m03) / sx, (s.y - matrix.m13) / sy) - groupOffset;
        }
        internal static Vector2 ToScreen(Vector2 l)
        {
            l += groupOffset;
            return new Vector2(l.x * matrix.m00 + matrix.m03, l.y * matrix.m11 + matrix.m13);
        }

        public static void Label(Rect r, string text) { }
        public static void Label(Rect r, string text, GUIStyle style) { }
        public static void Label(Rect r, GUIContent content) { }
        public static void Label(Rect r, GUIContent content, GUIStyle style) { }
        public static void Label(Rect r, Texture image) { }
        public static void Box(Rect r, string text) { }
        public static void Box(Rect r, string text, GUIStyle style) { }
        public static void Box(Rect r, GUIContent content, GUIStyle style) { }
        public static void DrawTexture(Rect r, Texture image) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode, bool alphaBlend) { }

        public static bool Button(Rect r, string text) => Clicked(r);
        public static bool Button(Rect r, string text, GUIStyle style) => Clicked(r);
        public static bool Button(Rect r, GUIContent content) => Clicked(r);
        public static bool Button(Rect r, GUIContent content, GUIStyle style) => Clicked(r);
        /// <summary>
        /// A click counts on MouseDown in this stub, whereas Unity's GUI.Button returns true only
        /// when the mouse is released over a button it was pressed on.
        /// </summary>
        static bool Clicked(Rect r)
        {
            var e = Event.current;
            if (!enabled || e == null || e.type != EventType.MouseDown || !r.Contains(e.mousePosition)) return false;
            changed = true;
            e.Use();   // one click reaches one button
            return true;
        }

        public static void BeginGroup(Rect position) { groups.Push(groupOffset); groupOffset += position.position; }
        public static void EndGroup() { if (groups.Count > 0) groupOffset = groups.Pop(); }
    }
}
