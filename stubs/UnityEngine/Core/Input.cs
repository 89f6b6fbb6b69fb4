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

        public static Vector3 mousePosition => s_MousePosition;
        public static string inputString => s_InputString;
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

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// Returns the raw value, unlike Unity's GetAxis, which smooths keyboard axes.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        // A set value wins; else the default Input Manager's keyboard axes: Horizontal (a/d, arrows), Vertical (s/w, arrows).
        public static float GetAxisRaw(string axisName)
        {
            if (s_Axes.TryGetValue(axisName, out float v))
            {
                return v;
            }
            switch (axisName)
            {
                case "Horizontal":
                    return KeyAxis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
                case "Vertical":
                    return KeyAxis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
                // An axis neither set nor built in gives 0 here, while Unity throws
                // ArgumentException for one not set up.
                default:
                    return 0f;
            }
        }

        private static float KeyAxis(KeyCode negative, KeyCode altNegative, KeyCode positive, KeyCode altPositive)
        {
            return (GetKey(positive) || GetKey(altPositive) ? 1f : 0f) - (GetKey(negative) || GetKey(altNegative) ? 1f : 0f);
        }
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        internal static Texture2D currentTexture { get; private set; }
        internal static Vector2 currentHotspot { get; private set; }

        /// <summary>
        /// Ignores cursorMode, which Unity uses to choose a hardware or software cursor.
        /// </summary>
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
