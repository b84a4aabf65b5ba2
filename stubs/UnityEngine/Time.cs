// Stand-in for Unity's Time, Input, KeyCode, Screen and Cursor. Time is simulated: every
// EngineLoop.Frame() is 1/60 s of unscaled time (times timeScale for scaled time). Input has no
// devices; the host presses keys with Input.PressKey.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Time
    {
        internal static double s_Time, s_Unscaled;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime => 1f / 60f;
        public static float deltaTime => unscaledDeltaTime * timeScale;
        public static float time => (float)s_Time;
        public static float unscaledTime => (float)s_Unscaled;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static int frameCount => EngineLoop.FrameCount;

        internal static void Advance() { s_Time += deltaTime; s_Unscaled += unscaledDeltaTime; }
        internal static void Reset() { s_Time = s_Unscaled = 0; timeScale = 1f; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly List<KeyCode> s_ToPress = new List<KeyCode>();

        public static bool anyKey => s_Held.Count > 0;
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static Vector3 mousePosition { get; set; }

        // Host-facing: the key is down during the next frame and released (GetKeyUp) the frame after.
        public static void PressKey(KeyCode key) => s_ToPress.Add(key);

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Up.UnionWith(s_Held);
            s_Held.Clear();
            s_Held.UnionWith(s_ToPress);
            s_Down.UnionWith(s_ToPress);
            s_ToPress.Clear();
        }

        internal static void Reset()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_ToPress.Clear();
            mousePosition = default;
            InputSystem.Gamepad.s_Current = null;
        }
    }

    public class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
