// Stand-in for the Unity engine: Camera (the projection maths for real; it renders nothing), Light and the other scene renderers' helpers.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        Depth = 1,
        DepthNormals = 2,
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

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public bool allowMSAA { get; set; } = true;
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

        /// <summary>
        /// Unity renders the camera into its target here; in this stub the call does nothing and no
        /// image is produced.
        /// </summary>
        public void Render() { }

        // ---- Between the screen and the world, for real ----

        /// <summary>A viewport point (z: distance in front of the camera) to camera space (x right, y up, z forward).</summary>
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

        private Vector3 CameraSpaceToWorld(Vector3 c) { return transform.position + transform.rotation * c; }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToCamera(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 origin = CameraSpaceToWorld(near);
            Vector3 dir = orthographic ? transform.forward : (transform.rotation * near).normalized;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        private int m_RenderId;
        /// <summary>
        /// Unity renders the probe's cubemap and returns an id for that render; here only a rising
        /// counter is returned and nothing is rendered.
        /// </summary>
        public int RenderProbe() { return ++m_RenderId; }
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

        public int lodCount { get { return m_Lods.Length; } }

        public LOD[] GetLODs() { return (LOD[])m_Lods.Clone(); }
        public void SetLODs(LOD[] lods) { m_Lods = lods != null ? (LOD[])lods.Clone() : new LOD[0]; }
        /// <summary>
        /// Both are empty here: Unity recalculates the group's bounds from its renderers and forces
        /// the given LOD level, but in this stub no LOD is ever chosen or shown.
        /// </summary>
        public void RecalculateBounds() { }
        public void ForceLOD(int index) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// These draw nothing in this stub; in Unity they draw gizmos in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Unity copies source into dest, through the material's shader when one is given; here
        /// dest is left untouched.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { RenderTexture.active = colorBuffer.m_Owner; }
        public static void SetRenderTarget(RenderBuffer[] colorBuffers, RenderBuffer depthBuffer)
        {
            RenderTexture.active = colorBuffers != null && colorBuffers.Length > 0 ? colorBuffers[0].m_Owner : null;
        }
    }

    public static class GL
    {
        public const int TRIANGLE_STRIP = 5;

        /// <summary>
        /// Every GL call here is empty, so immediate-mode drawing leaves no trace; Unity issues
        /// these to the graphics device.
        /// </summary>
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord2(float x, float y) { }
    }

    public class Font : Object
    {
        public Font() { }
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
    }
}
