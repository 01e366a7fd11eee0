/*
 * A horse-drawn plow: a rigidbody on wheel colliders that is pulled by a spring joint added to the
 * horse, with harness stripes bent between plow and collar, anti-roll torque, interactions,
 * placement checks and save data. Awake caches child audio sources and placement boxes and turns
 * off the connection limiter and stripes, and Start brakes the wheels. ConnectTo sets m_Target,
 * builds the joint and stripes and enables the limiter. While m_Target is set, LateUpdate measures
 * the horse's angle, side and distance and redraws the stripes. Disconnect undoes this. PostLoad
 * reconnects to the horse whose save ID was read from the save string.
 */
using UnityEngine;

using System.Collections.Generic;

using RootMotion.FinalIK;



public class Plow : MonoBehaviour, IInteractive, IJointConnectee, IPlow, ISaveObject

{

    /// <summary>
    /// Scales the anti-roll torque applied in FixedUpdate.
    /// </summary>
    [SerializeField] private float m_fAntiRollMul = 1f;
    [SerializeField] public float m_fLeaveDistance = 0.6f;
    [SerializeField] public float m_fMinHorseDistance = 1.2f;
    [SerializeField] public float m_fMaxHorseDistance = 3f;
    /// <summary>
    /// Only stored through SetState and read through IsState; nothing in this class branches on it.
    /// Disconnect sets Idle, Leave and PostLoad set Connected, and ConnectTo takes whatever state
    /// its caller passes.
    /// </summary>
    public enum State

    {

        Idle,

        Connected,

        ConnectedAndDriven,



        _MAX

    }

    [SerializeField] private State m_iState;



    [SerializeField] private InteractionObject _finalIKinteractionObject;



    public InteractionObject FinalIKinteractionObject => _finalIKinteractionObject;



    [SerializeField] private Transform m_Rotor;

    [SerializeField] private Transform userTransform;

    /// <summary>
    /// Its active flag is the plowing state: SetPlowing toggles it, IsPlowing reads it and
    /// OnDisable clears it.
    /// </summary>
    [SerializeField] private GameObject _blade;

    [SerializeField] private AudioClip m_acConnectSFX;

    public Transform UserTransform => userTransform;



    /// <summary>
    /// Paired by index with m_Wheels, so m_Wheels needs at least as many entries or LateUpdate
    /// indexes past its end.
    /// </summary>
    [SerializeField] private WheelCollider[] m_WheelColliders;

    [SerializeField] private Transform[] m_Wheels;



    /// <summary>
    /// Its children Stripe_Horse and Stripe_Mid are located in SetupStripes.
    /// </summary>
    [SerializeField] private Transform m_StripeLeft;

    [SerializeField] private Transform m_StripeRight;



    /// <summary>
    /// Maps the two-segment stripe length through its midpoint to a downward sag in world units.
    /// </summary>
    [SerializeField] private AnimationCurve m_StripeHangeCurve;



    /// <summary>
    /// Maps the signed horse angle (m_fHorseAngle times m_fHorseAngularDot) to a sideways bend of
    /// the midpoint.
    /// </summary>
    [SerializeField] private AnimationCurve m_StripeBendCurve;



    private AudioSource m_AS_Plow;

    private AudioSource m_AS_Roll;



    private Rigidbody m_RB;

    private VehicleConnectionLimitter m_VCL;



    /// <summary>
    /// Added on the horse rather than on the plow; IsConnected reports whether it exists.
    /// </summary>
    private SpringJoint m_SJoint;

    /// <summary>
    /// The connected horse; while it is null, LateUpdate skips the horse measurements and stripe
    /// updates.
    /// </summary>
    private GameObject m_Target;



    /// <summary>
    /// These four are recomputed each LateUpdate while connected and keep their last values after
    /// Disconnect.
    /// </summary>
    private float m_fHorseAngle;

    private int m_iHorseDir;

    private float m_fHorseDistance;

    private float m_fHorseAngularDot;



