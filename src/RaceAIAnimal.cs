/*
 * Drives an AI racing animal toward the current target gate in one of two modes, chosen by
 * CustomAIPath.MovementDrivenByRB. Update turns the flattened direction to the gate into steering
 * and acceleration targets and flags jumps near jump-over gates. UpdateRiding then smooths those
 * targets. In rigidbody mode it writes animator floats, raycasts the ground under front and back
 * probes to pitch and lift the animal, and yaws the transform, while FixedUpdate applies drive,
 * drag, anti-slip and jump forces from _inputDir. In the other mode the smoothed input goes to an
 * MAnimal. Init caches components and schedules DelayedSetup 0.2 s later; OnRestored turns off the
 * effectors that setup enabled.
 */
using UnityEngine;
using MalbersAnimations;
using MalbersAnimations.Controller;

public class RaceAIAnimal : RaceAI
{
    /// <summary>
    /// Scales the lateral dot product before clamping to ±1.2: with across 0.2 and TurnMul 1, 0.2 *
    /// 3.5 = 0.7.
    /// </summary>
    [SerializeField]
    private float m_fSteeringMul = 3.5f;
    /// <summary>
    /// Horizontal distance to a jump-over gate at or below which Jump is triggered.
    /// </summary>
    [SerializeField]
    private float m_fJumpDistance = 2.5f;
    [SerializeField]
    private float m_fIKFakePhysicsMul = 1f;

    private AIAnimal2_0 m_Animal = null;
    private Rigidbody m_AnimalRB = null;
    private CustomAIPath _customAIPath = null;
    private MalbersAnimations.Controller.MAnimal _mAnimal = null;
    private AnimalHealth _animalHealth;
    private Animator _animalAnimator;
    private Vector3 m_vTo = Vector3.zero;
    private Vector3 m_vInitPos = Vector3.zero;
    private int _speedFloatAnimator = Animator.StringToHash("Speed");
    private int _rotFloatAnimator = Animator.StringToHash("Rot");
    private int _layerMaskGround;
    private float m_fSteering;
    private float m_fAcceleration;
    private bool m_bStop = false;
    private float m_fAcross;
    private float m_fAlong;
    private float _steerLeftToRight;
    private bool _slow;
    private float _x;
    private float _y;
    /// <summary>
    /// Kept within 0.4..1 by UpdateRiding; it scales the drive force and animator speed and picks
    /// the turn multiplier between 2 and 0.8.
    /// </summary>
    private float _velocityLerp = 1f;

    private Transform _parentOfRaycasts;
    private Transform _front;
    private Transform _back;
    private Vector3 _inputDir;
    private float _aboveGround;
    private float _frontDistance;
    private float _backDistance;
    private bool _frontRaycastActive;
    private bool _backRaycastActive;


    /// <summary>
    /// Degrees per second of yaw when the animator's Rot value is 1.
    /// </summary>
    private const float _rotationSpeed = 130f;

    private bool m_bJump = false;

    /// <summary>
    /// Seconds after a jump during which ground raycasts are skipped, so the body counts as
    /// airborne and falls under gravity.
    /// </summary>
    private float m_fJumpRaycastLockTime;
    /// <summary>
    /// Seconds until another jump may fire; Jump sets it to 2.
    /// </summary>
    private float m_fJumpCooldown;

    private FakePhysicsObject[] m_FakePhysicsEffectors = null;

    private Vector3 m_vPreviousVelocity = Vector3.zero;
    private Vector3 m_vVelocityDiff = Vector3.zero;
    
