// Stand-in for the Unity engine: Input, the mouse and keys that the host sets through Engine (applied at each frame's start).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static Vector3 pendingMouse;
        internal static readonly bool[] pendingButtons = new bool[3];
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static float pendingScroll;

        private static Vector3 mouse;
        private static readonly bool[] buttons = new bool[3];
        private static readonly bool[] previousButtons = new bool[3];
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> previousKeys = new HashSet<KeyCode>();
        private static float scroll;

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static int touchCount
        {
            // Fixed at 0, so no touches can be fed, unlike Unity on touch devices.
            get { return 0; }
        }

        public static bool simulateMouseWithTouches { get; set; } = true;

        public static bool anyKeyDown
        {
            get
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (GetMouseButtonDown(i))
                    {
                        return true;
                    }
                }
                foreach (KeyCode key in keys)
                {
                    if (!previousKeys.Contains(key))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < buttons.Length && buttons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetMouseButton(button) && !previousButtons[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < buttons.Length && !buttons[button] && previousButtons[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key) && !previousKeys.Contains(key);
        }

        // "Mouse ScrollWheel": what the host set with Engine.SetScroll for this frame; other axes read 0.
        public static float GetAxis(string axisName)
        {
            // Unity instead throws an ArgumentException for an axis name that its input settings
            // do not define.
            return axisName == "Mouse ScrollWheel" ? scroll : 0f;
        }

        // The state the host set since the last frame becomes the state of this frame.
        internal static void Apply()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                previousButtons[i] = buttons[i];
                buttons[i] = pendingButtons[i];
            }
            previousKeys.Clear();
            previousKeys.UnionWith(keys);
            keys.Clear();
            keys.UnionWith(pendingKeys);
            mouse = pendingMouse;
            scroll = pendingScroll;
            pendingScroll = 0f;
        }

        internal static void Clear()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                pendingButtons[i] = false;
                buttons[i] = false;
                previousButtons[i] = false;
            }
            pendingKeys.Clear();
            keys.Clear();
            previousKeys.Clear();
            pendingMouse = Vector3.zero;
            mouse = Vector3.zero;
            pendingScroll = 0f;
            scroll = 0f;
            simulateMouseWithTouches = true;
        }
    }
}
