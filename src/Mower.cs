/*
 * Simulates a towed mower that a tractor or a horse pulls through a spring joint, or that is
 * pulled by hand, and that cuts crops and strikes destructibles under its blade while moving
 * forward. Update measures how far the blade has travelled and calls CutNow after each fixed
 * distance. Cut items collect in an internal ItemContainer, and DropAllCapacity spills them onto
 * the ground as stacks when the container overloads, when the mower stands still, when it is
 * deactivated or when the blade is raised. Connection state lives in m_Tractor or m_HorseAI
 * together with m_SJoint; setup checks alignment, adds the joint to the puller and enables the
 * connection limiter, and the disconnect methods undo those steps. While a horse is attached,
 * LateUpdate turns a rotor and bends two harness stripes toward the horse's collar. Position,
 * rotation and puller save IDs are written to the save string, and PostLoad uses the IDs to hitch
 * the puller again.
 */
using MalbersAnimations.Controller;
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

public class Mower : Vehicle, IInteractive, IJointConnectee, IItemContainerOwner, ISaveObject
{
    [SerializeField]
    float m_fBladeCutDistanceInterval = CropCell.ms_fSize * 0.6f;
    [SerializeField]
    float m_fBladeSpeedMul = 1.0f;
    [SerializeField]
    int m_iMaxInternalStorageCapacity = 50;
    [SerializeField]
    float m_fMinVelocityToAutoDrop = 0.2f;
    [SerializeField]
    float m_fMaxHorseDistance = 2.0f;
    [Header("Physics")]
    [SerializeField]
    float m_fDragForceWithBladesOn = 1000.0f;
    [SerializeField]
    Animator m_Animator;
    [SerializeField]
    AudioSource m_AudioSourceLoop;
    [SerializeField]
    AudioSource m_AudioSourceGeneral;
    [SerializeField]
    Transform m_tPlayerSeat;
    [SerializeField]
    Transform m_tConnectionCheckPoint;
    [SerializeField]
    Transform m_tDropPoint;
    [SerializeField]
    Transform m_tSeatExitPoint;
    [SerializeField]
    Transform m_tCenterOfMass;
    [SerializeField]
    BoxCollider m_BladeCollider;
    [SerializeField]
    WheelCollider[] m_WheelColliders;
    [SerializeField]
    Transform[] m_Wheels;
    [SerializeField]
    Collider[] m_FrontColliders;
    [SerializeField]
    AudioClip m_acConnectClip;
    [SerializeField]
    AudioClip m_acBladeUpClip;
    [SerializeField]
    AudioClip m_acBladeDownClip;
    [SerializeField]
    LayerMask m_DamageLayerMask;
    [SerializeField]
    ItemStack m_DynamicHayStackPrefab;
    [SerializeField]
    ItemStack m_DefaultStackPrefab;
    [Header("Stripes")]
    [SerializeField]
    Transform m_Rotor;
    [SerializeField]
    Transform m_StripeLeft;
    [SerializeField]
    Transform m_StripeRight;
    [SerializeField]
    AnimationCurve m_StripeHangeCurve;
    [SerializeField]
    AnimationCurve m_StripeBendCurve;

    AIHorseV2_0 m_HorseAI;
    Tractor m_Tractor;
    MAnimal m_MAnimal;
    GameObject m_ManualPuller;
    AnimalCustomPathRootmotion m_CustomPath = null;
    Rigidbody m_RB;
    VehicleConnectionLimitter m_VCL;
    bool m_bActive = false;
    bool m_bBladeActive = true;
    GameObject m_User;
    Transform m_tInitialParent;
    bool m_bFallenOver = false;
    SpringJoint m_SJoint;
    bool m_bStop = false;
    /// <summary>
    /// Countdown in seconds between auto-drop checks; it is only reset after a drop, so once it
    /// runs out a drop happens on the first frame the mower is slow enough.
    /// </summary>
    float m_fAutoDropTimer = 0.0f;
    Vector3 m_vToHorse = Vector3.zero;
    float m_fToHorse = 0.0f;
    float m_fHorseAngle = 0.0f;
    int m_iHorseDir = 0;
    float m_fHorseAngularDot = 0;
    /// <summary>
    /// Blade position at the last cut, or at activation; Update measures forward travel from here.
    /// </summary>
    Vector3 m_vPrevBladePos = Vector3.zero;
    Vector3 m_vBladeOffset = Vector3.zero;
    float m_fBladeSpeed = 0.0f;
    ItemContainer ItemContainer;

