// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin); it draws nothing, buttons are never pressed and fields return their input.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3 }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public GUIStyle() { }

        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }

        public override string ToString() { return string.Format("GUIStyle '{0}'", name); }
    }

    public sealed class GUILayoutOption
    {
    }

    public class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }

        public static void Box(Rect position, string text) { }

        public static bool Toggle(Rect position, bool value, string text) { return value; }
    }

    public class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
    }
}
