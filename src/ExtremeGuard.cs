/*
 * Watches a GameObject's position and, once it leaves the playable volume, recovers it by one of
 * four modes chosen in the inspector. Awake caches the Rigidbody and the transform. OnEnable,
 * OnDisable and OnDestroy keep the guard registered with ExtremeGuardManager only while it is
 * enabled. Each Tick runs CheckPos, which, when monitoring is on, tests the position against the
 * world floor and extents and calls RecoverNow on a breach. Nothing in this class calls Tick
 * itself, so checks happen only as often as an outside caller invokes it.
 */
using UnityEngine;

public class ExtremeGuard : MonoBehaviour
{
    public enum RecoveryMode
    {
        PutBackOnTerrain = 0,
        Destroy,
        PutBackToAwakePos,
        Deactivate
    }

    [SerializeField]
    private RecoveryMode m_iRecoveryMode;

    [Tooltip("How much to offset above terrain hit point. Basically difference between pivot.y and lowest collider point")]
    [SerializeField]
    private float m_fTerrainPositioningOffset;

    private Transform m_MyTransform;
    private Rigidbody m_RB;

    /// <summary>
    /// Applied per axis to absolute coordinates, so the allowed box spans -2300 to 2300 on x, y and
    /// z, and the floor below cuts y off at 0.
    /// </summary>
    private const float ms_fMaxWorldExtents = 2300f;
    private const float ms_fWorldBottom = 0f;
    /// <summary>
    /// Shared by every guard: the PutBackToAwakePos branch moves objects here rather than to any
    /// stored per-instance position.
    /// </summary>
    private static Vector3 ms_vSaveSpot = new Vector3(-315f, 113f, 350f);

    private void Awake()
    {
        m_RB = GetComponent<Rigidbody>();

        RefreshAwakePos();
    }

    public void Tick()
    {
        CheckPos();
    }

    public void RefreshAwakePos()
    {
        // Only the Transform reference is cached and no position is stored, so CheckWorldPosition
        // always reads the live position.
        m_MyTransform = transform;
    }

    private void OnDrawGizmosSelected()
    {
        // Shows where the lowest collider point should land: the line ends at the spot that
        // touches terrain once PutBackOnTerrain adds the offset back.
        Gizmos.DrawLine(transform.position, transform.position + Vector3.down * m_fTerrainPositioningOffset);
        Gizmos.DrawWireSphere(transform.position + Vector3.down * m_fTerrainPositioningOffset, 0.2f);
    }

    private void CheckPos()
    {
        if (m_bMonitorWorldPosition)
        {
            CheckWorldPosition();
            return;
        }
    }

    private void RecoverNow()
    {
        if (m_iRecoveryMode == RecoveryMode.Destroy)
        {
            Debug.Log(name + " will be destroyed now.");
            DestroyNow();
        }
        else if (m_iRecoveryMode == RecoveryMode.PutBackOnTerrain)
        {
            // The ray starts 2000 units up at the object's x and z and reaches 3000 units down, to
            // y = -1000, so terrain anywhere in that band can be hit even if the object fell below
            // it.
            float XStart = 2000f;
            Vector3 vStart = transform.position;
            vStart.y = XStart;

            RaycastHit[] aHits = Physics.RaycastAll(vStart, Vector3.down, XStart + 1000f, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore);

            if (aHits.Length > 0)
            {
                // RaycastAll returns hits in no guaranteed order, so the choice of hit is left to
                // Utils.GetClosestRaycastHit.
                RaycastHit hitClosest = Utils.GetClosestRaycastHit(ref aHits);

                transform.position = hitClosest.point + Vector3.up * m_fTerrainPositioningOffset;

                Debug.Log(name + " was put on terrain at " + transform.position);
            }
            else
            {
                // With no terrain hit, the object lands within 3 units on x and z of a fixed
                // fallback point, so objects recovered together do not all land on one exact spot.
                float X = Random.Range(-3f, 3f);
                float Z = Random.Range(-3f, 3f);

                Vector3 _vNewPos = new Vector3(-315f, 113f, 350f) + new Vector3(X, 0f, Z);

                transform.position = _vNewPos + Vector3.up * m_fTerrainPositioningOffset;

                Debug.Log(string.Format("{0} was put to special place: {1}", name, _vNewPos));
            }

            // Rotation is reset in every repositioning branch, and Utils.ZeroRigidbody is applied
            // only when Awake found a Rigidbody.
            transform.rotation = Quaternion.identity;

            if (m_RB)
            {
                Utils.ZeroRigidbody(m_RB);
            }
        }
        else if (m_iRecoveryMode == RecoveryMode.PutBackToAwakePos)
        {
            transform.position = ms_vSaveSpot;
            transform.rotation = Quaternion.identity;

            if (m_RB)
            {
                Utils.ZeroRigidbody(m_RB);
            }

            Debug.Log(name + " was put at safe spot " + transform.position);
        }
        else if (m_iRecoveryMode == RecoveryMode.Deactivate)
        {
            // Deactivating fires OnDisable, which removes this guard from the manager.
            gameObject.SetActive(false);
        }
    }

    private void DestroyNow()
    {
        Destroy(gameObject);
    }

    [SerializeField]
    private bool m_bMonitorWorldPosition = true;

    private bool CheckWorldPosition()
    {
        // The floor test comes first, so any y below 0, e.g. y = -0.5, recovers at once; the
        // extents test then catches large positive y such as 2300.
        if (m_MyTransform.position.y < ms_fWorldBottom)
        {
            RecoverNow();
            return true;
        }

        // x, y and z are tested against ±2300. For example, z = -2300 triggers recovery.
        if (Mathf.Abs(m_MyTransform.position.x) >= ms_fMaxWorldExtents || Mathf.Abs(m_MyTransform.position.y) >= ms_fMaxWorldExtents || Mathf.Abs(m_MyTransform.position.z) >= ms_fMaxWorldExtents)
        {
            RecoverNow();
            return true;
        }

        return false;
    }

    void OnEnable()
    {
        ExtremeGuardManager.Instance.AddToBase(this);
    }

    void OnDisable()
    {
        ExtremeGuardManager.Instance.RemoveFromBase(this);
    }

    void OnDestroy()
    {
        ExtremeGuardManager.Instance.RemoveFromBase(this);
    }
}
