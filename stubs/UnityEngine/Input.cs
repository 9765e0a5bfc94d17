// Stand-in for the Unity engine's Input (touches, mouse, keys, axes) and Screen, with stand-in-only setters for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public Touch(int fingerId, Vector2 position, TouchPhase phase, Vector2 deltaPosition = default, int tapCount = 1)
        { this.fingerId = fingerId; this.position = position; rawPosition = position; this.phase = phase; this.deltaPosition = deltaPosition; this.tapCount = tapCount; deltaTime = Time.deltaTime; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }

    public static class Input
    {
        // state seen by the game this frame
        static Touch[] s_Touches = new Touch[0];
        static Vector3 s_MousePos;
        static readonly bool[] s_Button = new bool[3], s_ButtonDown = new bool[3], s_ButtonUp = new bool[3];
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        // set by the host, applied by the next Frame.Step
        static Touch[] s_NextTouches;
        static Vector3? s_NextMousePos;
        static readonly bool?[] s_NextButton = new bool?[3];
        static readonly Dictionary<KeyCode, bool> s_NextKeys = new Dictionary<KeyCode, bool>();
        static readonly HashSet<KeyCode> s_ReleaseNext = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_NextAxes = new Dictionary<string, float>();

        /// <summary>
        /// Stored only: every touch set by the host is reported even when this is false, while
        /// Unity then limits input to one touch.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static int touchCount => s_Touches.Length;
        public static Touch GetTouch(int index) => s_Touches[index];
        public static Vector3 mousePosition => s_MousePos;
        /// <summary>
        /// Always true here; Unity reports whether a mouse is actually attached.
        /// </summary>
        public static bool mousePresent => true;
        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && s_Button[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && s_ButtonDown[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && s_ButtonUp[button];
        /// <summary>
        /// Only Mouse0 to Mouse2 are tracked, so Mouse3 to Mouse6 always read false here.
        /// </summary>
        static bool Mouse(KeyCode k, bool[] state) => k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2 && state[k - KeyCode.Mouse0];
        public static bool GetKey(KeyCode key) => s_Held.Contains(key) || Mouse(key, s_Button);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key) || Mouse(key, s_ButtonDown);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key) || Mouse(key, s_ButtonUp);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        /// <summary>
        /// True for any nonzero axis here; Unity reads a button defined in its Input Manager and
        /// throws for an unknown name.
        /// </summary>
        public static bool GetButton(string name) => GetAxisRaw(name) != 0;
        /// <summary>
        /// No smoothing: the raw value is returned, whereas Unity eases GetAxis toward it by
        /// sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string name) => GetAxisRaw(name);
        public static float GetAxisRaw(string name)
        {
            if (s_Axes.TryGetValue(name, out var v)) return v;
            switch (name)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1 : 0);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1 : 0);
                // An unknown axis gives 0 here; Unity throws an ArgumentException for an axis that
                // is not set up.
                default: return 0;
            }
        }
        public static bool anyKey => s_Held.Count > 0 || s_Button[0] || s_Button[1] || s_Button[2];
        public static bool anyKeyDown => s_Down.Count > 0 || s_ButtonDown[0] || s_ButtonDown[1] || s_ButtonDown[2];
        /// <summary>
        /// Clears only the axis values set through SetAxis; held keys and buttons stay, whereas
        /// Unity zeroes all input for a frame.
        /// </summary>
        public static void ResetInputAxes() { s_Axes.Clear(); }

        // Unity's key names: "a", "1", "space", "return", "escape", "up", "left shift", "[1]", "-", "="...
        public static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            string n = name.ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            switch (n)
            {
                case "space": return KeyCode.Space; case "return": return KeyCode.Return; case "enter": return KeyCode.KeypadEnter;
                case "escape": return KeyCode.Escape; case "backspace": return KeyCode.Backspace; case "tab": return KeyCode.Tab; case "delete": return KeyCode.Delete;
                case "up": return KeyCode.UpArrow; case "down": return KeyCode.DownArrow; case "left": return KeyCode.LeftArrow; case "right": return KeyCode.RightArrow;
                case "-": return KeyCode.Minus; case "=": return KeyCode.Equals; case "[+]": return KeyCode.KeypadPlus; case "[-]": return KeyCode.KeypadMinus;
                case "left shift": return KeyCode.LeftShift; case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl; case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt; case "right alt": return KeyCode.RightAlt;
                case "mouse 0": return KeyCode.Mouse0; case "mouse 1": return KeyCode.Mouse1; case "mouse 2": return KeyCode.Mouse2;
            }
            // Also accepts KeyCode member names and numbers in any case, undefined numbers
            // included, as Enum.TryParse does; Unity rejects such names.
            if (Enum.TryParse(name, true, out KeyCode k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // ---- stand-in-only setters for the host; each takes effect on the next Frame.Step ----
        /// <summary>The touches of the next frame only (none on the frames after, unless set again).</summary>
        public static void SetTouches(params Touch[] touches) { s_NextTouches = touches ?? new Touch[0]; }
        /// <summary>Mouse position and left button held; kept until changed. Down/Up fire on the frame the button changes.</summary>
        public static void SetMouse(Vector3 position, bool button0Down) { s_NextMousePos = position; s_NextButton[0] = button0Down; }
        public static void SetMouseButton(int button, bool down) { s_NextButton[button] = down; }
        /// <summary>Key held (true) or released (false) from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool held) { s_NextKeys[key] = held; }
        /// <summary>A press: down (and held) on the next frame, released (Up) on the one after.</summary>
        public static void PressKey(KeyCode key) { s_NextKeys[key] = true; s_ReleaseNext.Add(key); }
        public static void PressKey(string name) => PressKey(KeyFromName(name));
        /// <summary>An axis value (e.g. "Mouse ScrollWheel"); kept until changed.</summary>
        public static void SetAxis(string name, float value) { s_NextAxes[name] = value; }

        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            for (int i = 0; i < 3; i++) { s_ButtonDown[i] = s_ButtonUp[i] = false; }
            // keys pressed last frame by PressKey are released now unless the host set them again
            foreach (var k in s_Releasing) if (!s_NextKeys.ContainsKey(k)) s_NextKeys[k] = false;
            s_Releasing.Clear();
            foreach (var kv in s_NextKeys)
            {
                if (kv.Value && s_Held.Add(kv.Key)) s_Down.Add(kv.Key);
                else if (!kv.Value && s_Held.Remove(kv.Key)) s_Up.Add(kv.Key);
            }
            s_NextKeys.Clear();
            s_Releasing.UnionWith(s_ReleaseNext); s_ReleaseNext.Clear();
            s_Touches = s_NextTouches ?? new Touch[0];
            s_NextTouches = null;
            if (s_NextMousePos.HasValue) { s_MousePos = s_NextMousePos.Value; s_NextMousePos = null; }
            for (int i = 0; i < 3; i++)
            {
                if (!s_NextButton[i].HasValue) continue;
                bool v = s_NextButton[i].Value;
                if (v && !s_Button[i]) s_ButtonDown[i] = true;
                if (!v && s_Button[i]) s_ButtonUp[i] = true;
                s_Button[i] = v; s_NextButton[i] = null;
            }
            // As on a device, the first touch also drives the left mouse button and the mouse position.
            if (simulateMouseWithTouches && s_Touches.Length > 0)
            {
                bool held = s_Touches[0].phase != TouchPhase.Ended && s_Touches[0].phase != TouchPhase.Canceled;
                s_ButtonDown[0] |= held && !s_Button[0];
                s_ButtonUp[0] |= !held && s_Button[0];
                s_Button[0] = held;
                s_MousePos = s_Touches[0].position;
            }
            foreach (var kv in s_NextAxes) s_Axes[kv.Key] = kv.Value;
            s_NextAxes.Clear();
        }
        static readonly HashSet<KeyCode> s_Releasing = new HashSet<KeyCode>();

        internal static void ResetInput()
        {
            s_Touches = new Touch[0]; s_NextTouches = null; s_MousePos = Vector3.zero; s_NextMousePos = null;
            for (int i = 0; i < 3; i++) { s_Button[i] = s_ButtonDown[i] = s_ButtonUp[i] = false; s_NextButton[i] = null; }
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_NextKeys.Clear(); s_ReleaseNext.Clear(); s_Releasing.Clear(); s_Axes.Clear(); s_NextAxes.Clear();
        }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        /// <summary>
        /// Settable here; Unity's Screen.dpi is read-only.
        /// </summary>
        public static float dpi { get; set; } = 132f;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        /// <summary>
        /// Applies at once here; Unity switches resolution only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }
}
