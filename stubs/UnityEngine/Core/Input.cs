// Stand-in for Unity's Input: key, mouse and axis state that the host sets for the coming frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // What the host set; it becomes this frame's state when the frame begins.
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Taps = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_PendingAxes = new Dictionary<string, float>();
        private static Vector2 s_PendingScroll;
        // This frame's state.
        private static readonly HashSet<KeyCode> s_HeldLastFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Now = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        /// <summary>
        /// This is settable here so the host can place the pointer; in Unity, mousePosition is
        /// read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        // --- set by the host or a test ---

        // Holds a key (or Mouse0..) down from the next frame until released.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) s_Held.Add(key); else s_Held.Remove(key);
        }

        // Presses and releases a key within the next frame: GetKeyDown, GetKey and GetKeyUp all see it.
        public static void TapKey(KeyCode key) { s_Taps.Add(key); }

        public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }

        public static void TapMouseButton(int button) { TapKey(KeyCode.Mouse0 + button); }

        // An axis value ("Mouse X", "Mouse ScrollWheel", ...) for the next frame only.
        public static void SetAxis(string axisName, float value) { s_PendingAxes[axisName] = value; }

        // The scroll wheel's movement in the next frame only (also the "Mouse ScrollWheel" axis).
        public static void SetScroll(Vector2 delta) { s_PendingScroll = delta; }

        // --- read by the game ---

        public static bool GetKey(KeyCode key) { return s_Now.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { return s_Now.Count > 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }

        public static float GetAxis(string axisName)
        {
            if (s_Axes.TryGetValue(axisName, out float value)) return value;
            // An axis that was never set reads 0 here; Unity throws an ArgumentException for an
            // axis name that isn't set up.
            return axisName == "Mouse ScrollWheel" ? mouseScrollDelta.y : 0f;
        }

        /// <summary>
        /// Both methods return the value as set, with no smoothing; in Unity, GetAxis smooths
        /// keyboard axes and GetAxisRaw does not.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        // Unity's key names: "a", "1", "space", "return", "escape", "left shift", "up", "f1", "[1]" ...
        public static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Input key named '' is unknown");
            string n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9') return KeyCode.Keypad0 + (n[1] - '0');
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left cmd": return KeyCode.LeftCommand;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
                case "`": return KeyCode.BackQuote;
                case "-": return KeyCode.Minus;
                case "=": return KeyCode.Equals;
                case ",": return KeyCode.Comma;
                case ".": return KeyCode.Period;
                case "/": return KeyCode.Slash;
                case ";": return KeyCode.Semicolon;
                case "'": return KeyCode.Quote;
                case "[": return KeyCode.LeftBracket;
                case "]": return KeyCode.RightBracket;
                case "\\": return KeyCode.Backslash;
                case "mouse 0": return KeyCode.Mouse0;
                case "mouse 1": return KeyCode.Mouse1;
                case "mouse 2": return KeyCode.Mouse2;
            }
            // Enum names and numbers are also accepted here, where Unity rejects them: "uparrow"
            // gives UpArrow, and "300" gives Numlock.
            if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode key)) return key;
            throw new ArgumentException("Input key named '" + name + "' is unknown");
        }

        // --- the player loop's side ---

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Now.Clear();
            foreach (KeyCode k in s_Held) if (!s_HeldLastFrame.Contains(k)) s_Down.Add(k);
            foreach (KeyCode k in s_HeldLastFrame) if (!s_Held.Contains(k)) s_Up.Add(k);
            s_Now.UnionWith(s_Held);
            s_Down.UnionWith(s_Taps);
            s_Up.UnionWith(s_Taps);
            s_Now.UnionWith(s_Taps);
            s_Taps.Clear();
            s_HeldLastFrame.Clear();
            s_HeldLastFrame.UnionWith(s_Held);
            s_Axes.Clear();
            foreach (var axis in s_PendingAxes) s_Axes[axis.Key] = axis.Value;
            s_PendingAxes.Clear();
            mouseScrollDelta = s_PendingScroll;
            s_PendingScroll = Vector2.zero;
        }

        internal static void Reset()
        {
            s_Held.Clear(); s_Taps.Clear(); s_PendingAxes.Clear(); s_HeldLastFrame.Clear();
            s_Down.Clear(); s_Up.Clear(); s_Now.Clear(); s_Axes.Clear();
            s_PendingScroll = Vector2.zero;
            mouseScrollDelta = Vector2.zero;
            mousePosition = Vector3.zero;
        }
    }
}