    /// <summary>
    /// Box volumes tested by CheckDriverPlacement and CheckHorsePlacement.
    /// </summary>
    private BoxCollider m_SpaceDriver;

    private BoxCollider m_SpaceHorse;



    /// <summary>
    /// When false, GiveAdditionalInfoSave returns an empty string and ReadAdditionaInfoFromSave
    /// ignores its input.
    /// </summary>
    [TooltipAttribute("Whether to include in the savegame system or not")][SerializeField]

    private bool m_bSaveMe;



    public ConnectHorseActivity ConnectHorseActivity { get; set; }



    public int SaveID { get; set; }



    public bool IgnoreSave { get; set; }



    public bool LoadedBySave { get; set; }



    /// <summary>
    /// Filled by SetupStripes and null until the first ConnectTo, so UpdateStripes must not run
    /// before then.
    /// </summary>
    private Transform m_StripeEndpoint_L;

    private Transform m_StripeEndpoint_R;

    private Transform m_StripeMidpoint_L;

    private Transform m_StripeMidpoint_R;

    private Transform m_CollarConnection_L;

    private Transform m_CollarConnection_R;



    /// <summary>
    /// Shows the last argument passed to SetMovement in the inspector.
    /// </summary>
    [TextArea(3, 20)][SerializeField] private string m_sDebug = "";



    void Awake()

    {

        // The children Audio_Roll, Audio_Plow, Space_Driver and Space_Horse must exist, otherwise
        // Find returns null and the GetComponent call throws.
        m_AS_Roll = transform.Find("Audio_Roll").GetComponent<AudioSource>();

        m_AS_Plow = transform.Find("Audio_Plow").GetComponent<AudioSource>();



        m_SpaceDriver = transform.Find("Space_Driver").GetComponent<BoxCollider>();

        m_SpaceHorse = transform.Find("Space_Horse").GetComponent<BoxCollider>();



        m_RB = GetComponent<Rigidbody>();

        m_VCL = GetComponent<VehicleConnectionLimitter>();

        // The limiter stays off until ConnectTo enables it.
        m_VCL.Disable();



        ShowStripes(false);

    }



    void Start()

    {

        SendRequestID();





        // Clears all torque and steering; the SetMovement(false) call below then applies the
        // brake.
        foreach (WheelCollider wc in m_WheelColliders)

        {

            wc.brakeTorque = wc.steerAngle = 0f;

            wc.motorTorque = 0f;

        }



        Vector3 c = m_RB.centerOfMass;

        // centerOfMass is in local space, so zeroing x puts the mass on the plow's own forward-up
        // plane.
        c.x = 0f; 

        m_RB.centerOfMass = c;



        SetMovement(false);

    }



    private float m_fVel;

    private Vector3 m_vVel = Vector3.zero;

    void LateUpdate()

    {

        // Multiplied by speed over radius, this gives the degrees rolled this frame: at 2 m/s with
        // radius 0.5 and a 0.02 s step, that is 4 rad/s times 0.02 s, 0.08 rad, about 4.6 degrees.
        float fDeg = Time.smoothDeltaTime * Mathf.Rad2Deg;

        for (int iWheel = 0; iWheel < m_WheelColliders.Length; iWheel++)

        {

            // Velocity of the wheel's contact point, one radius below its centre along the plow's
            // up axis; only its forward component turns the visual wheel.
            m_vVel = m_RB.GetPointVelocity(m_WheelColliders[iWheel].transform.position - transform.up * m_WheelColliders[iWheel].radius);

            m_fVel = Vector3.Dot(m_vVel, transform.forward);

            m_Wheels[iWheel].Rotate(Vector3.left * m_fVel * fDeg / m_WheelColliders[iWheel].radius);

        }



        if (m_Target != null)

        {

            // Points the rotor halfway between the horse's heading and the plow's heading, using
            // Vector3.down as the up hint.
            Vector3 vDir = 0.5f * (m_Target.transform.forward + transform.forward);

            m_Rotor.rotation = Quaternion.LookRotation(vDir.normalized,Vector3.down);



            Vector3 vHead = m_Target.transform.forward;

            Vector3 vTail = transform.forward;

            // Flattening both headings removes pitch, so the angle below is measured in the ground
            // plane only.
            vHead.y = vTail.y = 0f;



            // Vector3.Angle is unsigned (0 to 180); the turn direction comes from
            // m_fHorseAngularDot.
            m_fHorseAngle = Vector3.Angle(vHead.normalized, vTail.normalized);

            Vector3 vRight = transform.right;

            vRight.y = 0f;



            Vector3 vHorse = m_Target.transform.position - transform.position;

            vHorse.y = 0f;



            m_fHorseDistance = vHorse.magnitude;



            // +1 when the horse is on the plow's right and -1 on its left; Mathf.Sign returns 1
            // for zero, so a horse dead ahead counts as right.
            m_iHorseDir = (int)Mathf.Sign(Vector3.Dot(vHorse.normalized,vRight.normalized));



            m_fHorseAngularDot = Vector3.Dot(vHead.normalized, vRight.normalized);



            UpdateStripes();

        }

    }