    int _bladeUpBoolAnimator = Animator.StringToHash("BladeUp");
    int _bladeSpeedFloatAnimator = Animator.StringToHash("BladeSpeed");

    Transform m_StripeEndpoint_L;
    Transform m_StripeEndpoint_R;
    Transform m_StripeMidpoint_L;
    Transform m_StripeMidpoint_R;
    Transform m_CollarConnection_L;
    Transform m_CollarConnection_R;

    Vector3 m_vVel = Vector3.zero;
    float m_fVel;
    Vector3 m_vConnectorSpeed = Vector3.zero;

    int m_iHorseID;
    int m_iTractorID;

    /// <summary>
    /// Rebuilt each active frame by Update, so OnExternalCommand indexes into the list as it stood
    /// after the last active frame.
    /// </summary>
    List<string> m_sCommands = new List<string>();

    protected override void Awake()
    {
        base.Awake();
        
        m_RB = GetComponent<Rigidbody>();
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;
        m_VCL = GetComponent<VehicleConnectionLimitter>();
        m_VCL.Disable();

        // Starts detached and inactive, with stripes hidden and blade raised; the wheels get brake
        // torque through SetActive.
        SetActive(false, null);
        ShowStripes(false);
        SetBladeActive(false);
        GenerateItemContainer();
    }

    void Start()
    {
        // Gets a save ID before registering with the vehicles manager; OnDestroy removes the mower
        // from the manager again.
        SendRequestID();
        AddMeToManager();
    }

    void Update()
    {
        if (m_bActive)
        {
            m_sCommands.Clear();

            if (m_bBladeActive)
            {
                // Displacement of the blade since the last cut; the cut and the blade speed only
                // count it when it points along the mower's forward axis, so reversing never cuts.
                m_vBladeOffset = m_BladeCollider.transform.position - m_vPrevBladePos;

                if (Vector3.Dot(m_vBladeOffset.normalized, transform.forward) > 0)
                {
                    if (m_vBladeOffset.magnitude >= m_fBladeCutDistanceInterval)
                    {
                        m_vPrevBladePos = m_BladeCollider.transform.position;
                        // m_vPrevBladePos moves only when a cut happens, so slow forward creep
                        // builds up until the interval is reached.
                        CutNow();
                    }
                    m_fBladeSpeed = GetVelocity().magnitude * m_fBladeSpeedMul;
                }
                else
                {
                    m_fBladeSpeed = 0.0f;
                }

                m_Animator.SetFloat(_bladeSpeedFloatAnimator, m_fBladeSpeed);
                // Loop volume grows with speed up to half volume: 1.5 units/s gives 0.5 * 0.5 =
                // 0.25, and 3 units/s or more gives 0.5.
                m_AudioSourceLoop.volume = 0.5f * Mathf.Clamp01(m_fBladeSpeed / 3.0f);
                // The list offers the opposite of the current blade state as the one available
                // external command.
                m_sCommands.Add("BladeOff");
            }
            else
            {
                m_sCommands.Add("BladeOn");
            }

            m_fAutoDropTimer -= Time.deltaTime;
            if (m_fAutoDropTimer <= 0.0f)
            {
                // Drops collected items at most once a second while nearly stationary, for example
                // when the puller stops at the end of a row.
                if (m_RB.velocity.magnitude <= m_fMinVelocityToAutoDrop)
                {
                    m_fAutoDropTimer = 1.0f;
                    TryToAutoDrop();
                }
            }
        }

        if (m_HorseAI != null)
        {
            UpdateElements();
        }

        // Runs every frame whether or not the mower is active, so a tipped mower drops its horse
        // even while idle.
        CheckIfFallenOver();
    }

