/*
 * Rideable bike driven by physics wheels, with fall detection, saving and support for being towed
 * through a joint. Awake caches components and applies the brakes. Initialize installs a riding
 * preset and speed multiplier and restores an upright, constrained state. A riding activity then
 * feeds input to UpdateForwardBackwardMovement and UpdateSidewayMovement. Physics callbacks only
 * set m_bFallOverNow, and Update turns that flag into FallOver, which frees the rigidbody and
 * swaps the wheel colliders for the after-fall colliders. Saves are a single string holding a
 * Basic section for position and rotation and a Color section for the paint entries.
 */
using System.Collections.Generic;
using UnityEngine;
using RootMotion.FinalIK;

public class Bike : MonoBehaviour, IInteractive, ISaveObject, IJointConnector
{
    [SerializeField] private RidingBikeActivityPreset _defaultRidingBikeActivityPreset;
    [SerializeField] private bool _showSpeed = true;
    [SerializeField] private bool _showStatusChange = true;
    [SerializeField] private Transform _centerOfMass;
    [SerializeField] private LayerMask roadLayerMask;
    [SerializeField] private Transform _handlebars;
    [SerializeField] private WheelRotator frontWheelRotator;
    [SerializeField] private Transform _bikeEntrancePositionMarker;
    [SerializeField] private Transform _bikeSeatPositionMarker;

    [SerializeField] private WheelCollider frontWheel;
    [SerializeField] private WheelCollider rearWheel;
    [SerializeField] private Collider mainCollider;
    [SerializeField] private Collider[] _afterFallColliders;
    [SerializeField] private InteractionObject _finalIKinteractionObject;
    [SerializeField] private Animator _pedalsAnimator;
    [SerializeField] private Animator _handlebarAnimator;
    [SerializeField] private Transform m_tRearConnector;

    /// <summary>
    /// When false, GiveAdditionalInfoSave returns an empty string and ReadAdditionaInfoFromSave
    /// ignores its input.
    /// </summary>
    [Tooltip("Whether to include in the savegame system or not")][SerializeField] private bool m_bSaveMe = true;

    private string _status = "";
    private RidingBikeActivityPreset _ridingBikeActivityPreset;
    private Rigidbody _rigidbody;
    private Vector3 m_vFlatVelocity = Vector3.zero;
    private float m_fSpeedMul = 1f;
    private SubmersionChecker m_SubmersionChecker = null;
    private VehicleLight m_Lights;
    private AudioTires m_AudioTires;
    /// <summary>
    /// Two-slot velocity history: [0] holds the previous fixed step and [1] holds the latest one.
    /// </summary>
    private Vector3[] _velocities = new Vector3[] { Vector3.zero, Vector3.zero };
    private float tiltSmoothedFactor;
    private float previousFrameVelocityMagnitude;
    private float _groundSlope = 0;
    private float _horizontalTilt = 0;
    private float _verticalTilt = 0;
    private bool m_bReverse = false;
    private bool m_bFallOverNow = false;
    private bool _initialized;

    public Rigidbody Rigidbody => _rigidbody;
    public Vector3 PreviousFrameVelocity => _velocities[0];
    public Animator HandlebarAnimator => _handlebarAnimator;
    public Animator PedalsAnimator => _pedalsAnimator;
    public bool HasFallen { get; private set; } = false;
    public Vector3 BikeEntrancePosition => _bikeEntrancePositionMarker.position;
    public Transform Seat => _bikeSeatPositionMarker;
    public System.Action OnFallOver { get; set; }
    public InteractionObject FinalIKInteractionObject => _finalIKinteractionObject;
    
    [Header("Save")]
    [SerializeField] private List<Paintable> _paints = new List<Paintable>();

    RaycastHit m_GroundRaycastHit = new RaycastHit();

