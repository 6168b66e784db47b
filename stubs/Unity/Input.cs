// Stand-in for Unity's legacy Input class: keys, buttons, axes, mouse, touches and joystick names
// read what the Player (the devices' part) queued for each frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { Space, Return, LeftControl, RightControl, LeftCommand, RightCommand }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int tapCount;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        // Key changes per coming frame: (frames from now, key, pressed).
        static readonly List<(int frame, string key, bool press)> queued = new List<(int, string, bool)>();
        static readonly List<(int frame, string axis, float value)> queuedAxes = new List<(int, string, float)>();

        public static Vector3 mousePosition;
        public static string[] joystickNames = new string[0];
        public static Touch[] touches = new Touch[0];

        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static string[] GetJoystickNames() => (string[])joystickNames.Clone();

        public static bool GetKey(string name) => held.Contains(name);
        public static bool GetKeyDown(string name) => down.Contains(name);
        public static bool GetKeyUp(string name) => up.Contains(name);
        public static bool GetKey(KeyCode key) => GetKey(Name(key));
        public static bool GetKeyDown(KeyCode key) => GetKeyDown(Name(key));
        public static bool GetKeyUp(KeyCode key) => GetKeyUp(Name(key));
        public static bool GetButton(string name) => held.Contains(name);
        public static bool GetButtonDown(string name) => down.Contains(name);
        public static bool GetButtonUp(string name) => up.Contains(name);
        public static bool GetMouseButton(int button) => held.Contains("mouse " + button);
        public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
        public static bool anyKeyDown => down.Count > 0;

        static string Name(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.LeftCommand: return "left cmd";
                case KeyCode.RightCommand: return "right cmd";
                case KeyCode.LeftControl: return "left ctrl";
                case KeyCode.RightControl: return "right ctrl";
                default: return key.ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// Device side: the key goes down on the next frame and up two frames later (a tap is held
        /// for more than one frame, as keys read with GetKey need); the modifiers (e.g. "left cmd")
        /// are held through and released a frame later.
        /// </summary>
        public static void QueueKeyPress(string key, params string[] modifiers)
        {
            foreach (string m in modifiers) { queued.Add((1, m, true)); queued.Add((4, m, false)); }
            queued.Add((1, key, true));
            queued.Add((3, key, false));
        }

        /// <summary>Device side: the axis reads this value for the next frame only (e.g. the scroll wheel).</summary>
        public static void QueueAxis(string axis, float value)
        {
            queuedAxes.Add((1, axis, value));
            queuedAxes.Add((2, axis, 0));
        }

        /// <summary>Device side: the axis reads this value from the next frame on, until set again (a gamepad's stick or trigger).</summary>
        public static void HoldAxis(string axis, float value) => queuedAxes.Add((1, axis, value));

        internal static void NewFrame()
        {
            down.Clear(); up.Clear();
            foreach (var q in queued.Where(q => q.frame == 1).ToList())
            {
                if (q.press && held.Add(q.key)) down.Add(q.key);
                if (!q.press && held.Remove(q.key)) up.Add(q.key);
            }
            foreach (var a in queuedAxes.Where(a => a.frame == 1)) axes[a.axis] = a.value;
            Shift(queued);
            for (int i = queuedAxes.Count - 1; i >= 0; i--)
                if (queuedAxes[i].frame == 1) queuedAxes.RemoveAt(i);
                else queuedAxes[i] = (queuedAxes[i].frame - 1, queuedAxes[i].axis, queuedAxes[i].value);
        }

        static void Shift(List<(int frame, string key, bool press)> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
                if (list[i].frame == 1) list.RemoveAt(i);
                else list[i] = (list[i].frame - 1, list[i].key, list[i].press);
        }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); axes.Clear(); queued.Clear(); queuedAxes.Clear();
            mousePosition = Vector3.zero; joystickNames = new string[0]; touches = new Touch[0];
        }
    }
}