    void FixedUpdate()

    {

        Vector3 vRight = transform.right;

        vRight.y = 0f;



        // This equals minus the sine of the roll: 0 when level, and beyond 0.4 once the roll
        // exceeds about 23.6 degrees, which is when the corrective torque starts. With fDot 0.5
        // and a multiplier of 1, the torque is 500 along forward.
        float fDot = Vector3.Dot(transform.up,vRight.normalized);

        if (Mathf.Abs(fDot) > 0.4f)

        {

            m_RB.AddTorque(transform.forward * fDot * m_fAntiRollMul * 1000f);

        }

    }



    void UpdateStripes()

    {

        // Half the difference between the horse's right and the rotor's right; each midpoint is
        // pushed along it, the left one away and the right one toward it, so the two stripes bend
        // as mirrors.
        Vector3 vOut = 0.5f * (m_Target.transform.right - m_Rotor.right);

        Vector3 vEnd = m_CollarConnection_L.position;

        m_StripeLeft.LookAt(vEnd, Vector3.up);

        m_StripeEndpoint_L.position = vEnd;

        // The midpoint starts halfway between stripe root and collar and is bent sideways by the
        // curve at the signed angle. The right side below evaluates the negated angle.
        m_StripeMidpoint_L.position = 0.5f * (m_StripeLeft.position + vEnd) - vOut * m_StripeBendCurve.Evaluate(m_fHorseAngle * m_fHorseAngularDot);

        float fDistance1 = Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position) + Vector3.Distance(m_StripeMidpoint_L.position, vEnd);

        // The sag is taken from the bent length, so a longer or more bent stripe sags by whatever
        // the hang curve gives for that length.
        m_StripeMidpoint_L.position += m_StripeHangeCurve.Evaluate(fDistance1) * Vector3.down;



        vEnd = m_CollarConnection_R.position;

        m_StripeRight.LookAt(vEnd, Vector3.up);

        m_StripeEndpoint_R.position = vEnd;

        m_StripeMidpoint_R.position = 0.5f * (m_StripeRight.position + vEnd) + vOut * m_StripeBendCurve.Evaluate(-m_fHorseAngle * m_fHorseAngularDot);