    void LateUpdate()
    {
        if (m_bActive)
        {
            float fRefToDeg = Time.smoothDeltaTime * Mathf.Rad2Deg;
            for (int i = 0; i < m_WheelColliders.Length; ++i)
            {
                // Velocity is sampled at the wheel's contact point, one radius below the
                // collider's center, and only its forward component turns the wheel mesh.
                m_vVel = m_RB.GetPointVelocity(m_WheelColliders[i].transform.position - transform.up * m_WheelColliders[i].radius);
                m_fVel = Vector3.Dot(m_vVel, transform.forward);
                // Rolling angle is distance over radius in radians turned into degrees: at 2
                // units/s, a 0.5 radius and a 0.02 s frame, 2 * 0.02 / 0.5 = 0.08 rad, about 4.6
                // degrees. m_Wheels must have an entry for each wheel collider.
                m_Wheels[i].Rotate(Vector3.back * (m_fVel * fRefToDeg / m_WheelColliders[i].radius));
            }
        }

        if (m_HorseAI)
        {
            Vector3 vAverageRight = 0.5f * (m_HorseAI.transform.right + transform.right);
            // Rotor points along the negated mean of the horse's and the mower's right axes;
            // UpdateStripes reads m_Rotor.forward, so this must run first.
            m_Rotor.rotation = Quaternion.LookRotation(-vAverageRight.normalized, Vector3.up);
            UpdateStripes();
        }
    }

    void FixedUpdate()
    {
        if (m_bActive && m_bBladeActive && m_Tractor)
        {
            // Only a tractor gets drag; a horse-drawn mower is not slowed here. The vertical part
            // is removed so the force does not push the tractor up or down.
            m_vConnectorSpeed = m_Tractor.GetRB.GetPointVelocity(m_Tractor.RearConnector.position);
            m_vConnectorSpeed.y = 0.0f;
            // Force grows linearly with speed: 2 units/s horizontally gives 2000 newtons against
            // the motion with the default multiplier.
            m_Tractor.GetRB.AddForce(-m_fDragForceWithBladesOn * m_vConnectorSpeed);
        }
    }

    private void OnDestroy()
    {
        RemoveMeFromManager();
    }

    public void GetInteractions(List<Interaction> list)
    {
        if (m_bFallenOver)
        {
            // A fallen mower offers only a reset and no connect, detach or blade actions.
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
        }
        else
        {
            if (m_HorseAI != null)
            {
                list.Add(new Interaction("Use", typeof(MowerDrivingActivity), gameObject));
                list.Add(new Interaction("Detach", null, gameObject, DisconnectHorse));
            }
            else if (m_Tractor != null)
            {
                // With neither horse nor tractor, Connect is offered instead of Detach; horse
                // mowing also offers the driving activity.
                list.Add(new Interaction("Detach", null, gameObject, DisconnectTractor));
            }
            else
            {
                list.Add(new Interaction("Connect", null, gameObject, TryToConnect));
            }
            
            if (m_bBladeActive)
            {
                list.Add(new Interaction("BladeOff", null, gameObject, SetBladeOff));
            }
            else
            {
                list.Add(new Interaction("BladeOn", null, gameObject, SetBladeOn));
            }
        }
    }

    void SetUpPlayer()
    {
        // Movement, physics body and collider of the player are switched off so that physics does
        // not push the player off the seat while parented to it.
        m_User.GetComponent<InputBasedMovementController>().enabled = false;
        m_User.GetComponent<Rigidbody>().isKinematic = true;
        m_User.GetComponent<CapsuleCollider>().enabled = false;

        // Parent is stored before reparenting so RestorePlayerAt can put the player back under it;
        // m_User must have been set through SetActive first.
        m_tInitialParent = m_User.transform.parent;

        m_User.transform.position = m_tPlayerSeat.position;
        m_User.transform.rotation = m_tPlayerSeat.rotation;
        m_User.transform.SetParent(m_tPlayerSeat, true);

        CameraController.Instance.ResetRotation();
    }

    void RestorePlayerAt(Transform t)
    {
        m_User.GetComponent<InputBasedMovementController>().enabled = true;
        m_User.GetComponent<Rigidbody>().isKinematic = false;
        m_User.GetComponent<CapsuleCollider>().enabled = true;

        m_User.transform.position = t.position;
        m_User.transform.rotation = t.rotation;
        m_User.transform.SetParent(m_tInitialParent, true);

        CameraController.Instance.ResetRotation();
    }

