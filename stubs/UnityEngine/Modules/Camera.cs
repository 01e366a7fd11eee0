// Stand-in for the Unity engine: Camera (the projection maths for real; it renders nothing), Light and the other scene renderers' helpers.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4,
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2,
        DeferredShading = 3,
    }

    public enum OpaqueSortMode
    {
        Default = 0,
        FrontToBack = 1,
        NoDistanceSort = 2,
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_All = new List<Camera>();
        private Matrix4x4? m_Projection;
        private Matrix4x4? m_WorldToCamera;
        private float? m_Aspect;

        public Camera() { lock (s_All) s_All.Add(this); }

        private static List<Camera> Live()
        {
            lock (s_All)
            {
                s_All.RemoveAll(c => (object)c == null || c == null);
                return new List<Camera>(s_All);
            }
        }

        private bool IsActive { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Live())
                    if (c.IsActive && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public static Camera current { get; internal set; }

        public static Camera[] allCameras
        {
            get
            {
                var r = Live().FindAll(c => c.IsActive);
                r.Sort((a, b) => a.depth.CompareTo(b.depth));
                return r.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool allowDynamicResolution { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public OpaqueSortMode opaqueSortMode { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public float stereoSeparation { get; set; } = 0.022f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public int scaledPixelWidth { get { return pixelWidth; } }
        public int scaledPixelHeight { get { return pixelHeight; } }

        public float aspect
        {
            get
            {
                if (m_Aspect.HasValue) return m_Aspect.Value;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; }
        }
        public void ResetAspect() { m_Aspect = null; }

        private float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                float n = nearClipPlane, f = farClipPlane;
                Matrix4x4 m = new Matrix4x4();
                if (orthographic)
                {
                    float h = orthographicSize, w = h * aspect;
                    m.m00 = 1f / w; m.m11 = 1f / h; m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    float t = 1f / TanHalfFov;
                    m.m00 = t / aspect; m.m11 = t; m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
            set { m_Projection = value; }
        }
        public void ResetProjectionMatrix() { m_Projection = null; }
        public Matrix4x4 nonJitteredProjectionMatrix { get { return projectionMatrix; } set { projectionMatrix = value; } }

        // The camera looks down its -z in camera space (OpenGL convention), as in the engine.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (m_WorldToCamera.HasValue) return m_WorldToCamera.Value;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
            }
            set { m_WorldToCamera = value; }
        }
        public void ResetWorldToCameraMatrix() { m_WorldToCamera = null; }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
        public Matrix4x4 previousViewProjectionMatrix { get { return projectionMatrix * worldToCameraMatrix; } }

        public Vector3 velocity { get { return Vector3.zero; } }

        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        public bool RenderToCubemap(RenderTexture cubemap) { return false; }
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            rect = other.rect; targetTexture = other.targetTexture; depthTextureMode = other.depthTextureMode;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }

        // ---- Conversions between world, viewport and screen, for real ----

        /// <summary>A point in camera space (x right, y up, z forward distance) to viewport coordinates.</summary>
        private Vector3 CameraToViewport(Vector3 c)
        {
            if (orthographic)
            {
                float h = orthographicSize, w = h * aspect;
                return new Vector3(c.x / w * 0.5f + 0.5f, c.y / h * 0.5f + 0.5f, c.z);
            }
            float th = TanHalfFov, z = c.z;
            if (z == 0f) z = 1e-6f;
            return new Vector3(c.x / (z * th * aspect) * 0.5f + 0.5f, c.y / (z * th) * 0.5f + 0.5f, c.z);
        }

        private Vector3 ViewportToCamera(Vector3 v)
        {
            float x = v.x * 2f - 1f, y = v.y * 2f - 1f;
            if (orthographic)
            {
                float h = orthographicSize, w = h * aspect;
                return new Vector3(x * w, y * h, v.z);
            }
            float th = TanHalfFov;
            return new Vector3(x * th * aspect * v.z, y * th * v.z, v.z);
        }

        private Vector3 WorldToCameraSpace(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }
        private Vector3 CameraSpaceToWorld(Vector3 c) { return transform.position + transform.rotation * c; }

        public Vector3 WorldToViewportPoint(Vector3 position) { return CameraToViewport(WorldToCameraSpace(position)); }
        public Vector3 ViewportToWorldPoint(Vector3 position) { return CameraSpaceToWorld(ViewportToCamera(position)); }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToCamera(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 origin = CameraSpaceToWorld(near);
            Vector3 dir = orthographic ? transform.forward : (transform.rotation * near).normalized;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3,
        Rectangle = 3,
        Disc = 4,
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2,
    }

    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2,
    }

    public enum LightmapBakeType
    {
        Realtime = 4,
        Baked = 2,
        Mixed = 1,
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float colorTemperature { get; set; } = 6570f;
        public bool useColorTemperature { get; set; }
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public float shadowNearPlane { get; set; } = 0.2f;
        public int cullingMask { get; set; } = -1;
        public LightRenderMode renderMode { get; set; }
        public Texture cookie { get; set; }
        public float cookieSize { get; set; } = 10f;
        public Flare flare { get; set; }
        public LightmapBakeType lightmapBakeType { get; set; } = LightmapBakeType.Realtime;
    }

    public class Flare : Object { }

    public class LensFlare : Behaviour
    {
        public Flare flare { get; set; }
        public float brightness { get; set; } = 1f;
        public float fadeSpeed { get; set; } = 3f;
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class Skybox : Behaviour
    {
        public Material material { get; set; }
    }

    public class Projector : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public float fieldOfView { get; set; } = 60f;
        public float aspectRatio { get; set; } = 1f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 10f;
        public int ignoreLayers { get; set; }
        public Material material { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public float intensity { get; set; } = 1f;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public int resolution { get; set; } = 128;
        public bool boxProjection { get; set; }
        public int importance { get; set; } = 1;
        public Texture customBakedTexture { get; set; }
        public Texture bakedTexture { get; set; }
        public Texture texture { get { return customBakedTexture ?? bakedTexture; } }
        public Bounds bounds { get { return new Bounds(transform.position + center, size); } }
        private int m_RenderId;
        public int RenderProbe() { return ++m_RenderId; }
        public int RenderProbe(RenderTexture targetTexture) { return ++m_RenderId; }
        public bool IsFinishedRendering(int renderId) { return true; }
    }

    public enum LODFadeMode
    {
        None = 0,
        CrossFade = 1,
        SpeedTree = 2,
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public class LODGroup : Component
    {
        private LOD[] m_Lods = new LOD[0];
        private int m_Forced = -1;

        public bool enabled { get; set; } = true;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int lodCount { get { return m_Lods.Length; } }
        public LODFadeMode fadeMode { get; set; }
        public bool animateCrossFading { get; set; }
        public static float crossFadeAnimationDuration { get; set; } = 0.5f;

        public LOD[] GetLODs() { return (LOD[])m_Lods.Clone(); }
        public void SetLODs(LOD[] lods) { m_Lods = lods != null ? (LOD[])lods.Clone() : new LOD[0]; }
        public void RecalculateBounds() { }
        public void ForceLOD(int index) { m_Forced = index; }
        internal int forcedLOD { get { return m_Forced; } }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawMesh(Mesh mesh, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion), Vector3 scale = default(Vector3)) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion), Vector3 scale = default(Vector3)) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
        public static void DrawGUITexture(Rect screenRect, Texture texture) { }
    }

    public static class Graphics
    {
        public static RenderTexture activeColorBuffer { get { return RenderTexture.active; } }

        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
        public static void SetRenderTarget(RenderTexture rt, int mipLevel) { RenderTexture.active = rt; }
        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { RenderTexture.active = colorBuffer.m_Owner; }
        public static void SetRenderTarget(RenderBuffer[] colorBuffers, RenderBuffer depthBuffer)
        {
            RenderTexture.active = colorBuffers != null && colorBuffers.Length > 0 ? colorBuffers[0].m_Owner : null;
        }
        public static void CopyTexture(Texture src, Texture dst) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;
        public const int LINE_STRIP = 2;

        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }
        public static bool wireframe { get; set; }
        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void LoadPixelMatrix() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void TexCoord3(float x, float y, float z) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void Color(Color c) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Viewport(Rect pixelRect) { }
        public static void Flush() { }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public bool dynamic { get { return true; } }
        public int fontSize { get; set; } = 16;
        public int lineHeight { get { return fontSize; } }
        public string[] fontNames { get; set; } = new string[0];
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { var f = new Font(fontname); f.fontSize = size; return f; }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) { var f = new Font(fontnames.Length > 0 ? fontnames[0] : ""); f.fontNames = fontnames; f.fontSize = size; return f; }
        public static string[] GetOSInstalledFontNames() { return new string[0]; }
        public bool HasCharacter(char c) { return true; }
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
    }
}

namespace UnityEngine
{
    /// <summary>Text drawn in the world by a mesh renderer: it holds its text and looks.</summary>
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public float offsetZ { get; set; }
        public float tabSize { get; set; } = 4f;
        public bool richText { get; set; } = true;
    }
}
