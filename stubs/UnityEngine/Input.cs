// Stand-in for the Unity engine: Input (only what the host queued: keys, axes/buttons, touches) and GUI (draws nothing;
// GUI.Button reports a click for a label the host queued).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> _queuedKeys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        internal static readonly List<Touch> _queuedTouches = new List<Touch>();
        static readonly Dictionary<string, float> _lastAxes = new Dictionary<string, float>();
        static HashSet<KeyCode> _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        static Touch[] _touches = new Touch[0];

        internal static void Clear()
        {
            _queuedKeys.Clear(); _axes.Clear(); _queuedTouches.Clear(); _lastAxes.Clear();
            _down.Clear(); _up.Clear(); _touches = new Touch[0];
        }
        // A queued key is down for the next frame and up in the one after; queued touches last one frame.
        internal static void BeginFrame()
        {
            _up = _down;
            _down = new HashSet<KeyCode>(_queuedKeys);
            _queuedKeys.Clear();
            _touches = _queuedTouches.ToArray();
            _queuedTouches.Clear();
        }
        internal static void EndFrame()
        {
            _lastAxes.Clear();
            foreach (var a in _axes) _lastAxes[a.Key] = a.Value;
        }

        public static bool GetKey(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
        public static float GetAxis(string axisName) { float v; return _axes.TryGetValue(axisName, out v) ? v : 0; }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        // A button is a virtual axis: pressed while its value is not 0.
        public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0; }
        public static bool GetButtonDown(string buttonName) { return GetAxis(buttonName) != 0 && Last(buttonName) == 0; }
        public static bool GetButtonUp(string buttonName) { return GetAxis(buttonName) == 0 && Last(buttonName) != 0; }
        static float Last(string name) { float v; return _lastAxes.TryGetValue(name, out v) ? v : 0; }
        public static string[] GetJoystickNames() { return new string[0]; }
        public static int touchCount { get { return _touches.Length; } }
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static bool anyKeyDown { get { return _down.Count > 0; } }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class GUI
    {
        internal static readonly List<string> _queued = new List<string>();
        public delegate void WindowFunction(int id);

        public static bool Button(Rect position, string text) { return _queued.Remove(text); }
        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            func(id);
            return clientRect;
        }
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
