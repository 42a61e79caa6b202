// Stands in for the Unity engine's input, cursor, application and log. There is no real mouse or
// keyboard: the Player sets the input state between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Key and mouse presses are kept in sets that the setter methods fill and EndFrame clears, so
    /// a down or up state lasts one frame while held state lasts until release.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadPlus, KeypadMinus, KeypadEnter,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        private static readonly HashSet<int> buttonsHeld = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();

        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => buttonsHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);

        /// <summary>Set from outside: a press holds GetKeyDown for the next frame only.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            else if (!pressed) held.Remove(key);
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && buttonsHeld.Add(button)) buttonsDown.Add(button);
            else if (!pressed && buttonsHeld.Remove(button)) buttonsUp.Add(button);
        }

        internal static void EndFrame()
        {
            down.Clear();
            buttonsDown.Clear();
            buttonsUp.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            held.Clear();
            buttonsHeld.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        /// <summary>The texture the pointer shows, null for the system's own.</summary>
        public static Texture2D current { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => current = texture;
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WebGLPlayer, WindowsEditor, LinuxEditor }

    public static class Application
    {
        /// <summary>
        /// Fixed at LinuxPlayer, and isEditor is always false, whereas Unity reports the platform
        /// and editor it actually runs in.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string dataPath => Engine.dataPath;
        public static bool isEditor => false;
        public static string version = "1.0";
        public static int targetFrameRate = -1;

        /// <summary>
        /// Only sets Engine.quitRequested, where Unity's Quit closes a built player.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;

        /// <summary>Nothing is fetched: the address is printed.</summary>
        public static void OpenURL(string url) => Debug.Log("[open url] " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.log(message?.ToString() ?? "Null");

        /// <summary>No renderer: a debug line has nothing to be drawn on.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
