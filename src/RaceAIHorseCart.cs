/*
 * Steers an AI horse pulling a cart toward the target gate using MAnimal speed indexes rather than
 * a continuous throttle. Update picks a speed index from the gate, or 1 when the gate is not
 * ahead, plus a clamped steering value. UpdateRiding steps the MAnimal index one per frame toward
 * it and moves along the cart's forward bent by steering; UpdateFakePhysics then passes the
 * smoothed velocity change to effectors. Init takes the horse and MAnimal from the parent Cart and
 * schedules DelayedSetup.
 */
using UnityEngine;

public class RaceAIHorseCart : RaceAI
{
    [SerializeField]
    private float m_fSteeringMul = 3.5f;
    [SerializeField]
    private float m_fIKFakePhysicsMul = 1f;
    
    private AIAnimal2_0 m_Animal = null;
    private Rigidbody m_AnimalRB = null;
    private CustomAIPath _customAIPath = null;
    private Cart m_Cart = null;
    private MalbersAnimations.Controller.MAnimal m_MAnimal = null;
    private AnimalHealth _animalHealth;
    private Animator _animalAnimator;
    private Vector3 m_vTo = Vector3.zero;
    private Vector3 m_vInitPos = Vector3.zero;
    private float m_fSteering;
    private int m_iSpeedID;
    private bool m_bStop = false;
    private float m_fAcross;
    private float m_fAlong;
    private float _steerLeftToRight;

    /// <summary>
    /// Lateral bend per speed index, less at higher speeds. Entry 0 is never read because Move runs
    /// only for indexes above 0, and a gate SpeedID above 4 would index past the end.
    /// </summary>
    private float[] m_fSteeringMuls = new float[] { 0f, 2f, 1.6f, 1.2f, 0.8f };

    private Vector3 m_vPreviousVelocity = Vector3.zero;
    private Vector3 m_vVelocityDiff = Vector3.zero;

    private FakePhysicsObject[] m_FakePhysicsEffectors = null;

    #region Unity Methods
    protected override void Update()
    {
        base.Update();
        // Locked clears the target index but skips UpdateRiding, so the MAnimal index is not
        // stepped here.
        if (m_bLocked)
        {
            m_bStop = true;
            m_fSteering = 0f;
            m_iSpeedID = 0;            
            return;
        }

        if (m_bFinished)
        {
            m_bStop = true;
            m_fSteering = 0;
            m_iSpeedID = 0;
            UpdateRiding();            
            return;
        }

        m_vTo = m_TargetGate.GetCenterForAI() - m_Animal.transform.position; m_vTo.y = 0;
        m_fAlong = Vector3.Dot(m_vTo.normalized, m_Animal.transform.forward);
        m_fAcross = Vector3.Dot(m_vTo.normalized, m_Animal.transform.right);
        
        // A gate behind or level steers hard to its side at speed index 1.
        if (m_fAlong <= 0)
        {
            m_fAcross = Mathf.Sign(m_fAcross);
            m_iSpeedID = 1;
        }
        else
        {
            m_bStop = false;
            m_iSpeedID = m_TargetGate.SpeedID;
        }
        m_fSteering = Mathf.Clamp(m_fAcross * m_fSteeringMul * m_TargetGate.TurnMul, -1.2f, 1.2f);

        UpdateRiding();
        // Runs on every frame that is neither locked nor finished, reading the array filled by
        // DelayedSetup.
        UpdateFakePhysics();
    }

    

    #endregion

    public override void Init(Race r)
    {
        base.Init(r);
        m_Cart = GetComponentInParent<Cart>();
        m_MAnimal = m_Cart.GetMAnimal();
        m_Animal = m_Cart.Horse;
        m_AnimalRB = m_Animal.GetComponent<Rigidbody>();
        m_vInitPos = m_Animal.transform.position;

        _customAIPath = m_Animal.GetComponent<CustomAIPath>();
        _animalHealth = m_Animal.GetComponent<AnimalHealth>();
        _animalAnimator = m_Animal.GetComponent<Animator>();

        m_Cart.SetActive(true);
        Invoke(nameof(DelayedSetup), 0.2f);
    }

    /// <summary>
    /// Collects effectors including inactive children and enables them.
    /// </summary>
    private void DelayedSetup()
    {
        m_FakePhysicsEffectors = m_Animal.GetComponentsInChildren<FakePhysicsObject>(true);
        foreach (FakePhysicsObject o in m_FakePhysicsEffectors)
        {
            o.enabled = true;
        }       
    }

    public override void OnStarted()
    {
        base.OnStarted();    
    }

    public override void OnFinished()
    {
        base.OnFinished();
    }

    public override void OnRestored()
    {
        base.OnRestored();
        if (_customAIPath.MovementDrivenByRB)
        {
            foreach (FakePhysicsObject o in m_FakePhysicsEffectors)
            {
                o.enabled = false;
            }
            m_FakePhysicsEffectors = null;
        }
    }
    private void UpdateRiding()
    {
        // The speed index moves one step per frame toward m_iSpeedID.
        if (m_MAnimal.CurrentSpeedIndex < m_iSpeedID)
        {
            m_MAnimal.SpeedUp();
        }
        else if (m_MAnimal.CurrentSpeedIndex > m_iSpeedID)
        {
            m_MAnimal.SpeedDown();
        }

        if (m_iSpeedID > 0)
        {
            // Example: index 2 with steering 1 gives forward plus 1.6 right, normalized to about
            // 58° right.
            Vector3 dir = m_Cart.transform.forward;
            dir += m_Cart.transform.right * m_fSteering * m_fSteeringMuls[m_iSpeedID];
            m_MAnimal.Move(dir.normalized);
        }
        else if (m_iSpeedID == -1)
        {
            m_MAnimal.MoveWorld(new Vector2(m_fSteering, -1));
        }
    }

    private void UpdateFakePhysics()
    {
        Vector3 vDiff = m_AnimalRB.velocity - m_vPreviousVelocity;
        m_vPreviousVelocity = m_AnimalRB.velocity;
        m_vVelocityDiff = Vector3.Lerp(m_vVelocityDiff, vDiff, Time.smoothDeltaTime * 2f);

        foreach (FakePhysicsObject o in m_FakePhysicsEffectors)
        {
            o.SetAppliedVelocity(-m_vVelocityDiff * m_fIKFakePhysicsMul);
        }
    }
}