    void Reset()
    {
        m_bFallenOver = false;
        // Sets world-aligned upright facing, which also resets the heading to world forward.
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    void CheckIfFallenOver()
    {
        // Check if falling over
        m_bFallenOver = transform.up.y <= 0.2f;
        if (m_bFallenOver && m_HorseAI)
        {
            DisconnectHorse();
        }
    }

    void TryToConnect()
    {
        Tractor tractor = null;
        AIHorseV2_0 horse = null;

        // Tractor takes priority: a horse is only searched when no free tractor is found near the
        // connection check point.
        if (TryToConnectTractor(ref tractor))
        {
            SetupTractor(tractor);
        }
        else if (TryToConnectHorse(ref horse))
        {
            SetupHorse(horse);
        }
        else 
        {
            Debug.Log("There is no pulling entity");
            Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
        }
    }

    bool TryToConnectTractor(ref Tractor tractor)
    {
        tractor = Tractor.DetectClosestTractorForConnection(m_tConnectionCheckPoint.position, transform, m_Tractor, 2.0f, 30.0f);

        // Found puller counts only if it has no other connectee.
        return tractor != null && tractor.Connectee == null;
    }

    bool TryToConnectHorse(ref AIHorseV2_0 horse)
    {
        horse = AIHorseV2_0.DetectClosestHorseForConnection(m_tConnectionCheckPoint.position, transform, m_HorseAI, 2.0f, 30.0f);

        return horse != null && horse.Connectee == null;
    }

    void SetupTractor(Tractor tractor)
    {
        if (!ValidateTractor(tractor))
        {
            return;
        }

        m_Tractor = tractor;
        m_Tractor.OnConnectedWith(gameObject);

        // The joint is added to the puller's object and linked to the mower's rigidbody, so
        // Destroy(m_SJoint) on disconnect removes it from the tractor.
        m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = tractor.RearConnector.localPosition;
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0f, 0.37f, 3.31f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000f;
        m_SJoint.damper = 1000f;
        m_SJoint.minDistance = 0;
        // High spring and damper with a 0.1 maximum distance keep the two anchors almost fixed
        // together.
        m_SJoint.maxDistance = 0.1f;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

        m_fBladeSpeed = 0.0f;
        m_AudioSourceLoop.volume = 0.0f;

        // Tractor hitching activates the mower here; SetupHorse does not call SetActive.
        SetActive(true, null);

        m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);
    }

    void SetupHorse(AIHorseV2_0 ai)
    {
        if (!ValidateHorse(ai))
        {
            return;
        }

        m_HorseAI = ai;
        m_HorseAI.OnConnectedWith(gameObject);
        // Leading stops and the horse's AI and path script are disabled below so they do not steer
        // the horse while it is hitched; DisconnectHorse switches them back on.
        m_HorseAI.StopLeadingAnimal();

        m_CustomPath = ai.GetComponent<AnimalCustomPathRootmotion>();
        m_MAnimal = ai.GetComponent<MAnimal>();

        m_SJoint = m_HorseAI.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = new Vector3(0.33f, 0.55f, -0.3f);
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0f, 0.26f, 2.27f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000f;
        m_SJoint.damper = 1000f;
        m_SJoint.minDistance = 0;
        m_SJoint.maxDistance = 0.1f;

        if (m_HorseAI != null) m_HorseAI.enabled = false; 
        if (m_CustomPath != null)
        {
            m_CustomPath.CanMove = true;
            m_CustomPath.enabled = false; 
            m_CustomPath.SetSpeedSetID(1); 
        }

        m_fBladeSpeed = 0.0f;
        m_AudioSourceLoop.volume = 0.0f;
        m_Animator.SetFloat(_bladeSpeedFloatAnimator, m_fBladeSpeed);

        // Stripe transforms must be found from the new horse before ShowStripes and UpdateStripes
        // use them.
        SetupStripes();
        ShowStripes(true);
        UpdateStripes();

        m_VCL.Enable(m_HorseAI.transform, m_HorseAI.RearConnector, true);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
    }

    public void DisconnectHorse()
    {
        // Disconnect sets the fields to null, and IsConnected checks m_SJoint for null.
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
        // Unlike DisconnectTractor, m_bActive is left unchanged here.
        m_HorseAI = null;
        m_CustomPath = null;
        m_MAnimal = null;

        ShowStripes(false);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

        m_VCL.Disable();
    }

    public void DisconnectTractor()
    {
        Destroy(m_SJoint);
        m_SJoint = null;

        // Requires a connected tractor; the tractor's Connectee is cleared here directly, where a
        // horse is notified through OnDisconnected.
        m_Tractor.Connectee = null;
        m_Tractor = null;

        SetActive(false, null);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

        m_VCL.Disable();
    }

