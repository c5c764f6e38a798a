// Stand-in for Unity's Input, KeyCode, Event and EventType, fed by the stand-in's Simulate hooks (engine not rebuilt; see README).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public bool control { get; set; }
        public bool shift { get; set; }
        public int button { get; set; }
        public Vector2 mousePosition { get; set; }
    }

    // What is simulated between frames is seen during the next frame only.
    public static class Input
    {
        private static readonly object s_Lock = new object();
        private static List<Event> s_Pending = new List<Event>();
        private static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key);

        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        // Stand-in only: a key press (with Ctrl / Shift held) during the next frame, also sent to OnGUI as KeyDown.
        public static void SimulateKey(KeyCode key, bool control = false, bool shift = false)
        {
            lock (s_Lock)
                s_Pending.Add(new Event { type = EventType.KeyDown, keyCode = key, control = control, shift = shift });
        }

        // Stand-in only: a mouse button press during the next frame, sent to OnGUI as MouseDown.
        public static void SimulateMouseDown(int button)
        {
            lock (s_Lock)
                s_Pending.Add(new Event { type = EventType.MouseDown, button = button, mousePosition = mousePosition });
        }

        internal static List<Event> BeginFrame()
        {
            List<Event> events;
            lock (s_Lock)
            {
                events = s_Pending;
                s_Pending = new List<Event>();
            }
            s_Keys.Clear();
            foreach (Event e in events)
            {
                if (e.type == EventType.MouseDown)
                    continue;
                s_Keys.Add(e.keyCode);
                if (e.control)
                    s_Keys.Add(KeyCode.LeftControl);
                if (e.shift)
                    s_Keys.Add(KeyCode.LeftShift);
            }
            return events;
        }

        internal static void Clear()
        {
            BeginFrame();
            mousePosition = Vector3.zero;
        }
    }
}
