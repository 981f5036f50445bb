// Stand-in for UnityEngine: Input reads the keys, mouse position, wheel and typed characters the host gives; Cursor keeps its state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        Comma = 44,
        Period = 46,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 304,
        LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        static Cursor()
        {
            EngineLoop.Resetting += () =>
            {
                visible = true;
                lockState = CursorLockMode.None;
            };
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        private static float pendingScroll;
        private static float scroll;
        private static string pendingText = "";

        public static Vector3 mousePosition { get; private set; }

        // The characters typed since the last frame.
        public static string inputString { get; private set; } = "";

        static Input()
        {
            EngineLoop.Resetting += () =>
            {
                held.Clear();
                heldThisFrame.Clear();
                pressed.Clear();
                released.Clear();
                pending.Clear();
                mousePosition = Vector3.zero;
                pendingScroll = scroll = 0f;
                pendingText = inputString = "";
            };
        }

        // The host presses (down) or releases a key.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                held.Add(key);
                pending.Add(key);
            }
            else
            {
                held.Remove(key);
            }
        }

        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        // The host turns the mouse wheel (the "Mouse ScrollWheel" axis, for one frame).
        public static void Scroll(float delta) => pendingScroll += delta;

        // The host types characters on the keyboard.
        public static void Type(string text) => pendingText += text;

        // Called by the engine loop at the start of each frame: what the host set since shows from now on.
        internal static void NextFrame()
        {
            pressed.Clear();
            released.Clear();
            pressed.UnionWith(pending);
            pending.Clear();
            scroll = pendingScroll;
            pendingScroll = 0f;
            inputString = pendingText;
            pendingText = "";
            foreach (KeyCode key in heldThisFrame)
            {
                if (!held.Contains(key) && !pressed.Contains(key)) released.Add(key);
            }
            heldThisFrame.Clear();
            heldThisFrame.UnionWith(held);
            heldThisFrame.UnionWith(pressed);
        }

        public static bool anyKey => heldThisFrame.Count > 0;
        public static bool GetKey(KeyCode key) => heldThisFrame.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        /// <summary>
        /// Names resolve through the enum with spaces removed and case ignored, so "left shift",
        /// "space" or "a" work as in Unity, but Unity's "up" or "enter" throw here, and "1" parses
        /// as the number 1 and never reads true, where Unity reads it as Alpha1.
        /// </summary>
        public static bool GetKeyDown(string name) => GetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), name.Replace(" ", ""), true));
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);
        /// <summary>
        /// Every axis but "Mouse ScrollWheel" reads 0 here, unlike Unity, which reads axes such as
        /// "Horizontal" from its input settings and throws on an unknown name.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0f;
    }
}
