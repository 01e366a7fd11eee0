/*
 * Steers an AI bike toward the current target gate by feeding throttle and steering to Bike each
 * frame and showing them on the handlebar and pedal animators. Init sets up the bike from the
 * RidingBikeActivity preset and records its start position; while locked the bike is held stopped
 * there, and once finished it brakes. OnCheatAttempt can move a near-stationary bike to its gate.
 */
using UnityEngine;

public class RaceAIBicycle : RaceAI
{
    /// <summary>
    /// Steering is clamped to ±1: across 0.3 with TurnMul 1 gives 0.6.
    /// </summary>
    [SerializeField]
    private float m_fSteeringMul = 2f;

    private Bike m_Bike = null;
    private Rigidbody m_BikeRB = null;
    private Vector3 m_vTo = Vector3.zero;
    private Vector3 m_vInitPos = Vector3.zero;
    private int _steerFloatAnimator = Animator.StringToHash("SteeringLeftToRight");
    private int _bikeSpeedFloatAnimator = Animator.StringToHash("BikeSpeed");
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
        // While locked, velocity is zeroed and the bike is pinned to its start position every
        // frame.
        if(m_bLocked)
        {
            m_Bike.Stop();
            Utils.ZeroRigidbody(m_BikeRB);
            m_Bike.transform.position = m_vInitPos;
            return;
        }

        if(m_bFinished)
        {
            m_Bike.UpdateForwardBackwardMovement(0f);
            m_Bike.UpdateSidewayMovement(0f);
            m_Bike.Brake("RaceOver");            
            UpdateRiding();
            return;
        }        

        m_vTo = m_TargetGate.GetCenterForAI() - m_Bike.transform.position; m_vTo.y = 0;
        m_fAlong = Vector3.Dot(m_vTo.normalized, m_Bike.transform.forward);
        m_fAcross = Vector3.Dot(m_vTo.normalized, m_Bike.transform.right);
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

        m_Bike.UpdateForwardBackwardMovement(m_fAcceleration);
        m_Bike.UpdateSidewayMovement(m_fSteering);

        UpdateRiding();
    }
    #endregion

    

    public override void Init(Race r)
    {
        base.Init(r);

        m_Bike = GetComponentInParent<Bike>();
        ActivityPreset a = Player.Instance.ActivityPresetsByActivityType[typeof(RidingBikeActivity)];
        m_Bike.Initialize(a as RidingBikeActivityPreset, 0.95f);
        m_BikeRB = m_Bike.GetComponent<Rigidbody>();
        m_vInitPos = m_Bike.transform.position;        
    }

    public override void OnStarted()
    {
        base.OnStarted();
    }

    public override void OnFinished()
    {
        base.OnFinished();
    }

    /// <summary>
    /// Teleports only when not locked and at 1 or less speed. The camera must face along the
    /// bike-to-player direction, so the bike is behind the view, and the player must be farther
    /// from the gate than its width.
    /// </summary>
    protected override void OnCheatAttempt()
    {
        base.OnCheatAttempt();
        if(!m_bLocked && m_Bike.CurrentVelocity <= 1f)
        {
            Vector3 playerToBike = Player.Instance.transform.position - m_Bike.transform.position;            
            if(Vector3.Dot(CameraController.Instance.transform.forward, playerToBike.normalized) > 0f && 
                Vector3.Distance(Player.Instance.transform.position, m_TargetGate.transform.position) > m_TargetGate.Width)
            {
                m_Bike.transform.position = m_TargetGate.transform.position;
                m_Bike.transform.rotation = m_TargetGate.transform.rotation;
            }
        }
    }

    private void UpdateRiding()
    {
        // Brakes while stopping or once submersion reaches 0.3.
        if (m_bStop || (m_Bike.GetSubmersion() >= 0.3f))
        {
            m_Bike.Brake("Activity");
        }

        _steerLeftToRight = m_fSteering;
        // Maps steering -1..1 onto 0..1: -1 gives 0, 0.5 gives 0.75.
        m_Bike.HandlebarAnimator.SetFloat(_steerFloatAnimator, (_steerLeftToRight + 1) / 2);
        m_Bike.PedalsAnimator.SetFloat(_bikeSpeedFloatAnimator, m_fAcceleration);
    }
}
