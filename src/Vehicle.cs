/*
 * Vehicle activation and hand pulling are passed on to the sibling WheelDriftHelper. Activating a
 * vehicle clears its auto brakes and deactivating sets them, while pulling frees the wheels or
 * stops them.
 */
using UnityEngine;

public class Vehicle : MonoBehaviour
{
    WheelDriftHelper m_WDH;

    protected virtual void Awake()
    {
        // Every method below uses this reference, so a missing WheelDriftHelper makes each of them
        // throw.
        m_WDH = GetComponent<WheelDriftHelper>();
    }

    public virtual void SetActive(bool b, Transform tUser)  //When using the vehicle
    {
        m_WDH.AutoBrakes = !b;
    }

    public virtual void SetActive(bool b, Transform tUser, Transform tConnector)   //Vehicle used as connector
    {
        m_WDH.AutoBrakes = !b;
    }

    public virtual void SetActive(bool b)
    {
        m_WDH.AutoBrakes = !b;
    }

    public virtual void OnHandPullingStarted()
    {
        m_WDH.SetFree();
    }

    public virtual void OnHandPullingCanceled()
    {
        m_WDH.SetAutobrakesAndStop();
    }
}
