// Stand-in for the Unity engine: Screen, Resolution, Cursor, QualitySettings, Display and RenderSettings (held values).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    [Serializable]
    public struct Resolution
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;
        [SerializeField] private int m_RefreshRate;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public int refreshRate { get { return m_RefreshRate; } set { m_RefreshRate = value; } }

        public override string ToString() { return m_Width + " x " + m_Height + " @ " + m_RefreshRate + "Hz"; }
    }

    public static class Screen
    {
        private static Resolution s_Current = Make(1920, 1080, 60);
        private static int s_Width = 1920, s_Height = 1080;
        private static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;

        private static Resolution Make(int w, int h, int hz)
        {
            var r = new Resolution(); r.width = w; r.height = h; r.refreshRate = hz; return r;
        }

        /// <summary>
        /// A fixed list of five modes; in Unity it lists the modes that the connected monitor
        /// supports.
        /// </summary>
        private static Resolution[] s_Resolutions =
        {
            Make(1280, 720, 60), Make(1366, 768, 60), Make(1600, 900, 60), Make(1920, 1080, 60), Make(2560, 1440, 60),
        };

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static Resolution currentResolution { get { return s_Current; } }
        public static Resolution[] resolutions { get { return (Resolution[])s_Resolutions.Clone(); } }
        public static FullScreenMode fullScreenMode { get { return s_Mode; } set { s_Mode = value; } }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            // The new size and mode take effect at once here; Unity applies a resolution switch
            // only when the current frame finishes.
            s_Width = width; s_Height = height; s_Mode = fullscreenMode;
            if (fullscreenMode != FullScreenMode.Windowed)
                s_Current = Make(width, height, preferredRefreshRate > 0 ? preferredRefreshRate : s_Current.refreshRate);
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2,
    }

    public static class QualitySettings
    {
        private static int s_Level = 3;

        public static string[] names { get; set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = Math.Max(0, Math.Min(index, names.Length - 1));
        }

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 150f;
        public static int masterTextureLimit { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}

namespace UnityEngine.Device
{
    /// <summary>The device's screen: on a desktop it is the same as UnityEngine.Screen.</summary>
    public static class Screen
    {
    }
}
