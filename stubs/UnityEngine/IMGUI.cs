// Stand-in for Unity's immediate-mode GUI (UnityEngine.IMGUIModule). Controls are laid out for real:
// GUI.matrix, groups and scroll views offset and clip them, Event.current carries the host's mouse and
// key events in GUI coordinates, and a button returns true on a mouse-up inside it (pressed inside it too)
// while GUI.enabled. Every Repaint pass records what was drawn, in screen coordinates, for EngineDriver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Ignore = 11, Used = 12, MouseLeaveWindow = 16
    }

    public class Event
    {
        internal Vector2 ScreenMouse;

        public EventType type { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public Vector2 delta { get; set; }

        // The mouse in the coordinates of the group, scroll view and matrix in force where it is read.
        public Vector2 mousePosition
        {
            get => GUI.ToGui(ScreenMouse);
            set => ScreenMouse = GUI.ToScreen(value);
        }

        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag || type == EventType.MouseMove;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;

        /// <summary>
        /// This stub keeps a Layout event here outside OnGUI, where Unity leaves Event.current
        /// null.
        /// </summary>
        public static Event current { get; set; } = new Event { type = EventType.Layout };

        /// <summary>
        /// Here any event, Repaint and Layout included, simply becomes Used, whereas Unity logs an
        /// error when Use is called on a Repaint or Layout event.
        /// </summary>
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }

        public GUIContent() : this("") { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, Texture image) : this(text) { this.image = image; }
        public GUIContent(GUIContent src) : this(src?.text) { image = src?.image; tooltip = src?.tooltip; }

        public static GUIContent none => new GUIContent("");
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow, Clip }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font;
            alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            border = Copy(other.border); padding = Copy(other.padding); margin = Copy(other.margin);
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }

        private static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };
        private static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        public static GUIStyle none => new GUIStyle { name = "none" };

        /// <summary>
        /// Unity reads the line height from the font, but this stub rounds 1.2 times the font size,
        /// taking 13 when fontSize is 0, so the default gives round(15.6) = 16.
        /// </summary>
        public float lineHeight => Mathf.Round((fontSize > 0 ? fontSize : 13) * 1.2f);

        /// <summary>
        /// Unity measures each glyph of the font, but here every character is the same width: 0.55
        /// of the size, or 0.6 when bold, so size 13 gives 7.15. With wordWrap, a width of 100 and
        /// no padding, "hello world" is two words of (5 + 1) × 7.15 = 42.9 each, 85.8 in all, so
        /// CalcHeight gives one line of 16.
        /// </summary>
        private float CharWidth => (fontSize > 0 ? fontSize : 13) * (fontStyle == FontStyle.Bold || fontStyle == FontStyle.BoldAndItalic ? 0.6f : 0.55f);

        // Text is measured with an average glyph width; wrapping breaks at spaces.
        public float CalcHeight(GUIContent content, float width)
        {
            string text = Plain(content?.text);
            if (text.Length == 0) return lineHeight + padding.vertical;
            int lines = 0;
            foreach (var para in text.Split('\n'))
            {
                if (!wordWrap) { lines++; continue; }
                float avail = Mathf.Max(CharWidth, width - padding.horizontal), line = 0;
                int n = 1;
                foreach (var word in para.Split(' '))
                {
                    float w = (word.Length + 1) * CharWidth;
                    if (line > 0 && line + w > avail) { n++; line = 0; }
                    line += w;
                    while (line > avail) { n++; line -= avail; }
                }
                lines += n;
            }
            return lines * lineHeight + padding.vertical;
        }

        public Vector2 CalcSize(GUIContent content)
        {
            string text = Plain(content?.text);
            float w = 0;
            foreach (var line in text.Split('\n')) w = Mathf.Max(w, line.Length * CharWidth);
            return new Vector2(w + padding.horizontal, text.Split('\n').Length * lineHeight + padding.vertical);
        }

        // Rich-text tags take no room.
        internal string Plain(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return richText ? System.Text.RegularExpressions.Regex.Replace(text, "</?(b|i|size|color)(=[^>]*)?>", "") : text;
        }
    }

    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true, normal = { textColor = new Color(0.9f, 0.9f, 0.9f) } };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.9f, 0.9f, 0.9f) } };
        public GUIStyle box { get; set; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar" };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
    }

    /// <summary>One thing a Repaint pass drew: its kind (button, label, texture, slider, scroll), text,
    /// rect on the screen (clipped to its group or scroll view), whether it was enabled, and its alpha.</summary>
    public sealed class DrawRecord
    {
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public Rect ScreenRect { get; internal set; }
        public bool Enabled { get; internal set; }
        public float Alpha { get; internal set; }
        public Texture Texture { get; internal set; }
        public override string ToString() => $"{Kind} \"{Text}\" {ScreenRect}{(Enabled ? "" : " disabled")}{(Alpha < 1f ? $" alpha {Alpha:0.##}" : "")}";
    }

    public static class GUI
    {
        private struct Clip { public Vector2 Offset; public Rect Screen; }

        private static readonly Stack<Clip> Clips = new Stack<Clip>();
        private static Clip _clip;
        private static GUISkin _skin;
        internal static List<DrawRecord> Record;
        internal static Vector2 LastMouseDown = new Vector2(-1, -1);

        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        /// <summary>
        /// Nothing in this stub reads depth, so the order of OnGUI calls does not follow it,
        /// whereas in Unity a behaviour with a lower depth is drawn on top of the others.
        /// </summary>
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static bool changed { get; set; }

        public static GUISkin skin
        {
            get => _skin ?? (_skin = new GUISkin());
            set => _skin = value;
        }

        internal static void ResetState()
        {
            color = contentColor = backgroundColor = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
            Clips.Clear();
            _clip = new Clip { Offset = Vector2.zero, Screen = new Rect(0, 0, Screen.width, Screen.height) };
        }

        internal static Vector2 ClipOffset => _clip.Offset;

        internal static Vector2 ToGui(Vector2 screen) => (Vector2)matrix.inverse.MultiplyPoint(screen) - _clip.Offset;

        internal static Vector2 ToScreen(Vector2 gui) => matrix.MultiplyPoint(gui + _clip.Offset);

        // The screen-space bounding box of a GUI rect, cut to the current clip.
        private static Rect ScreenRect(Rect r, out bool visible)
        {
            Vector2 a = ToScreen(new Vector2(r.x, r.y)), b = ToScreen(new Vector2(r.xMax, r.y));
            Vector2 c = ToScreen(new Vector2(r.x, r.yMax)), d = ToScreen(new Vector2(r.xMax, r.yMax));
            float x0 = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x)), x1 = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x));
            float y0 = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y)), y1 = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
            var clip = _clip.Screen;
            float cx0 = Mathf.Max(x0, clip.x), cy0 = Mathf.Max(y0, clip.y), cx1 = Mathf.Min(x1, clip.xMax), cy1 = Mathf.Min(y1, clip.yMax);
            visible = cx1 > cx0 && cy1 > cy0;
            return visible ? new Rect(cx0, cy0, cx1 - cx0, cy1 - cy0) : new Rect(x0, y0, 0, 0);
        }

        // A mouse event reaches a control only inside both the control and the visible clip.
        private static bool MouseIn(Rect r, Vector2 screenMouse)
        {
            var sr = ScreenRect(r, out bool visible);
            return visible && sr.Contains(screenMouse);
        }

        private static void Draw(string kind, Rect r, string text, Texture tex = null, bool isText = true)
        {
            if (Record == null || Event.current == null || Event.current.type != EventType.Repaint) return;
            var sr = ScreenRect(r, out bool visible);
            if (!visible) return;
            Record.Add(new DrawRecord
            {
                Kind = kind, Text = text ?? "", ScreenRect = sr, Enabled = enabled, Texture = tex,
                Alpha = color.a * (isText ? contentColor.a : 1f)
            });
        }

        public static bool Button(Rect position, string text) => Button(position, new GUIContent(text), skin.button);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            var e = Event.current;
            if (e == null) return false;
            switch (e.type)
            {
                case EventType.Repaint:
                    Draw("button", position, style?.Plain(content?.text) ?? content?.text, content?.image);
                    return false;
                case EventType.MouseDown:
                    if (enabled && MouseIn(position, e.ScreenMouse)) { LastMouseDown = e.ScreenMouse; e.Use(); }
                    return false;
                case EventType.MouseUp:
                    if (enabled && MouseIn(position, e.ScreenMouse) && MouseIn(position, LastMouseDown))
                    {
                        e.Use();
                        changed = true;
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
        // The record holds the text as read: rich-text tags are not shown.
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Draw("label", position, style?.Plain(content?.text) ?? content?.text, content?.image);

        public static void Box(Rect position, string text) => Draw("box", position, text);

        public static void DrawTexture(Rect position, Texture image) => Draw("texture", position, image?.name, image, false);

        /// <summary>
        /// texCoords is ignored and the whole texture is recorded, as for DrawTexture, whereas
        /// Unity draws only the part of the texture that texCoords selects.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => Draw("texture", position, image?.name, image, false);

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            var e = Event.current;
            if (e == null) return value;
            if (e.type == EventType.Repaint)
            {
                Draw("slider", position, value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
                return value;
            }
            bool press = e.type == EventType.MouseDown && MouseIn(position, e.ScreenMouse);
            bool drag = e.type == EventType.MouseDrag && MouseIn(position, LastMouseDown);
            if (!enabled || !(press || drag)) return value;
            if (press) LastMouseDown = e.ScreenMouse;
            float t = Mathf.Clamp01((e.mousePosition.x - position.x) / Mathf.Max(1f, position.width));
            e.Use();
            changed = true;
            return leftValue + (rightValue - leftValue) * t;
        }

        public static void BeginGroup(Rect position)
        {
            var screen = ScreenRect(position, out _);
            Clips.Push(_clip);
            _clip = new Clip { Offset = _clip.Offset + position.position, Screen = screen };
        }

        public static void EndGroup()
        {
            if (Clips.Count > 0) _clip = Clips.Pop();
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) =>
            BeginScrollView(position, scrollPosition, viewRect, skin.horizontalScrollbar, skin.verticalScrollbar);

        /// <summary>
        /// Both scrollbar styles are ignored and no scrollbar is drawn or takes room, whereas Unity
        /// draws scrollbars inside position when viewRect is larger and shrinks the visible area by
        /// their size.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            var e = Event.current;
            float maxX = Mathf.Max(0f, viewRect.width - position.width), maxY = Mathf.Max(0f, viewRect.height - position.height);
            if (e != null && e.type == EventType.ScrollWheel && MouseIn(position, e.ScreenMouse))
            {
                scrollPosition.y += e.delta.y * 20f;
                e.Use();
            }
            scrollPosition = new Vector2(Mathf.Clamp(scrollPosition.x, 0f, maxX), Mathf.Clamp(scrollPosition.y, 0f, maxY));
            Draw("scroll", position, "", null, false);
            var screen = ScreenRect(position, out _);
            Clips.Push(_clip);
            _clip = new Clip { Offset = _clip.Offset + position.position - viewRect.position - scrollPosition, Screen = screen };
            return scrollPosition;
        }

        public static void EndScrollView() => EndGroup();
    }

    public static class GUIUtility
    {
        /// <summary>
        /// No control in this stub sets or reads hotControl, since buttons and sliders track the
        /// press through LastMouseDown, whereas Unity's controls claim hotControl on mouse-down.
        /// </summary>
        public static int hotControl { get; set; }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) => About(pivotPoint, Matrix4x4.RotateZ(angle));

        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) => About(pivotPoint, Matrix4x4.Scale(new Vector3(scale.x, scale.y, 1f)));

        // The pivot keeps its place on the screen while everything drawn after it turns or scales about it.
        private static void About(Vector2 pivot, Matrix4x4 m)
        {
            Vector2 p = pivot + GUI.ClipOffset;
            GUI.matrix = GUI.matrix * Matrix4x4.Translate(p) * m * Matrix4x4.Translate(-(Vector3)p);
        }
    }
}
