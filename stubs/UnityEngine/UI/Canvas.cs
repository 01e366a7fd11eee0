// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (namespace UnityEngine).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;

        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
    }

    public sealed class CanvasRenderer : Component
    {
        /// <summary>
        /// SetAlpha ignores its argument in this stub, while Unity applies the alpha to the
        /// geometry this renderer draws.
        /// </summary>
        public void SetAlpha(float alpha) { }
    }

    public sealed class RectTransformUtility
    {
        private RectTransformUtility() { }

        // The rectangle of a RectTransform in its own local space (from rect, as laid out).
        private static bool ScreenToLocal(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 local)
        {
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
            {
                local = Vector3.zero;
                return false;
            }
            local = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            if (rect == null)
                return false;
            if (cam == null)
            {
                // Screen space overlay: world units are pixels; project onto the rectangle's plane.
                Vector3 normal = rect.rotation * Vector3.back;
                Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                float denom = Vector3.Dot(Vector3.forward, normal);
                if (Mathf.Abs(denom) < 1e-6f)
                    return false;
                float t = Vector3.Dot(rect.position - origin, normal) / denom;
                worldPoint = origin + Vector3.forward * t;
                return true;
            }
            Ray ray = cam.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter))
                return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 local;
            bool ok = ScreenToLocal(rect, screenPoint, cam, out local);
            localPoint = ok ? new Vector2(local.x, local.y) : Vector2.zero;
            return ok;
        }
    }
}
