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

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3,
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

        private static Resolution[] s_Resolutions =
        {
            Make(1280, 720, 60), Make(1366, 768, 60), Make(1600, 900, 60), Make(1920, 1080, 60), Make(2560, 1440, 60),
        };

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static Resolution currentResolution { get { return s_Current; } }
        public static Resolution[] resolutions { get { return (Resolution[])s_Resolutions.Clone(); } }
        public static FullScreenMode fullScreenMode { get { return s_Mode; } set { s_Mode = value; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { SetResolution(width, height, fullscreenMode, 0); }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            s_Width = width; s_Height = height; s_Mode = fullscreenMode;
            if (fullscreenMode != FullScreenMode.Windowed)
                s_Current = Make(width, height, preferredRefreshRate > 0 ? preferredRefreshRate : s_Current.refreshRate);
        }

        /// <summary>For the host and the tests: the size of the stand-in screen and the resolutions it offers.</summary>
        public static void SetScreen(int width, int height, Resolution[] offered = null)
        {
            s_Width = width; s_Height = height;
            s_Current = Make(width, height, s_Current.refreshRate);
            if (offered != null) s_Resolutions = (Resolution[])offered.Clone();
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
        public static void IncreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(s_Level + 1); }

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 150f;
        public static int masterTextureLimit { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public class Display
    {
        private static Display[] s_Displays = { new Display() };
        public static Display[] displays { get { return s_Displays; } }
        public static Display main { get { return s_Displays[0]; } }
        public bool active { get; private set; } = true;
        public void Activate() { active = true; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Light sun { get; set; }
    }
}

namespace UnityEngine.Device
{
    /// <summary>The device's screen: on a desktop it is the same as UnityEngine.Screen.</summary>
    public static class Screen
    {
        public static int width { get { return UnityEngine.Screen.width; } }
        public static int height { get { return UnityEngine.Screen.height; } }
        public static Resolution currentResolution { get { return UnityEngine.Screen.currentResolution; } }
        public static Resolution[] resolutions { get { return UnityEngine.Screen.resolutions; } }
        public static FullScreenMode fullScreenMode { get { return UnityEngine.Screen.fullScreenMode; } set { UnityEngine.Screen.fullScreenMode = value; } }
        public static void SetResolution(int width, int height, bool fullscreen) { UnityEngine.Screen.SetResolution(width, height, fullscreen); }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { UnityEngine.Screen.SetResolution(width, height, fullscreenMode); }
    }
}