        float fDistance2 = Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position) + Vector3.Distance(m_StripeMidpoint_R.position, vEnd);

        m_StripeMidpoint_R.position += m_StripeHangeCurve.Evaluate(fDistance2) * Vector3.down;

    }



    private void SetupStripes()

    {

        // m_Target must have a HorseCollar child holding Connection_L and Connection_R; ConnectTo
        // sets m_Target before calling this.
        m_StripeEndpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Horse");

        m_StripeMidpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Mid");

        m_CollarConnection_L = Utils.FindTransform(m_Target.transform, "HorseCollar").Find("Connection_L");



        m_StripeEndpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Horse");

        m_StripeMidpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Mid");

        m_CollarConnection_R = Utils.FindTransform(m_Target.transform, "HorseCollar").Find("Connection_R");

    }



    public void GetInteractions(List<Interaction> list)

    {

        // Exactly one interaction is offered: connecting while upright, or a reset once fallen
        // over.
        bool bFallenOver = CheckFallenOver();

        if (!bFallenOver)

        {

            list.Add(new Interaction("Connect Horse", typeof(ConnectHorseActivity), gameObject));

        }



        if (bFallenOver)

        {

            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));

        }

    }




    void OnDisable()

    {

        _blade.SetActive(false);

    }



    public void OnCanceledByBlade(PlowBlade.CancelReason reason)

    {

        // Too much vegetation only slows the horse. Hard ground and any other reason stop plowing
        // with a spoken line. All three paths need ConnectHorseActivity to be set.
        if (reason == PlowBlade.CancelReason.TooMuchVegetation)

        {

            StopPlowing_TooMuchVege();

        }else if (reason == PlowBlade.CancelReason.GroundTooHard)

        {

            StopPlowing_GroundTooHard();



        }else

        {

            StopPlowing_CannotHere();

        }

    }



    private void ShowStripes(bool s)

    {

        m_StripeLeft.gameObject.SetActive(s);

        m_StripeRight.gameObject.SetActive(s);

    }



    public void SetMovement(bool b)

    {

        foreach (WheelCollider wc in m_WheelColliders)

        {

            // Moving means a tiny motor torque with no brake; stopped means no motor and a brake
            // torque of 1.
            wc.motorTorque = b ? 0.00001f : 0f;

            wc.brakeTorque = b ? 0f : 1f;

        }

        m_sDebug = "" + b.ToString();

    }



    public void SetPlowing(bool bPlowing,float fVolume)

    {

        // Pause rather than Stop, so plowing again resumes the clip; the volume is still updated
        // on every call.
        if (m_AS_Plow.isPlaying != bPlowing) //play only if not already played

        {

            if (bPlowing) m_AS_Plow.Play();

            else m_AS_Plow.Pause();

        }

        m_AS_Plow.volume = fVolume;



        _blade.SetActive(bPlowing);

    }



    public void SetRolling(bool bPlowing, float fVolume)

    {

        // Same as SetPlowing for the rolling sound, but without touching the blade.
        if (m_AS_Roll.isPlaying != bPlowing) //play only if not already played

        {

            if (bPlowing) m_AS_Roll.Play();

            else m_AS_Roll.Pause();

        }

        m_AS_Roll.volume = fVolume;

    }



    public void ConnectTo(GameObject target, State state)

    {

        // Must be set first, because SetupStripes reads it.
        m_Target = target;



        // Connecting:

        m_SJoint = target.AddComponent<SpringJoint>();

        // The joint sits on the horse with the plow as connected body. The horse anchor is 0.9 up
        // in horse space, and the plow anchor is 0.7 up and 2 forward in plow space. The anchors
        // may drift up to 0.5 apart before the 3000 spring and 300 damper pull them together.
        m_SJoint.autoConfigureConnectedAnchor = false;

        m_SJoint.anchor = new Vector3(0f, 0.9f, 0f);

        m_SJoint.connectedBody = m_RB;

        m_SJoint.connectedAnchor = new Vector3(0f, 0.7f, 2f);

        m_SJoint.enablePreprocessing = false;

        m_SJoint.spring = 3000f;

        m_SJoint.damper = 300f;

        m_SJoint.minDistance = 0f;

        m_SJoint.maxDistance = 0.5f;



        m_AS_Plow.PlayOneShot(m_acConnectSFX);



        SetupStripes();

        ShowStripes(true);

        // Places the stripes at once instead of waiting for the next LateUpdate.
        UpdateStripes();



        SetState(state);



        // The target must carry AIHorseV2_0, otherwise GetComponent returns null and reading
        // RearConnector throws.
        m_VCL.Enable(target.transform, target.GetComponent<AIHorseV2_0>().RearConnector,true);

    }



    public void Leave()

    {

        // Drops back to Connected without removing the joint or stripes.
        SetState(Plow.State.Connected);

    }



    public void Disconnect()

    {

        SetState(Plow.State.Idle);



        m_Target = null;



        SetMovement(false);

        ShowStripes(false);



        // Destroy only takes effect at the end of the frame; clearing the reference makes
        // IsConnected false at once.
        Destroy(m_SJoint);

        m_SJoint = null;



        m_AS_Plow.PlayOneShot(m_acConnectSFX);



        m_VCL.Disable();

    }



    public void SetState(Plow.State s)

    {

        m_iState = s;

    }



    private void StopPlowing_TooMuchVege()

    {

        ConnectHorseActivity.SlowHorse();

    }



    private void StopPlowing_CannotHere()

    {

        Player.Instance.SpeakAbility.Speak("Plow_CannotHere");

        ConnectHorseActivity.StopPlowing();

    }



    private void StopPlowing_GroundTooHard()

    {

        Player.Instance.SpeakAbility.Speak("Plow_GroundTooHard");

        ConnectHorseActivity.StopPlowing();

    }



    public bool CheckHorsePlacement(Collider[] horseColliders)

    {

        // OverlapBox takes half extents, hence half the box size; it is centred on the box's
        // transform position. Any non-trigger hit on the placement mask that is not one of the
        // horse's colliders fails the check.
        Collider[] cIssue = Physics.OverlapBox(m_SpaceHorse.transform.position, 0.5f * m_SpaceHorse.size, m_SpaceHorse.transform.rotation, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);

        foreach (Collider c in cIssue)

        {

            if (!FindCollider(c,ref horseColliders))

            {

                Debug.Log(c.name);

                return false;

            }

        }

        return true;

    }



    public bool CheckDriverPlacement(Collider driverCollider)

    {

        // Same as CheckHorsePlacement, but only the driver's single collider is allowed inside.
        Collider[] cIssue = Physics.OverlapBox(m_SpaceDriver.transform.position, 0.5f * m_SpaceDriver.size, m_SpaceDriver.transform.rotation, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);

        foreach (Collider c in cIssue)

        {

            if (c != driverCollider)

            {

                Debug.Log(c.name);

                return false;

            }

        }

        return true;

    }



    private bool FindCollider(Collider c, ref Collider[] colliders)

    {

        foreach (Collider i in colliders)

        {

            if (c == i) return true;

        }

        return false;

    }



    private void Reset()

    {

        // Lifts the plow 0.2 units and stands it upright facing world +Z, discarding its previous
        // heading.
        transform.position += Vector3.up * 0.2f;

        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);

    }



    private bool CheckFallenOver()

    {

        // A tilt of about 78.5 degrees or more from vertical (cosine 0.2) counts as fallen over.
        return Vector3.Dot(transform.up, Vector3.up) <= 0.2f;

    }



    public Transform GetMain() { return transform; } 

    public void Offset(Vector3 vOffset) { }

    public void AutoDisconnect()

    {

        if (m_Target != null)

        {

            Disconnect();

        }

    }



    //Player Callbacks

    public void OnHandPullingStarted()

    {

        // Rights a fallen plow before releasing the brakes so it can be pulled by hand.
        if (CheckFallenOver())

        {

            Reset();

        }

        SetMovement(true);

    }



    public void OnHandPullingCanceled()

    {

        SetMovement(false);

    }



    public bool IsConnected()

    {

        return m_SJoint != null;

    }



    public List<string> GetExternalCommands()

    {

        return null;

    }



    public void OnExternalCommand(int iCommandID)

    {

    }



    //Getters

    public float GetHorseAngle() { return m_fHorseAngle; }

    public int GetHorseDir() { return m_iHorseDir; }

    public float GetHorseDistance() { return m_fHorseDistance; }

    public bool IsState(State s) { return m_iState == s; }

    public bool IsPlowing() { return _blade.activeSelf; }



    public string GiveAdditionalInfoSave()

    {

        if (m_bSaveMe)

        {

            string sSave = "";

            //save to save string additional parameters

            string sBasic = "Basic>";

            // Writes Basic>x:y:z|qx:qy:qz:qw<Basic followed by Conn>horseSaveID<Conn, or
            // Conn>NULL<Conn when unconnected.
            sBasic += transform.position.x + ":" + transform.position.y + ":" + transform.position.z + "|" + transform.rotation.x + ":" + transform.rotation.y + ":" + transform.rotation.z + ":" + transform.rotation.w;

            sBasic += "<Basic";



            string sConnection = "Conn>";

            if (m_Target)

            {

                sConnection += "" + m_Target.GetComponent<AIHorseV2_0>().SaveID;

            }

            else

            {

                sConnection += "NULL";

            }

            sConnection += "<Conn";



            sSave += sBasic;

            sSave += sConnection;

            return sSave;

        }

        return "";

    }

    /// <summary>
    /// 0 means no horse to reconnect, so a saved horse ID of 0 is treated as unconnected by
    /// PostLoad.
    /// </summary>
    private int m_iTargetID=0;

    public string[] ReadAdditionaInfoFromSave(string info)

    {

        if (m_bSaveMe)

        {

            //read from savestring

            string sBasic = Utils.ExtractString(info, "Basic>", "<Basic");

            // Needs both the position and rotation segments with three and four parts, otherwise
            // the indexing throws.
            string[] additionalSplit = sBasic.Split('|');

            string[] position = additionalSplit[0].Split(':');

            Vector3 v_Position = new Vector3(Utils.GetFloat(position[0]), Utils.GetFloat(position[1]), Utils.GetFloat(position[2]));



            string[] rotation = additionalSplit[1].Split(':');

            Quaternion v_Rotation = new Quaternion(Utils.GetFloat(rotation[0]), Utils.GetFloat(rotation[1]), Utils.GetFloat(rotation[2]), Utils.GetFloat(rotation[3]));



            transform.SetPositionAndRotation(v_Position, v_Rotation);



            string sConnectionID = Utils.ExtractString(info, "Conn>", "<Conn");

            if(sConnectionID != "NULL")

            {

                // int.Parse throws on anything other than NULL or a whole number; the ID is only
                // stored here and used in PostLoad.
                m_iTargetID = int.Parse(sConnectionID);

            }

        }

        return null;

    }



    public string GetCategoryOfObjectDataBase()

    {

        return "Vehicle";

    }



    public void SendRequestID()

    {

        // Runs from Start; SaveFileManager assigns this object's SaveID.
        SaveFileManager.Instance.GiveSaveID(this);

    }



    public string GiveCustomName()

    {

        return null;

    }



    public void PostLoad()

    {

        if(m_iTargetID != 0)

        {

            MonoBehaviour saveObject = SaveFileManager.Instance.GetSaveObjectByID(m_iTargetID);

            if(saveObject != null)

            {

                GameObject target = saveObject.gameObject;

        

                //disable old AI:

                AIHorseV2_0 ai = target.GetComponent<AIHorseV2_0>();

                // The horse's AIHorseV2_0 is switched off, and AnimalCustomPathRootmotion is set
                // to movable but left disabled with speed set 1, before the plow connects in the
                // Connected state.
                if(ai != null)

                {

                    ai.enabled = false;

                }

                //enable new AI:

                AnimalCustomPathRootmotion horseAI = target.GetComponent<AnimalCustomPathRootmotion>();

                if (horseAI != null)

                {

                    horseAI.CanMove = true;

                    horseAI.enabled = false;

                    horseAI.SetSpeedSetID(1);

                }



                //set connection

                if(ai != null)

                {

                    ai.StopLeadingAnimal();

                    ai.OnJoinPlow?.Invoke();

                }

                ConnectTo(target, Plow.State.Connected);

            }

        }



        

    }

}
