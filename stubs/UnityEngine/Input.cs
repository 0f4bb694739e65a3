// Stand-in for the Unity engine: Input (only the axes/buttons the host set) and GUI (draws nothing;
// GUI.Button reports a click for a label the host queued).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> _lastAxes = new Dictionary<string, float>();

        internal static void Clear()
        {
            _axes.Clear(); _lastAxes.Clear();
        }
        internal static void EndFrame()
        {
            _lastAxes.Clear();
            foreach (var a in _axes) _lastAxes[a.Key] = a.Value;
        }

        /// <summary>
        /// An axis the host never set reads 0 here, whereas Unity throws for an axis that is not
        /// set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return _axes.TryGetValue(axisName, out v) ? v : 0; }
        // A button is a virtual axis: pressed while its value is not 0.
        public static bool GetButtonDown(string buttonName) { return GetAxis(buttonName) != 0 && Last(buttonName) == 0; }
        public static bool GetButtonUp(string buttonName) { return GetAxis(buttonName) == 0 && Last(buttonName) != 0; }
        static float Last(string name) { float v; return _lastAxes.TryGetValue(name, out v) ? v : 0; }
        /// <summary>
        /// This stub always returns an empty array, whereas Unity lists the names of the connected
        /// joysticks.
        /// </summary>
        public static string[] GetJoystickNames() { return new string[0]; }
    }

    public static class GUI
    {
        internal static readonly List<string> _queued = new List<string>();
        public delegate void WindowFunction(int id);

        public static bool Button(Rect position, string text) { return _queued.Remove(text); }
        public static void Label(Rect position, string text) { }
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