    #region Unity Methods
    protected override void Update()
    {
        base.Update();
        // While locked, input is zeroed and UpdateRiding does not run, so animator values and
        // rigidbody settings keep their last state.
        if(m_bLocked)
        {
            m_bStop = true;
            m_fAcceleration = m_fSteering = 0f;
            return;
        }

        // After finishing, zero targets still pass through UpdateRiding, so the smoothed input
        // ramps down instead of snapping to zero.
        if(m_bFinished)
        {
            m_bStop = true;
            m_fAcceleration = m_fSteering = 0f;
            UpdateRiding();
            return;
        }

        // Height is dropped so only heading counts; along and across are the cosines of the gate
        // direction against forward and right.
        m_vTo = m_TargetGate.GetCenterForAI() - m_Animal.transform.position; m_vTo.y = 0;
        m_fAlong = Vector3.Dot(m_vTo.normalized, m_Animal.transform.forward);
        m_fAcross = Vector3.Dot(m_vTo.normalized, m_Animal.transform.right);
        // A gate behind or level steers hard to its side at half throttle; Mathf.Sign returns 1
        // for 0, so a gate dead behind turns right.
        if(m_fAlong <= 0)
        {            
            m_fAcross = Mathf.Sign(m_fAcross);
            m_fAcceleration = 0.5f;
        }
        else
        {
            m_bStop = false;
            m_fAcceleration = m_TargetGate.SpeedMul;
        }
        // Example: across 0.5, mul 3.5, TurnMul 1 gives 1.75, clamped to 1.2.
        m_fSteering = Mathf.Clamp(m_fAcross * m_fSteeringMul * m_TargetGate.TurnMul, -1.2f, 1.2f);
        if (m_fJumpCooldown > 0)
        {
            m_fJumpCooldown -= Time.deltaTime;
        }
        else
        {
            // Fires only once the cooldown has run out, on a jump-over gate, with no jump pending
            // and within m_fJumpDistance.
            if (m_TargetGate.IsJumpOver && m_bJump == false && m_vTo.magnitude <= m_fJumpDistance)
            {
                Jump();
            }
        }

        UpdateRiding();
        // Effectors are only collected in rigidbody mode by DelayedSetup, so fake physics runs
        // only in that mode.
        if (_customAIPath.MovementDrivenByRB)
        {
            UpdateFakePhysics();
        }
    }

    /// <summary>
    /// Sets a flag consumed once by FixedUpdate in rigidbody mode or by UpdateRiding in MAnimal
    /// mode.
    /// </summary>
    private void Jump()
    {     
        m_bJump = true;
        m_fJumpCooldown = 2f;
        m_fJumpRaycastLockTime = 1f;
        Debug.Log(">>>> AI Jumps");
    }

    private void FixedUpdate()
    {
        if (m_bLocked)
        {
            return;
        }

        if(_customAIPath.MovementDrivenByRB)
        {
            // Forward drive scaled by smoothed throttle _y, CustomSpeed and steroid level plus
            // one, then damped by _velocityLerp.
            Vector3 v = _inputDir * 500 * m_Animal.CustomSpeed * (m_Animal.GetLevelOfSteroids() + 1);
            v *= _velocityLerp;
            m_AnimalRB.AddForce(v);

            // Horizontal drag proportional to velocity, four times stronger when stopping.
            Vector3 vMas = -m_AnimalRB.velocity;
            vMas.y = 0;
            if (!m_bStop)
            {
                m_AnimalRB.AddForce(vMas * 100f);
            }
            else
            {
                m_AnimalRB.AddForce(vMas * 400f);
            }

            Vector3 vv = m_AnimalRB.velocity;
            vv.y = 0;
            Vector3 hippoRight = m_Animal.transform.right;
            hippoRight.y = 0;

            // Signed lateral speed; the opposing force cancels sideways sliding, e.g. 2 m/s to the
            // right gives a force of 200 to the left.
            float sideSlip = Vector3.Dot(vv.normalized, hippoRight.normalized) * vv.magnitude;
            m_AnimalRB.AddForce(-hippoRight.normalized * sideSlip * 100f);

            // The pending jump is cleared here, so the upward force is applied on a single physics
            // step.
            if (m_bJump)
            {
                m_bJump = false;
                m_AnimalRB.AddForce(Vector3.up * m_Animal.JumpForce * 10000f);
                Debug.Log(">>>> AI Jump force");
            }
        }

        
    }

    #endregion

    public override void Init(Race r)
    {
        base.Init(r);

        m_Animal = GetComponentInParent<AIAnimal2_0>();
        m_AnimalRB = m_Animal.GetComponent<Rigidbody>();
        m_vInitPos = m_Animal.transform.position;

        // The preset lookup here is keyed by the RidingBikeActivity type.
        ActivityPreset a = Player.Instance.ActivityPresetsByActivityType[typeof(RidingBikeActivity)];

        _customAIPath = m_Animal.GetComponent<CustomAIPath>();
        _animalHealth = m_Animal.GetComponent<AnimalHealth>();
        _animalAnimator = m_Animal.GetComponent<Animator>();
        _aboveGround = m_Animal.RidingAboveGround;
        // In rigidbody mode gravity is off and Y is frozen, because BasedOnTwoVectors sets the
        // height; UpdateRiding later switches both while airborne.
        if (_customAIPath.MovementDrivenByRB)
        {
            _front = m_Animal.FrontRidingRay;
            _back = m_Animal.BackRidingRay;
            _parentOfRaycasts = m_Animal.BackRidingRay.parent;

            m_AnimalRB.useGravity = false;
            m_AnimalRB.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
        }
        else
        {
            _mAnimal = m_Animal.GetComponent<MAnimal>();
        }
        _layerMaskGround = Utils.ms_iLayerMask_Terrain;
        Invoke(nameof(DelayedSetup), 0.2f);
    }

