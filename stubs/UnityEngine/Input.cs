// Stands in for the Unity engine: keyboard state, set by the host (Press/Hold) instead of a device.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Escape = 27,
        Space = 32,
        RightArrow = 275,
        LeftArrow = 276
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        // Stand-in only: the key goes down (GetKeyDown and GetKey true) for the next frame only.
        public static void Press(KeyCode key) => pressed.Add(key);

        // Stand-in only: the key is held (GetKey) from the next frame on, going down (GetKeyDown) then, until released.
        public static void Hold(KeyCode key, bool isHeld)
        {
            if (isHeld && held.Add(key)) pressed.Add(key);
            if (!isHeld) held.Remove(key);
        }

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void Reset()
        {
            foreach (var set in new[] { held, pressed, down }) set.Clear();
        }
    }
}
