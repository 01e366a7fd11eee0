/*
 * Drives a towed plow that is either pulled by hand or hitched to a tractor through a SpringJoint
 * added to the tractor. Connecting goes through TryToConnect and TryToConnectTractor, then
 * SetupTractor, which validates heading, links both sides and calls SetActive(true). While the
 * plow is active, Update signs the speed by direction and offers a single BladesUp or BladesDown
 * command for OnExternalCommand. With the blades lowered, Update switches blade objects on when
 * moving forward and off when reversing, and FixedUpdate drags the tractor while the blades work.
 * Saving stores the pose and the tractor's SaveID, and PostLoad uses that ID to reconnect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PlowBig : Vehicle, IInteractive, IJointConnectee, IPlow, ISaveObject {
	[Header("General")]
	[SerializeField] private Animator m_Animator;
	[SerializeField] private WheelCollider[] m_WheelColliders;
	[SerializeField] private Transform[] m_Wheels;
	[SerializeField] private Transform m_tCenterOfMass;
	[SerializeField] private Transform m_tConnectionCheckPoint;
	[SerializeField] private PlowBlade[] m_Blades;
	[Header("Physics")]
	[SerializeField] private float m_fDragForceWithBladesOn = 1000.0f;
	[SerializeField] private float m_fMaxDragOnGrassMul = 2.0f;
	[Header("Audio")]
	[SerializeField] private AudioSource m_AudioSourceLoop;
	[SerializeField] private AudioSource m_AudioSourceGeneral;
	[SerializeField] private AudioClip m_acConnectClip;
	private bool m_bActive;
	private bool m_bFallenOver;
	private bool m_bBladesActivated;
	private bool m_bStop;
	private bool m_bBladesUp = true;
	private Tractor m_Tractor;
	private Rigidbody m_RB;
	private SpringJoint m_SJoint;
	private float m_fSpeed;
	private float m_fGrassDragMul = 1.0f;
	private int _goingUpBoolAnimator = Animator.StringToHash("GoingUp");
	private int _speedFloatAnimator = Animator.StringToHash("Speed");
	private Vector3 m_vVel = Vector3.zero;
	private Vector3 m_vConnectorSpeed = Vector3.zero;
	private VehicleConnectionLimitter m_VCL;
	private List<string> m_sCommands = new List<string>();
	private float m_fVel;
	private int m_iTractorID;
	protected override void Awake()
	{
		base.Awake();
		m_RB = GetComponent<Rigidbody>();
		m_RB.centerOfMass = m_tCenterOfMass.localPosition;
		m_VCL = GetComponent<VehicleConnectionLimitter>();
		m_VCL.Disable();
	}
	private void Start()
	{
		SendRequestID();
	}
	private void Update()
	{
		if(m_bActive)
		{
			// Update animator speed
			m_fSpeed = m_RB.velocity.magnitude;
			// Magnitude is never negative, so multiplying by the cosine between velocity and
			// forward gives a signed speed. For example, 2 m/s straight backward becomes -2, which
			// the animator sees clamped to 0.
			if (m_fSpeed > 0)
				m_fSpeed *= Vector3.Dot(m_RB.velocity.normalized, transform.forward);
			m_Animator.SetFloat(_speedFloatAnimator, Mathf.Clamp01(m_fSpeed));


			// The list is rebuilt every frame with exactly one entry, the opposite of the current
			// blade state, so index 0 is the only valid command for OnExternalCommand.
			m_sCommands.Clear();
			if (m_bBladesUp)
				m_sCommands.Add("BladesDown");
			else
				m_sCommands.Add("BladesUp");

			// The band from -0.2 to 0.2 keeps blade activation from flickering near standstill;
			// inside it, the current state is kept.
			if (!m_bBladesUp)
			{
				if (m_fSpeed < -0.2f && m_bBladesActivated)
					SetBladesActive(false);
				else if (m_fSpeed > 0.2f && !m_bBladesActivated)
					SetBladesActive(true);
			}

			if (m_AudioSourceLoop.isPlaying)
				m_AudioSourceLoop.volume = Mathf.Clamp01(m_fSpeed);
			// The grass multiplier decays by 0.5 per second, so after being set to 2.0 it takes
			// about two seconds to fall back to 1.0.
			if (m_fGrassDragMul > 1.0f)
			{
				m_fGrassDragMul -= Time.deltaTime * 0.5f;
			}
		}
	}
	private void LateUpdate()
	{
		if (m_bActive)
		{
			// 57.29578 converts radians to degrees. A wheel's turn is distance over radius: at 1
			// m/s forward, radius 0.5 and a 0.02 s frame, that is 0.04 rad, about 2.3 degrees.
			float fAngle = Time.smoothDeltaTime * 57.29578f;
			// m_Wheels is indexed alongside m_WheelColliders, so it needs at least as many
			// entries. Velocity is sampled at each wheel's contact point, one radius below its
			// center.
			for (int i = 0; i < m_WheelColliders.Length; i++)
			{
				m_vVel = m_RB.GetPointVelocity(m_WheelColliders[i].transform.position - transform.up * m_WheelColliders[i].radius);
				m_fVel = Vector3.Dot(m_vVel, transform.forward);
				m_Wheels[i].Rotate(Vector3.right * (m_fVel * fAngle / m_WheelColliders[i].radius), Space.Self);
			}
		}
	}
	private void FixedUpdate()
	{
		// The drag needs a hitched tractor and working blades. With the default 1000, multiplier 1
		// and 2 m/s at the hitch, the force is 2000 against the motion; on grass, with multiplier
		// 2, it doubles.
		if(m_bActive && m_bBladesActivated && m_Tractor)
		{
			m_vConnectorSpeed = m_Tractor.GetRB.GetPointVelocity(m_Tractor.RearConnector.position);
			m_vConnectorSpeed.y = 0;
			// The drag is applied to the tractor, opposite to the horizontal velocity at its
			// hitch, so it grows with speed. It uses the decaying m_fGrassDragMul, which is set to
			// m_fMaxDragOnGrassMul on thick grass.
			m_Tractor.GetRB.AddForce(-(m_fDragForceWithBladesOn * m_fGrassDragMul) * m_vConnectorSpeed);
		}
	}

	// Interactions
	public void GetInteractions(List<Interaction> list)
	{
		// A fallen plow offers only the reset, hiding connect and detach.
		if (m_bFallenOver)
		{
			list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
			return;
		}
		if (m_Tractor != null)
            list.Add(new Interaction("Detach", null, gameObject, DisconnectTractor));
		else
			list.Add(new Interaction("Connect", null, gameObject, TryToConnect));
	}

	// Connection
	private void Reset()
    {
		// Stands the plow upright facing world forward, discarding its old heading; its position
		// is left as is.
		m_bFallenOver = false;
		transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
	}
	private void TryToConnect()
    {
		Tractor t = null;
		if(TryToConnectTractor(ref t))
		{
			SetupTractor(t);
        }
        else
        {
			Debug.Log("There is no pulling entity");
			Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
        }
    }
	private bool TryToConnectTractor(ref Tractor tractor)
    {
		tractor = Tractor.DetectClosestTractorForConnection(
			m_tConnectionCheckPoint.position, 
			transform,
			m_Tractor,
			2.0f, 30.0f);
        // A tractor that already has a connectee is refused here, even when it is the closest one.
        return (tractor != null) && (tractor.Connectee == null);

	}
	private void SetupTractor(Tractor tractor)
    {
		// Order matters here: m_Tractor is set before SetActive(true) at the end, so that the
		// connection limiter is enabled with this tractor's rear connector.
		if (!ValidateTractor(tractor))
			return;

		// Link
        m_Tractor = tractor;
        m_Tractor.OnConnectedWith(gameObject);

        // Add spring
        m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = tractor.RearConnector.localPosition;
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0, 0.3f, 1.95f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000;
        m_SJoint.damper = 1000;
        m_SJoint.minDistance = 0;
        m_SJoint.maxDistance = 0.1f;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
        m_AudioSourceLoop.volume = 0.0f;

        SetActive(true);
    }
    public void DisconnectTractor()
	{
		// Callers in this class reach this only when m_Tractor is set. The joint is destroyed and
		// the tractor's Connectee cleared before the plow deactivates.
		Destroy(m_SJoint);
		m_SJoint = null;
		m_Tractor.Connectee = null;
		m_Tractor = null;

		SetActive(false);
		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
	}

	private bool ValidateTractor(Tractor tractor)
    {
		// A dot above 0.5 means the headings differ by less than 60 degrees. A tractor turned 90
		// degrees gives 0 and is rejected with a spoken hint.
		if(Vector3.Dot(tractor.transform.forward, transform.forward) <= 0.5f)
        {
			Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
			return false;
        }
		return true;
    }
	
	// State changing
	public override void SetActive(bool b)
	{
		base.SetActive(b);

		m_bActive = b;
		// The connection limiter follows the tractor only when the plow is both active and
		// hitched. Hand pulling activates the plow with m_Tractor null, so the limiter stays
		// disabled.
		if(b && m_Tractor != null)
			m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);
        else
			m_VCL.Disable();

		foreach (WheelCollider wc in m_WheelColliders)
		{
			// Active wheels get a negligible motor torque and no brake; inactive wheels are held
			// by a brake torque of 100.
			wc.motorTorque = b ? 0.00001f : 0.0f;
			wc.brakeTorque = b ? 0.0f : 100.0f;
		}
		if (b)
			m_bStop = false;
	}
	private void SetBladesUp(bool b)
	{
		// Only the flag and the animator change here. Blade objects are switched later by Update's
		// speed check or by the OnAnimBlades callbacks.
		m_bBladesUp = b;
		m_Animator.SetBool(_goingUpBoolAnimator, m_bBladesUp);
		Debug.Log("Blades up? " + b);
	}
	private void SetBladesActive(bool b)
	{
		m_bBladesActivated = b;
		foreach (PlowBlade pb in m_Blades)
			pb.gameObject.SetActive(b);

		// Play or Pause runs only when the loop's state differs, so repeated calls do not restart
		// the sound.
		if (m_AudioSourceLoop.isPlaying != b)
		{
			if (b)
				m_AudioSourceLoop.Play();
			else
				m_AudioSourceLoop.Pause();
		}
		m_AudioSourceLoop.volume = Mathf.Clamp01(m_fSpeed);
	}
	public override void OnHandPullingStarted()
	{
		// Hand pulling starts with the blades raised and switched off, whatever their previous
		// state.
		SetActive(true);
		SetBladesActive(false);
		SetBladesUp(true);
		base.OnHandPullingStarted();
	}
	public override void OnHandPullingCanceled()
	{
		SetActive(false);
		base.OnHandPullingCanceled();
	}
	public void OnAnimBladesActivated()
	{
		SetBladesActive(true);
	}
	public void OnAnimBladesDeactivated()
	{
		SetBladesActive(false);
	}
	public void OnCanceledByBlade(PlowBlade.CancelReason reason)
    {
		// Too much vegetation does not lift the blades; it raises the drag multiplier to its
		// maximum, which Update then decays. Every other reason stops plowing.
		if (reason == PlowBlade.CancelReason.TooMuchVegetation)
		{
			m_fGrassDragMul = m_fMaxDragOnGrassMul;
		}
		else if (reason == PlowBlade.CancelReason.GroundTooHard)
        {
			StopPlowing_GroundTooHard();
        }
        else
		{
			StopPlowing_CannotHere();
		}
    }

    //// Helpers ////

    private void StopPlowing_TooMuchVege()
    {
        if(!m_bBladesUp)
        {
			Player.Instance.SpeakAbility.Speak("Plow_TooMuchVege");
			SetBladesUp(true);
		}
    }
	/// <summary>
	/// Each StopPlowing helper speaks and lifts the blades only if they are down, so repeated
	/// cancels from several blades produce a single spoken line.
	/// </summary>
	private void StopPlowing_CannotHere()
    {
		if (!m_bBladesUp)
		{
			Player.Instance.SpeakAbility.Speak("Plow_CannotHere");
			SetBladesUp(true);
		}
	}
	private void StopPlowing_GroundTooHard()
    {
		if (!m_bBladesUp)
		{
			Player.Instance.SpeakAbility.Speak("Plow_GroundTooHard");
			SetBladesUp(true);
		}
	}
	// ISaveObject implementation
	public int SaveID { get; set; }
	public bool IgnoreSave { get; set; }
	public bool LoadedBySave { get; set; }
	public string GiveCustomName() => null;
	public string GiveAdditionalInfoSave()
	{
		// Produces, for example, Basic>1:2:3|0:0:0:1<BasicConn>12<Conn for a plow hitched to the
		// tractor with SaveID 12; an ID of 0 marks no tractor.
		string data = "";
		string sSaveCmd_Basic = "Basic>";
		Vector3 pos = transform.position;
		sSaveCmd_Basic += pos.x + ":" + pos.y + ":" + pos.z + "|";
		Quaternion rot = transform.rotation;
		sSaveCmd_Basic += rot.x + ":" + rot.y + ":" + rot.z + ":" + rot.w;
		sSaveCmd_Basic += "<Basic";

		string sSaveCmd_ConnectTo = "Conn>";
		if (m_Tractor)
			sSaveCmd_ConnectTo += m_Tractor.SaveID + ":";
		else
			sSaveCmd_ConnectTo += "0:";
		// Drops the trailing colon, so Conn>12: becomes Conn>12.
		sSaveCmd_ConnectTo = sSaveCmd_ConnectTo.Substring(0, sSaveCmd_ConnectTo.Length - 1);
		sSaveCmd_ConnectTo += "<Conn";


		data += sSaveCmd_Basic;
		data += sSaveCmd_ConnectTo;
		return data;
	}
	public string[] ReadAdditionaInfoFromSave(string info)
	{
		string sPulling = Utils.ExtractString(info, "Basic>", "<Basic");
		string[] aPulling = sPulling.Split('|');
		// Expects exactly the layout written by GiveAdditionalInfoSave: position and rotation
		// separated by '|', components by ':'.
		string[] aPullingPosRaw = aPulling[0].Split(':');
		Vector3 pullingPos = new Vector3(Utils.GetFloat(aPullingPosRaw[0]), Utils.GetFloat(aPullingPosRaw[1]), Utils.GetFloat(aPullingPosRaw[2]));
		string[] aPullingRotRaw = aPulling[1].Split(':');
		Quaternion pullingRot = new Quaternion(Utils.GetFloat(aPullingRotRaw[0]), Utils.GetFloat(aPullingRotRaw[1]), Utils.GetFloat(aPullingRotRaw[2]), Utils.GetFloat(aPullingRotRaw[3]));
		transform.position = pullingPos;
		transform.rotation = pullingRot;

		//Connection Data

		string sConnection = Utils.ExtractString(info, "Conn>", "<Conn");
		string[] aConnectionData = sConnection.Split(':');
		// The ID is only stored here; the tractor is looked up and reconnected in PostLoad.
		// int.Parse throws on a non-numeric ID.
		m_iTractorID = int.Parse(aConnectionData[0]);

		return null;
	}


	public string GetCategoryOfObjectDataBase()
	{
		return "Vehicle";
	}

	public void PostLoad()
	{
		// Reconnection goes through SetupTractor, so ValidateTractor still applies. If the saved
		// headings differ by 60 degrees or more, the plow loads unhitched and a hint is spoken.
		if(m_iTractorID != 0)
        {
			MonoBehaviour mono = SaveFileManager.Instance.GetSaveObjectByID(m_iTractorID);
            if(mono != null)
            {
				Tractor t = mono.gameObject.GetComponent<Tractor>();
				if(t != null)
				{
					SetupTractor(t);
				}
            }
        }
	}

	public void PreSave() { }

	public void PostSave() { }

	public void SendRequestID()
	{
		SaveFileManager.Instance.GiveSaveID(this);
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
		// Connected means a spring joint exists, so a hand-pulled plow reports false.
		return m_SJoint != null;
	}
	public List<string> GetExternalCommands()
    {
        // Returns the live list that Update rebuilds each frame, not a copy.
        return m_sCommands;
    }
	public void OnExternalCommand(int iCommandID)
	{
		// Out-of-range command IDs are ignored.
		if(m_sCommands.Count > iCommandID)
        {
			if(m_sCommands[iCommandID] == "BladesUp")
            {
				SetBladesUp(true);
			}
			else if(m_sCommands[iCommandID] == "BladesDown")
            {
				SetBladesUp(false);
			}
        }
	}

	public void AutoDisconnect()
	{
		if(m_Tractor != null)
        {
			DisconnectTractor();
		}
	}
}
