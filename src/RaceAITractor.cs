/*
 * Drives an AI tractor toward the target gate through the Tractor's throttle-brake, steering and
 * gear controls. While locked it holds the tractor at its start position. Once finished it keeps
 * throttle-brake at -1 with centred steering. Otherwise it steps the gear once per frame toward
 * the gate's SpeedID.
 */
using UnityEngine;

public class RaceAITractor : RaceAI
{
    [SerializeField]
    private float m_fSteeringMul = 2f;

    private Tractor m_Tractor = null;
    private Rigidbody m_TractorRB = null;
    private Vector3 m_vTo = Vector3.zero;
    private Vector3 m_vInitPos = Vector3.zero;

    private float m_fSteering;
    
    private float m_fAcceleration;
    private bool m_bStop = false;
    private float m_fAcross;
    private float m_fAlong;
    private float _steerLeftToRight;

    #region Unity Methods
    protected override void Update()
    {
        base.Update();

        // While locked, velocity is zeroed and the rigidbody is pinned to its start position each
        // frame.
        if(m_bLocked)
        {
            m_Tractor.SetThrottleBrake(-1f);
            m_Tractor.SetSteering(0);
            Utils.ZeroRigidbody(m_TractorRB);
            m_TractorRB.transform.position = m_vInitPos;
            return;
        }

        if(m_bFinished)
        {
            m_Tractor.SetThrottleBrake(-1f);
            m_Tractor.SetSteering(0);
            return;
        }

        m_vTo = m_TargetGate.GetCenterForAI() - m_Tractor.transform.position; m_vTo.y = 0;
        m_fAlong = Vector3.Dot(m_vTo.normalized, m_Tractor.transform.forward);
        m_fAcross = Vector3.Dot(m_vTo.normalized, m_Tractor.transform.right);
        // A gate behind or level steers hard to its side at half throttle.
        if(m_fAlong <= 0)
        {
            m_fAcross = Mathf.Sign(m_fAcross);
            m_fAcceleration = 0.5f;
        }
        else
        {
            m_fAcceleration = m_TargetGate.SpeedMul;
        }
        m_fSteering = Mathf.Clamp(m_fAcross * m_fSteeringMul * m_TargetGate.TurnMul, -1f, 1f);
        m_Tractor.SetThrottleBrake(m_fAcceleration);
        m_Tractor.SetSteering(m_fSteering);
        // One gear step per frame toward the gate's SpeedID.
        if(m_Tractor.GetGear() < m_TargetGate.SpeedID)
        {
            m_Tractor.OnGearUp();
        }
        else if(m_Tractor.GetGear() > m_TargetGate.SpeedID)
        {
            m_Tractor.OnGearDown();
        }
    }
    #endregion

    

    public override void Init(Race r)
    {
        base.Init(r);

        m_Tractor = GetComponentInParent<Tractor>();
        m_TractorRB = m_Tractor.GetComponent<Rigidbody>();
        m_vInitPos = m_Tractor.transform.position;
        // Invoked by name string, 0.2 s after Init.
        Invoke("DelayedInit", 0.2f);
    }

    /// <summary>
    /// Activates the tractor and hands its rigidbody to physics.
    /// </summary>
    private void DelayedInit()
    {
        m_Tractor.SetActive(true, null);
        m_TractorRB.isKinematic = false;
    }

    public override void OnStarted()
    {
        base.OnStarted();
    }

    public override void OnFinished()
    {
        base.OnFinished();
    }



}
