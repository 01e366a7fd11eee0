/*
 * Implements a towed harvester that a tractor or a horse pulls through a SpringJoint. While it is
 * active with the collector lowered, it harvests ready plants from the crop cells under it after
 * each set distance of forward travel and stores them in an ItemContainer. The container is
 * emptied into a dropped ItemStack when it fills up or when the harvester stands nearly still.
 * Update handles collection, auto-drop and the one-entry list of external commands; LateUpdate
 * spins the wheel meshes and the rotor and bends the harness stripes; FixedUpdate drags the
 * tractor while collecting. Connection state is m_SJoint plus either m_HorseAI or m_Tractor, and
 * it decides which interactions are offered. The save text holds pose, connected IDs and contents,
 * and reconnection waits until PostLoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MalbersAnimations.Controller;
using UnityEngine;

public class Digger : Vehicle, IInteractive, IJointConnectee, IItemContainerOwner, ISaveObject
{
    [Header("General")]
    [SerializeField] private Animator m_Animator;
    /// <summary>
    /// Parallel to m_Wheels: LateUpdate uses the collider index for the mesh array, so m_Wheels
    /// needs at least as many entries.
    /// </summary>
    [SerializeField] private WheelCollider[] m_WheelColliders;
    [SerializeField] private Transform[] m_Wheels;
    /// <summary>
    /// Awake copies its localPosition into Rigidbody.centerOfMass, so it only lines up when this
    /// transform is a direct child of the vehicle root.
    /// </summary>
    [SerializeField] private Transform m_tCenterOfMass;
    /// <summary>
    /// Search origin for nearby tractors and horses when connecting.
    /// </summary>
    [SerializeField] private Transform m_tConnectionCheckPoint;
    [SerializeField] private Transform m_tCollectionCenter;
    /// <summary>
    /// Only x and z are used for dropped stacks; the height comes from the vehicle's own position.
    /// </summary>
    [SerializeField] private Transform m_tDropPoint;
    [SerializeField] private Transform m_tRotor;
    /// <summary>
    /// Degrees of rotor spin per LateUpdate for each unit of movement speed.
    /// </summary>
    [SerializeField] private float m_fRotorMul = 1f;
    [SerializeField] private Transform userTransform;

    /// <summary>
    /// Their starting emission rates are stored in m_fFXRates as the maxima that Update scales
    /// against.
    /// </summary>
    [SerializeField] public ParticleSystem[] m_FX;
    /// <summary>
    /// Serves as the template for dropped stacks, and its MaxCapacity is the fill level that
    /// triggers a drop.
    /// </summary>
    [SerializeField] private ItemStack m_StackPrefab;
    [SerializeField] private GameObject m_DigOutFXPrefab;

    [Header("Audio")]
    [SerializeField] private AudioSource m_AudioSourceLoop;
    [SerializeField] private AudioSource m_AudioSourceGeneral;
    /// <summary>
    /// Played on connect and on every disconnect.
    /// </summary>
    [SerializeField] private AudioClip m_acConnectClip;

    [Header("Stripes")]
    [SerializeField] private Transform m_StripeLeft;
    [SerializeField] private Transform m_StripeRight;
    /// <summary>
    /// Maps the stripe's two-segment length to how far its midpoint sags downward.
    /// </summary>
    [SerializeField] private AnimationCurve m_StripeHangeCurve;
    /// <summary>
    /// Maps the signed horse angle to a sideways bend of the stripe midpoint.
    /// </summary>
    [SerializeField] private AnimationCurve m_StripeBendCurve;

    [SerializeField] public float m_fMinHorseDistance = 1.2f;
    [SerializeField] public float m_fMaxHorseDistance = 3.0f;
    [SerializeField] public float m_fLeaveDistance = 0.60f;

    [Header("Collecting")]
    [SerializeField] private float m_fCollectionDistanceInterval = 0.5f;
    [SerializeField] private float m_fCollectionHalfWidth = 3f;
    [SerializeField] private float m_fCollectionHalfDepth = 0.7f;
    /// <summary>
    /// Multiplies the tractor's horizontal connector velocity to get an opposing force while
    /// collecting.
    /// </summary>
    [SerializeField] private float m_fDragForceWhenCollecting = 1000f;

    /// <summary>
    /// Speed at or below which the once-per-second auto-drop check empties the container.
    /// </summary>
    [SerializeField] private float m_fMinVelocityToAutoDrop = 0.2f;

    /// <summary>
    /// Set only through SetActive; gates collection, auto-drop, wheel spin and tractor drag.
    /// </summary>
    private bool m_bActive = false;
    private bool m_bStop = false;

    private Vector3 m_vMovementOffset = Vector3.zero;
    /// <summary>
    /// Position at the last harvest pass; moved only when a pass runs and reset on activation.
    /// </summary>
    private Vector3 m_vPrevPos = Vector3.zero;

    private GameObject m_User;
    private Rigidbody m_RB;
    public ItemContainer ItemContainer { get; private set; }
    private SpringJoint m_SJoint = null;
    private AIHorseV2_0 m_HorseAI = null;
    private Tractor m_Tractor = null;
    private MAnimal m_MAnimal = null;
    private GameObject m_ManualPuller = null;
    private AnimalCustomPathRootmotion m_CustomPath = null;
    private bool m_bFallenOver = false;
    private Vector3 m_vToHorse = Vector3.zero;
    private int _collectingBoolAnimator = Animator.StringToHash("Collecting");
    private Vector3 m_vVel = Vector3.zero;
    public Transform UserTransform { get { return userTransform; } }
    private Vector3 m_vConnectorSpeed = Vector3.zero;
    private bool m_bCollectingNow = false;
    /// <summary>
    /// Reset to 1 only when a drop is attempted, so while the vehicle moves it stays at or below
    /// zero and the speed check repeats every frame.
    /// </summary>
    private float m_fAutoDropTimer = 0f;
    private float m_fSeedingSpeed = 0f;
    /// <summary>
    /// Rebuilt every active frame with exactly one entry, the toggle opposite to the collector's
    /// current state; OnExternalCommand indexes into it.
    /// </summary>
    private List<string> m_sCommands = new List<string>();
    private VehicleConnectionLimitter m_VCL = null;
    /// <summary>
    /// Rigidbody speed while moving forward, zero while rolling backward; drives loop volume, FX
    /// rates and rotor spin.
    /// </summary>
    private float m_fMovementSpeed = 0f;


    /// <summary>
    /// Horse metrics filled by UpdateElements while a horse is connected and read through the
    /// GetHorse accessors and UpdateStripes.
    /// </summary>
    float m_fToHorse;
    float m_fHorseAngle;
    int m_iHorseDir;
    float m_fHorseAngularDot;
    Transform m_StripeEndpoint_L, m_StripeEndpoint_R;
    Transform m_StripeMidpoint_L, m_StripeMidpoint_R;
    Transform m_CollarConnection_L, m_CollarConnection_R;

    float[] m_fFXRates;
   
    float m_fVel;

    /// <summary>
    /// Connection IDs read from a save and resolved in PostLoad; zero means nothing was connected.
    /// </summary>
    int m_iHorseID;
    int m_iTractorID;

    /// <summary>
    /// base.Awake runs first. ItemContainer is built here, so it exists before Start registers the
    /// vehicle for saving.
    /// </summary>
    protected override void Awake()
	{
        base.Awake();
        m_RB = GetComponent<Rigidbody>();
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;
        m_VCL = GetComponent<VehicleConnectionLimitter>();
        m_VCL.Disable();
        SetCollectorDown(false);
        ShowStripes(false);

        // Capturing rates after SetCollectorDown(false) is fine because that call only toggles
        // emission, not the rate multipliers.
        m_fFXRates = new float[m_FX.Length];
        for (int i = 0; i < m_FX.Length; i++)
        {
            m_fFXRates[i] = m_FX[i].emission.rateOverTimeMultiplier;
        }
        GenerateItemContainer();
    }

	void Start () 
	{
        // Obtains a save ID and registers with the vehicles manager; OnDestroy undoes the
        // registration.
        SendRequestID();
        AddMeToManager();
    }
	
	void Update () 
	{
		if(m_bActive)
		{
            m_sCommands.Clear();
            if(m_bCollectingNow)
			{
                // Because m_vPrevPos only moves on a pass, backing up builds a backward offset
                // that forward travel must cancel before the next pass. At 2 m/s with a 0.5
                // interval this gives about four passes per second.
                m_vMovementOffset = transform.position - m_vPrevPos;
                if(Vector3.Dot(m_vMovementOffset.normalized, transform.forward)>0f)
				{
                    if(m_vMovementOffset.magnitude>=m_fCollectionDistanceInterval)
					{
                        m_vPrevPos = transform.position;
                        CollectNow();
                    }
                    m_fMovementSpeed = GetVelocity().magnitude;
				}
				else
				{
                    m_fMovementSpeed = 0f;
                }
                // Volume rises linearly to a 0.5 cap at 3 m/s; for example, 1.5 m/s gives 0.25.
                m_AudioSourceLoop.volume = 0.5f * Mathf.Clamp01(m_fMovementSpeed / 3f);

                m_sCommands.Add("CollectingOff");

                //setting fx
                for (int i = 0; i < m_FX.Length; i++)
                {
                    var emm = m_FX[i].emission;
                    // Emission is zero at 0.2 m/s or below and full at 1.2 m/s or above; 0.7 m/s
                    // gives half the stored rate.
                    emm.rateOverTimeMultiplier = Mathf.Lerp(0f, m_fFXRates[i], Mathf.Clamp01(m_fMovementSpeed - 0.2f));
                }


            }
            else
			{
                m_sCommands.Add("CollectingOn");
            }
            m_fAutoDropTimer -= Time.deltaTime;
            if(m_fAutoDropTimer<=0f)
			{
                if(m_RB.velocity.magnitude<=m_fMinVelocityToAutoDrop)
				{
                    m_fAutoDropTimer = 1f;
                    TryToAutoDrop();
                }
            }
		}
        // Horse metrics are refreshed only while a horse is attached, since they dereference
        // m_HorseAI.
        if(m_HorseAI!=null)
		{
            UpdateElements();      	
        }

        // Runs whether or not the vehicle is active, so a tipped vehicle sheds its horse even
        // while idle.
        CheckIfFallenOver();
    }

    
    void LateUpdate()
    {
		if (m_bActive)
		{
            // A wheel turns by speed/radius radians per second, converted here to degrees per
            // frame. At 2 m/s, radius 0.5 and dt 0.02, that is 0.08 rad, about 4.6 degrees.
            float dt = Time.smoothDeltaTime;
            float a = dt * Mathf.Rad2Deg;
            for (int i = 0; i < m_WheelColliders.Length; i++)
            {
                // Velocity is sampled at the wheel's contact point, one radius below its centre,
                // and projected onto the vehicle's forward axis.
                m_vVel = m_RB.GetPointVelocity(m_WheelColliders[i].transform.position - transform.up * m_WheelColliders[i].radius);
                m_fVel = Vector3.Dot(m_vVel, transform.forward);
                m_Wheels[i].Rotate(Vector3.back * (m_fVel * a / m_WheelColliders[i].radius));
            }
        }
        if(m_bCollectingNow)
		{
            m_tRotor.Rotate(Vector3.up * m_fMovementSpeed * m_fRotorMul, Space.Self);
		}
        if(m_HorseAI)
        {
            // Done in LateUpdate so the stripes follow the horse collar after animation has posed
            // it.
            UpdateStripes();
        }
    }

	private void FixedUpdate()
	{
		if(m_bActive && m_bCollectingNow && m_Tractor)
		{
            // The force is proportional to the horizontal velocity at the rear connector; 2 m/s
            // gives 2000 N against the tractor's motion.
            m_vConnectorSpeed = m_Tractor.GetRB.GetPointVelocity(m_Tractor.RearConnector.position);
            m_vConnectorSpeed.y = 0f;
            m_Tractor.GetRB.AddForce(-m_fDragForceWhenCollecting * m_vConnectorSpeed);
		}
	}

    private void OnDestroy() {
        RemoveMeFromManager();
    }

    /// <summary>
    /// Draws the front and back edges of the rectangle that CollectNow harvests.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (m_tCollectionCenter != null)
        {
            Gizmos.DrawLine(m_tCollectionCenter.position - transform.right * m_fCollectionHalfWidth - transform.forward * m_fCollectionHalfDepth, m_tCollectionCenter.position + transform.right * m_fCollectionHalfWidth - transform.forward * m_fCollectionHalfDepth);
            Gizmos.DrawLine(m_tCollectionCenter.position - transform.right * m_fCollectionHalfWidth + transform.forward * m_fCollectionHalfDepth, m_tCollectionCenter.position + transform.right * m_fCollectionHalfWidth + transform.forward * m_fCollectionHalfDepth);
        }
    }

    public void ClearContents()
    {
        if(ItemContainer!=null)
        {
            ItemContainer.RemoveAllItems();
        }
    }

    /// <summary>
    /// Offered as the ResetVehicle interaction. It sets the world-forward, upright rotation, and
    /// the next CheckIfFallenOver clears the flag again. Unity also calls a method with this name
    /// on a component reset in the editor.
    /// </summary>
    void Reset()
    {
        m_bFallenOver = false;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    void CheckIfFallenOver()
	{
        // An up.y of 0.2 corresponds to a tilt of about 78 degrees from vertical. Only a horse is
        // disconnected on a fall; a tractor stays attached.
        m_bFallenOver = transform.up.y <= 0.2f;
        if(m_bFallenOver)
		{
            if(m_HorseAI)
			{
                DisconnectHorse();
            }
		}
    }

    /// <summary>
    /// A tractor is tried first, and a horse only when no free tractor is found. If neither is
    /// found, the player speaks a notice.
    /// </summary>
    void TryToConnect()
    {
        Tractor tractor = null;
        AIHorseV2_0 horse = null;
        if(TryToConnectTractor(ref tractor))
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

    bool TryToConnectTractor(ref Tractor tractor)
    {
        //check whether there is tractor closer
        tractor = Tractor.DetectClosestTractorForConnection(m_tConnectionCheckPoint.position, transform, m_Tractor, 2f, 30f);
        // A tractor that already has a connectee is rejected even when it is the closest one.
        return tractor != null && tractor.Connectee == null;
    }

    bool TryToConnectHorse(ref AIHorseV2_0 horse)
    {
        //check whether there is horse closer
        horse = AIHorseV2_0.DetectClosestHorseForConnection(m_tConnectionCheckPoint.position, transform, m_HorseAI, 2f, 30f);
        return horse != null && horse.Connectee == null;
    }

    /// <summary>
    /// The joint goes on the tractor, anchored at its rear connector and tied to this body at a
    /// fixed local point. A very stiff spring with a 0.1 max distance holds the two nearly rigid.
    /// Unlike the horse path, this path activates the vehicle itself.
    /// </summary>
    void SetupTractor(Tractor tractor)
    {
        if(!ValidateTractor(tractor))
        {
            return;
        }
        m_Tractor = tractor;
        m_Tractor.OnConnectedWith(gameObject);

        // Because the joint sits on the tractor's GameObject, destroying m_SJoint on disconnect
        // removes it from the tractor.
        m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = tractor.RearConnector.localPosition;
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0f, 0.3f, 1.2f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000f;
        m_SJoint.damper = 1000f;
        m_SJoint.minDistance = 0f;
        m_SJoint.maxDistance = 0.1f;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        m_fSeedingSpeed = 0f;
        m_AudioSourceLoop.volume = 0f;
        SetActive(true, null);
        m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);
    }

    /// <summary>
    /// The horse's AI component and custom path are disabled while it pulls, and DisconnectHorse
    /// re-enables both. m_HorseAI must be assigned before SetupStripes because that method searches
    /// the horse's hierarchy for its collar.
    /// </summary>
    void SetupHorse(AIHorseV2_0 ai)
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
        m_SJoint.connectedAnchor = new Vector3(0f, 0.26f, 2.27f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000f;
        m_SJoint.damper = 1000f;
        m_SJoint.minDistance = 0f;
        m_SJoint.maxDistance = 0.1f;
        if (m_HorseAI != null)
		{
            m_HorseAI.enabled = false;   
        }

        if(m_CustomPath != null)
		{
            m_CustomPath.CanMove = true;
            m_CustomPath.enabled = false;
            m_CustomPath.SetSpeedSetID(1);
        }
       

        m_fSeedingSpeed = 0f;
        m_AudioSourceLoop.volume = 0f;

        SetupStripes();
        ShowStripes(true);
        // Called once here so the stripes are posed before the first LateUpdate.
        UpdateStripes();

        m_VCL.Enable(m_HorseAI.transform, m_HorseAI.RearConnector, true);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
    }
    /// <summary>
    /// Restores the horse's AI and path before the references are cleared, so the horse resumes its
    /// own movement.
    /// </summary>
    public void DisconnectHorse()
    {
        Destroy(m_SJoint);
        m_SJoint = null;
        if(m_HorseAI)
		{
            m_HorseAI.enabled = true;
            m_HorseAI.OnDisconnected();
        }
        if(m_CustomPath)
		{
            m_CustomPath.CanMove = false;
            m_CustomPath.enabled = true;
            m_CustomPath.SetSpeedSetID(1);
        }
        m_HorseAI = null;
        m_CustomPath = null;
        m_MAnimal = null;

        ShowStripes(false);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        m_VCL.Disable();

    }

    /// <summary>
    /// Clears the tractor's Connectee directly. SetActive(false) then brakes the wheels and raises
    /// the collector.
    /// </summary>
    public void DisconnectTractor()
	{
        Destroy(m_SJoint);
        m_SJoint = null;
        m_Tractor.Connectee = null;
        m_Tractor = null;
        SetActive(false, null);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        m_VCL.Disable();
    }

    private bool ValidateHorse(AIHorseV2_0 ai)
    {
        // A dot product above 0.5 means the two headings are within 60 degrees of each other.
        if (Vector3.Dot(ai.transform.forward, transform.forward) <= 0.5f)//needs to stand approximately in the same way
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongHorsePositioning");
            return false;
        }

        // Expects every connectable horse to carry an AIHealth component.
        if (ai.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Dead)
        {
            Player.Instance.SpeakAbility.Speak("Cart_HorseDead");
            return false;
        }
        return true;
    }

    private bool ValidateTractor(Tractor tractor)
    {
        if (Vector3.Dot(tractor.transform.forward, transform.forward) <= 0.5f)//needs to stand approximately in the same way 
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
            return false;
        }
        return true;
    }


    public AIHorseV2_0 Horse { get { return m_HorseAI; }}

    /// <summary>
    /// When active, brakes are released and only a negligible motor torque is applied; when
    /// inactive, 100 brake torque holds the wheels.
    /// </summary>
    public override void SetActive(bool b, Transform tUser)
    {
        base.SetActive(b, tUser);
       
        m_bActive = b;
        foreach(WheelCollider collider in m_WheelColliders)
        {
            collider.motorTorque = b ? 0.00001f : 0f;
            collider.brakeTorque = b ? 0f : 100f;
        }

        if(tUser!=null)
        {
            this.m_User = tUser.gameObject;
            SetUpPlayer();
        }


        // Activation restarts distance tracking from the current spot, so no pass fires for
        // movement made while inactive.
        if(b)
        {
            m_bStop = false;
            m_vPrevPos = transform.position;
            m_vMovementOffset = Vector3.zero;
        }
        else
        {
            SetCollectorDown(false);
        }
    }

    /// <summary>
    /// The flag is kept only while an MAnimal is attached, which happens only through a horse
    /// connection; otherwise it drops straight back to false.
    /// </summary>
    public void Stop()
    {
        m_bStop = true;

        if (m_MAnimal == null) m_bStop = false;
        
    }

    /// <summary>
    /// Flattens both forwards before measuring, so pitch does not count. The angle is unsigned (0
    /// to 180). The horse's side comes from the sign of the to-horse vector against the right axis,
    /// with 0 counting as +1. The horse's turn direction comes from m_fHorseAngularDot; a horse
    /// yawed 30 degrees to the right gives about 0.5.
    /// </summary>
    void UpdateElements()
    {
        Vector3 vHorseForward = m_HorseAI.transform.forward;
        Vector3 vForward = transform.forward;
        vHorseForward.y = vForward.y = 0f;
        m_fHorseAngle = Vector3.Angle(vHorseForward.normalized, vForward.normalized);

        m_vToHorse = m_HorseAI.transform.position - transform.position;
        m_fToHorse = m_vToHorse.magnitude;

        Vector3 vRight = transform.right;
        vRight.y = 0f;
        m_iHorseDir = (int)Mathf.Sign(Vector3.Dot(m_vToHorse.normalized, vRight.normalized));
        m_fHorseAngularDot = Vector3.Dot(vHorseForward.normalized, vRight.normalized);

    }

    /// <summary>
    /// Rotten plants are always removed. Yearly-cyclic plants are harvested when their fruits are
    /// ready, and other plants when the whole plant is ready. The loop stops early once
    /// GetTotalSpace reaches the stack MaxCapacity, and a drop follows.
    /// </summary>
    void CollectNow()
	{
        List<CropCell> cells = CropManager.GetInstance().GetCellsAt(m_tCollectionCenter, m_fCollectionHalfWidth, m_fCollectionHalfDepth);
        foreach(CropCell cell in cells)
		{
            if(cell.m_iGrowthType == CropCell.GrowthType.Plants)
			{
                GrowingPlantObject g = cell.m_GrowingPlant;
                if(g != null)
				{
                    if (g.IsRotten())
                    {
                        g.OnDestroyRotten();
                    }
                    else
                    {
                        if (g.IsEveryYearCyclic())
                        {
                            if (g.IsReadyToHarvestFruits)
                            {
                                g.OnHarvestedToContainer(ItemContainer);
                                // A dig-out effect spawns at each harvested cell's centre,
                                // parented under the dynamics holder.
                                GameObject fx = Instantiate(m_DigOutFXPrefab, DynamicsHolder.Instance.transform);
                                fx.transform.position = cell.GetCenter();
                                if (ItemContainer.GetTotalSpace() >= m_StackPrefab.MaxCapacity)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (g.IsReadyToHarvest())
                            {
                                g.OnHarvestedToContainer(ItemContainer);
                                GameObject fx = Instantiate(m_DigOutFXPrefab, DynamicsHolder.Instance.transform);
                                fx.transform.position = cell.GetCenter();
                                if (ItemContainer.GetTotalSpace() >= m_StackPrefab.MaxCapacity)
                                {
                                    break;
                                }
                            }
                        }
                    }

                }
            }
		}
        if(ItemContainer.GetTotalSpace()>= m_StackPrefab.MaxCapacity)
		{
            TryToAutoDrop();
		}
	}


    /// <summary>
    /// Exactly one branch applies, in priority order: fallen over, horse attached, tractor
    /// attached, free.
    /// </summary>
    public void GetInteractions(List<Interaction> list)
    {
        if (m_bFallenOver)
        {
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
        }
        else if (m_HorseAI != null)
        {
            list.Add(new Interaction("Use", typeof(DiggerHorseDrivingActivity), gameObject));
            list.Add(new Interaction("Detach", null, gameObject, DisconnectHorse));
        }
        else if (m_Tractor != null)
        {

            list.Add(new Interaction("Detach", null, gameObject, DisconnectTractor));

        }
        else
        {
            list.Add(new Interaction("Connect", null, gameObject, TryToConnect));
        }
    }

    /// <summary>
    /// Disables the user's movement controller, physics and collider so the user can ride along.
    /// Runs only when SetActive receives a user.
    /// </summary>
    void SetUpPlayer()
    {
        m_User.GetComponent<InputBasedMovementController>().enabled = false;
        m_User.GetComponent<Rigidbody>().isKinematic = true;
        m_User.GetComponent<CapsuleCollider>().enabled = false;
        CameraController.Instance.ResetRotation();
    }

    /// <summary>
    /// Toggles only the emission enabled flag; Update handles the rate scaling while collecting.
    /// </summary>
    public void SetCollectorDown(bool b)
    {
        m_bCollectingNow = b;
        m_Animator.SetBool(_collectingBoolAnimator, m_bCollectingNow);

        foreach(ParticleSystem fx in m_FX)
        {
            ParticleSystem.EmissionModule em = fx.emission;
            em.enabled = b;
        }
    }

    private void TryToAutoDrop()
    {
        if(ItemContainer!=null)
        {
            if (ItemContainer.GetNumberOfAllItems() >= 0)
            {
                DropAllCapacity();
            }
        }
    }

    /// <summary>
    /// A stack is created only when item data exists. It is placed at the drop point's horizontal
    /// position at the vehicle's height with a random yaw. Each data's count is moved into it and
    /// then removed from the container, and the container is cleared in every case.
    /// </summary>
    private void DropAllCapacity()
    {
        //check what we have inside
        List<ItemData> id = ItemContainer.GetListOfItemsData();

       
        if (id.Count > 0)
        {
            //create container for items
            ItemStack stack = Instantiate(m_StackPrefab);
            stack.transform.parent = stack.LastParent = DynamicsHolder.Instance.transform;
            stack.transform.position = new Vector3(m_tDropPoint.position.x, transform.position.y, m_tDropPoint.position.z);
            stack.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0f, 360f), Space.World);

                //drop all of this one
                foreach(ItemData d in id)
                {
                int nCapacity = ItemContainer.GetNumberOfItems(d);
                    if(nCapacity>0)
                    {
                    stack.AddItems(d, nCapacity);
                    ItemContainer.RemoveAndDestroyAllItemsByData(d);
                    }
                }
            }
            ItemContainer.Clear();

    }



    /// <summary>
    /// Hand pulling activates the wheels but keeps the collector raised.
    /// </summary>
    public override void OnHandPullingStarted()
    {
        SetActive(true, null);
        SetCollectorDown(false);
        base.OnHandPullingStarted();
    }
    public override void OnHandPullingCanceled()
    {
        SetActive(false, null);
        base.OnHandPullingCanceled();
    }

    /// <summary>
    /// Lazily created, because saving and loading call this too and may run before Awake.
    /// </summary>
    private void GenerateItemContainer()
    {
        if (ItemContainer == null)
        {
            ItemContainer = new ItemContainer(transform, false);
        }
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

    private void ShowStripes(bool s)
	{
        m_StripeLeft.gameObject.SetActive(s);
        m_StripeRight.gameObject.SetActive(s);
	}


    /// <summary>
    /// The offset axis is the average of the horse's and cart's right vectors, so it is sideways
    /// despite its name. The left midpoint subtracts bend(angle*dot) and the right adds
    /// bend(-angle*dot). Each stripe's two-segment length then sets its downward sag.
    /// </summary>
    private void UpdateStripes()
	{
        Vector3 up = 0.5f * (m_HorseAI.transform.right + transform.right);//up for stripes

        //left
        Vector3 endPoint = m_CollarConnection_L.position;
        m_StripeLeft.LookAt(endPoint, Vector3.up);
        m_StripeEndpoint_L.position = endPoint;

        //mid
        m_StripeMidpoint_L.position = 0.5f * (m_StripeLeft.position + endPoint)
            - up *m_StripeBendCurve.Evaluate(m_fHorseAngle*m_fHorseAngularDot);
        float stripeLengthLeft = Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position) + Vector3.Distance(m_StripeMidpoint_L.position, endPoint);
        m_StripeMidpoint_L.position += m_StripeHangeCurve.Evaluate(stripeLengthLeft) * Vector3.down;

        //right
        endPoint = m_CollarConnection_R.position;
        m_StripeRight.LookAt(endPoint, Vector3.up);
        m_StripeEndpoint_R.position = endPoint;

        //mid
        m_StripeMidpoint_R.position = 0.5f * (m_StripeRight.position + endPoint)
            + up * m_StripeBendCurve.Evaluate(-m_fHorseAngle * m_fHorseAngularDot);
        float stripeLengthRight = Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position) + Vector3.Distance(m_StripeMidpoint_R.position, endPoint);
        m_StripeMidpoint_R.position += m_StripeHangeCurve.Evaluate(stripeLengthRight) * Vector3.down;
    }

    /// <summary>
    /// Searches by child name on both stripes and under the horse's HorseCollar, so these names
    /// must exist in the hierarchies.
    /// </summary>
    private void SetupStripes()
    {
        m_StripeEndpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Horse");
        m_StripeMidpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Mid");
        m_CollarConnection_L = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_L");

        m_StripeEndpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Horse");
        m_StripeMidpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Mid");
        m_CollarConnection_R = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_R");
    }


    public Vector3 GetVelocity()
	{
        return m_RB.velocity;
	}

    public bool IsCollectorDown()
	{
        return m_bCollectingNow;
	}

    public Transform GetMain()
	{
        return transform;
	}

    public void Offset(Vector3 vOffset)
	{
        //do nothing
        return;
	}

    /// <summary>
    /// Connection is judged only by whether a joint exists, for horse and tractor alike.
    /// </summary>
    public bool IsConnected()
	{
        return m_SJoint != null;
	}

    public List<string> GetExternalCommands()
	{
        return m_sCommands;
	}

    /// <summary>
    /// The index refers to the list from GetExternalCommands; an out-of-range index is ignored.
    /// </summary>
    public void OnExternalCommand(int iCommandID)
	{
        if(m_sCommands.Count>iCommandID)
		{
            if(m_sCommands[iCommandID] == "CollectingOn")
			{
                SetCollectorDown(true);
			}
            else if(m_sCommands[iCommandID] == "CollectingOff")
			{
                SetCollectorDown(false);
            }
		}
	}

    /// <summary>
    /// If both are set, the horse is disconnected first and the tractor stays attached.
    /// </summary>
    public void AutoDisconnect()
	{
        if(m_HorseAI != null)
        {
            DisconnectHorse();
        }
        else if(m_Tractor != null)
		{
            DisconnectTractor();
		}
	}

    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }
    public string GiveCustomName() { return null; }
    /// <summary>
    /// Produces
    /// "Basic&gt;x:y:z|qx:qy:qz:qw&lt;BasicConn&gt;horseID:tractorID&lt;ConnCont&gt;…&lt;Cont",
    /// with 0 for a missing connection.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string info = ""; //string for saving basic info and info about context 

        //saving
        //position and rotation
        string basicinfo = "Basic>";
        Vector3 pos = transform.position;
        basicinfo += $"{pos.x}:{pos.y}:{pos.z}|";
        Quaternion rot = transform.rotation;
        basicinfo += $"{rot.x}:{rot.y}:{rot.z}:{rot.w}";
        basicinfo += $"<Basic";

        //saving IDs of connected objects
        string context = "Conn>"; 
        if (m_HorseAI) { context += $"{m_HorseAI.SaveID}:"; }
        else { context += "0:"; }
        if (m_Tractor) { context += $"{m_Tractor.SaveID}:"; }
        else { context += "0:"; }
        // Removes the trailing colon, turning "Conn>12:0:" into "Conn>12:0".
        context = context.Substring(0, context.Length - 1);
        context += "<Conn";

        //saving inside items
        GenerateItemContainer();
        string itemstring = "Cont>";
        itemstring += ItemContainer.GetContentInfoInString();
        itemstring += "<Cont";

        //end of saving
        info += basicinfo;
        info += context;
        info += itemstring;
        return info;
    }
    /// <summary>
    /// Restores the pose immediately but only stores the connection IDs, because connected objects
    /// may not exist yet. The Cont section is optional.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        //basic info
        string[] basicinfo = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
        string[] posinfo = basicinfo[0].Split(':');
        Vector3 pos = new Vector3(Utils.GetFloat(posinfo[0]), Utils.GetFloat(posinfo[1]), Utils.GetFloat(posinfo[2]));
        string[] rotinfo = basicinfo[1].Split(':');
        Quaternion rot = new Quaternion(Utils.GetFloat(rotinfo[0]), Utils.GetFloat(rotinfo[1]), Utils.GetFloat(rotinfo[2]), Utils.GetFloat(rotinfo[3]));
        transform.position = pos;
        transform.rotation = rot;

        //connectee
        string[] context = Utils.ExtractString(info, "Conn>", "<Conn").Split(':');
        m_iHorseID = int.Parse(context[0]);
        m_iTractorID = int.Parse(context[1]);

        //items
        GenerateItemContainer();
        if (info.Contains("Cont>"))
        {
            string itemstring = Utils.ExtractString(info, "Cont>", "<Cont");
            ItemContainer.SetContainerWithString(itemstring);
        }

        return null;
    }
    public string GetCategoryOfObjectDataBase() { return "Vehicle"; }
    /// <summary>
    /// A horse ID takes precedence over a tractor ID. Reconnection runs through the normal setup,
    /// so the validation checks, such as heading alignment, still apply.
    /// </summary>
    public void PostLoad() //loading and connecting after all objects in scene were loaded
    {
        if(m_iHorseID!=0)
		{
            MonoBehaviour monob = SaveFileManager.Instance.GetSaveObjectByID(m_iHorseID);//getting horse
            if(monob!=null)
			{
                AIHorseV2_0 horse = monob.gameObject.GetComponent<AIHorseV2_0>();
                if(horse!=null)
				{
                    SetupHorse(horse);
				}
			}

		}else if(m_iTractorID!=0)
		{
            MonoBehaviour monob = SaveFileManager.Instance.GetSaveObjectByID(m_iTractorID);//getting tractor
            if (monob != null)
            {
                Tractor tractor = monob.gameObject.GetComponent<Tractor>();
                if (tractor != null)
                {
                    SetupTractor(tractor);
                }
            }
        }
    }
    public void PreSave() {}
    public void PostSave() {}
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

    /// <summary>
    /// Returns a new single-entry list on each call.
    /// </summary>
    public List<ItemContainer> GetItemContainers()
    {
        List<ItemContainer> itemContainers = new List<ItemContainer>();
        itemContainers.Add(ItemContainer);
        return itemContainers;
    }

}
