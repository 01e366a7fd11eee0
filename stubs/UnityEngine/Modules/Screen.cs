// Stand-in for the Unity engine: Screen, Resolution, Cursor, QualitySettings, SystemInfo, Display and RenderSettings (held values).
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
    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value { get { return denominator == 0 ? 0.0 : (double)numerator / denominator; } }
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
        public RefreshRate refreshRateRatio
        {
            get { return new RefreshRate { numerator = (uint)m_RefreshRate, denominator = 1 }; }
            set { m_RefreshRate = (int)Math.Round(value.value); }
        }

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
        public static float dpi { get { return 96f; } }
        public static Resolution currentResolution { get { return s_Current; } }
        public static Resolution[] resolutions { get { return (Resolution[])s_Resolutions.Clone(); } }
        public static FullScreenMode fullScreenMode { get { return s_Mode; } set { s_Mode = value; } }
        public static bool fullScreen
        {
            get { return s_Mode != FullScreenMode.Windowed; }
            set { s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }
        public static Rect safeArea { get { return new Rect(0f, 0f, s_Width, s_Height); } }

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

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2,
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3,
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2,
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
        public static void DecreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(s_Level - 1); }

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static float shadowDistance { get; set; } = 150f;
        public static int shadowCascades { get; set; } = 4;
        public static int masterTextureLimit { get; set; }
        public static int globalTextureMipmapLimit { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static bool softParticles { get; set; }
        public static bool realtimeReflectionProbes { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = "00000000000000000000000000000000";
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get; set; } = "PC";
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get; set; } = "CPU";
        public static int systemMemorySize { get; set; } = 16384;
        public static string graphicsDeviceName { get; set; } = "Stand-in graphics device";
        public static string graphicsDeviceVersion { get; set; } = "Stand-in 1.0";
        public static int graphicsMemorySize { get; set; } = 4096;
        public static bool supportsComputeShaders { get { return false; } }
    }

    public class Display
    {
        private static Display[] s_Displays = { new Display() };
        public static Display[] displays { get { return s_Displays; } }
        public static Display main { get { return s_Displays[0]; } }
        public bool active { get; private set; } = true;
        public int renderingWidth { get { return Screen.width; } }
        public int renderingHeight { get { return Screen.height; } }
        public int systemWidth { get { return Screen.currentResolution.width; } }
        public int systemHeight { get { return Screen.currentResolution.height; } }
        public void Activate() { active = true; }
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3,
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
    }
}

namespace UnityEngine.Device
{
    /// <summary>The device's screen: on a desktop it is the same as UnityEngine.Screen.</summary>
    public static class Screen
    {
        public static int width { get { return UnityEngine.Screen.width; } }
        public static int height { get { return UnityEngine.Screen.height; } }
        public static float dpi { get { return UnityEngine.Screen.dpi; } }
        public static Resolution currentResolution { get { return UnityEngine.Screen.currentResolution; } }
        public static Resolution[] resolutions { get { return UnityEngine.Screen.resolutions; } }
        public static FullScreenMode fullScreenMode { get { return UnityEngine.Screen.fullScreenMode; } set { UnityEngine.Screen.fullScreenMode = value; } }
        public static bool fullScreen { get { return UnityEngine.Screen.fullScreen; } set { UnityEngine.Screen.fullScreen = value; } }
        public static void SetResolution(int width, int height, bool fullscreen) { UnityEngine.Screen.SetResolution(width, height, fullscreen); }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { UnityEngine.Screen.SetResolution(width, height, fullscreenMode); }
    }
}
