/*
 * Runs a two-driver race in which the player rides a nearby animal and a buffered NPC rides a new
 * animal spawned from the first prefab. IsPlayerPrepared must succeed first, because it picks the
 * player's animal that SetupDrivers then moves to the start. SetupDrivers also seats the NPC on
 * the spawned animal, disables the NPC's own behaviour and hands control to a RaceAIAnimal.
 * OnStarted unlocks both drivers, gate triggers retarget the AI, and a missed gate jump gives that
 * driver a drag that decays over time. OnRestored, or the opponent animal's death, puts the NPC
 * back at its saved pose and parent and tears the race objects down.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class RaceAnimal : Race
{
	#region Private Fields
	[Header("Animals")]
	[SerializeField] private GameObject[] m_AnimalPrefabs;
	protected AINPC m_NPC;
	private Collider	m_NPCCollider;
	private Animator	m_NPCAnimator;
	private RMCustomAIPath m_NPCPath;
	private NPCLookAtPlayer m_NPCLook;
	private RaceAIAnimal m_RAI;
	/// <summary>
	/// Pose and parent the NPC had before it was seated, saved in SetupDrivers and put back by
	/// OnRestored and OnOpponentAnimalDeath.
	/// </summary>
	private Vector3		m_vNPCInitPos;
	private Quaternion	m_qNPCInitRot;
	private Transform	m_tNPCParent;

	private AIAnimal2_0	m_SpawnedAnimal;
	private Rigidbody	m_SpawnedAnimalRB;
	
	/// <summary>
	/// Set by IsPlayerPrepared to the nearest living matching animal; SetupDrivers dereferences it,
	/// so that call must have returned true first.
	/// </summary>
	protected AIAnimal2_0	m_ClosestPlayerAnimal;
	protected Rigidbody		m_ClosestPlayerAnimalRB;

	private Collider[] m_AllPlayerCols;
	private Collider[] m_AllOpponentCols;
	
	/// <summary>
	/// Per-driver drag, indexed like IdentifyDriver's results: 0 for the player and 1 for the
	/// opponent. It is allocated in SetupDrivers.
	/// </summary>
	private float[] m_fDriverDrags;

	private RidingFPPActivity m_RidingActivity;
	/// <summary>
	/// SetupDrivers boosts the spawned animal with one stimpack this many times, and any value
	/// above zero also makes IsOpponentCheating true.
	/// </summary>
	[SerializeField] private int m_iOpponentStimpacksUsed = 2;
	[SerializeField] protected Vector3 m_vRiderLocalPos = Vector3.zero;

	[SerializeField] private float m_fGateJumpMissDrag = 10f;
	[SerializeField] private float m_fDragDecreaseRate = 1f;

	/// <summary>
	/// Handed to RaceAIAnimal.SetJumpDistance in SetupDrivers.
	/// </summary>
	[SerializeField] private float m_fAIGateJumpDistance = 2.5f;
	#endregion

	public override void Update()
	{
		base.Update();

		if (m_iMode == Mode.Underway)
		{
			// Drag is written before it decays, so each frame applies the previous frame's value.
			// With a miss drag of 10 and a rate of 1, a driver's drag falls back to zero about ten
			// seconds after the miss.
			m_ClosestPlayerAnimalRB.drag	= m_fDriverDrags[0];
			m_SpawnedAnimalRB.drag			= m_fDriverDrags[1];

			if (m_fDriverDrags[0] > 0f)
			{
				m_fDriverDrags[0] -= Time.deltaTime * m_fDragDecreaseRate;
				if (m_fDriverDrags[0] < 0f)
					m_fDriverDrags[0] = 0f;
			}

			if (m_fDriverDrags[1] > 0f)
			{
				m_fDriverDrags[1] -= Time.deltaTime * m_fDragDecreaseRate;
				if (m_fDriverDrags[1] < 0f)
					m_fDriverDrags[1] = 0f;
			}
		}
	}


	public override void SetupDrivers()
	{
		base.SetupDrivers();

		// npc setup
		GameObject npcAnimal = Instantiate(m_AnimalPrefabs[0]);
		npcAnimal.name = "Racing_Animal_NPC";
		npcAnimal.transform.position = m_tOpponentStart.position;
		npcAnimal.transform.rotation = m_tOpponentStart.rotation;
		npcAnimal.transform.parent = transform;

		m_SpawnedAnimal = npcAnimal.GetComponent<AIAnimal2_0>();
		m_SpawnedAnimal.gameObject.layer = LayerMask.NameToLayer("Default");
		m_SpawnedAnimal.IgnoreSave = true;
		m_SpawnedAnimal.GetHealth.ReduceHungerToZero(); // sanity

		// boost NPC with the configured number of stimpacks
		for (int i = 0; i < m_iOpponentStimpacksUsed; ++i)
		{
			m_SpawnedAnimal.TakeBoostFromStimpanks(1f);
		}

		GameObject racerGO = null;
		// The loop does not break, so if several buffer entries share the racer name, the last one
		// is used.
		for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; ++i)
		{
			if (NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName == m_sNPCRacerBufforName)
			{
				racerGO = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO;
			}
		}
		m_NPC = racerGO.GetComponent<AINPC>();
		m_tNPCParent = m_NPC.transform.parent;

		// These are saved before reparenting so that OnRestored and the death callback can return
		// the NPC to where it was.
		m_vNPCInitPos = m_NPC.transform.position;
		m_qNPCInitRot = m_NPC.transform.rotation;
		m_NPC.transform.parent = npcAnimal.transform;
		m_NPC.transform.localPosition = m_vRiderLocalPos;
		m_NPC.transform.localEulerAngles = Vector3.zero;

		m_NPCPath = m_NPC.GetComponent<RMCustomAIPath>();
		m_NPCLook = m_NPC.GetComponent<NPCLookAtPlayer>();
		m_NPCCollider = m_NPC.GetComponent<Collider>();
		
		/** NPC activation -> waiting for the race to start */
		m_NPCLook.enabled = m_NPCCollider.enabled = m_NPC.enabled = m_NPCPath.enabled = false;
		m_NPCAnimator = m_NPC.GetComponent<Animator>();
		m_NPCAnimator.applyRootMotion = false;

		// RaceAIAnimal drives the NPC instead of its own path, look and AINPC components, which
		// stay disabled until OnRestored.
		m_RAI = m_NPC.gameObject.AddComponent<RaceAIAnimal>();
		m_RAI.Init(this);
		m_RAI.SetJumpDistance(m_fAIGateJumpDistance);
		m_NPC.EnableFinalIK(true);
		// PrepareFinalIK runs 0.2 seconds later through Invoke, after FinalIK has been enabled on
		// the NPC.
		Invoke("PrepareFinalIK", 0.2f);

		// detect when the NPC animal dies
		m_SpawnedAnimal.GetHealth.OnDead += OnOpponentAnimalDeath;

		// player animal setup
		m_ClosestPlayerAnimal.transform.position = m_tPlayerStart.position;
		m_ClosestPlayerAnimal.transform.rotation = m_tPlayerStart.rotation;

		// These collider lists let IdentifyDriver map any collider in either animal's hierarchy to
		// a driver id.
		m_AllOpponentCols = m_SpawnedAnimal.GetComponentsInChildren<Collider>();
		m_AllPlayerCols	  = m_ClosestPlayerAnimal.GetComponentsInChildren<Collider>();

		// show the saddles when racing on horses
		if (m_AnimalPrefabs[0].name.Contains("Horse"))
		{
			// Only the first prefab's name decides this. OnRestored hides the player's saddle
			// again, while the opponent's saddle goes with its destroyed animal.
			Transform saddle = Utils.FindTransform(m_ClosestPlayerAnimal.transform, "Saddle");
			if (saddle != null)
				saddle.gameObject.SetActive(true);

			saddle = Utils.FindTransform(m_SpawnedAnimal.transform, "Saddle");
			if (saddle != null)
				saddle.gameObject.SetActive(true);
		}
		
		// force player to drive it
		Player.Instance.ForceSetActivity(typeof(RidingFPPActivity), m_ClosestPlayerAnimal.gameObject);
		m_RidingActivity = Player.Instance.GetComponent<RidingFPPActivity>();
		// Player control stays off until OnStarted re-enables it.
		m_RidingActivity.enabled = false;

		// remember the player horse and opponent animals' rb's
		m_ClosestPlayerAnimalRB = m_ClosestPlayerAnimal.GetComponent<Rigidbody>();
		m_SpawnedAnimalRB = m_SpawnedAnimal.GetComponent<Rigidbody>();

		// Both drags start at zero, and only OnGateJumpMissed raises them.
		m_fDriverDrags = new float[2];
		m_fDriverDrags[0] = m_fDriverDrags[1] = 0f;
	}


	/// <summary>
	/// Pins both hands and both feet of the NPC to the spawned animal's InteractionObject.
	/// </summary>
	private void PrepareFinalIK()
	{
		InteractionSystem interSystem = m_NPC.GetComponent<InteractionSystem>();
		InteractionObject interObject = m_SpawnedAnimal.GetComponent<InteractionObject>();

		interSystem.StartInteraction(FullBodyBipedEffector.LeftHand, interObject, true);
		interSystem.StartInteraction(FullBodyBipedEffector.RightHand, interObject, true);
		interSystem.StartInteraction(FullBodyBipedEffector.RightFoot, interObject, true);
		interSystem.StartInteraction(FullBodyBipedEffector.LeftFoot, interObject, true);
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
		
		if (m_RAI != null)
			m_RAI.OnFinished();
	}


	/// <summary>
	/// Reverses SetupDrivers. It drops the NPC's IK and restores its pose, parent and components,
	/// clears both drags, and destroys the spawned animal. The AI restore and the destroy are
	/// skipped when the death callback has already cleared them. Finally it forgets every race
	/// reference.
	/// </summary>
	public override void OnRestored()
	{
		base.OnRestored();

		// deactivate IK for NPC
		m_NPC.EnableFinalIK(false);
		m_NPC.GetComponent<InteractionSystem>().StopAll();

		// reenable the NPC's path navigation
		if (m_SpawnedAnimal != null)
			m_RAI.OnRestored();

		m_NPC.transform.position = m_vNPCInitPos;
		m_NPC.transform.rotation = m_qNPCInitRot;
		m_NPC.transform.parent = m_tNPCParent;	// re-assign the NPC to the closest POI

		m_NPCLook.enabled = m_NPCCollider.enabled = true;
		m_NPC.enabled = m_NPCPath.enabled = true;
		m_NPCAnimator.applyRootMotion = true;

		// Update writes drag only while Mode.Underway, so both bodies are reset here.
		m_ClosestPlayerAnimalRB.drag = 0f;
		m_SpawnedAnimalRB.drag = 0f;

		// destroy the NPC if still present
		if (m_SpawnedAnimal != null)
		{
			// The death handler is unsubscribed before Destroy so it is no longer attached to the
			// discarded animal's health.
			m_SpawnedAnimal.GetHealth.OnDead -= OnOpponentAnimalDeath;

			Destroy(m_SpawnedAnimal.gameObject);
			m_SpawnedAnimal = null;
		}

		if (m_AnimalPrefabs[0].name.Contains("Horse"))
		{
			Transform saddle = Utils.FindTransform(m_ClosestPlayerAnimal.transform, "Saddle");
			if (saddle != null)
				saddle.gameObject.SetActive(false);
		}

		m_ClosestPlayerAnimal = null;
		
		// recycling
		if (m_RAI != null)
		{
			Destroy(m_RAI);
			m_RAI = null;
		}

		m_NPC			= null;
		m_NPCPath		= null;
		m_NPCLook		= null;
		m_NPCCollider	= null;
		m_NPCAnimator	= null;
		m_AllOpponentCols	= null;
		m_AllPlayerCols		= null;
		m_tNPCParent		= null;

	}

	
	/// <summary>
	/// Both collider lists are scanned linearly, with the player's list checked first. A null
	/// player list, before setup or after OnRestored, yields -1.
	/// </summary>
	protected override int IdentifyDriver(Collider col)
	{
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
		// After the base call, an opponent trigger aims the AI at the gate after
		// m_iDriverGateIDs[1]. With 5 gates and that id at 3, the target becomes gate 4; at 4 the
		// check 5 < 5 fails and no new target is set.
		int iDriverID = base.OnGateTriggeredBy(gate, c);

		if (iDriverID == 1)
		{
			if (m_RAI != null)
			{
				// NPC driver has just passed this gate
				if (m_iDriverGateIDs[1] + 1 < m_Gates.Length)
				{
					m_RAI.SetTargetGate(GetGate(m_iDriverGateIDs[1] + 1));
				}
			}
		}

		return iDriverID;
	}


	public override bool IsPlayerPrepared()
	{
		// Gathers animals under DynamicsHolder that have HP above zero and a NameOfAnimal matching
		// any prefab's. It then accepts the closest one only if it lies within m_fMinRangeFromNPC
		// of the player.
		AIAnimal2_0[] allHorses = DynamicsHolder.Instance.GetComponentsInChildren<AIAnimal2_0>();

		if (allHorses.Length == 0)
			return false;

		// scan all our horses
		System.Collections.Generic.List<Transform> allHorseTs = new System.Collections.Generic.List<Transform>();
		for (int i = 0; i < m_AnimalPrefabs.Length; ++i)
		{
			string sNPCHorseName = m_AnimalPrefabs[i].GetComponent<AIAnimal2_0>().NameOfAnimal;

			foreach (AIAnimal2_0 pH in allHorses)
			{
				if ((pH.GetHealth.HP > 0) && (pH.NameOfAnimal == sNPCHorseName))
					allHorseTs.Add(pH.transform);
			}
		}
		
		if (allHorseTs.Count == 0)
			return false;

		Transform closestHorse = Utils.GetClosestTo(Player.Instance.transform.position, ref allHorseTs);
		if (Vector3.Distance(closestHorse.position, Player.Instance.transform.position) > m_fMinRangeFromNPC)
			return false;

		m_ClosestPlayerAnimal = closestHorse.GetComponent<AIAnimal2_0>();
		return true;
	}


	// callback for when the NPC dies
	private void OnOpponentAnimalDeath()
	{
		// detach the NPC at POI position/parent and wait for it to respawn at POI
		m_NPC.EnableFinalIK(false);
		m_NPC.GetComponent<InteractionSystem>().StopAll();

		m_NPC.transform.position = m_vNPCInitPos;
		m_NPC.transform.rotation = m_qNPCInitRot;
		m_NPC.transform.parent = m_tNPCParent;	// re-assign the NPC to the closest POI

		// remove delegates
		m_SpawnedAnimal.GetHealth.OnDead -= OnOpponentAnimalDeath;

		// Clearing m_SpawnedAnimal and m_RAI here makes OnRestored skip the AI restore and the
		// destroy for the dead animal.
		m_SpawnedAnimal = null;
		m_tNPCParent = null;
		Destroy(m_RAI);
		m_RAI = null;

		// player wins by KO
		OnPlayerCheated();
	}

	public override void OnGateJumpMissed(int iDriverID)
	{
		base.OnGateJumpMissed(iDriverID);

		if (m_fGateJumpMissDrag > 0f)
		{
			// iDriverID indexes m_fDriverDrags, so it follows IdentifyDriver's 0/1 ids. A
			// configured miss drag of zero or less leaves the current drag untouched.
			m_fDriverDrags[iDriverID] = m_fGateJumpMissDrag;
		}

		Debug.Log(">>> gate misjumped " + iDriverID);
	}


	public override bool IsOpponentCheating()
	{
		// Cheating means at least one stimpack was given, and GetCheatingItemCount reports that
		// same count.
		return (m_iOpponentStimpacksUsed > 0);
	}


	public override int GetCheatingItemCount()
	{
		return m_iOpponentStimpacksUsed;
	}
}
