using UnityEngine;

/// <summary>
/// Apply to temporary debris(e.g. wood bits)
/// to protect them from causing undesired physical interactions
/// </summary>
public class TemporaryCollisionReaction : MonoBehaviour
{
    float m_fLifeTime = 2f;
    bool m_bDestroyOnCollision = true;
    Collider m_ColToIgnore;

    /// <summary>
    /// Initialize the settings for this debri
    /// </summary>
    /// <param name="fLifeTime"></param>
    /// <param name="bDestroyOnCollision"></param>
    /// <param name="colToIgnore"></param>
    public void Init(float fLifeTime, bool bDestroyOnCollision, Collider colToIgnore)
    {
        m_fLifeTime = fLifeTime;
        m_bDestroyOnCollision = bDestroyOnCollision;
        m_ColToIgnore = colToIgnore;
        if (colToIgnore != null)
        {
            // The debris's own collider is required here, and it ignores the given collider until
            // it first hits something else.
            Physics.IgnoreCollision(GetComponent<Collider>(), m_ColToIgnore);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Live?
        m_fLifeTime -= Time.deltaTime;
        if (m_fLifeTime < 0f)
        {
            // Commit suicide!
            Destroy(this);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Tell the other components on this object that a collision is happening
        gameObject.SendMessage("OnCollisionExternalCall", collision, SendMessageOptions.DontRequireReceiver);

        if (m_bDestroyOnCollision)
        {
            // Commit suicide at the first collision!
            Destroy(this);
        }
        else if(m_ColToIgnore != null)
        {
            // Once it has touched something, collisions with the ignored collider are restored.
            Physics.IgnoreCollision(GetComponent<Collider>(), m_ColToIgnore, false);
        }
    }
}
