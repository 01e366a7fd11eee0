/*
 * Implements a pullable seeder that a horse AI, a tractor or the player by hand can move. It holds
 * one kind of seed item in an ItemContainer and, while lowered and moving forward, sows a
 * rectangle ahead through CropManager. Awake prepares the rigidbody, container and raised state,
 * and Start registers with SaveFileManager and VehiclesManager. Connecting adds a SpringJoint to
 * the puller, and that joint is what IsConnected reports. Each active Update rebuilds a one-entry
 * command list, and OnExternalCommand indexes into it. Saving writes pose, puller IDs and contents
 * as tagged text, and PostLoad reconnects from the IDs read back.
 */
using System;
using System.Collections.Generic;
using MalbersAnimations.Controller;
using UnityEngine;

/// <summary>
/// The Connect interaction appears only when neither m_HorseAI nor m_Tractor is set, and PostLoad
/// restores at most one of them, so the shown paths attach a single puller at a time.
/// </summary>
public class Seeder : Vehicle, IInteractive, IJointConnectee, IFarmingMachine, IItemContainerOwner, ISaveObject
{
    // Fields
    [SerializeField] private float m_fMovementSpeedMul = 0.5f;
    public float m_fMinHorseDistance = 1.2f;
    public float m_fMaxHorseDistance = 3f;
    public float m_fLeaveDistance = 0.6f;
    /// <summary>
    /// DisconnectTractor moves the seeder back along its own forward axis by this many units after
    /// the joint is removed.
    /// </summary>
    public float m_fTractorDetachmentOffset = 1f;

    [Header("Seeding")]
    [SerializeField] private float m_fSeedDistanceInterval = 0.5f;
    /// <summary>
    /// Together with m_fSeedingHalfDepth this defines a rectangle around m_tSeedingCenter. With the
    /// defaults it is 6 units wide and 1.4 deep. The values go to CropManager.OnSowArea and are
    /// also drawn as gizmos.
    /// </summary>
    [SerializeField] private float m_fSeedingHalfWidth = 3f;
    [SerializeField] private float m_fSeedingHalfDepth = 0.7f;
    /// <summary>
    /// Not serialized, so the inspector cannot change it. It is only read through CapacityLimit.
    /// </summary>
    private int m_iMaxSeedCapacity = 1000;
    /// <summary>
    /// FixedUpdate multiplies this by the tractor's horizontal connector velocity. At 1.5 units/s
    /// the tractor gets 3000 units of force pushing backwards, applied only while seeding behind a
    /// tractor.
    /// </summary>
    [SerializeField] private float m_fDragForceWhenSeeding = 2000f;
    private Vector3 m_vMovementOffset = Vector3.zero;
    /// <summary>
    /// Position at the last sowing step, not at the last frame, so small per-frame moves add up.
    /// SetActive(true) resets it to the current position.
    /// </summary>
    private Vector3 m_vPrevPos = Vector3.zero;
    private Vector3 m_vToHorse = Vector3.zero;

    // Animator
    private int _speedFloatAnimator = Animator.StringToHash("Speed");
    /// <summary>
    /// Animator parameter hashes are computed once here so the per-frame SetFloat/SetBool calls
    /// avoid string lookups.
    /// </summary>
    private int _seedingSpeedFloatAnimator = Animator.StringToHash("SeedingSpeed");
    private int _bladeSpeedFloatAnimator = Animator.StringToHash("BladeSpeed");
    private int _seederDownBoolAnimator = Animator.StringToHash("SeederDown");

    /// <summary>
    /// Scratch vectors reused each frame to avoid locals.
    /// </summary>
    Vector3 m_vVel = Vector3.zero;
    Vector3 m_vConnectorSpeed = Vector3.zero;
    Vector3 m_vToPlayer = Vector3.zero;
    
    #region Inspector Fields
    [Header("General")]
    [SerializeField] private Animator m_Animator;
    [SerializeField] private WheelCollider[] m_WheelColliders;
    [SerializeField] private Transform[] m_Wheels;
    [SerializeField] private Transform m_tCenterOfMass;
    [SerializeField] private Transform m_tConnectionCheckPoint;
    [SerializeField] private Transform m_tSeedingCenter;
    [SerializeField] private Transform userTransform;
    [SerializeField] private GameObject m_StackCollectFX;
    [SerializeField] private AudioClip[] m_acCollectClips;
    [SerializeField] private Transform m_tStorageDetectionPoint;

    [Header("Audio")]
    [SerializeField] private AudioSource m_AudioSourceLoop;
    [SerializeField] private AudioSource m_AudioSourceGeneral;
    [SerializeField] private AudioClip m_acConnectClip;

    [Header("Physics")]
    [SerializeField] private Collider[] m_FrontColliders;

    [Header("Stripes")]
    [SerializeField] private Transform m_Rotor;
    [SerializeField] private Transform m_StripeLeft;
    [SerializeField] private Transform m_StripeRight;
    [SerializeField] private AnimationCurve m_StripeHangeCurve;
    [SerializeField] private AnimationCurve m_StripeBendCurve;
    #endregion

