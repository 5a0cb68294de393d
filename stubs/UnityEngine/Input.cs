// Stand-in for the Unity engine (UnityEngine): Input, fed from outside (Set* take effect at the next Engine.Step), and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static Vector3 pendingMouse, mouse;
        static readonly HashSet<int> pendingHeld = new HashSet<int>(), held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
        static readonly HashSet<int> pendingDown = new HashSet<int>(), pendingUp = new HashSet<int>();
        static readonly Dictionary<string, float> pendingAxes = new Dictionary<string, float>(), axes = new Dictionary<string, float>();
        const int KeyBase = 1000; // mouse buttons are 0..2, keys KeyBase + code

        public static void SetMousePosition(Vector3 position) { pendingMouse = position; }
        public static void SetMouseButton(int button, bool held) { Set(button, held); }
        public static void SetKey(KeyCode key, bool held) { Set(KeyBase + (int)key, held); }
        /// <summary>The value lasts one frame.</summary>
        public static void SetAxis(string name, float value) { pendingAxes[name] = value; }

        static void Set(int code, bool value)
        {
            if (value == pendingHeld.Contains(code)) return;
            if (value) { pendingHeld.Add(code); pendingDown.Add(code); }
            else { pendingHeld.Remove(code); pendingUp.Add(code); }
        }

        internal static void NextFrame()
        {
            mouse = pendingMouse;
            Copy(pendingHeld, held); Copy(pendingDown, down); Copy(pendingUp, up);
            pendingDown.Clear(); pendingUp.Clear();
            axes.Clear();
            foreach (var a in pendingAxes) axes[a.Key] = a.Value;
            pendingAxes.Clear();
        }
        static void Copy(HashSet<int> from, HashSet<int> to) { to.Clear(); to.UnionWith(from); }

        internal static void Clear()
        {
            pendingMouse = mouse = Vector3.zero;
            foreach (var s in new[] { pendingHeld, held, down, up, pendingDown, pendingUp }) s.Clear();
            pendingAxes.Clear(); axes.Clear();
        }

        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButton(int button) { return held.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(button); }
        /// <summary>
        /// KeyCode.Mouse0 to Mouse2 are read only from SetKey, not from SetMouseButton, unlike
        /// Unity, where they report the mouse buttons.
        /// </summary>
        public static bool GetKey(KeyCode key) { return held.Contains(KeyBase + (int)key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(KeyBase + (int)key); }
        /// <summary>
        /// An axis name that was never set gives 0 here, unlike Unity, which throws for an axis
        /// that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
