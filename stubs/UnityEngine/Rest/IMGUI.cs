// Stand-in for Unity's immediate-mode GUI: styles keep their settings, nothing is drawn and no control is ever pressed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            richText = other.richText;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle { normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle window { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin s_Skin;

        public static GUISkin skin
        {
            get => s_Skin != null ? s_Skin : s_Skin = new GUISkin();
            set => s_Skin = value;
        }

        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, Texture image, GUIStyle style) { }
        /// <summary>
        /// Always false in this stub; Unity returns true on the frame the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
        /// <summary>
        /// Never calls func and gives back the rect unchanged; Unity runs func to draw the window's
        /// contents and returns the rect after any dragging.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;
        public static void DragWindow(Rect position) { }
    }

    public enum EventType { Repaint = 7 }

    // The stand-in loop runs OnGUI once a frame, as that frame's repaint.
    public class Event
    {
        public static Event current { get; } = new Event();
        public EventType type => EventType.Repaint;
    }

    public class TextEditor
    {
        public string text { get; set; } = "";
        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }

        public void MoveTextEnd() => cursorIndex = selectIndex = text.Length;
        public void SelectNone() => selectIndex = cursorIndex;
    }

    public static class GUIUtility
    {
        private static readonly Dictionary<(Type, int), object> stateObjects = new Dictionary<(Type, int), object>();

        public static int keyboardControl { get; set; }

        public static object GetStateObject(Type t, int controlID)
        {
            if (!stateObjects.TryGetValue((t, controlID), out object o) || o.GetType() != t)
                stateObjects[(t, controlID)] = o = Activator.CreateInstance(t);
            return o;
        }
    }
}