    #region ISaveObject implementation

    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }
    /// <summary>
    /// Speed signed by the local forward axis. For example, a local velocity of (4, 0, -0.1) has a
    /// magnitude of about 4.001 and a negative z, so it gives about -4.001.
    /// </summary>
    public float CurrentVelocity
    {
        get
        {
            Vector3 relativeVelocity = transform.InverseTransformDirection(_rigidbody.velocity);
            return relativeVelocity.magnitude * Mathf.Sign(relativeVelocity.z);
        }
    }
    #endregion

    private void Awake()
    {
        _ridingBikeActivityPreset = _defaultRidingBikeActivityPreset;
        _rigidbody = GetComponent<Rigidbody>();
        // A zero sleep threshold keeps the rigidbody from sleeping.
        _rigidbody.sleepThreshold = 0.0f;
        m_Lights = GetComponentInChildren<VehicleLight>();
        m_SubmersionChecker = GetComponent<SubmersionChecker>();
        m_AudioTires = GetComponent<AudioTires>();
        // Tire audio stays off until Initialize turns it on.
        m_AudioTires.enabled = false;

        foreach (var c in _afterFallColliders)
            c.enabled = false;

        HasFallen = false;
        tiltSmoothedFactor = 0.5f;
        _handlebars.gameObject.SetActive(true);
        _velocities[0] = Vector3.zero;
        _velocities[1] = Vector3.zero;

        // Applies the brakes using the default preset and the multiplier of 1, so a bike that has
        // not been initialized stays held.
        Brake("");

        foreach(Paintable p in _paints)
        {
            // Their paint data is written inside this bike's own Color section instead.
            p.IgnoreSave = true;
        }
    }
    private void Start()
    {
        SendRequestID();
    }

    private void FixedUpdate()
    {
        // Reapplied every step, so moving the marker takes effect immediately.
        _rigidbody.centerOfMass = _centerOfMass.localPosition;
        UpdateFallOverCheck();

        // Shifts the history before storing the new velocity; the fall threshold in
        // OnCollisionEnter reads the older slot.
        _velocities[0] = _velocities[1];
        _velocities[1] = _rigidbody.velocity;
        previousFrameVelocityMagnitude = _velocities[0].magnitude;

        m_vFlatVelocity = _rigidbody.velocity;
        m_vFlatVelocity.y = 0;
        // Lerp clamps submersion to 0..1, so drag runs from 0 when dry to 10 at half submersion
        // and 20 when fully submerged.
        _rigidbody.drag = Mathf.Lerp(0.0f, 20.0f, m_SubmersionChecker.Submersion);

        // Stabilizing torque is added only while something is connected.
        if(Connected != null)
        {
            ForceStabilization();
        }

    }

    private void Update()
    {
        // The fall is deferred to Update; the flag is cleared after FallOver so it runs once per
        // trigger.
        if (m_bFallOverNow)
        {
            FallOver(true);
            m_bFallOverNow = false;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // True when the collided layer's bit is already set in roadLayerMask.
        bool isOnRoad = (roadLayerMask == (roadLayerMask | (1 << collision.gameObject.layer)));
        bool isPlayer = collision.gameObject.GetComponent<Player>() ? true : false;
        // A fall is triggered by a hit faster than the preset's safe speed, measured one step
        // earlier, against something that is neither road nor a Player, when no fall is already
        // pending.
        if (previousFrameVelocityMagnitude > _ridingBikeActivityPreset.MaxSafeCollisionVelocity && !isOnRoad && !isPlayer && !m_bFallOverNow)
        {
            m_bFallOverNow = true;
        }
    }

    /// <summary>
    /// Restores riding state. Freezing Z rotation stops physics from rolling the bike, because roll
    /// is written directly by UpdateSidewayMovement. The wheels come back on, and mainCollider is
    /// turned off again after FallOver enabled it.
    /// </summary>
    public void Initialize(RidingBikeActivityPreset ridingBikeActivityPreset, float fSpeedMul)
    {
        _ridingBikeActivityPreset = ridingBikeActivityPreset;
        m_fSpeedMul = fSpeedMul;

        _initialized = true;
        m_SubmersionChecker.ForceCheckNow();
        foreach (var c in _afterFallColliders)
            c.enabled = false;

        HasFallen = false;
        _rigidbody.constraints = RigidbodyConstraints.FreezeRotationZ;
        transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
        _handlebars.forward = transform.forward;
        tiltSmoothedFactor = 0.5f;
        frontWheel.gameObject.SetActive(true);
        rearWheel.gameObject.SetActive(true);
        mainCollider.enabled = false;
        _handlebars.gameObject.SetActive(true);
        m_bReverse = false;
        m_AudioTires.enabled = true;
    }

    public void GetInteractions(List<Interaction> list)
    {
        // Ride is always offered; Pick is offered only while nothing is attached.
        list.Add(new Interaction("Ride", typeof(RidingBikeActivity), gameObject));
        if (Connected == null)
            list.Add(new Interaction("Pick", typeof(TakeBikeActivity), gameObject));
    }

    /// <summary>
    /// Does nothing after a fall. The torque is scaled down near top speed and in water. For
    /// example, at speed 5 with MaxVelocity 10, topSpeedReduction is 0.5. At submersion 0.1 the
    /// lerp factor is 0.5, so submersionReduction is 0.525; from submersion 0.2 upward it is 0.05.
    /// </summary>
    public void UpdateForwardBackwardMovement(float move_v)
    {
        if (HasFallen)
            return;

        rearWheel.brakeTorque = frontWheel.brakeTorque = 0f;
        float topSpeedReduction = 1f - Mathf.Clamp01(Mathf.Abs(CurrentVelocity) / _ridingBikeActivityPreset.MaxVelocity);
        float submersionReduction = Mathf.Lerp(1f, 0.05f, Mathf.Clamp01(m_SubmersionChecker.Submersion * 5));

        float targetMotorTorque = 0f;
        if (move_v > 0.1f)
        {
            targetMotorTorque = move_v * _ridingBikeActivityPreset.ForwardSpeed;
            m_bReverse = false;
        }
        else if (move_v < -0.1f)
        {
            // Holding back while rolling forward faster than 0.2 brakes. Once speed is at or below
            // 0.2, reverse mode is set, and the following calls apply backward torque.
            if (m_bReverse)
            {
                targetMotorTorque = move_v * _ridingBikeActivityPreset.BackwardSpeed;
            }
            else if (CurrentVelocity <= 0.2f)
            {
                m_bReverse = true;
            }
            else
            {
                m_bReverse = false;
                Brake("Default");
            }
        }
        else
        {
            m_bReverse = false;
            targetMotorTorque = 0f;
            rearWheel.brakeTorque = 0f;

            // With no input, the bike brakes automatically once it is slower than
            // AutoBreakSpeedLimit.
            if (_rigidbody.velocity.magnitude < _ridingBikeActivityPreset.AutoBreakSpeedLimit)
            {
                Brake("Auto");
            }
        }

        // Both wheels receive the same drive torque.
        frontWheel.motorTorque = rearWheel.motorTorque = targetMotorTorque * m_fSpeedMul * submersionReduction * topSpeedReduction;

        // At submersion 0.3 or more the brakes are applied on top of whatever torque was just set.
        if (GetSubmersion() >= 0.3f)
        {
            Brake("WaterDrag");
        }
    }

    public void UpdateSidewayMovement(float move_h)
    {
        // Maps input from -1..1 to 0..1, so move_h = 0 gives 0.5, which produces zero tilt after
        // the lerp. Steering follows the handlebar's local yaw even after a fall.
        float targetAngle = (move_h + 1) / 2f;
        float handlebarsAngle = _handlebars.localEulerAngles.y;
        frontWheel.steerAngle = handlebarsAngle;

        if (HasFallen)
            return;

        // Eases toward the target at SteeringSpeed per second; full right input drives the roll
        // toward -MaxTiltAngle on Z.
        tiltSmoothedFactor = Mathf.Lerp(tiltSmoothedFactor, targetAngle, Time.fixedDeltaTime * _ridingBikeActivityPreset.SteeringSpeed);
        float tiltAngle = Mathf.LerpUnclamped(-_ridingBikeActivityPreset.MaxTiltAngle, _ridingBikeActivityPreset.MaxTiltAngle, tiltSmoothedFactor);
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, -tiltAngle);
    }

    public void OnRiderGotOff()
    {
        m_Lights.SetOn(false);
        m_AudioTires.enabled = false;
        
    }

    public void ToggleLights()
    {
        m_Lights.Toggle();
    }

    public void Brake(string sReason)
    {
        // The front brake is 40% of the rear. For example, BrakeTorque 100 with a multiplier of
        // 1.5 gives 150 at the rear and 60 at the front.
        rearWheel.brakeTorque = _ridingBikeActivityPreset.BrakeTorque * m_fSpeedMul;
        frontWheel.brakeTorque = 0.4f * rearWheel.brakeTorque;
    }

    public void Stop()
    {
        _rigidbody.velocity = Vector3.zero;
        // A very large rear brake torque holds the bike after its velocity is zeroed.
        rearWheel.brakeTorque = 999999;
    }

    /// <summary>
    /// Turns the bike into a free physics body. It clears _initialized, removes all constraints,
    /// swaps the wheel colliders for the after-fall and main colliders, and raises OnFallOver only
    /// when the rider fell.
    /// </summary>
    public void FallOver(bool bRiderHasFallen)
    {
      
        _initialized = false;
        HasFallen = true;
        _rigidbody.constraints = RigidbodyConstraints.None;

        foreach (var c in _afterFallColliders)
            c.enabled = true;

        frontWheel.gameObject.SetActive(false);
        rearWheel.gameObject.SetActive(false);
        mainCollider.enabled = true;

        if(bRiderHasFallen)
            OnFallOver?.Invoke();
    }

    private void UpdateFallOverCheck()
    {
        if (HasFallen)
            return;

        // The angle between the bike's up and world up, so an upright bike gives 0.
        _groundSlope = Vector3.Angle(transform.up, Vector3.up);
        if (_groundSlope > _ridingBikeActivityPreset.GroundMaxSlope)
        {
            m_bFallOverNow = true;
            return;
        }

        // DeltaAngle maps 0..360 to -180..180, so a pitch of 350 becomes -10.
        _verticalTilt = Mathf.DeltaAngle(0f, transform.localEulerAngles.x);
        if (Mathf.Abs(_verticalTilt) > _ridingBikeActivityPreset.MaxVerticalTilt)
        {
            m_bFallOverNow = true;
            return;
        }
    }

    public float GetFlatVelocity()
    {
        return m_vFlatVelocity.magnitude;
    }

    public float GetSubmersion()
    {
        return m_SubmersionChecker.Submersion;
    }

    private void ForceStabilization()
    {
        Vector3 right = transform.right;
        right.y = 0;

        // The dot of up with the flattened right axis is 0 when upright and grows with roll; the
        // resulting torque about local forward counters the roll.
        float rightAngle = Vector3.Dot(transform.up, right);
        _rigidbody.AddRelativeTorque(Vector3.forward * rightAngle * _ridingBikeActivityPreset.Stabilization);
    }

    public bool IsInitialized() { return _initialized; }
    
    /// <summary>
    /// Attaches both hands and both feet of the NPC's InteractionSystem to the bike's FinalIK
    /// interaction object; ClearFinalIK releases them all.
    /// </summary>
    public void SetupFinalIKForNPC(GameObject npc)
    {
        InteractionSystem interactionSystem = npc.GetComponent<InteractionSystem>();
        interactionSystem.StartInteraction(FullBodyBipedEffector.LeftHand, FinalIKInteractionObject, true);
        interactionSystem.StartInteraction(FullBodyBipedEffector.RightHand, FinalIKInteractionObject, true);
        interactionSystem.StartInteraction(FullBodyBipedEffector.RightFoot, FinalIKInteractionObject, true);
        interactionSystem.StartInteraction(FullBodyBipedEffector.LeftFoot, FinalIKInteractionObject, true);
    }

    public void ClearFinalIK(GameObject npc)
    {
        InteractionSystem interactionSystem = npc.GetComponent<InteractionSystem>();
        interactionSystem.StopAll();

    }

    public GameObject Connected { get; set; } = null;

    public Transform GetConnectorPoint()
    {
        return m_tRearConnector;
    }

    public Transform GetMain()
    {
        return transform;
    }

    public GameObject GetConnected()
    {
        return Connected;
    }

    public bool IsConnected()
    {
        return Connected != null;
    }

    public void OnConnectedWith(GameObject go)
    {
        Connected = go;
    }

    public void OnDisconnected()
    {
        Connected = null;
    }

    /// <summary>
    /// Forwards the request to the connected object's connectee and connector components; Connected
    /// itself is cleared only through OnDisconnected.
    /// </summary>
    public void AutoDisconnect()
    {
        if (Connected != null)
        {
            IJointConnectee connectee = Connected.GetComponent<IJointConnectee>();
            if (connectee != null)
            {
                connectee.AutoDisconnect();
            }
            IJointConnector connector = Connected.GetComponent<IJointConnector>();
            if (connector != null)
            {
                connector.AutoDisconnect();
            }
        }
    }

    /// <summary>
    /// Produces strings such as "Basic&gt;x:y:z|qx:qy:qz:qw&lt;BasicColor&gt;p0&amp;p1&lt;Color",
    /// with each paint entry supplied by that Paintable.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        if (m_bSaveMe)
        {
            string sString = "";
            string sPosString = "Basic>";
            Vector3 v = transform.position;
            sPosString += v.x + ":" + v.y + ":" + v.z + "|";
            Quaternion q = transform.rotation;
            sPosString += q.x + ":" + q.y + ":" + q.z + ":" + q.w;
            sPosString += "<Basic";

            string sColorString = "Color>";
            for (int i = 0; i < _paints.Count; i++)
            {
                Paintable p = _paints[i];
                sColorString += p.GiveAdditionalInfoSave();
                if (i != (_paints.Count - 1))
                {
                    sColorString += "&";
                }
            }
            sColorString += "<Color";
            sString += sPosString;
            sString += sColorString;
            return sString;
        }
        return "";
    }

    public string GiveCustomName() { return null; }

    /// <summary>
    /// Parses the Basic section by splitting on '|' and ':' and applies the position and rotation.
    /// Color entry i is passed to _paints[i], followed by that paint's PostLoad. Always returns
    /// null.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        if (m_bSaveMe)
        {
            string[] sInfos = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
            string[] sPositions = sInfos[0].Split(':');
            Vector3 position = new Vector3(Utils.GetFloat(sPositions[0]), Utils.GetFloat(sPositions[1]), Utils.GetFloat(sPositions[2]));
            string[] sRotations = sInfos[1].Split(':');
            Quaternion rotation = new Quaternion(Utils.GetFloat(sRotations[0]), Utils.GetFloat(sRotations[1]), Utils.GetFloat(sRotations[2]), Utils.GetFloat(sRotations[3]));
            transform.position = position;
            transform.rotation = rotation;
            if (info.Contains("Color>") && _paints.Count > 0)
            {
                string[] s = Utils.ExtractString(info, "Color>", "<Color").Split('&');
                for (int i = 0; i < s.Length; i++)
                {
                    _paints[i].ReadAdditionaInfoFromSave(s[i]);
                    _paints[i].PostLoad();
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Called from Start, after every Awake has run, to obtain a SaveID from the SaveFileManager
    /// singleton.
    /// </summary>
    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    /// <summary>
    /// A loaded bike re-fetches its rigidbody and starts in the fallen physics state without
    /// raising OnFallOver.
    /// </summary>
    public void PostLoad()
    {
        _rigidbody = GetComponent<Rigidbody>();
        FallOver(false);
    }

    #region Other
    /// <summary>
    /// Files this object under the "Vehicle" category.
    /// </summary>
    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }
    #endregion
}
