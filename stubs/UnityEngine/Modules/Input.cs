// Stand-in for the Unity engine: Input, the keyboard, mouse, buttons and axes as the host sets them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_ReleaseAtEndOfFrame = new HashSet<KeyCode>();
        private static readonly HashSet<string> s_ButtonsHeld = new HashSet<string>();
        private static readonly HashSet<string> s_ButtonsDown = new HashSet<string>();
        private static readonly HashSet<string> s_ButtonsUp = new HashSet<string>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static Vector3 s_MousePosition;
        private static Vector3 s_LastMousePosition;
        private static Vector2 s_ScrollDelta;
        private static string s_InputString = "";
        private static string[] s_JoystickNames = new string[0];

        // The engine's default input manager: the buttons and the keys that drive them.
        private static readonly Dictionary<string, KeyCode[]> s_DefaultButtons = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
            { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } },
            { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter } },
            { "Cancel", new[] { KeyCode.Escape } },
        };

        // ---- What the host and the tests set ----

        /// <summary>Presses a key (or mouse button, KeyCode.Mouse0..6) and holds it until ReleaseKey.</summary>
        public static void PressKey(KeyCode key)
        {
            if (s_Held.Add(key))
            {
                s_Down.Add(key);
                string typed = TypedText(key);
                if (typed != null) s_InputString += typed;
            }
        }

        /// <summary>Releases a held key.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            s_ReleaseAtEndOfFrame.Remove(key);
            if (s_Held.Remove(key)) s_Up.Add(key);
        }

        /// <summary>Presses a key for the coming frame only: it is released when that frame ends.</summary>
        public static void TapKey(KeyCode key)
        {
            PressKey(key);
            s_ReleaseAtEndOfFrame.Add(key);
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) PressKey(key); else ReleaseKey(key);
        }

        public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }

        public static void SetMousePosition(Vector3 position) { s_MousePosition = position; }

        public static void SetMouseScrollDelta(Vector2 delta) { s_ScrollDelta = delta; }

        /// <summary>Holds (true) or releases (false) a button of the input manager by its name.</summary>
        public static void SetButton(string buttonName, bool held)
        {
            if (held) { if (s_ButtonsHeld.Add(buttonName)) s_ButtonsDown.Add(buttonName); }
            else if (s_ButtonsHeld.Remove(buttonName)) s_ButtonsUp.Add(buttonName);
        }

        /// <summary>Sets an axis of the input manager; it keeps the value until set again or ClearAxis.</summary>
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        public static void ClearAxis(string axisName) { s_Axes.Remove(axisName); }

        /// <summary>Adds characters typed in the coming frame (inputString).</summary>
        public static void TypeText(string text) { s_InputString += text; }

        public static void SetJoystickNames(string[] names) { s_JoystickNames = names ?? new string[0]; }

        /// <summary>Called by the frame loop when a frame ends: the Down/Up states and the frame's deltas last one frame.</summary>
        public static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_ButtonsDown.Clear();
            s_ButtonsUp.Clear();
            foreach (KeyCode key in s_ReleaseAtEndOfFrame)
                if (s_Held.Remove(key)) s_Up.Add(key);
            s_ReleaseAtEndOfFrame.Clear();
            s_ScrollDelta = Vector2.zero;
            s_InputString = "";
            s_LastMousePosition = s_MousePosition;
        }

        /// <summary>Releases everything and forgets all set state.</summary>
        public static void ResetAll()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_ReleaseAtEndOfFrame.Clear();
            s_ButtonsHeld.Clear(); s_ButtonsDown.Clear(); s_ButtonsUp.Clear(); s_Axes.Clear();
            s_MousePosition = Vector3.zero; s_LastMousePosition = Vector3.zero; s_ScrollDelta = Vector2.zero;
            s_InputString = ""; s_JoystickNames = new string[0];
        }

        private static string TypedText(KeyCode key)
        {
            int k = (int)key;
            // Shift and caps lock are not taken into account, so a letter key always types its
            // lowercase character; Unity's inputString holds the characters the keyboard actually
            // produces.
            if (k >= 32 && k <= 126) return ((char)k).ToString();
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter) return "\n";
            if (key == KeyCode.Backspace) return "\b";
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return ((char)('0' + (k - (int)KeyCode.Keypad0))).ToString();
            return null;
        }

        // ---- What the game reads ----

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>
        /// A button name that is neither set by the host nor one of the defaults gives false here
        /// for GetButton, GetButtonDown and GetButtonUp; Unity throws an ArgumentException for a
        /// button the input manager does not define.
        /// </summary>
        public static bool GetButton(string buttonName) { return s_ButtonsHeld.Contains(buttonName) || AnyDefault(buttonName, s_Held); }
        public static bool GetButtonDown(string buttonName) { return s_ButtonsDown.Contains(buttonName) || AnyDefault(buttonName, s_Down); }
        public static bool GetButtonUp(string buttonName) { return s_ButtonsUp.Contains(buttonName) || AnyDefault(buttonName, s_Up); }

        private static bool AnyDefault(string buttonName, HashSet<KeyCode> set)
        {
            KeyCode[] keys;
            if (buttonName == null || !s_DefaultButtons.TryGetValue(buttonName, out keys)) return false;
            foreach (KeyCode k in keys) if (set.Contains(k)) return true;
            return false;
        }

        /// <summary>
        /// Unity's GetAxis smooths the value with the axis's sensitivity and gravity; here it
        /// equals GetAxisRaw, so keyboard axes jump straight between -1, 0 and 1.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

        public static float GetAxisRaw(string axisName)
        {
            float v;
            if (axisName != null && s_Axes.TryGetValue(axisName, out v)) return v;
            switch (axisName)
            {
                case "Horizontal":
                    return Keys(KeyCode.RightArrow, KeyCode.D) - Keys(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical":
                    return Keys(KeyCode.UpArrow, KeyCode.W) - Keys(KeyCode.DownArrow, KeyCode.S);
                case "Mouse X":
                    return (s_MousePosition.x - s_LastMousePosition.x) * 0.1f;
                case "Mouse Y":
                    return (s_MousePosition.y - s_LastMousePosition.y) * 0.1f;
                case "Mouse ScrollWheel":
                    return s_ScrollDelta.y * 0.1f;
            }
            // An axis name that is neither set nor built in gives 0 here; Unity throws an
            // ArgumentException for an axis the input manager does not define.
            return 0f;
        }

        private static float Keys(KeyCode a, KeyCode b) { return s_Held.Contains(a) || s_Held.Contains(b) ? 1f : 0f; }

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static Vector2 mouseScrollDelta { get { return s_ScrollDelta; } }
        public static bool anyKey { get { return s_Held.Count > 0 || s_ButtonsHeld.Count > 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0 || s_ButtonsDown.Count > 0; } }
        public static string inputString { get { return s_InputString; } }
        public static string[] GetJoystickNames() { return (string[])s_JoystickNames.Clone(); }

        private static readonly Dictionary<string, KeyCode> s_Names = BuildNames();

        private static Dictionary<string, KeyCode> BuildNames()
        {
            var d = new Dictionary<string, KeyCode>();
            for (char c = 'a'; c <= 'z'; c++) d[c.ToString()] = KeyCode.A + (c - 'a');
            for (int i = 0; i <= 9; i++) { d[i.ToString()] = KeyCode.Alpha0 + i; d["[" + i + "]"] = KeyCode.Keypad0 + i; }
            for (int i = 1; i <= 15; i++) d["f" + i] = KeyCode.F1 + (i - 1);
            for (int i = 0; i <= 6; i++) d["mouse " + i] = KeyCode.Mouse0 + i;
            for (int i = 0; i <= 19; i++) d["joystick button " + i] = KeyCode.JoystickButton0 + i;
            d["up"] = KeyCode.UpArrow; d["down"] = KeyCode.DownArrow; d["left"] = KeyCode.LeftArrow; d["right"] = KeyCode.RightArrow;
            d["space"] = KeyCode.Space; d["return"] = KeyCode.Return; d["enter"] = KeyCode.KeypadEnter; d["escape"] = KeyCode.Escape;
            d["tab"] = KeyCode.Tab; d["backspace"] = KeyCode.Backspace; d["delete"] = KeyCode.Delete; d["insert"] = KeyCode.Insert;
            d["home"] = KeyCode.Home; d["end"] = KeyCode.End; d["page up"] = KeyCode.PageUp; d["page down"] = KeyCode.PageDown;
            d["left shift"] = KeyCode.LeftShift; d["right shift"] = KeyCode.RightShift;
            d["left ctrl"] = KeyCode.LeftControl; d["right ctrl"] = KeyCode.RightControl;
            d["left alt"] = KeyCode.LeftAlt; d["right alt"] = KeyCode.RightAlt;
            d["left cmd"] = KeyCode.LeftCommand; d["right cmd"] = KeyCode.RightCommand;
            d["caps lock"] = KeyCode.CapsLock; d["numlock"] = KeyCode.Numlock; d["scroll lock"] = KeyCode.ScrollLock;
            d["pause"] = KeyCode.Pause; d["print screen"] = KeyCode.Print; d["menu"] = KeyCode.Menu;
            d["`"] = KeyCode.BackQuote; d["-"] = KeyCode.Minus; d["="] = KeyCode.Equals; d["["] = KeyCode.LeftBracket;
            d["]"] = KeyCode.RightBracket; d["\\"] = KeyCode.Backslash; d[";"] = KeyCode.Semicolon; d["'"] = KeyCode.Quote;
            d[","] = KeyCode.Comma; d["."] = KeyCode.Period; d["/"] = KeyCode.Slash;
            d["[+]"] = KeyCode.KeypadPlus; d["[-]"] = KeyCode.KeypadMinus; d["[*]"] = KeyCode.KeypadMultiply;
            d["[/]"] = KeyCode.KeypadDivide; d["[.]"] = KeyCode.KeypadPeriod; d["equals"] = KeyCode.KeypadEquals;
            return d;
        }

        private static KeyCode KeyFromName(string name)
        {
            KeyCode k;
            if (name != null && s_Names.TryGetValue(name, out k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
