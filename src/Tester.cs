using UnityEngine;

public class Tester : MonoBehaviour
{
    [SerializeField] GameObject m_TestSubject;
    [SerializeField] Transform[] m_Rakes;
    [SerializeField] Transform[] m_Targets;

    /// <summary>
    /// The rakes are snapped to their targets before the chains refresh, so the chains read this
    /// frame's positions.
    /// </summary>
    VehicleChainConnection[] m_VCCs;
    // Start is called before the first frame update
    void Start()
    {
        // Init stuff
        Cursor.visible = false;
       
        m_VCCs = m_TestSubject.GetComponentsInChildren<VehicleChainConnection>();

        // The test subject must hold an Animator in its children.
        m_TestSubject.GetComponentInChildren<Animator>().SetBool("Cultivating", true);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void LateUpdate()
    {
        // The targets must have at least as many entries as the rakes.
        for(int i = 0; i < m_Rakes.Length; i++)
        {
            m_Rakes[i].position = m_Targets[i].position;
        }

        // Refresh all chain connections
        for(int i = 0; i < m_VCCs.Length; i++)
        {
            m_VCCs[i].Refresh();
        }
    }

    public void OnTestCollision(TesterCollider collider)
    {

    }
}