    /// <summary>
    /// Starts riding, then disables AIAnimal2_0 and CustomAIPath so this class alone moves the
    /// animal; the path is cleared and CanMove set before disabling.
    /// </summary>
    private void DelayedSetup()
    {
        m_Animal.StartRiding();
        m_Animal.enabled = false;
        _customAIPath.NullPath();
        _customAIPath.ChangePhysicsMaterialToMove();
        _customAIPath.CanMove = true;
        _customAIPath.enabled = false;
        _animalHealth.EnableLegColliders(false);

        if (_customAIPath.MovementDrivenByRB)
        {
            // Passing true includes inactive children.
            m_FakePhysicsEffectors = m_Animal.GetComponentsInChildren<FakePhysicsObject>(true);
            foreach(FakePhysicsObject o in m_FakePhysicsEffectors)
            {
                o.enabled = true;
            }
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

    /// <summary>
    /// Only rigidbody mode enabled effectors, so only that mode disables and drops them.
    /// </summary>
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
    /// <summary>
    /// Smooths _x and _y toward the targets at 5 units per second, so 0 to 1 takes 0.2 s, then
    /// drives the chosen mode.
    /// </summary>
    private void UpdateRiding()
    {
        _slow = false;
        float newX = m_fSteering;
        float newY = m_fAcceleration;
        _x = Mathf.MoveTowards(_x, newX, Time.deltaTime * 5);
        _y = Mathf.MoveTowards(_y, newY, Time.deltaTime * 5);
        if (_customAIPath.MovementDrivenByRB)
        {
            // Keeps only the yaw of the probe parent, so the front and back probes don't swing
            // with the body's pitch.
            Quaternion angle = _parentOfRaycasts.rotation;
            angle = Quaternion.Euler(0f, angle.eulerAngles.y, 0f);
            _parentOfRaycasts.rotation = angle;

            if (_slow || _y < 0f)
            {
                _velocityLerp -= Time.deltaTime;
            }
            else
            {
                _velocityLerp += Time.deltaTime;
            }
            _velocityLerp = Mathf.Clamp(_velocityLerp, 0.4f, 1f);
            // Lower _velocityLerp turns harder: 0.4 gives 2, 1 gives 0.8.
            float customMul = Mathf.Lerp(2f, 0.8f, _velocityLerp);

            _inputDir = m_Animal.transform.forward * _y;

            float rot = _animalAnimator.GetFloat(_rotFloatAnimator);
            // Rot moves at most 4 per second toward _x * customMul, e.g. _x 1.2 at full lerp
            // targets 0.96.
            rot = Mathf.MoveTowards(rot, _x * customMul, Time.deltaTime * 4);

            float speed = _y * _velocityLerp;            
            _animalAnimator.SetFloat(_speedFloatAnimator, speed);
            _animalAnimator.SetFloat(_rotFloatAnimator, rot);

            Ray frontRay = new Ray(_front.position, Vector3.down);
            Ray backRay = new Ray(_back.position, Vector3.down);
            Vector3 frontPoint = Vector3.zero;
            Vector3 backPoint = Vector3.zero;

            float distanceBase = 1.6f;
            if (m_fJumpRaycastLockTime <= 0)
            {
                if (Physics.Raycast(frontRay, out RaycastHit frontHit, distanceBase, _layerMaskGround))
                {
                    _frontDistance = frontHit.distance;
                    frontPoint = frontHit.point;
                    _frontRaycastActive = true;
                }
                else
                {
                    // On a miss the distance falls back to _aboveGround and the point to the ray
                    // end 1.6 below the probe, so BasedOnTwoVectors still gets nonzero points.
                    _frontDistance = _aboveGround;
                    frontPoint = frontRay.origin + Vector3.down * distanceBase;
                    _frontRaycastActive = false;
                }

                if (Physics.Raycast(backRay, out RaycastHit backHit, distanceBase, _layerMaskGround))
                {
                    _backDistance = backHit.distance;
                    backPoint = backHit.point;
                    _backRaycastActive = true;
                }
                else
                {
                    backPoint = backRay.origin + Vector3.down * distanceBase;
                    Debug.DrawLine(backRay.origin, backRay.origin + backRay.direction * distanceBase, Color.red);
                    _backDistance = _aboveGround;
                    _backRaycastActive = false;
                }

                BasedOnTwoVectors(frontPoint, backPoint);
            }
            else // Because of jump
            {
                // During the lock both probes count as off the ground, which enables gravity
                // below.
                m_fJumpRaycastLockTime -= Time.deltaTime;
                _backRaycastActive = _frontRaycastActive = false;
            }



            // A hit on either probe holds the animal at the set height with Y frozen; no hits let
            // it fall freely.
            if (_backRaycastActive || _frontRaycastActive)
            {
                m_AnimalRB.useGravity = false;
                m_AnimalRB.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
            }
            else
            {
                m_AnimalRB.useGravity = true;
                m_AnimalRB.constraints = RigidbodyConstraints.FreezeRotation;
            }

            // Yaw goes straight to the transform: Rot 1 turns 130° per second.
            m_Animal.transform.Rotate(new Vector3(0, _rotationSpeed * Time.deltaTime * rot));
            return;
        }

        // MAnimal mode: with _slow cleared above, speed index 4 is chosen here.
        if (_slow)
        {
            _mAnimal.CurrentSpeedIndex = 1;
        }
        else
        {
            _mAnimal.CurrentSpeedIndex = 4;
        }
        
        // Stops only when both smoothed inputs have reached exactly zero.
        if(_x == 0 && _y == 0)
        {
            _mAnimal.StopMoving();
        }
        else
        {
            _mAnimal.MoveWorld(new Vector2(_x, _y));
        }   
        
        
        if(m_bJump)
        {
            _mAnimal.State_Activate(StateEnum.Jump);
            Debug.Log(">>> Horse jumps now");
            m_bJump = false;
        }
    }

    

    public void SetJumpDistance(float fJD)
    {
        m_fJumpDistance = fJD;
    }

    /// <summary>
    /// Per-frame velocity change is smoothed by 2 * smoothDeltaTime (about 0.033 at 60 fps) and
    /// negated, so attached objects swing against acceleration.
    /// </summary>
    private void UpdateFakePhysics()
    {
        Vector3 vDiff = m_AnimalRB.velocity - m_vPreviousVelocity;
        m_vPreviousVelocity = m_AnimalRB.velocity;
        m_vVelocityDiff = Vector3.Lerp(m_vVelocityDiff, vDiff, Time.smoothDeltaTime * 2f);

        foreach(FakePhysicsObject o in m_FakePhysicsEffectors)
        {
            o.SetAppliedVelocity(-m_vVelocityDiff * m_fIKFakePhysicsMul);
        }
    }

    /// <summary>
    /// Pitches the body along the back-to-front ground line at up to 45° per second, with roll
    /// zeroed. It eases height toward the midpoint plus _aboveGround at fixedDeltaTime * 7, which
    /// is 0.14 of the gap at 0.02 s. It returns early if either point is the zero vector.
    /// </summary>
    private void BasedOnTwoVectors(Vector3 front, Vector3 back)
    {
        if (front == Vector3.zero || back == Vector3.zero) return;

        Vector3 diff = front - back;
        Debug.DrawLine(back, front + diff, Color.yellow);
        Quaternion rotationToTarget = Quaternion.FromToRotation(m_Animal.transform.forward, diff.normalized) * m_Animal.transform.rotation;
        rotationToTarget.eulerAngles = new Vector3(rotationToTarget.eulerAngles.x, rotationToTarget.eulerAngles.y, 0f);
        m_Animal.transform.rotation = Quaternion.RotateTowards(m_Animal.transform.rotation, rotationToTarget, Time.smoothDeltaTime * 45f);

        float newY = Vector3.Lerp(back, front, 0.5f).y;
        Vector3 pos = m_Animal.transform.position;
        pos.y = newY + _aboveGround;
        m_Animal.transform.position = Vector3.Lerp(m_Animal.transform.position, pos, Time.fixedDeltaTime * 7f);
    }
}