    #region Private
    // Private fields
    private bool m_bActive;
    private bool m_bStop;
    
    private GameObject m_User;
    private Rigidbody m_RB;
    private SpringJoint m_SJoint;
    private AIHorseV2_0 m_HorseAI;
    private Tractor m_Tractor;
    private MAnimal m_MAnimal;
    private GameObject m_ManualPuller;
    private AnimalCustomPathRootmotion m_CustomPath;

    /// <summary>
    /// Recomputed every Update by CheckIfFallenOver. It gates which interactions GetInteractions
    /// offers.
    /// </summary>
    private bool m_bFallenOver;
	/// <summary>
	/// Changed only through SetSeederDown, which keeps the animator's SeederDown bool in step with
	/// it.
	/// </summary>
	bool m_bSeedingNow;
    private float m_fSeedingSpeed;

    /// <summary>
    /// Enabled with the puller's transform and rear connector on connect, and disabled in Awake and
    /// on every disconnect.
    /// </summary>
    private VehicleConnectionLimitter m_VCL;

    private float m_fMovementSpeed;

    /// <summary>
    /// These four values are refreshed by UpdateElements each Update while a horse is attached.
    /// They are exposed through the GetHorse* getters and drive the strap bending in UpdateStripes.
    /// </summary>
    private float m_fToHorse;
    private float m_fHorseAngle;
    private int m_iHorseDir;
    private float m_fHorseAngularDot;

    /// <summary>
    /// Resolved again by SetupStripes on every horse connection, because the collar connection
    /// points belong to the specific horse.
    /// </summary>
    private Transform m_StripeEndpoint_L;
    private Transform m_StripeEndpoint_R;
    private Transform m_StripeMidpoint_L;
    private Transform m_StripeMidpoint_R;
    private Transform m_CollarConnection_L;
    private Transform m_CollarConnection_R;
    
    private float m_fVel;
    /// <summary>
    /// Puller save IDs read from a save string and consumed by PostLoad. A value of 0 means no
    /// puller of that kind.
    /// </summary>
    private int m_iHorseID;
    private int m_iTractorID;

    /// <summary>
    /// Rebuilt every active Update. Callers select a command by its index in this list, so an index
    /// is meaningful only against the latest rebuild.
    /// </summary>
    private List<string> m_sCommands = new List<string>();
    #endregion

    #region Properties
    public Transform UserTransform { get { return userTransform; } }
    /// <summary>
    /// Created lazily by GenerateItemContainer. Awake and both save paths call it so it exists
    /// before contents are read or written.
    /// </summary>
    public ItemContainer ItemContainer { get; private set; }
    #endregion

    /// <summary>
    /// base.Awake runs first so the Vehicle base is initialised before this class configures its
    /// own components.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_RB = GetComponent<Rigidbody>();
        // Rigidbody.centerOfMass is in the body's local space, so the marker's localPosition
        // matches it only when the marker is a direct child of this object.
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;

        m_VCL = GetComponent<VehicleConnectionLimitter>();
        // The connection limiter stays off until a tractor or horse is attached.
        m_VCL.Disable();

        // Starts raised so nothing is sown until a SeedingOn command lowers it.
        SetSeederDown(false);

