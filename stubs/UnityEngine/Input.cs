// Stands in for Unity's Input: state set by the driver's caller, read by frame (edges and mouse movement between frames).
using System.Collections.Generic;

namespace UnityEngine {
    public enum KeyCode {
        None = 0,
        Escape = 27,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input {
        static Vector3 mouse, framePosition, lastPosition;
        static readonly bool[] buttons = new bool[3], frameButtons = new bool[3], lastButtons = new bool[3];
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), frameKeys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();

        // Stand-in setters: the state the next frames see.
        public static void SetMousePosition(Vector3 position) { mouse = position; }
        public static void SetMouseButton(int button, bool down) { buttons[button] = down; }

        public static void SetKey(KeyCode key, bool down) {
            if (down) keys.Add(key);
            else keys.Remove(key);
        }

        internal static void BeginFrame() {
            lastPosition = framePosition;
            framePosition = mouse;
            for (int i = 0; i < buttons.Length; i++) {
                lastButtons[i] = frameButtons[i];
                frameButtons[i] = buttons[i];
            }
            lastKeys.Clear();
            lastKeys.UnionWith(frameKeys);
            frameKeys.Clear();
            frameKeys.UnionWith(keys);
        }

        /// <summary>
        /// Gives the last set position at once, unlike Unity, which keeps one position for the
        /// whole frame.
        /// </summary>
        public static Vector3 mousePosition { get { return mouse; } }
        // A touch screen: one touch while the primary button is held.
        public static int touchCount { get { return frameButtons[0] ? 1 : 0; } }

        public static bool GetMouseButton(int button) { return frameButtons[button]; }
        public static bool GetMouseButtonDown(int button) { return frameButtons[button] && !lastButtons[button]; }
        public static bool GetMouseButtonUp(int button) { return !frameButtons[button] && lastButtons[button]; }

        public static bool GetKey(KeyCode key) { return frameKeys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return frameKeys.Contains(key) && !lastKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !frameKeys.Contains(key) && lastKeys.Contains(key); }

        // "Mouse X"/"Mouse Y": the mouse movement since the previous frame.
        public static float GetAxis(string axisName) {
            // Gives raw position differences, while Unity scales its mouse axes by their
            // sensitivity setting.
            if (axisName == "Mouse X") return framePosition.x - lastPosition.x;
            if (axisName == "Mouse Y") return framePosition.y - lastPosition.y;
            // Any other axis name gives 0 here, unlike Unity, which throws for an axis that is not
            // set up.
            return 0f;
        }
    }
}