    bool ValidateHorse(AIHorseV2_0 ai)
    {
        // Forward axes must agree with a dot product above 0.5, so within 60 degrees, or the hitch
        // is refused with a spoken line.
        if (Vector3.Dot(ai.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongHorsePositioning");
            return false;
        }

        // Horse must carry an AIHealth component.
        if (ai.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Dead)
        {
            Player.Instance.SpeakAbility.Speak("Cart_HorseDead");
            return false;
        }

        return true;
    }

    bool ValidateTractor(Tractor tractor)
    {
        if (Vector3.Dot(tractor.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
            return false;
        }
        
        return true;
    }

    public AIHorseV2_0 Horse
    {
        get { return m_HorseAI; }
    }

    public override void SetActive(bool b, Transform tUser)
    {
        base.SetActive(b, tUser);
        m_bActive = b;
        m_Animator.SetFloat(_bladeSpeedFloatAnimator, 0.0f);

        foreach (WheelCollider wC in m_WheelColliders)
        {
            // A tiny motor torque with no brake lets the wheels roll freely while active; inactive
            // wheels are held by 100 brake torque.
            wC.motorTorque = b ? 0.00001f : 0f;
            wC.brakeTorque = b ? 0f : 100f;
        }

        if (tUser != null)
        {
            m_User = tUser.gameObject;
            SetUpPlayer();
        }

        if (b == true)
        {
            m_bStop = false;
            // Blade reference is set to the current position so the first cut measures from here
            // and not from where the mower was last active.
            m_vPrevBladePos = m_BladeCollider.transform.position;
            m_vBladeOffset = Vector3.zero;
        }
        else
        {
            // Deactivation empties the container onto the ground.
            TryToAutoDrop();
        }
    }

    public void Stop()
    {
        m_bStop = true;

        // Stop flag only stays set while an MAnimal is attached.
        if (m_MAnimal == null)
        {
            m_bStop = false;
        }
    }

    void UpdateElements()
    {
        Vector3 vHorseRight = m_HorseAI.transform.forward;
        Vector3 vCartRight = transform.forward;
        vHorseRight.y = vCartRight.y = 0.0f;
        // Ground-plane angle in degrees between the horse's and the mower's forward axes, always
        // from 0 to 180; UpdateStripes multiplies it by m_fHorseAngularDot to get a signed bend.
        m_fHorseAngle = Vector3.Angle(vHorseRight.normalized, vCartRight.normalized);

        m_vToHorse = m_HorseAI.transform.position - transform.position;
        m_fToHorse = m_vToHorse.magnitude;

        Vector3 vCartForward = transform.right;
        vCartForward.y = 0.0f;
        // Sign of the horse's offset along the mower's right axis; Mathf.Sign returns 1 for zero,
        // so a horse directly ahead gives 1.
        m_iHorseDir = (int)Mathf.Sign(Vector3.Dot(m_vToHorse.normalized, vCartForward.normalized));

        // Dot product of the horse's forward axis with the mower's right axis: positive when the
        // horse turns toward the mower's right.
        m_fHorseAngularDot = Vector3.Dot(vHorseRight.normalized, vCartForward.normalized);
    }

    void CutNow()
    {
        // Crops in the blade box, given as a center, two axes and half sizes, are cut and their
        // yield is put into the mower's container.
        CropManager.GetInstance().OnCutDownArea(m_BladeCollider.transform.position, m_BladeCollider.transform.right, m_BladeCollider.transform.forward
            , m_BladeCollider.size.x * 0.5f, m_BladeCollider.size.z * 0.5f, ItemContainer, "Scythe", true
            );

        // Same box, with half extents taken from the collider's size, checks the damage layers
        // including triggers.
        Collider[] cs = Physics.OverlapBox(m_BladeCollider.transform.position, m_BladeCollider.size * 0.5f, m_BladeCollider.transform.rotation,
            m_DamageLayerMask, QueryTriggerInteraction.Collide);

        foreach (Collider c in cs)
        {
            Vector3 v = c.transform.position - transform.position;
            v.y = 0.0f;
            HandPlacedDestructible hDest = c.GetComponent<HandPlacedDestructible>();
            // Destructible component is looked for on the collider first, then on its parents.
            if (hDest == null) hDest = c.GetComponentInParent<HandPlacedDestructible>();
            if (hDest != null) hDest.OnStruckBy(this);

            if (c.GetComponent<VeryVeryVerySmallTree>())
            {
                // Collider's parent must hold an AppletreeGrowing component.
                c.transform.parent.GetComponent<AppletreeGrowing>().OnDestroyRotten();
            }
        }

        // Checked after every cut, so a full container is emptied before the next cut adds more.
        if (CheckForCapacityOverload())
        {
            TryToAutoDrop();
        }
    }

    void TryToAutoDrop()
    {
        if (ItemContainer == null) return;

        // Any non-null container goes on to DropAllCapacity, which skips data entries with no
        // items.
        if (ItemContainer.GetNumberOfAllItems() >= 0)
        {
            DropAllCapacity();
        }
    }

    bool CheckForCapacityOverload()
    {
        List<ItemData> lid = ItemContainer.GetListOfItemsData();
        int iHayCount = 0;
        float fTotalSize = 0.0f;
        foreach (ItemData id in lid)
        {
            int iAmount = ItemContainer.GetNumberOfItems(id);
            if (iAmount > 0)
            {
                // Hay is limited by item count against the dynamic stack's point capacity, and
                // every other item by the sum of amount times size; either limit on its own means
                // overload.
                if (id.ItemStackPrefab == m_DynamicHayStackPrefab)
                {
                    iHayCount += iAmount;
                }
                else
                {
                    // For example 4 items of size 1.5 add 6 to the total, which is then compared
                    // with the default stack's MaxCapacity.
                    fTotalSize += iAmount * id.Size;
                }
            }
        }

        if (iHayCount >= m_DynamicHayStackPrefab.GetComponentInChildren<DynamicItemStack>().GetMaxPointsCount())
        {
            return true;
        }

        if (fTotalSize >= m_DefaultStackPrefab.MaxCapacity)
        {
            return true;
        }

        return false;
    }

    void DropAllCapacity()
    {
        List<ItemData> lid = ItemContainer.GetListOfItemsData();
        List<Ingredient> lIngredient = new List<Ingredient>();
        foreach (ItemData id in lid)
        {
            int iAmount = ItemContainer.GetNumberOfItems(id);
            if (iAmount > 0)
            {
                if (id.ItemStackPrefab == m_DynamicHayStackPrefab)
                {
                    // Hay uses a temporary stack prefab only to get its DynamicItemStack child,
                    // which is moved under DynamicsHolder before the wrapper object is destroyed.
                    ItemStack stack = Instantiate(m_DynamicHayStackPrefab);
                    stack.transform.parent = stack.LastParent = DynamicsHolder.Instance.transform;
                    // Drop point's horizontal position is used at the mower's own height, and the
                    // stack gets a random heading.
                    stack.transform.position = new Vector3(m_tDropPoint.position.x, transform.position.y, m_tDropPoint.position.z);
                    stack.transform.Rotate(Vector3.up * Random.Range(0.0f, 360.0f), Space.World);
                    DynamicItemStack dStack = stack.GetComponentInChildren<DynamicItemStack>(true);
                    dStack.transform.SetParent(DynamicsHolder.Instance.transform, true);
                    dStack.ForcedAddItems(id, iAmount);

                    Destroy(stack.gameObject);
                }
                else
                {
                    // Every non-hay item goes into one shared default stack created after the
                    // loop.
                    lIngredient.Add(new Ingredient(id, iAmount));
                }

                ItemContainer.RemoveAndDestroyAllItemsByData(id);
            }
        }

        // Container ends empty, since each data entry and then the whole container are cleared.
        ItemContainer.Clear();

        if (lIngredient.Count > 0)
        {
            ItemStack stack = Instantiate(m_DefaultStackPrefab);
            stack.transform.parent = stack.LastParent = DynamicsHolder.Instance.transform;
            stack.transform.position = new Vector3(m_tDropPoint.position.x, transform.position.y, m_tDropPoint.position.z);
            stack.transform.Rotate(Vector3.up * Random.Range(0.0f, 360.0f), Space.World);

            foreach (Ingredient ingredient in lIngredient)
            {
                // Ingredient amounts are cast to int when added to the stack.
                stack.AddItems(ingredient._itemData, (int)ingredient._fAmount);
            }
        }
    }

    public void SetBladeOff()
    {
        SetBladeActive(false);
    }

    public void SetBladeOn()
    {
        SetBladeActive(true);
    }

    private void SetBladeActive(bool b)
    {
        m_bBladeActive = b;
        // Animator flag is the inverse of the blade state: BladeUp is true when cutting is off.
        m_Animator.SetBool(_bladeUpBoolAnimator, !b);

        if (!b)
        {
            // Raising the blade empties the container and stops the loop sound; blade speed is
            // zeroed in both branches.
            TryToAutoDrop();
            m_AudioSourceGeneral.PlayOneShot(m_acBladeDownClip);
            m_AudioSourceLoop.Stop();
            m_fBladeSpeed = 0.0f;
        }
        else
        {
            m_AudioSourceGeneral.PlayOneShot(m_acBladeUpClip);
            m_AudioSourceLoop.Play();
            m_fBladeSpeed = 0.0f;
        }
    }

    private void GenerateItemContainer()
    {
        // Created only once, so a second call keeps the collected items.
        if (ItemContainer == null)
        {
            ItemContainer = new ItemContainer(transform, false);
        }
    }

    public void OnPlayerGettingOff()
    {
        RestorePlayerAt(m_tSeatExitPoint);
    }

    public void OnPlayerJumpingOff()
    {
        RestorePlayerAt(m_tSeatExitPoint);
    }

    public bool IsBladeActive()
    {
        return m_bBladeActive;
    }

    public bool IsFallenOver()
    {
        return m_bFallenOver;
    }

    public bool IsHorseTooFar()
    {
        // m_fToHorse is only updated while a horse is attached, so after detaching this keeps the
        // last measured distance.
        return m_fToHorse >= m_fMaxHorseDistance;
    }

    public Vector3 GetVelocity()
    {
        return m_RB.velocity;
    }

    public MAnimal GetMAnimal()
    {
        return m_MAnimal;
    }

    public override void OnHandPullingStarted()
    {
        // Front colliders stay disabled until pulling is canceled, and the mower is activated so
        // its wheels roll and it can cut.
        foreach (Collider c in m_FrontColliders)
        {
            c.enabled = false;
        }
        SetActive(true, null);
        base.OnHandPullingStarted();
    }

    public override void OnHandPullingCanceled()
    {
        foreach (Collider c in m_FrontColliders)
        {
            c.enabled = true;
        }
        SetActive(false, null);
        base.OnHandPullingCanceled();
    }

    public Transform GetMain()
    {
        return transform;
    }

    public void Offset(Vector3 vOffset)
    {

    }

    public bool IsConnected()
    {
        return m_SJoint != null;
    }

    #region External Commands
    public List<string> GetExternalCommands()
    {
        return m_sCommands;
    }

    public void OnExternalCommand(int iCommandID)
    {
        // Indexes beyond the current command list are ignored.
        if (m_sCommands.Count > iCommandID)
        {
            if (m_sCommands[iCommandID] == "BladeOn")
            {
                SetBladeOn();
            }
            else if (m_sCommands[iCommandID] == "BladeOff")
            {
                SetBladeOff();
            }
        }
    }
    #endregion

    public void AutoDisconnect()
    {
        // Horse is checked first; with neither attached nothing happens.
        if (m_HorseAI != null)
        {
            DisconnectHorse();
        }
        else if (m_Tractor != null)
        {
            DisconnectTractor();
        }
    }

    private void ShowStripes(bool s)
    {
        m_StripeLeft.gameObject.SetActive(s);
        m_StripeRight.gameObject.SetActive(s);
    }

    private void UpdateStripes()
    {
        // m_Rotor.forward is the negated mean of the right axes, so this is half of the horse's
        // right axis plus that mean; the two stripes are bent in opposite directions along it.
        Vector3 vAverageRight = 0.5f * (m_HorseAI.transform.right - m_Rotor.forward);

        Vector3 vLCPos = m_CollarConnection_L.position;
        m_StripeLeft.LookAt(vLCPos, Vector3.up);
        m_StripeEndpoint_L.position = vLCPos;
        // Midpoint starts halfway between seat and collar and is pushed sideways by the bend curve
        // of the signed horse angle; the path length through it then sets how far the hang curve
        // lowers it.
        m_StripeMidpoint_L.position = 0.5f * (m_StripeLeft.position + vLCPos) - vAverageRight * m_StripeBendCurve.Evaluate(m_fHorseAngle * m_fHorseAngularDot);
        float dL = Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position) + Vector3.Distance(m_StripeMidpoint_L.position, vLCPos);
        m_StripeMidpoint_L.position += m_StripeHangeCurve.Evaluate(dL) * Vector3.down;

        Vector3 vRCPos = m_CollarConnection_R.position;
        m_StripeRight.LookAt(vRCPos, Vector3.up);
        m_StripeEndpoint_R.position = vRCPos;
        m_StripeMidpoint_R.position = 0.5f * (m_StripeRight.position + vRCPos) + vAverageRight * m_StripeBendCurve.Evaluate(-m_fHorseAngle * m_fHorseAngularDot);
        float dR = Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position) + Vector3.Distance(m_StripeMidpoint_R.position, vRCPos);
        m_StripeMidpoint_R.position += m_StripeHangeCurve.Evaluate(dR) * Vector3.down;
    }

