// Stand-in for UnityEngine's legacy Input, KeyCode and the IMGUI Event: no devices; the host presses keys for one frame and moves the mouse.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace, Delete, Tab, Return, Escape, Space, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        BackQuote, Plus, Minus, Equals, Comma, Period, Slash, Backslash, Semicolon, Quote, LeftBracket, RightBracket,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        CapsLock, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public class Event
    {
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
        private static bool s_Hooked;
        private static Vector3 s_MousePosition;

        // Host: the key goes down (and counts as held) for the next frame only; press several for a combination.
        public static void PressKey(KeyCode key)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                StandInEngine.EndOfFrame += s_Pressed.Clear;
            }
            s_Pressed.Add(key);
        }

        // Host: the mouse moves to a screen point (pixels from the bottom left) and stays there.
        public static void MoveMouse(Vector2 position) => s_MousePosition = position;

        public static bool GetKey(KeyCode key) => s_Pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Pressed.Contains(key);
        public static bool GetMouseButtonDown(int button) => s_Pressed.Contains(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => s_MousePosition;
        public static Vector3 mousePositionDelta => Vector3.zero;
        public static float GetAxis(string axisName) => 0f;
    }
}
