/*
 * Runs a tractor race between the player and one NPC on top of the shared Race flow.
 * IsPlayerPrepared picks the nearest free, undamaged tractor near the player and remembers it.
 * SetupDrivers then spawns a second tractor for the opponent, seats a named NPC on it under a
 * RaceAITractor, fills both tanks, and puts the player into the driving activity with that
 * activity held off. OnStarted switches the activity on, gate triggers send the AI to its next
 * gate, and OnRestored reverses the setup.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class RaceTractor : Race
{
    [Header("Tractors")]
    [SerializeField] GameObject m_TractorPrefab;

    AINPC m_NPC;
    Collider m_NPCCollider;
    Animator m_NPCAnimator;
    RMCustomAIPath m_NPCPath;
    NPCLookAtPlayer m_NPCLook;
    RaceAITractor m_RAI;
    Vector3 m_vNPCInitPos;
    Quaternion m_qNPCInitRot;
    Transform m_tNPCParent;

    Tractor m_SpawnedTractor;
    Tractor m_ClosestPlayerTractor;
    float m_fInitFuel;
    /// <summary>
    /// Every collider under each tractor, filled in SetupDrivers and compared by reference in
    /// IdentifyDriver to tell which driver touched a gate.
    /// </summary>
    Collider[] m_AllPlayerCols;
    Collider[] m_AllOpponentCols;

    TractorDrivingActivity m_DriveActivity;

    public override void SetupDrivers()
    {
        base.SetupDrivers();

        // ========   Spawn NPC driver's vehicle   ======== //

        GameObject NPCTractor = Instantiate(m_TractorPrefab);
        NPCTractor.name = "Racing_Tractor_NPC";
        NPCTractor.transform.position = m_tOpponentStart.position;
        NPCTractor.transform.rotation = m_tOpponentStart.rotation;
        NPCTractor.transform.parent = transform;

        // The spawned tractor gets full fuel and is kept out of saves; OnRestored destroys it
        // after the race.
        m_SpawnedTractor = NPCTractor.GetComponent<Tractor>();
        m_SpawnedTractor.gameObject.layer = LayerMask.NameToLayer("Default");
        m_SpawnedTractor.AddMaxFuel();
        m_SpawnedTractor.IgnoreSave = true;

        // ========   Give control over NPC driver  ======== //

        GameObject npcGameObject = null;
        // Looks for the NPC whose buffer name matches m_sNPCRacerBufforName; the loop does not
        // stop at a match, so with duplicate names the last one wins.
        for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; ++i)
        {
            if (NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName == m_sNPCRacerBufforName)
            {
                npcGameObject = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO;
            }
        }
        m_NPC = npcGameObject.GetComponent<AINPC>();
        // The NPC's original parent, position and rotation are stored before reparenting, so
        // OnRestored can put the NPC back in the world.
        m_tNPCParent = m_NPC.transform.parent;
        m_vNPCInitPos = m_NPC.transform.position;
        m_qNPCInitRot = m_NPC.transform.rotation;

        m_NPC.transform.parent = NPCTractor.transform;
        // Seats the NPC at a fixed local offset on the tractor. Its own AI, pathing, look-at and
        // collider are switched off and root motion is disabled, so only the tractor moves it.
        m_NPC.transform.localPosition = new Vector3(0, 0.5f, -1.1f);
        m_NPC.transform.localEulerAngles = Vector3.zero;
        m_NPCPath = m_NPC.GetComponent<RMCustomAIPath>();
        m_NPCLook = m_NPC.GetComponent<NPCLookAtPlayer>();
        m_NPCCollider = m_NPC.GetComponent<Collider>();
        m_NPC.enabled = m_NPCPath.enabled = m_NPCLook.enabled = m_NPCCollider.enabled = false;
        m_NPCAnimator = m_NPC.GetComponent<Animator>();
        m_NPCAnimator.applyRootMotion = false;

        m_RAI = m_NPC.gameObject.AddComponent<RaceAITractor>();
        m_RAI.Init(this);

        // ========   Prepare FinalIK to sit ========   //
        m_NPC.EnableFinalIK(true);
        Invoke(nameof(PrepareFinalIK), 0.2f);

        // ========  Prepare player  ======== //

        m_ClosestPlayerTractor.transform.position = m_tPlayerStart.position;
        m_ClosestPlayerTractor.transform.rotation = m_tPlayerStart.rotation;

        m_fInitFuel = m_ClosestPlayerTractor.GetFuel();
        m_ClosestPlayerTractor.AddMaxFuel();

        // ========  Identify colliders  ======== //
        m_AllOpponentCols = m_SpawnedTractor.GetComponentsInChildren<Collider>();
        m_AllPlayerCols = m_ClosestPlayerTractor.GetComponentsInChildren<Collider>();

        // The activity is bound to the chosen tractor, but its component stays disabled until
        // OnStarted enables it.
        Player.Instance.ForceSetActivity(typeof(TractorDrivingActivity), m_ClosestPlayerTractor.gameObject);
        m_DriveActivity = Player.Instance.GetComponent<TractorDrivingActivity>();
        m_DriveActivity.enabled = false;
    }

    /// <summary>
    /// Starts FinalIK interactions from the NPC's hand and foot effectors to the InteractionObject
    /// on the spawned tractor, then logs whether each one began.
    /// </summary>
    void PrepareFinalIK()
    {
        InteractionSystem NPCInteractionSystem = m_NPC.GetComponent<InteractionSystem>();
        InteractionObject ChairInteractionObject = m_SpawnedTractor.GetComponent<InteractionObject>();

        bool lHand = NPCInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftHand, ChairInteractionObject, true);
        bool rHand = NPCInteractionSystem.StartInteraction(FullBodyBipedEffector.RightHand, ChairInteractionObject, true);
        bool lFoot = NPCInteractionSystem.StartInteraction(FullBodyBipedEffector.RightFoot, ChairInteractionObject, true);
        bool rFoot = NPCInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftFoot, ChairInteractionObject, true);

        Debug.Log("HandL: " + lHand + ", HandR: " + rHand + ", FootL: " + lFoot + ", FootR: " + rFoot);

    }

    public override void OnStarted()
    {
        Debug.Log("RaceTractor.OnStarted");

        base.OnStarted();
        m_RAI.OnStarted();

        m_DriveActivity.enabled = true;
    }

    public override void OnFinished()
    {
        base.OnFinished();
        m_RAI.OnFinished();
    }

    public override void OnRestored()
    {
        base.OnRestored();

        // Undoes SetupDrivers step by step. IK and interactions stop, the NPC gets back its pose,
        // parent, components and root motion, and the player's tractor returns to its pre-race
        // fuel. The spawned tractor and AI component are destroyed. Clearing
        // m_ClosestPlayerTractor means IsPlayerPrepared must pick a tractor again before the next
        // race.
        m_NPC.EnableFinalIK(false);
        m_NPC.GetComponent<InteractionSystem>().StopAll();

        m_NPC.transform.position = m_vNPCInitPos;
        m_NPC.transform.rotation = m_qNPCInitRot;
        m_NPC.transform.parent = m_tNPCParent;
        m_NPC.enabled = m_NPCPath.enabled = m_NPCLook.enabled = m_NPCCollider.enabled = true;
        m_NPCAnimator.applyRootMotion = true;

        m_ClosestPlayerTractor.SetFuel(m_fInitFuel);

        Destroy(m_SpawnedTractor.gameObject);
        m_SpawnedTractor = null;
        m_ClosestPlayerTractor = null;

        Destroy(m_RAI);
        m_RAI = null;

        m_NPC = null;
        m_NPCPath = null;
        m_NPCLook = null;
        m_NPCCollider = null;
        m_NPCAnimator = null;
        m_AllOpponentCols = null;
        m_AllPlayerCols = null;
        m_tNPCParent = null;
    }

    /// <summary>
    /// Checks the player's colliders first and returns -1 for any other collider. It also returns
    /// -1 before SetupDrivers and after OnRestored, when the arrays are null.
    /// </summary>
    protected override int IdentifyDriver(Collider col)
    {
        if (m_AllPlayerCols != null)
        {
            foreach (Collider c in m_AllPlayerCols)
            {
                if (c == col)
                    return (int)DriverID.Player;
            }
            foreach (Collider c in m_AllOpponentCols)
            {
                if (c == col)
                    return (int)DriverID.Opponent;
            }
        }

        return -1;
    }

    public override int OnGateTriggeredBy(RaceGate gate, Collider c)
    {
        int iDriverID = base.OnGateTriggeredBy(gate, c);

        if (iDriverID == (int)DriverID.Opponent)
        {
            // Targets the gate after the opponent's index as it stands after the base call. With 5
            // gates, index 3 targets gate 4; index 4 gives 5, which is not below 5, so no new
            // target is set.
            if (m_iDriverGateIDs[(int)DriverID.Opponent] + 1 < m_Gates.Length)
            {
                m_RAI.SetTargetGate(GetGate(m_iDriverGateIDs[(int)DriverID.Opponent] + 1));
            }
        }

        return iDriverID;
    }

    /// <summary>
    /// True when a tractor that reports IsAvailable lies within m_fMinRangeFromNPC of the player,
    /// has no Connectee and is not damaged. With range 10 and free tractors at 4 and 7 units, the
    /// one at 4 wins. Because of &lt;=, a later tractor at equal distance replaces an earlier one.
    /// The choice is stored before the damage check, so a damaged tractor is still remembered when
    /// false is returned.
    /// </summary>
    public override bool IsPlayerPrepared()
    {
        Tractor closestTractor = null;

        var allTractors = Utils.FindAllObjectsOfTypeInScene<Tractor>();

        if (allTractors.Count == 0)
            return false;

        float dist = m_fMinRangeFromNPC;
        foreach (var tractor in allTractors)
        {
            if (tractor.IsAvailable()) // check if not engaged
            {
                float tractorDist = Vector3.Distance(tractor.transform.position, Player.Instance.transform.position);
                if (tractorDist <= dist)
                {
                    dist = tractorDist;
                    closestTractor = tractor;
                }
            }
        }

        if (closestTractor == null)
            return false;

        float distfromNPC = Vector3.Distance(closestTractor.transform.position, Player.Instance.transform.position);
        if (distfromNPC > m_fMinRangeFromNPC)
            return false;

        if (closestTractor.Connectee != null) // connectee used here as engaged state
            return false;

        m_ClosestPlayerTractor = closestTractor;

        if (m_ClosestPlayerTractor.IsDamaged())
            return false;

        return true;
    }
}
