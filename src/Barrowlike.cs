/*
 * A hand-pushed, wheelbarrow-style vehicle. While active, FixedUpdate pulls its handle toward a
 * target point with a spring-damper force and adds roll stabilisation, and LateUpdate spins the
 * visible wheel and sets the rolling sound from ground speed. The target starts at the handle's
 * own position on SetActive and is then moved through SetHandleTargetPoint. Of the manure
 * containers, only the first with fill above 0.01 is shown, or all of them if every one is empty.
 * The save string holds the pose plus each container's fill.
 */
using System.Collections.Generic;
using UnityEngine;

public class Barrowlike : Vehicle, IInteractive, ISaveObject
{
    [Header("Comps")]
    [SerializeField]
    private GameObject m_Bottom;
    [SerializeField]
    private UnityEngine.Transform m_tHandlePoint;
    [SerializeField]
    private UnityEngine.Transform m_tCoM;
    [SerializeField]
    private UnityEngine.Transform m_tWheel;
    [SerializeField]
    private ManureContainer[] m_MCs;
    [SerializeField]
    private UnityEngine.WheelCollider m_MainWheel;
    [Header("Audio")]
    [SerializeField]
    private AudioSource m_asRolling;
    [Header("Physics")]
    [SerializeField]
    private float m_fForceMul = 1000f;
    [SerializeField]
    private float m_fForceDamp = 300f;
    [SerializeField]
    private float m_fStabilizationMul = 1000f;
    [SerializeField]
    private float m_fHandleCorrectionMul = 1.0f;
    [SerializeField]
    private float m_fHandleCorrectionDotThreshold = 0.9f;

    private UnityEngine.Vector3 m_vHandleTargetPos = Vector3.zero;
    protected UnityEngine.Vector3 m_vRel = Vector3.zero;
    private UnityEngine.Vector3 m_vVel = Vector3.zero;

    private bool m_bActive;
    protected UnityEngine.Rigidbody m_RB;
    protected float m_fVel;
    protected override void Awake()
    {
        base.Awake();
        m_RB = GetComponent<UnityEngine.Rigidbody>();
        m_RB.centerOfMass = m_tCoM.localPosition;

        for (int i = 0; i < m_MCs.Length; i++)
        {
            m_MCs[i].OnFillChanged += OnFillChanged;
        }
        OnFillChanged();
    }

