/*
 * Stand-in for the Unity engine (UnityEngine.dll), which can't be had here. It holds the members
 * that CalraRix, the game stand-in and the host example call, and no others. The maths is real.
 * IMGUI is drawn as text instead of pixels: GUI.Window writes its title and rectangle, then one
 * line a control or a horizontal group, into GUI.Lines. Physics tests boxes against the colliders
 * in Physics.Colliders. Time, screen, keys, pointer and clicks are set by the host.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public float sqrMagnitude => Dot(this, this);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public void Normalize() { this = normalized; }
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b)
            => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + w·t + u × t, with u the vector part and t = 2 u × v
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            float half = degrees * Mathf.PI / 360f;
            Vector3 a = axis.normalized * Mathf.Sin(half);
            return new Quaternion(a.x, a.y, a.z, Mathf.Cos(half));
        }

        // The shortest turn that takes the direction of from onto that of to.
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            Vector3 a = from.normalized, b = to.normalized;
            float dot = Vector3.Dot(a, b);
            if (dot < -0.9999f) // opposite: half a turn about any axis square to from
                return AngleAxis(180f, Vector3.Cross(a, Math.Abs(a.x) < 0.9f ? Vector3.right : Vector3.up));
            Vector3 c = Vector3.Cross(a, b);
            var q = new Quaternion(c.x, c.y, c.z, 1f + dot);
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    /// <summary>
    /// Keeps position, rotation and scale instead of Unity's sixteen entries, so only matrices
    /// built by TRS exist here; MultiplyPoint3x4 scales, rotates, then translates, as Unity does
    /// for a TRS matrix.
    /// </summary>
    public struct Matrix4x4
    {
        private Vector3 position, scale;
        private Quaternion rotation;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
            => new Matrix4x4 { position = pos, rotation = q, scale = s };

        public Vector3 MultiplyPoint3x4(Vector3 p)
            => position + rotation * new Vector3(p.x * scale.x, p.y * scale.y, p.z * scale.z);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Time
    {
        /// <summary>
        /// Settable so that the host can move the clock; in Unity it is read-only and advances by
        /// itself.
        /// </summary>
        public static float unscaledTime { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 × 1080 unless the host sets it; in Unity these are read-only and follow
        /// the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum KeyCode
    {
        None, Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
        /// <summary>In pixels from the bottom left of the screen.</summary>
        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);

        /// <summary>The host's start of a frame: these keys are held now, and those not held in the
        /// frame before went down.</summary>
        public static void SetKeys(IEnumerable<KeyCode> keys)
        {
            before = held;
            held = new HashSet<KeyCode>(keys);
        }
    }

    public class MonoBehaviour
    {
    }

    public class Collider
    {
        public Vector3 center, extents;
        public Quaternion rotation;
        public int layer;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        /// <summary>The scene's box colliders; the game stand-in adds its buildings' boxes.</summary>
        public static readonly List<Collider> Colliders = new List<Collider>();

        /// <summary>
        /// Tests only the boxes in Colliders and ignores queryTriggerInteraction; Unity queries the
        /// scene's physics and honours that argument.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var box = new Collider { center = center, extents = halfExtents, rotation = orientation };
            int n = 0;
            foreach (var c in Colliders)
                if (n < results.Length && (layerMask & (1 << c.layer)) != 0 && Overlap(box, c)) results[n++] = c;
            return n;
        }

        // Two boxes overlap unless one of the six face normals separates them.
        private static bool Overlap(Collider a, Collider b)
        {
            // Only the six face normals are tested, not the nine edge-pair axes, so some skewed
            // boxes that Unity reports apart count as overlapping here.
            Vector3 d = b.center - a.center;
            foreach (var q in new[] { a.rotation, b.rotation })
                foreach (var axis in new[] { Vector3.right, Vector3.up, Vector3.forward })
                {
                    Vector3 n = q * axis;
                    if (Math.Abs(Vector3.Dot(d, n)) > Reach(a, n) + Reach(b, n)) return false;
                }
            return true;
        }

        private static float Reach(Collider c, Vector3 n)
            => c.extents.x * Math.Abs(Vector3.Dot(c.rotation * Vector3.right, n))
             + c.extents.y * Math.Abs(Vector3.Dot(c.rotation * Vector3.up, n))
             + c.extents.z * Math.Abs(Vector3.Dot(c.rotation * Vector3.forward, n));
    }

    public enum TextAnchor { UpperLeft, MiddleRight }
    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public bool wordWrap;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public float lineHeight = 18f;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
            wordWrap = other.wordWrap; alignment = other.alignment; fontStyle = other.fontStyle; lineHeight = other.lineHeight;
        }

        public static GUIStyle none { get; } = new GUIStyle();
        /// <summary>Seven units a character, one line high.</summary>
        public Vector2 CalcSize(GUIContent content) => new Vector2(content.text.Length * 7f, lineHeight);
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), verticalScrollbar = new GUIStyle();
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; set; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, 1));
        public static bool enabled { get; set; } = true;
        /// <summary>Set by the host: the next control whose text starts with these words is clicked.</summary>
        public static string Click { get; set; }
        /// <summary>What the windows drew, as text; the host clears it each frame.</summary>
        public static readonly List<string> Lines = new List<string>();
        internal static string row; // the open horizontal group, else null

        public static Rect Window(int id, Rect rect, WindowFunction func, string title)
        {
            // Draws the window as text, calls func at once and returns rect unchanged; Unity's
            // GUI.Window returns the rect as moved by a drag.
            Vector3 at = matrix.MultiplyPoint3x4(new Vector3(rect.x, rect.y, 0));
            Vector3 end = matrix.MultiplyPoint3x4(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
            Lines.Add($"== {title} == at {at.x:0},{at.y:0} size {end.x - at.x:0}x{end.y - at.y:0} px");
            func(id);
            return rect;
        }

        /// <summary>
        /// Empty here; in Unity this lets the user drag the window.
        /// </summary>
        public static void DragWindow() { }

        internal static void Put(string text)
        {
            if (!enabled) text += " (disabled)";
            if (row == null) Lines.Add(text);
            else row += (row.Length > 0 ? "  " : "") + text;
        }

        internal static bool Clicked(string text)
        {
            // A click here is a text prefix set by the host and used up by the first enabled
            // control that matches it; Unity takes clicks from mouse events over a control's
            // rectangle.
            if (!enabled || Click == null || !text.TrimStart().StartsWith(Click)) return false;
            Click = null;
            return true;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Put(text);

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Put("[" + text + "]");
            return GUI.Clicked(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GUI.Put((value ? "[x] " : "[ ] ") + text);
            return GUI.Clicked(text) ? !value : value;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { GUI.row = ""; }
        public static void EndHorizontal() { GUI.Lines.Add(GUI.row); GUI.row = null; }
        /// <summary>
        /// Returns scrollPosition unchanged and clips nothing, unlike Unity, where scrolling
        /// changes it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }
}
