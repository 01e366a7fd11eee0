/*
 * Runs a two-driver bicycle race: the player rides the nearest bike, and a buffered NPC rides a
 * bike spawned from m_BikePrefab. IsPlayerPrepared picks the player's bike, which SetupDrivers
 * then moves to the start. SetupDrivers also seats the NPC, disables the NPC's own behaviour and
 * hands control to a RaceAIBicycle. OnStarted re-enables player riding and starts the AI, and gate
 * triggers retarget it. OnRestored returns the NPC to its saved pose and parent and destroys the
 * spawned bike and AI.
 */
using UnityEngine;

public class RaceBicycle : Race
{
	#region Private Fields
	[Header("Bicycles")]
	[SerializeField] private GameObject m_BikePrefab;
	private AINPC		m_NPC;
	private Collider	m_NPCCollider;
	private Animator	m_NPCAnimator;
	private RMCustomAIPath m_NPCPath;
	private NPCLookAtPlayer m_NPCLook;
	private RaceAIBicycle m_RAI;
	private Vector3		m_vNPCInitPos;
	private Quaternion	m_qNPCInitRot;
	/// <summary>
	/// Pose and parent saved in SetupDrivers and put back in OnRestored.
	/// </summary>
	private Transform	m_tNPCParent;
	
	private Bike		m_SpawnedBike;
	/// <summary>
	/// Set by IsPlayerPrepared; SetupDrivers dereferences it, so that call must have returned true
	/// first.
	/// </summary>
	private Bike		m_ClosestPlayerBike;

	private Collider[] m_AllPlayerCols;
	private Collider[] m_AllOpponentCols;

	private RidingBikeActivity m_RidingActivity;
	#endregion

	#region Public Methods
	public override void SetupDrivers()
	{
		base.SetupDrivers();

		// npc setup
		GameObject npcBike = Instantiate(m_BikePrefab);
		npcBike.name = "Racing_Bike_NPC";
		npcBike.transform.position = m_tOpponentStart.position;
		npcBike.transform.rotation = m_tOpponentStart.rotation;
		npcBike.transform.parent = transform;

		m_SpawnedBike = npcBike.GetComponent<Bike>();
		m_SpawnedBike.gameObject.layer = LayerMask.NameToLayer("Default");
		m_SpawnedBike.IgnoreSave = true;

		GameObject racerGO = null;
		// The loop does not break, so the last buffer entry matching the racer name wins.
		for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; ++i)
		{
			if (NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName == m_sNPCRacerBufforName)
			{
				racerGO = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO;
			}
		}
		m_NPC = racerGO.GetComponent<AINPC>();
		m_tNPCParent = m_NPC.transform.parent;

		m_vNPCInitPos = m_NPC.transform.position;
		m_qNPCInitRot = m_NPC.transform.rotation;
		m_NPC.transform.parent = npcBike.transform;
		m_NPC.transform.localPosition = new Vector3(0f, 0.1f, -0.37f);	// position rider on the bike
		m_NPC.transform.localEulerAngles = Vector3.zero;

		m_NPCPath = m_NPC.GetComponent<RMCustomAIPath>();
		m_NPCLook = m_NPC.GetComponent<NPCLookAtPlayer>();
		m_NPCCollider = m_NPC.GetComponent<Collider>();
		
		/** NPC activation -> waiting for the race to start */
		m_NPCLook.enabled = m_NPCCollider.enabled = m_NPC.enabled = m_NPCPath.enabled = false;
		m_NPCAnimator = m_NPC.GetComponent<Animator>();
		m_NPCAnimator.applyRootMotion = false;

		// RaceAIBicycle steers the NPC while its AINPC, path, look and collider components stay
		// disabled until OnRestored.
		m_RAI = m_NPC.gameObject.AddComponent<RaceAIBicycle>();
		m_RAI.Init(this);

		m_NPC.EnableFinalIK(true);
		// PrepareFinalIK runs 0.2 seconds later through Invoke, after FinalIK has been enabled.
		Invoke("PrepareFinalIK", 0.2f);

		// player bike setup
		m_ClosestPlayerBike.transform.position = m_tPlayerStart.position;
		m_ClosestPlayerBike.transform.rotation = m_tPlayerStart.rotation;

		// fetch all the colliders from the bike (player and NPC) hierarchy
		m_AllOpponentCols	= m_SpawnedBike.GetComponentsInChildren<Collider>();
		m_AllPlayerCols		= m_ClosestPlayerBike.GetComponentsInChildren<Collider>();
		