        ShowStripes(false);
        GenerateItemContainer();
    }

    private void Start()
    {
        SendRequestID();
        AddMeToManager();
    }

    /// <summary>
    /// Per-frame driver. While active it handles distance-based sowing, animation speed, loop
    /// volume and the command list. It also refreshes horse geometry and the fallen-over check,
    /// even when inactive.
    /// </summary>
    private void Update()
    {
        if (m_bActive)
        {
            // Cleared every active frame so the list always holds exactly one command, at index 0.
            m_sCommands.Clear();
            
            if (m_bSeedingNow)
            {
                m_vMovementOffset = (transform.position - m_vPrevPos);
                // Only forward motion sows. When reversing, the dot is near -1, so the speed
                // becomes 0 and m_vPrevPos keeps its old value.
                if (Vector3.Dot(m_vMovementOffset.normalized, transform.forward) > 0f)
                {
                    // With the default interval of 0.5, SeedNow fires once the seeder is at least
                    // 0.5 units ahead of the last sowing point, and that point then moves to the
                    // current position.
                    if (m_vMovementOffset.magnitude >= m_fSeedDistanceInterval)
                    {
                        m_vPrevPos = transform.position;
                        SeedNow();
                    }

                    // Rigidbody speed scaled by m_fMovementSpeedMul. For example, 4 units/s with
                    // the default 0.5 gives an animator speed of 2.
                    m_fMovementSpeed = GetVelocity().magnitude * m_fMovementSpeedMul;
                }
                else
                {
                    m_fMovementSpeed = 0f;
                }


                m_Animator.SetFloat(_speedFloatAnimator, m_fMovementSpeed);
                // Volume grows linearly up to 0.5. A speed of 1.5 gives 0.25, and any speed of 3
                // or more gives 0.5.
                m_AudioSourceLoop.volume = 0.5f * Mathf.Clamp01(m_fMovementSpeed / 3f);
                
                m_sCommands.Add("SeedingOff");
            }
            else
            {
                m_sCommands.Add("SeedingOn");
            }
        }

        // Runs whether or not the seeder is active, as long as a horse is attached, so getters and
        // straps use current values.
        if (m_HorseAI != null)
        {
            UpdateElements();
        }

        // A tipped seeder detaches a horse here. A tractor stays attached.
        CheckIfFallenOver();
    }

    private void LateUpdate()
    {
        if (m_bActive)
        {
            // The wheel turns v*dt/r radians per frame, and this factor converts that to degrees.
            // For v=2, r=0.5 and dt=0.02 that is 0.08 rad, about 4.6 degrees.
            float fAngularDegreesPerSpeed = Time.smoothDeltaTime * Mathf.Rad2Deg;

            for (int i = 0; i < m_WheelColliders.Length; i++)
            {
                m_vVel = m_RB.GetPointVelocity(
                    m_WheelColliders[i].transform.position - transform.up * m_WheelColliders[i].radius);
                m_fVel = Vector3.Dot(m_vVel, transform.forward);
                m_Wheels[i].Rotate(Vector3.right * (m_fVel * fAngularDegreesPerSpeed / m_WheelColliders[i].radius));
            }
        }

        if (m_HorseAI)
        {
            // The rotor faces halfway between the horse's heading and the seeder's heading, so it
            // bends towards a turning horse.
            Vector3 vDir = 0.5f * (m_HorseAI.transform.forward + transform.forward);
            m_Rotor.rotation = Quaternion.LookRotation(vDir.normalized, transform.up);

            // Runs after the rotor rotation because UpdateStripes reads m_Rotor.forward.
            UpdateStripes();
        }
    }

    private void FixedUpdate()
    {
        // Extra drag is applied only to a tractor puller. A horse gets none.
        if (m_bActive && m_bSeedingNow)
        {
            if (m_Tractor)
            {
                m_vConnectorSpeed = m_Tractor.GetRB.GetPointVelocity(m_Tractor.RearConnector.position);
                // Y is zeroed so the drag resists ground travel only and not bouncing.
                m_vConnectorSpeed.y = 0f;
                m_Tractor.GetRB.AddForce(-m_fDragForceWhenSeeding * m_vConnectorSpeed);
            }
        }
    }

    /// <summary>
    /// This parameterless private overload is what OnDestroy calls. Calls with an argument
    /// elsewhere go to UnityEngine.Object.Destroy.
    /// </summary>
    private void Destroy()
    {
        RemoveMeFromManager();
    }

    private void OnDestroy()
    {
        Destroy();
    }

    /// <summary>
    /// Draws the back and front edges of the sowing rectangle, m_fSeedingHalfDepth behind and ahead
    /// of m_tSeedingCenter.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (m_tSeedingCenter != null)
        {
            Gizmos.DrawLine(
                m_tSeedingCenter.position - transform.right * m_fSeedingHalfWidth -
                transform.forward * m_fSeedingHalfDepth,
                m_tSeedingCenter.position + transform.right * m_fSeedingHalfWidth -
                transform.forward * m_fSeedingHalfDepth);

            Gizmos.DrawLine(
                m_tSeedingCenter.position - transform.right * m_fSeedingHalfWidth +
                transform.forward * m_fSeedingHalfDepth,
                m_tSeedingCenter.position + transform.right * m_fSeedingHalfWidth +
                transform.forward * m_fSeedingHalfDepth);
        }
    }

    /// <summary>
    /// A stack that touches the seeder is absorbed through Process if it holds an applicable item.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        ItemStack stack = collision.collider.GetComponent<ItemStack>();
        if (stack != null)
        {
            Process(stack);
            return;
        }
    }

    /// <summary>
    /// Moves the whole amount of one applicable item type from the stack, then stops. An item is
    /// accepted if the seeder already holds that type, or if the seeder is empty. Example: the
    /// seeder holds 20 of seed A and the stack has 5 of B and 10 of A. B is skipped because the
    /// seeder is not empty, and A is taken, giving 30. A zero count ends the scan.
    /// </summary>
    private void Process(ItemStack stack)
    {
        List<ItemData> stackItems = stack.ItemContainer.GetListOfItemsData();
        for (int i = 0; i < stackItems.Count; i++)
        {
            if (IsApplicableItem(stackItems[i]))
            {
                int iNumber = stack.GetNumberOfItems(stackItems[i]);
                if (iNumber == 0)
                {
                    return;
                }

                if (ItemContainer.GetNumberOfItems(stackItems[i]) > 0)
                {
                    ItemContainer.AddItemsFromData(stackItems[i], iNumber);
                    stack.ItemContainer.RemoveItemsByData(stackItems[i], iNumber);
                    if (stack.ItemContainer.GetNumberOfAllItems() == 0)
                    {
                        // Unity defers destruction to the end of the frame, so
                        // stack.transform.position below is still readable.
                        Destroy(stack.gameObject);
                    }

                    SpawnCollectFX(stack.transform.position);
                    return;
                }
                else
                {
                    if (ItemContainer.GetNumberOfAllItems() == 0)
                    {
                        ItemContainer.AddItemsFromData(stackItems[i], iNumber);
                        stack.ItemContainer.RemoveItemsByData(stackItems[i], iNumber);
                        SpawnCollectFX(stack.transform.position);

                        if (stack.ItemContainer.GetNumberOfAllItems() == 0)
                        {
                            Destroy(stack.gameObject);
                        }

                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// m_acCollectClips must be non-empty. The int Random.Range excludes its upper bound, so every
    /// index is valid.
    /// </summary>
    private void SpawnCollectFX(Vector3 vAt)
    {
        Instantiate(m_StackCollectFX).transform.position = vAt;
        m_AudioSourceGeneral.PlayOneShot(m_acCollectClips[UnityEngine.Random.Range(0, m_acCollectClips.Length)]);
    }

    public void ClearContents()
    {
        if (ItemContainer != null)
        {
            ItemContainer.RemoveAllItems();
        }
    }

    /// <summary>
    /// Invoked by the ResetVehicle interaction. It sets the seeder upright facing world +Z and
    /// leaves its position unchanged.
    /// </summary>
    private void Reset()
    {
        m_bFallenOver = false;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    private void CheckIfFallenOver()
    {
        // up.y of 0.2 or less means the seeder is tilted more than about 78 degrees from vertical.
        m_bFallenOver = transform.up.y <= 0.2f;
        if (m_bFallenOver && m_HorseAI != null)
        {
            DisconnectHorse();
        }
    }

    /// <summary>
    /// A free tractor is preferred. A horse is tried only when no tractor qualifies, and the player
    /// speaks Cart_NoHorse if neither is found.
    /// </summary>
    private void TryToConnect()
    {
        Tractor tractor = null;
        AIHorseV2_0 horse = null;
        
        if (TryToConnectTractor(ref tractor))
        {
            SetupTractor(tractor);
        }
        else
        {
            if (TryToConnectHorse(ref horse))
            {
                SetupHorse(horse);
            }
            else
            {
                Debug.Log("There is no pulling entity");
                Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
            }
        }
    }

    private bool TryToConnectTractor(ref Tractor tractor)
    {
        tractor = Tractor.DetectClosestTractorForConnection(m_tConnectionCheckPoint.position, transform, m_Tractor,
            2f,
            30f);
        // A detected tractor is accepted only if nothing else is already connected to it.
        if (tractor != null && tractor.Connectee == null)
        {
            return true;
        }

        return false;
    }

    private bool TryToConnectHorse(ref AIHorseV2_0 horse)
    {
        horse = AIHorseV2_0.DetectClosestHorseForConnection(m_tConnectionCheckPoint.position, transform, m_HorseAI, 2f,
            30f);
        if (horse != null && horse.Connectee == null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The joint goes on the tractor, anchored at its rear connector and tied to this rigidbody. A
    /// stiff spring with 0.1 units of slack makes the seeder follow closely. Unlike SetupHorse,
    /// this hides the front part and activates the seeder immediately.
    /// </summary>
    private void SetupTractor(Tractor tractor)
    {
        if (!ValidateTractor(tractor))
        {
            return;
        }

        m_Tractor = tractor;
        m_Tractor.OnConnectedWith(gameObject);
        m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = tractor.RearConnector.localPosition;
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0f, 0.47f, 1.55f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000;
        m_SJoint.damper = 1000;
        m_SJoint.minDistance = 0f;
        m_SJoint.maxDistance = .1f;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

        m_fSeedingSpeed = 0f;
        m_AudioSourceLoop.volume = 0f;

        EnableFrontPart(false);
        SetActive(true, null);

        m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);
    }

    /// <summary>
    /// Hands movement over to the joint. The horse AI is disabled and the custom path mover is
    /// disabled but left able to move. The straps are then resolved, shown and positioned.
    /// </summary>
    private void SetupHorse(AIHorseV2_0 ai)
    {
        if (!ValidateHorse(ai))
        {
            return;
        }

        m_HorseAI = ai;
        m_HorseAI.OnConnectedWith(gameObject);
        m_HorseAI.StopLeadingAnimal();

        m_CustomPath = ai.GetComponent<AnimalCustomPathRootmotion>();
        m_MAnimal = ai.GetComponent<MAnimal>();

        m_SJoint = m_HorseAI.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = new Vector3(0.33f, 0.55f, -0.3f);
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0, 0.26f, 2.27f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000;
        m_SJoint.damper = 1000;
        m_SJoint.minDistance = 0f;
        m_SJoint.maxDistance = .1f;

        if (m_HorseAI != null)
        {
            m_HorseAI.enabled = false;
        }

        if (m_CustomPath != null)
        {
            m_CustomPath.CanMove = true;
            m_CustomPath.enabled = false;
            m_CustomPath.SetSpeedSetID(1);
        }

        m_fSeedingSpeed = 0f;
        m_AudioSourceLoop.volume = 0f;
        m_Animator.SetFloat(_seedingSpeedFloatAnimator, m_fSeedingSpeed);

        EnableFrontPart(true);

        // SetupStripes must run before UpdateStripes, which dereferences the endpoint and collar
        // transforms it resolves.
        SetupStripes();
        ShowStripes(true);
        UpdateStripes();
        
        m_VCL.Enable(m_HorseAI.transform, m_HorseAI.RearConnector, true);
        
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
    }

    /// <summary>
    /// Undoes SetupHorse. It removes the joint, re-enables the horse AI and path mover with CanMove
    /// false, clears the horse references, hides the straps and disables the limiter. IsConnected
    /// becomes false once m_SJoint is null.
    /// </summary>
    public void DisconnectHorse()
    {
        Destroy(m_SJoint);
        m_SJoint = null;

        if (m_HorseAI)
        {
            m_HorseAI.enabled = true;
            m_HorseAI.OnDisconnected();
        }

        if (m_CustomPath)
        {
            m_CustomPath.CanMove = false;
            m_CustomPath.enabled = true;
            m_CustomPath.SetSpeedSetID(1);
        }

        m_HorseAI = null;
        m_CustomPath = null;
        m_MAnimal = null;

        EnableFrontPart(true);

        ShowStripes(false);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        
        m_VCL.Disable();
    }

    /// <summary>
    /// Dereferences m_Tractor, so it must only run while a tractor is attached. The Detach
    /// interaction and AutoDisconnect both check this first.
    /// </summary>
    public void DisconnectTractor()
    {
        Destroy(m_SJoint);
        m_SJoint = null;

        m_Tractor.Connectee = null;
        m_Tractor = null;

        SetActive(false, null);
        EnableFrontPart(true);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        
        m_VCL.Disable();

        transform.position -= transform.forward * m_fTractorDetachmentOffset;
    }

    private bool ValidateHorse(AIHorseV2_0 ai)
    {
        // A dot above 0.5 means the horse faces within 60 degrees of the seeder's heading. The
        // horse must also carry an AIHealth component.
        if (Vector3.Dot(ai.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongHorsePositioning");
            return false;
        }

        if (ai.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Dead)
        {
            Player.Instance.SpeakAbility.Speak("Cart_HorseDead");
            return false;
        }

        return true;
    }

    private bool ValidateTractor(Tractor tractor)
    {
        if (Vector3.Dot(tractor.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
            return false;
        }

        return true;
    }

    public AIHorseV2_0 Horse { get { return m_HorseAI; } }

    /// <summary>
    /// Deactivating applies 100 brake torque to each wheel and raises the seeder. Activating
    /// releases the brakes, resets the sowing origin and clears m_bStop. Passing a null tUser skips
    /// player setup.
    /// </summary>
    public override void SetActive(bool b, Transform tUser)
    {
        base.SetActive(b, tUser);
        m_bActive = b;

        m_Animator.SetFloat(_bladeSpeedFloatAnimator, 0f);

        for (int i = 0; i < m_WheelColliders.Length; i++)
        {
            m_WheelColliders[i].motorTorque = (b) ? 0.00001f : 0f;
            m_WheelColliders[i].brakeTorque = (b) ? 0 : 100f;
        }

        if (tUser != null)
        {
            m_User = tUser.gameObject;
            SetUpPlayer();
        }

        if (b)
        {
            m_bStop = false;

            m_vPrevPos = transform.position;
            m_vMovementOffset = Vector3.zero;
        }
        else
        {
            SetSeederDown(false);
        }
    }

    /// <summary>
    /// m_bStop stays true only when an MAnimal is attached.
    /// </summary>
    public void Stop()
    {
        m_bStop = true;
        if (m_MAnimal == null)
        {
            m_bStop = false;
        }
    }

    /// <summary>
    /// Compares headings on the horizontal plane. m_iHorseDir is +1 when the horse is to the
    /// seeder's right and -1 to its left. For a horse turned 30 degrees right, the angle is 30 and
    /// m_fHorseAngularDot is about sin 30 = 0.5.
    /// </summary>
    private void UpdateElements()
    {
        Vector3 vHorse = m_HorseAI.transform.forward;
        Vector3 vThis = transform.forward;
        vHorse.y = vThis.y = 0f;

        m_fHorseAngle = Vector3.Angle(vHorse.normalized, vThis.normalized);
        m_vToHorse = m_HorseAI.transform.position - transform.position;
        m_fToHorse = m_vToHorse.magnitude;
        
        Vector3 vHorseSideDir = transform.right;
        vHorseSideDir.y = 0f;

        m_iHorseDir = (int)Mathf.Sign(Vector3.Dot(m_vToHorse.normalized, vHorseSideDir.normalized));
        m_fHorseAngularDot = Vector3.Dot(vHorse.normalized, vHorseSideDir.normalized);
    }

    /// <summary>
    /// Offers CropManager the full stored count of the first item type. Only the amount it reports
    /// as sown is removed. An empty container makes the player speak and raises the seeder.
    /// </summary>
    private void SeedNow()
    {
        int count = ItemContainer.GetNumberOfAllItems();
        if (count > 0)
        {
            ItemData data = ItemContainer.GetFirstItemFromDictionary().ItemData;
            int seeded;
            CropManager.GetInstance().OnSowArea(data, m_tSeedingCenter, m_fSeedingHalfWidth, m_fSeedingHalfDepth, count,
                out seeded);
            if (seeded > 0)
            {
                ItemContainer.RemoveItemsByData(data, seeded);
            }
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Seeder_Empty");
            if (m_bSeedingNow)
            {
                SetSeederDown(false);
            }
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        m_vToPlayer = Player.Instance.transform.position - transform.position;
        // True when the player stands in front of the seeder's centre. This decides between
        // Connect, offered from the front, and Open, offered from behind.
        bool bSeeder = Vector3.Dot(m_vToPlayer.normalized, transform.forward) > 0f;
        
        // A fallen seeder offers only ResetVehicle and returns before any other option is added.
        if (m_bFallenOver)
        {
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
            return;
        }
        else
        {
            if (m_HorseAI != null)
            {
                list.Add(new Interaction("Use", typeof(SeederHorseDrivingActivity), gameObject));
                list.Add(new Interaction("Detach", null, gameObject, DisconnectHorse));
            }
            else if (m_Tractor != null)
            {
                list.Add(new Interaction("Detach", null, gameObject, DisconnectTractor));
            }
            else 
            {
                if (bSeeder)
                {
                    list.Add(new Interaction("Connect", null, gameObject, TryToConnect));
                }
            }
        }

        if (!bSeeder)
        {
            list.Add(new Interaction("Open", typeof(SeederSetupActivity), gameObject));
        }
    }

    /// <summary>
    /// Disables the user's movement input, physics and capsule collider. This method does not
    /// restore them.
    /// </summary>
    private void SetUpPlayer()
    {
        m_User.GetComponent<InputBasedMovementController>().enabled = false;
        m_User.GetComponent<Rigidbody>().isKinematic = true;
        m_User.GetComponent<CapsuleCollider>().enabled = false;

        CameraController.Instance.ResetRotation();
    }

    public void SetSeederDown(bool b)
    {
        m_bSeedingNow = b;
        m_Animator.SetBool(_seederDownBoolAnimator, m_bSeedingNow);
    }

    /// <summary>
    /// Activates first so brakes are released, then forces the seeder up before the base class
    /// handles hand pulling.
    /// </summary>
    public override void OnHandPullingStarted()
    {
        SetActive(true, null);
        SetSeederDown(false);

        base.OnHandPullingStarted();
    }

    public override void OnHandPullingCanceled()
    {
        SetActive(false, null);
        base.OnHandPullingCanceled();
    }

    private void GenerateItemContainer()
    {
        if (ItemContainer == null)
        {
            ItemContainer = new ItemContainer(transform, false);
        }
    }

    public bool IsSeederDown()
    {
        return m_bSeedingNow;
    }

    /// <summary>
    /// Accepts items whose prefab carries a SeedBag or a Planter component.
    /// </summary>
    public bool IsApplicableItem(ItemData data)
    {
        if (data.ItemPrefab.GetComponent<SeedBag>() != null)
        {
            return true;
        }

        if (data.ItemPrefab.GetComponent<Planter>() != null)
        {
            return true;
        }

        return false;
    }

    public float GetHorseAngle()
    {
        return m_fHorseAngle;
    }

    public int GetHorseDir()
    {
        return m_iHorseDir;
    }

    public float GetHorseDistance()
    {
        return m_fToHorse;
    }

    public int CapacityLimit { get { return m_iMaxSeedCapacity; } }

    /// <summary>
    /// The rotor and front colliders are shown for a horse or no puller, and hidden behind a
    /// tractor.
    /// </summary>
    private void EnableFrontPart(bool b)
    {
        m_Rotor.gameObject.SetActive(b);
        for (int i = 0; i < m_FrontColliders.Length; i++)
        {
            m_FrontColliders[i].enabled = b;
        }
    }

    /// <summary>
    /// Gathers non-trigger placement-layer colliders within 2 units and returns the container item
    /// whose transform is nearest. Distance is measured to the item's transform, so only transforms
    /// within 10 units qualify. Returns null if none is found.
    /// </summary>
    public Item FindClosestStorage()
    {
        Item storage = null;

        Collider[] aColliders = Physics.OverlapSphere(
            m_tStorageDetectionPoint.position, 2f, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);
        float fDist;
        float fClosest = 10f;
        for (int i = 0; i < aColliders.Length; i++)
        {
            Item tempItem = aColliders[i].GetComponent<Item>();
            if (tempItem != null && tempItem.ItemData.IsContainer)
            {
                fDist = Vector3.Distance(tempItem.transform.position, m_tStorageDetectionPoint.position);
                if (fDist < fClosest)
                {
                    fClosest = fDist;
                    storage = tempItem;
                }
            }
        }

        return storage;
    }
    
    private void ShowStripes(bool s)
    {
        m_StripeLeft.gameObject.SetActive(s);
        m_StripeRight.gameObject.SetActive(s);
    }

    /// <summary>
    /// Each strap aims at its collar hook, puts its end on the hook and places its midpoint
    /// halfway, pushed sideways by the bend curve. It then sags the midpoint by the hang curve of
    /// the two-segment length. With an angle of 30 and a dot of 0.5, the left side evaluates the
    /// bend curve at 15 and the right side at -15.
    /// </summary>
    private void UpdateStripes()
    {
        Vector3 vSideOffset = 0.5f * (m_HorseAI.transform.right - m_Rotor.forward);
        
        Vector3 vHook_Left = m_CollarConnection_L.position;
        
        m_StripeLeft.LookAt(vHook_Left, Vector3.up);
        m_StripeEndpoint_L.position = vHook_Left;
        m_StripeMidpoint_L.position = 0.5f * (m_StripeLeft.position + vHook_Left) - vSideOffset * m_StripeBendCurve.Evaluate(m_fHorseAngle * m_fHorseAngularDot);

        float fDist = Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position) + Vector3.Distance(m_StripeMidpoint_L.position, vHook_Left);
        m_StripeMidpoint_L.position += m_StripeHangeCurve.Evaluate(fDist) * Vector3.down;


        Vector3 vHook_Right = m_CollarConnection_R.position;
        
        m_StripeRight.LookAt(vHook_Right, Vector3.up);
        m_StripeEndpoint_R.position = vHook_Right;
        m_StripeMidpoint_R.position = 0.5f * (m_StripeRight.position + vHook_Right) + vSideOffset * m_StripeBendCurve.Evaluate(-m_fHorseAngle * m_fHorseAngularDot);
        
        float fDist2 = Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position) + Vector3.Distance(m_StripeMidpoint_R.position, vHook_Right);
        m_StripeMidpoint_R.position += m_StripeHangeCurve.Evaluate(fDist2) * Vector3.down;
    }

    /// <summary>
    /// Requires the attached horse to have a HorseCollar transform with Connection_L and
    /// Connection_R children, and each strap to contain Stripe_Horse and Stripe_Mid.
    /// </summary>
    private void SetupStripes()
    {
        m_StripeEndpoint_L = m_StripeLeft.FindTransform("Stripe_Horse");
        m_StripeMidpoint_L = m_StripeLeft.FindTransform("Stripe_Mid");
        m_CollarConnection_L = m_HorseAI.transform.FindTransform("HorseCollar").Find("Connection_L");

        m_StripeEndpoint_R = m_StripeRight.FindTransform("Stripe_Horse");
        m_StripeMidpoint_R = m_StripeRight.FindTransform("Stripe_Mid");
        m_CollarConnection_R = m_HorseAI.transform.FindTransform("HorseCollar").Find("Connection_R");
    }
    
    // IFarmingMachine

    public Vector3 GetVelocity()
    {
        return m_RB.velocity;
    }

    public Transform GetMain()
    {
        return transform;
    }

    public void Offset(Vector3 vOffset)
    {
    }

    /// <summary>
    /// Tied to the spring joint, so hand pulling does not count as connected.
    /// </summary>
    public bool IsConnected()
    {
        return m_SJoint != null;
    }

    /// <summary>
    /// Returns the live list, which the next active Update clears and refills.
    /// </summary>
    public List<string> GetExternalCommands()
    {
        return m_sCommands;
    }

    /// <summary>
    /// An out-of-range index is ignored. SeedingOn lowers the seeder only when it has items.
    /// Otherwise it keeps the seeder raised and the player speaks Seeder_Empty.
    /// </summary>
    public void OnExternalCommand(int iCommandID)
    {
        if (m_sCommands.Count > iCommandID)
        {
            if (m_sCommands[iCommandID] == "SeedingOn")
            {
                if (ItemContainer.GetNumberOfAllItems() > 0)
                {
                    SetSeederDown(true);
                }
                else
                {
                    if (m_bSeedingNow)
                    {
                        SetSeederDown(false);
                    }

                    Player.Instance.SpeakAbility.Speak("Seeder_Empty");
                }
            }
            else if (m_sCommands[iCommandID] == "SeedingOff")
            {
                SetSeederDown(false);
            }
        }
    }

    /// <summary>
    /// A horse is checked first, so the tractor is detached only when no horse is attached.
    /// </summary>
    public void AutoDisconnect()
    {
        if (m_HorseAI != null)
        {
            DisconnectHorse();
        }
        else if (m_Tractor != null)
        {
            DisconnectTractor();
        }
    }

    /// <summary>
    /// Shows the icon and count of the first stored item type, or hides the item slot when the
    /// seeder is empty.
    /// </summary>
    public void SetupGUI()
    {
        if (ItemContainer.GetNumberOfAllItems() > 0)
        {
            ItemData data = ItemContainer.GetFirstItemFromDictionary().ItemData;
            int iTotal = ItemContainer.GetNumberOfItems(data);
            GUIFarmingMachine.Instance.ShowItem(true);
            GUIFarmingMachine.Instance.SetupItem(data.Icon, "" + iTotal);
        }
        else
        {
            GUIFarmingMachine.Instance.ShowItem(false);
        }
    }

    public void RefreshGUI()
    {
        SetupGUI();
    }
    
    // ISaveObject
    
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Produces Basic&gt;x:y:z|qx:qy:qz:qw&lt;Basic then Conn&gt;h:t&lt;Conn then
    /// Cont&gt;…&lt;Cont. For example, a horse with SaveID 12 and no tractor gives
    /// Conn&gt;12:0&lt;Conn, and the Substring call strips the trailing colon.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string sToSave = "";
        
        string sBasicInfo = "Basic>";
        Vector3 vPos = transform.position;
        sBasicInfo += vPos.x + ":" + vPos.y + ":" + vPos.z + "|";
        
        Quaternion qRot = transform.rotation;
        sBasicInfo += qRot.x + ":" + qRot.y + ":" + qRot.z + ":" + qRot.w;
        
        sBasicInfo += "<Basic";
        
        // Connection:
        string sConnInfo = "Conn>";
        if (m_HorseAI)
        {
            sConnInfo += m_HorseAI.SaveID + ":";
        }
        else
        {
            sConnInfo += "0:";
        }

        if (m_Tractor)
        {
            sConnInfo += m_Tractor.SaveID + ":";
        }
        else
        {
            sConnInfo += "0:";
        }
        sConnInfo = sConnInfo.Substring(0, sConnInfo.Length - 1);
        sConnInfo += "<Conn";

        GenerateItemContainer();
        
        string sContent = "Cont>";
        sContent += ItemContainer.GetContentInfoInString();
        sContent += "<Cont";
        
        sToSave += sBasicInfo;
        sToSave += sConnInfo;
        sToSave += sContent;

        return sToSave;
    }

    /// <summary>
    /// Applies the saved pose immediately but only stores the puller IDs. Reconnection waits for
    /// PostLoad. The Cont section is optional, and the method returns null.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        string sBasicInfo = Utils.ExtractString(info, "Basic>", "<Basic");
        string[] basicInfo = sBasicInfo.Split('|');
        
        string[] positionValues = basicInfo[0].Split(':');
        Vector3 vPos = new Vector3(Utils.GetFloat(positionValues[0]), Utils.GetFloat(positionValues[1]), Utils.GetFloat(positionValues[2]));

        string[] rotationValues = basicInfo[1].Split(':');
        Quaternion qRot = new Quaternion(Utils.GetFloat(rotationValues[0]), Utils.GetFloat(rotationValues[1]),
            Utils.GetFloat(rotationValues[2]), Utils.GetFloat(rotationValues[3]));
        
        transform.position = vPos;
        transform.rotation = qRot;
        
        string sConnInfo = Utils.ExtractString(info, "Conn>", "<Conn");
        string[] arr = sConnInfo.Split(':');
        m_iHorseID = int.Parse(arr[0]);
        m_iTractorID = int.Parse(arr[1]);

        GenerateItemContainer();
        if (info.Contains("Cont>"))
        {
            string sContent = Utils.ExtractString(info, "Cont>", "<Cont");
            ItemContainer.SetContainerWithString(sContent);
        }

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }

    /// <summary>
    /// A horse ID takes precedence over a tractor ID. Reconnection goes through SetupHorse or
    /// SetupTractor, so their facing and health checks can still refuse it.
    /// </summary>
    public void PostLoad()
    {
        if ( m_iHorseID != 0 ) {
            MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID( m_iHorseID );
            if ( mb != null ) {
                AIHorseV2_0 h = mb.gameObject.GetComponent<AIHorseV2_0>();
                if (h != null) {
                    SetupHorse(h);
                }
            }
        } else if ( m_iTractorID != 0 ) {
            MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID( m_iTractorID );
            if ( mb != null ) {
                Tractor t = mb.gameObject.GetComponent<Tractor>();
                if ( t != null ) {
                    SetupTractor( t );
                }
            }
        }
    }

    public void PreSave()
    {
    }

    public void PostSave()
    {
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }
    
    // Vehicle

    public void AddMeToManager()
    {
        VehiclesManager.Instance.AddToManager(this);
    }

    public void RemoveMeFromManager()
    {
        VehiclesManager.Instance.RemoveFromManager(this);
    }

    /// <summary>
    /// Builds a new list each call, holding the single container.
    /// </summary>
    public List<ItemContainer> GetItemContainers()
    {
        List<ItemContainer> containers = new List<ItemContainer>();
        containers.Add(ItemContainer);
        return containers;
    }
}
