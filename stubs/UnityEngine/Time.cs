// Stand-in for Unity's Time, Input, KeyCode, Screen and Cursor. Time is simulated: every
// EngineLoop.Frame() is 1/60 s. Input has no devices; the host presses keys with Input.PressKey.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Time
    {
        internal static double s_Time;
        public static float deltaTime => 1f / 60f;

        internal static void Advance() => s_Time += deltaTime;
        internal static void Reset() => s_Time = 0;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public class Input
    {
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly List<KeyCode> s_ToPress = new List<KeyCode>();

        public static bool anyKey => s_Down.Count > 0;
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        // Host-facing: the key is down during the next frame, and up again the frame after.
        public static void PressKey(KeyCode key) => s_ToPress.Add(key);

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Down.UnionWith(s_ToPress);
            s_ToPress.Clear();
        }

        internal static void Reset()
        {
            s_Down.Clear(); s_ToPress.Clear();
            InputSystem.Gamepad.s_Current = null;
        }
    }

    public class Screen
    {
        public static int height => 1080;
    }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
