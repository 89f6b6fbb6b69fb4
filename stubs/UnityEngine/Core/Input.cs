// Stand-in for Unity's Input and Cursor: key, mouse and axis state set by the host; nothing is read from devices.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static partial class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PressedSince = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_ReleasedSince = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static string s_PendingInputString = "";
        private static string s_InputString = "";
        private static Vector3 s_MousePosition;
        private static Dictionary<string, KeyCode> s_KeyNames;

        public static Vector3 mousePosition => s_MousePosition;
        public static Vector2 mouseScrollDelta => new Vector2(0f, GetAxisRaw("Mouse ScrollWheel"));
        public static string inputString => s_InputString;
        public static bool anyKey => s_Held.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (s_Held.Add(key))
                {
                    s_PressedSince.Add(key);
                }
            }
            else if (s_Held.Remove(key))
            {
                s_ReleasedSince.Add(key);
            }
        }

        internal static void SetMousePosition(Vector3 position) => s_MousePosition = position;
        internal static void SetAxis(string name, float value) => s_Axes[name] = value;
        internal static void SetInputString(string value) => s_PendingInputString = value ?? "";

        internal static void BeginFrame()
        {
            s_Down = new HashSet<KeyCode>(s_PressedSince);
            s_Up = new HashSet<KeyCode>(s_ReleasedSince);
            s_PressedSince.Clear();
            s_ReleasedSince.Clear();
            s_InputString = s_PendingInputString;
            s_PendingInputString = "";
        }

        internal static void Reset()
        {
            s_Held.Clear();
            s_PressedSince.Clear();
            s_ReleasedSince.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Axes.Clear();
            s_PendingInputString = "";
            s_InputString = "";
            s_MousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;

        private static KeyCode KeyFromName(string name)
        {
            if (s_KeyNames == null)
            {
                Dictionary<string, KeyCode> map = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase);
                for (KeyCode k = KeyCode.A; k <= KeyCode.Z; k++)
                {
                    map[((char)k).ToString()] = k;
                }
                for (int i = 0; i <= 9; i++)
                {
                    map[i.ToString()] = KeyCode.Alpha0 + i;
                    map["[" + i + "]"] = KeyCode.Keypad0 + i;
                }
                for (int i = 1; i <= 15; i++)
                {
                    map["f" + i] = KeyCode.F1 + (i - 1);
                }
                for (int i = 0; i <= 6; i++)
                {
                    map["mouse " + i] = KeyCode.Mouse0 + i;
                }
                string[] names =
                {
                    "up", "down", "left", "right", "space", "return", "enter", "escape", "tab", "backspace", "delete",
                    "insert", "home", "end", "page up", "page down", "left shift", "right shift", "left ctrl", "right ctrl",
                    "left alt", "right alt", "left cmd", "right cmd", "caps lock", "numlock", "scroll lock", "[+]", "[-]",
                    "[*]", "[/]", "[.]", "[=]", "-", "=", "[", "]", "\\", ";", "'", ",", ".", "/", "`", "pause", "clear"
                };
                KeyCode[] codes =
                {
                    KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Space, KeyCode.Return,
                    KeyCode.KeypadEnter, KeyCode.Escape, KeyCode.Tab, KeyCode.Backspace, KeyCode.Delete, KeyCode.Insert,
                    KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown, KeyCode.LeftShift, KeyCode.RightShift,
                    KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand,
                    KeyCode.RightCommand, KeyCode.CapsLock, KeyCode.Numlock, KeyCode.ScrollLock, KeyCode.KeypadPlus,
                    KeyCode.KeypadMinus, KeyCode.KeypadMultiply, KeyCode.KeypadDivide, KeyCode.KeypadPeriod,
                    KeyCode.KeypadEquals, KeyCode.Minus, KeyCode.Equals, KeyCode.LeftBracket, KeyCode.RightBracket,
                    KeyCode.Backslash, KeyCode.Semicolon, KeyCode.Quote, KeyCode.Comma, KeyCode.Period, KeyCode.Slash,
                    KeyCode.BackQuote, KeyCode.Pause, KeyCode.Clear
                };
                for (int i = 0; i < names.Length; i++)
                {
                    map[names[i]] = codes[i];
                }
                s_KeyNames = map;
            }
            if (name != null && s_KeyNames.TryGetValue(name, out KeyCode code))
            {
                return code;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        internal static Texture2D currentTexture { get; private set; }
        internal static Vector2 currentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            currentTexture = texture;
            currentHotspot = hotspot;
        }

        internal static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
            currentTexture = null;
            currentHotspot = Vector2.zero;
        }
    }
}