    private void SetupStripes()
    {
        m_StripeEndpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Horse");
        m_StripeMidpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Mid");
        // Horse needs a HorseCollar child with Connection_L and Connection_R children.
        m_CollarConnection_L = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_L");

        m_StripeEndpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Horse");
        m_StripeMidpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Mid");
        m_CollarConnection_R = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_R");
    }

    #region ISaveObject interface

    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Basic>PosX:PosY:PosZ|RotX:RotY:RotZ:RotW<Basic
    /// Conn>HorseID:TractorID<Conn
    /// 
    /// HorseID/TractorID is 0 if not attached 
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string save = "";

        string b = "Basic>";
        Vector3 pos = transform.position;
        // Floats are written with their default string form and read back through Utils.GetFloat.
        b += pos.x + ":" + pos.y + ":" + pos.z + "|";
        Quaternion rot = transform.rotation;
        b += rot.x + ":" + rot.y + ":" + rot.z + ":" + rot.w;
        b += "<Basic";

        string c = "Conn>";
        if (m_HorseAI)
        {
            c += m_HorseAI.SaveID + ":";
        }
        else
        {
            c += 0 + ":";
        }
        if (m_Tractor)
        {
            c += m_Tractor.SaveID + ":";
        }
        else
        {
            c += 0 + ":";
        }
        // Trailing colon is removed: a horse with ID 12 and no tractor gives "Conn>12:" and then
        // "Conn>12:0<Conn".
        c = c.Substring(0, c.Length - 1);
        c += "<Conn";