    /// <summary>
    /// The handle force is the gap times m_fForceMul, so a 0.1 gap gives 100, and the handle
    /// point's velocity is damped by m_fForceDamp. m_vRel is reused as scratch for each stage.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (m_bActive)
        {
            // Pull Handle
            float fCorr = 0;
            // The correction applies only when the camera faces within the dot threshold of the
            // barrow's forward axis, about 26 degrees for 0.9. It then shifts the target sideways
            // by the camera's dot with right times the multiplier; a dot of 0.3 with multiplier 1
            // moves it 0.3 units right.
            if (Vector3.Dot(transform.forward, CameraController.Instance.transform.forward) >= m_fHandleCorrectionDotThreshold)
                fCorr = Vector3.Dot(transform.right, CameraController.Instance.transform.forward) * m_fHandleCorrectionMul;

            m_vRel = m_vHandleTargetPos + (transform.right * fCorr) - m_tHandlePoint.position;
            DistanceToHandle = m_vRel.magnitude;
            m_RB.AddForceAtPosition(m_vRel * m_fForceMul, m_tHandlePoint.position);

            // Handle Velocity Damping
            m_vRel = m_RB.GetPointVelocity(m_tHandlePoint.position);
            m_RB.AddForceAtPosition(-m_vRel * m_fForceDamp, m_tHandlePoint.position);


            // Stabilization
            m_vRel = transform.right;
            m_vRel.y = 0;
            float f = Vector3.Dot(transform.up, m_vRel.normalized);
            m_RB.AddRelativeTorque(Vector3.forward * f * m_fStabilizationMul);
        }
    }

    private void LateUpdate()
    {
        if (m_bActive)
        {
            // 57.29578 converts radians to degrees. Speed is sampled at the wheel's ground contact
            // point, so at 1 unit per second with radius 0.25 and a 0.02 step the wheel turns 0.08
            // rad, about 4.6 degrees.
            float fAddRot = (Time.smoothDeltaTime * 57.29578f);
            m_vVel = m_RB.GetPointVelocity(m_MainWheel.transform.position - transform.up * m_MainWheel.radius);
            m_fVel = Vector3.Dot(m_vVel, transform.forward);
            m_tWheel.Rotate(Vector3.right * (m_fVel * fAddRot / m_MainWheel.radius));

            // Volume is full at a forward speed of 2 and zero when reversing; pitch follows the
            // volume from 0.8 to 1.2.
            m_asRolling.volume = Mathf.Clamp01(m_fVel * 0.5f);
            m_asRolling.pitch = Mathf.Lerp(0.8f, 1.2f, m_asRolling.volume);
        }
    }

    public float DistanceToHandle { get; set; }

    public virtual void GetInteractions(List<Interaction> list)
    {
        // A barrow that has fallen over offers only the reset interaction.
        if (CheckIfFallenOver())
        {
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
            return;
        }

        list.Add(new Interaction("Use", typeof(BarrowlikeDrivingActivity), gameObject));
    }

    /// <summary>
    /// Sets the world identity rotation, so the heading is also reset while position stays the
    /// same.
    /// </summary>
    protected void Reset()
    {
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    /// <summary>
    /// A local up with y at 0.2 or less, a tilt of roughly 78 degrees or more, counts as fallen
    /// over.
    /// </summary>
    protected bool CheckIfFallenOver()
    {
        return transform.up.y <= 0.2f;
    }

    /// <summary>
    /// Every container is hidden first, then the first one filled above 0.01 is shown. Fills [0,
    /// 0.5, 0.8] show only index 1, and all-empty containers are all shown.
    /// </summary>
    void OnFillChanged()
    {
        int iActiveChild = -1;
        for (int i = 0; i < m_MCs.Length; i++)
        {
            m_MCs[i].gameObject.SetActive(false);
            if (iActiveChild == -1 && m_MCs[i].Fill > 0.01f)
            {
                iActiveChild = i;
            }
        }

        if (iActiveChild != -1)
        {
            m_MCs[iActiveChild].gameObject.SetActive(true);
        }
        else
        {
            for (int i = 0; i < m_MCs.Length; i++)
            {
                m_MCs[i].gameObject.SetActive(true);
            }
        }
    }

    public override void SetActive(bool b)
    {
        base.SetActive(b);
        m_bActive = b;
        m_Bottom.gameObject.SetActive(!b);
        // Resetting the target to the handle's current position makes the first pull force zero,
        // so the barrow does not jump.
        m_vHandleTargetPos = m_tHandlePoint.position;
        m_RB.angularDrag = b ? 3 : 0;

        if (b)
        {
            OnHandPullingStarted();
            m_asRolling.Play();
        }
        else
        {
            OnHandPullingCanceled();
            m_asRolling.Stop();
        }

        // Collisions between every child collider and the player are ignored only while the barrow
        // is active.
        IgnorePlayerCollider(b);
    }

    private void IgnorePlayerCollider(bool b)
    {
        UnityEngine.Collider[] cols = GetComponentsInChildren<UnityEngine.Collider>(true);
        UnityEngine.Collider colPlayer = Player.Instance.Collider;
        foreach (UnityEngine.Collider i in cols)
        {
            UnityEngine.Physics.IgnoreCollision(i, colPlayer, b);
        }
    }

    public void SetHandleTargetPoint(UnityEngine.Vector3 vP)
    {
        m_vHandleTargetPos = vP;
    }

    #region ISaveObject
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    public string GiveCustomName()
    {
        return null;
    }

    public string GiveAdditionalInfoSave()
    {
        string sResult = "";

        string sMain = "Basic>";
        sMain += transform.position.x + ":" +
            transform.position.y + ":" +
            transform.position.z + "|";
        sMain += transform.rotation.x + ":" +
           transform.rotation.y + ":" +
           transform.rotation.z + ":" +
           transform.rotation.w;
        sMain += "<Basic";

        sResult += sMain;

        for (int i = 0; i < m_MCs.Length; i++)
        {
            sResult += "MC" + i + ">" + m_MCs[i].Fill + "<" + i + "MC";
        }

        return sResult;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        string sMain = Utils.ExtractString(info, "Basic>", "<Basic");

        string[] sPosRottSplit = sMain.Split('|');

        string[] sPosSplit = sPosRottSplit[0].Split(':');
        Vector3 pos = new Vector3(Utils.GetFloat(sPosSplit[0]), Utils.GetFloat(sPosSplit[1]), Utils.GetFloat(sPosSplit[2]));

        string[] sRottSplit = sPosRottSplit[1].Split(':');
        Quaternion rott = new Quaternion(Utils.GetFloat(sRottSplit[0]), Utils.GetFloat(sRottSplit[1]), Utils.GetFloat(sRottSplit[2]), Utils.GetFloat(sRottSplit[3]));

        transform.position = pos;
        transform.rotation = rott;

        // Containers with no saved entry keep their fill, and the visible container is refreshed
        // afterwards.
        for (int i = 0; i < m_MCs.Length; i++)
        {
            if (info.Contains("MC" + i))
            {
                string sC = Utils.ExtractString(info, "MC" + i + ">", "<" + i + "MC");
                m_MCs[i].Fill = Utils.GetFloat(sC);
            }
        }
        OnFillChanged();

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }

    public void PostLoad()
    {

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
    #endregion
}
