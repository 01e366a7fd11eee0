using UnityEngine;



/// <summary>
/// Every second toggles a navmesh cut on or off from the rigidbody state, so the cut only carves
/// the mesh while the object stands still, and can spawn scary points while it moves.
/// </summary>
public class NavMeshCutController : MonoBehaviour
{
    public enum Mode
    {
        MinRigidbodyVelocity = 0,
        RigidbodyNotKinematic,
        _MAX
    };

    [SerializeField] Mode m_iMode;
    [SerializeField] float m_fMinVelocity = .1f;
    [SerializeField] bool m_bSpawnScaryPointsWhenMoving = true;
    [SerializeField] float m_fScaryPointTime = 2f;
    [SerializeField] float m_fScaryPointRange = 10f;

    Pathfinding.NavmeshCut m_NMC;
    Rigidbody m_RB;

    private float m_fNMC_Timer = 1f;

    private void Awake()
    {
        m_RB = (Rigidbody)GetComponent(typeof(Rigidbody));
        m_NMC = (Pathfinding.NavmeshCut)GetComponent(typeof(Pathfinding.NavmeshCut));

        // A random first delay spreads the refreshes of many instances over different frames.
        m_fNMC_Timer = Random.Range(.2f, 1.2f);
    }

    void Update()
    {
        // Distribute the NMC update temporary load over several frames
        m_fNMC_Timer -= Time.deltaTime;
        if (m_fNMC_Timer <= 0f)
        {
            // Later refreshes run about once per second, not every frame.
            m_fNMC_Timer = 1f;
            Refresh();
        }
    }

    void Refresh()
    {
        switch (m_iMode)
        {
            // Compares the speed magnitude, so at the default 0.1 a body drifting at 0.05 keeps
            // its cut.
            case Mode.MinRigidbodyVelocity:
                // Enable NMC only if RB velocity is low
                m_NMC.enabled = m_RB.velocity.magnitude <= m_fMinVelocity;
                break;

            case Mode.RigidbodyNotKinematic:
                // Enable NMC only if RB is not kinematic
                m_NMC.enabled = !m_RB.isKinematic;
                break;
        }

        // Scary points?
        if (!m_NMC.enabled && m_bSpawnScaryPointsWhenMoving)
        {
            // Create a scary point for vegetation
            ScaryPoint.SpawnScaryPoint(transform.position, m_fScaryPointTime, m_fScaryPointRange, ScaryPoint.SourceType.TRACTOR);
        }
    }
}