        save += b; save += c;

        return save;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        string[] infoArr;

        infoArr = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');

        string[] posStr = infoArr[0].Split(':');
        Vector3 pos = new Vector3(Utils.GetFloat(posStr[0]), Utils.GetFloat(posStr[1]), Utils.GetFloat(posStr[2]));

        string[] rotStr = infoArr[1].Split(':');
        Quaternion rot = new Quaternion(Utils.GetFloat(rotStr[0]), Utils.GetFloat(rotStr[1]), Utils.GetFloat(rotStr[2]), Utils.GetFloat(rotStr[3]));

        // Transform is restored at once; the puller IDs are only stored here and are looked up
        // later in PostLoad.
        transform.position = pos;
        transform.rotation = rot;


        infoArr = Utils.ExtractString(info, "Conn>", "<Conn").Split(':');

        m_iHorseID = int.Parse(infoArr[0]);
        m_iTractorID = int.Parse(infoArr[1]);

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }

    public void PostLoad()
    {
        // Horse ID is used first; the tractor is only tried when the horse ID is 0. An ID that
        // resolves to no object or to the wrong component leaves the mower detached.
        if (m_iHorseID != 0)
        {
            MonoBehaviour saveScript = SaveFileManager.Instance.GetSaveObjectByID(m_iHorseID);

            if (saveScript != null)
            {
                AIHorseV2_0 horse = saveScript.gameObject.GetComponent<AIHorseV2_0>();

                if (horse != null)
                {
                    // Validation runs again, so a saved horse that no longer lines up or is dead
                    // is not hitched.
                    SetupHorse(horse);
                }
            }
        }
        else if (m_iTractorID != 0)
        {
            MonoBehaviour saveScript = SaveFileManager.Instance.GetSaveObjectByID(m_iTractorID);

            if (saveScript != null)
            {
                Tractor tractor = saveScript.gameObject.GetComponent<Tractor>();

                if (tractor != null)
                {
                    SetupTractor(tractor);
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

    public void AddMeToManager()
    {
        VehiclesManager.Instance.AddToManager(this);
    }

    public void RemoveMeFromManager()
    {
        VehiclesManager.Instance.RemoveFromManager(this);
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    #endregion ISaveObject interface

    #region IItemContainerOwner

    public List<ItemContainer> GetItemContainers()
    {
        // A new list holding just the single container is returned on each call.
        List<ItemContainer> lContainers = new List<ItemContainer>();
        lContainers.Add(ItemContainer);
        return lContainers;
    }

    #endregion IItemContainerOwner
}