		// force player to drive it
		Player.Instance.ForceSetActivity(typeof(RidingBikeActivity), m_ClosestPlayerBike.gameObject);
		m_RidingActivity = Player.Instance.GetComponent<RidingBikeActivity>();
		// Riding stays disabled until OnStarted turns it back on.
		m_RidingActivity.enabled = false;
	}


	private void PrepareFinalIK()
	{
		// The spawned bike sets up the NPC's IK, and OnRestored undoes it through ClearFinalIK.
		m_SpawnedBike.SetupFinalIKForNPC(m_NPC.gameObject);
	}


	public override void OnStarted()
	{
		Debug.Log("RaceBicycle.OnStarted");
		base.OnStarted();

		m_RAI.OnStarted();
		m_RidingActivity.enabled = true;
	}


	public override void OnFinished()
	{
		base.OnFinished();
		
		m_RAI.OnFinished();
	}


	/// <summary>
	/// Reverses SetupDrivers. It clears the IK first, then restores the NPC's pose, parent and
	/// components. Last, it destroys the spawned bike and the AI component and drops every cached
	/// reference.
	/// </summary>
	public override void OnRestored()
	{
		base.OnRestored();

		m_NPC.EnableFinalIK(false);
		m_SpawnedBike.ClearFinalIK(m_NPC.gameObject);

		m_NPC.transform.position = m_vNPCInitPos;
		m_NPC.transform.rotation = m_qNPCInitRot;
		m_NPC.transform.parent = m_tNPCParent;	// re-assign the NPC to the closest POI

		m_NPCLook.enabled = m_NPCCollider.enabled = true;
		m_NPC.enabled = m_NPCPath.enabled = true;
		m_NPCAnimator.applyRootMotion = true;

		Destroy(m_SpawnedBike.gameObject);
		m_SpawnedBike = null;

		m_ClosestPlayerBike = null;

		Destroy(m_RAI);
		m_RAI = null;

		m_NPC			= null;
		m_NPCPath		= null;
		m_NPCLook		= null;
		m_NPCCollider	= null;
		m_NPCAnimator	= null;
		m_AllOpponentCols = null;
		m_AllPlayerCols = null;
		m_tNPCParent	= null;
	}
	

	// detect if the specified collider belongs to either of the drivers
	// returned value:
	// -1 = neither the player or opponent driver
	// 0 = player
	// 1 = opponent driver
	protected override int IdentifyDriver(Collider col)
	{
		// Player colliders are matched first. While the lists are null, before setup or after
		// OnRestored, every collider yields -1.
		if (m_AllPlayerCols != null)
		{
			foreach (Collider c in m_AllPlayerCols)
			{
				if (c == col)
					return 0;
			}

			foreach (Collider c in m_AllOpponentCols)
			{
				if (c == col)
					return 1;
			}
		}

		return -1;
	}


	public override int OnGateTriggeredBy(RaceGate gate, Collider c)
	{
		// For the opponent, the AI is pointed at the gate after m_iDriverGateIDs[1]. With 6 gates
		// and that id at 5, the check 6 < 6 fails and the target is left as it was.
		int iDriverID = base.OnGateTriggeredBy(gate, c);

		if (iDriverID == 1)
		{
			// NPC driver has just passed this gate
			if (m_iDriverGateIDs[1] + 1 < m_Gates.Length)
			{
				m_RAI.SetTargetGate(GetGate(m_iDriverGateIDs[1] + 1));
			}
		}

		return iDriverID;
	}


	public override bool IsPlayerPrepared()
	{
		// The candidates are every Bike under DynamicsHolder plus every Bike under GameManager's
		// Day05 child, with no further filter.
		Bike[] spawnBikes = DynamicsHolder.Instance.GetComponentsInChildren<Bike>();
		System.Collections.Generic.List<Transform> bikes = new System.Collections.Generic.List<Transform>();

		foreach (Bike b in spawnBikes)
		{
			bikes.Add(b.transform);
		}

		var day05Scene = GameManager.Instance.transform.Find("Day05");
		Bike[] day05Bikes = day05Scene.GetComponentsInChildren<Bike>();

		foreach (Bike b in day05Bikes)
		{
			bikes.Add(b.transform);
		}

		if (bikes.Count == 0)
			return false;

		// Only the closest bike is considered. If it is farther than m_fMinRangeFromNPC, the
		// player is not prepared and m_ClosestPlayerBike keeps its previous value.
		Transform closestBike = Utils.GetClosestTo(Player.Instance.transform.position, ref bikes);
		if (Vector3.Distance(closestBike.position, Player.Instance.transform.position) > m_fMinRangeFromNPC)
			return false;

		m_ClosestPlayerBike = closestBike.GetComponent<Bike>();
		return true;
	}

	#endregion
}
