/*
 * Runs a race in which the player and an NPC each drive a horse-drawn cart. IsPlayerPrepared picks
 * the nearest living horse and the nearest cart under DynamicsHolder and stores them. SetupDrivers
 * reads those stored fields, so it needs a prior successful check. SetupDrivers spawns the
 * opponent horse and cart and seats a buffered NPC on the cart under RaceAIHorseCart control. It
 * moves the player's horse and cart to the start and keeps the cart-driving activity off until
 * OnStarted. The collider arrays it fills let IdentifyDriver tell the player (0) from the opponent
 * (1). OnRestored, or the opponent horse's death, undoes the seating and removes the spawned
 * objects.
 */
using MalbersAnimations.Controller;
using System.Collections.Generic;
using UnityEngine;

public class RaceHorseCart : Race
{
    [Header("Horses and cart")]
    [SerializeField]
    private GameObject m_HorsePrefab;
    [SerializeField]
    private GameObject m_CartPrefab;
    /// <summary>
    /// Number of stimpack boosts given to the opponent horse at spawn. The same value is reported
    /// as the cheating item count, so 0 gives no boost and no cheating.
    /// </summary>
    [SerializeField]
    private int m_iOpponentStimpacksUsed = 1;

    private AINPC m_NPC;
    private Collider m_NPCCollider;
    private Animator m_NPCAnimator;
    private RMCustomAIPath m_NPCPath;
    private NPCLookAtPlayer m_NPCLook;
    private RaceAIHorseCart m_RAI;
    /// <summary>
    /// The borrowed NPC's world pose and parent, saved before it is seated. They are put back by
    /// OnRestored or OnOpponentAnimalDeath.
    /// </summary>
    private Vector3 m_vNPCInitPos;
    private Quaternion m_qNPCInitRot;

    private Transform m_tNPCParent;
    //On spawned
    private AIHorseV2_0 m_SpawnedHorse;
    private Cart m_SpawnedCart;

    private AIHorseV2_0 m_ClosestPlayerHorse;
    private Cart m_ClosestPlayerCart;
    private Collider[] m_AllPlayerCols;
    private Collider[] m_AllOpponentCols;
    private CartDrivingActivity m_DriveActivity;

    public override void SetupDrivers()
    {
        base.SetupDrivers();


        GameObject goSpawnedHorse = Instantiate(m_HorsePrefab);
        goSpawnedHorse.name = "Racing_Horse_NPC";
        goSpawnedHorse.transform.position = m_tOpponentStart.position;
        goSpawnedHorse.transform.rotation = m_tOpponentStart.rotation;
        goSpawnedHorse.transform.parent = transform;
        m_SpawnedHorse = goSpawnedHorse.GetComponent<AIHorseV2_0>();
        m_SpawnedHorse.gameObject.layer = LayerMask.NameToLayer("Default");
        m_SpawnedHorse.IgnoreSave = true; //just safety
        m_SpawnedHorse.GetHealth.ReduceHungerToZero();
        m_SpawnedHorse.RandomizeColorOfAnimal();

        // One TakeBoostFromStimpanks(1f) call per configured stimpack, so a count of 2 boosts
        // twice.
        for (int i = 0; i < m_iOpponentStimpacksUsed; ++i)
        {
            m_SpawnedHorse.TakeBoostFromStimpanks(1f);
        }

        GameObject goRacerNPCFromBuffor = null;
        for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; i++)
        {
            if (NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName == m_sNPCRacerBufforName)
            {
                goRacerNPCFromBuffor = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO;
            }
        }
        GameObject goSpawnedCart = Instantiate(m_CartPrefab);
        goSpawnedCart.name = "Racing_Cart_NPC";
        goSpawnedCart.transform.position = m_tOpponentStart.position;
        goSpawnedCart.transform.rotation = m_tOpponentStart.rotation;
        goSpawnedCart.transform.parent = transform;
        // Moving the cart 1.9 units back along the start direction puts it behind the horse. The
        // player's cart is spaced the same way below.
        goSpawnedCart.transform.position -= m_tOpponentStart.forward * 1.9f; //make room for the player's cart
        m_SpawnedCart = goSpawnedCart.GetComponent<Cart>();
        m_SpawnedCart.gameObject.layer = LayerMask.NameToLayer("Default");
        m_SpawnedCart.IgnoreSave = true; //just safety
        m_SpawnedCart.SetupHorse(m_SpawnedHorse);

        m_NPC = goRacerNPCFromBuffor.GetComponent<AINPC>();
        // Parent and pose are captured before reparenting to the cart, because the seat offset
        // below overwrites them.
        m_tNPCParent = m_NPC.transform.parent;
        m_vNPCInitPos = m_NPC.transform.position;
        m_qNPCInitRot = m_NPC.transform.rotation;
        m_NPC.transform.parent = m_SpawnedCart.transform;
        m_NPC.transform.localPosition = new Vector3(0f, 0.737f, 0.436f);
        m_NPC.transform.localEulerAngles = Vector3.zero;
        m_NPCPath = m_NPC.GetComponent<RMCustomAIPath>();
        m_NPCLook = m_NPC.GetComponent<NPCLookAtPlayer>();
        m_NPCCollider = m_NPC.GetComponent<Collider>();
        // The NPC's own behaviour, path, look-at and collider stay off while it is seated; only
        // OnRestored turns them back on.
        m_NPC.enabled = m_NPCPath.enabled = m_NPCLook.enabled = m_NPCCollider.enabled = false;

        m_NPCAnimator = m_NPC.GetComponent<Animator>();
        // With root motion off, the NPC's animations do not move its transform away from the seat
        // offset.
        m_NPCAnimator.applyRootMotion = false;
        m_RAI = m_NPC.gameObject.AddComponent<RaceAIHorseCart>();
        m_RAI.Init(this);
        m_NPC.EnableFinalIK(true);

        // Hand and foot IK are attached 0.2 seconds later through Invoke by method name, so
        // renaming PrepareFinalIK silently breaks this call.
        Invoke("PrepareFinalIK", 0.2f);

        // Unsubscribed again in both OnRestored and OnOpponentAnimalDeath.
        m_SpawnedHorse.GetHealth.OnDead += OnOpponentAnimalDeath;
        m_SpawnedCart.ShowReins(true);
        m_SpawnedCart.SetupReins(
            Utils.FindTransform(m_SpawnedHorse.transform, "Reins_Bn_Head_L"),
            Utils.FindTransform(m_SpawnedHorse.transform, "Reins_Bn_Head_R")
        );

        //move the closest player stuff to the start
        GameObject tempParent = new GameObject("Temp");
        // The temporary parent takes the horse's pose, and horse and cart are attached while
        // keeping their world poses. Moving that parent to the player start then carries both as
        // one group, keeping their relative offset.
        tempParent.transform.position = m_ClosestPlayerHorse.transform.position;
        tempParent.transform.rotation = m_ClosestPlayerHorse.transform.rotation;
        m_ClosestPlayerHorse.transform.SetParent(tempParent.transform, true);
        m_ClosestPlayerCart.transform.SetParent(tempParent.transform, true);
        tempParent.transform.position = m_tPlayerStart.position;
        tempParent.transform.rotation = m_tPlayerStart.rotation;
        // Back under DynamicsHolder, the cart is realigned to the horse's rotation and placed 1.9
        // units behind it, matching the opponent's spacing.
        m_ClosestPlayerHorse.transform.SetParent(DynamicsHolder.Instance.transform, true);
        m_ClosestPlayerCart.transform.SetParent(DynamicsHolder.Instance.transform, true);
        m_ClosestPlayerCart.transform.rotation = m_ClosestPlayerHorse.transform.rotation;
        m_ClosestPlayerCart.transform.position = m_ClosestPlayerHorse.transform.position;
        m_ClosestPlayerCart.transform.position -= m_ClosestPlayerHorse.transform.forward * 1.9f;

        //Teleport Malbers
        m_ClosestPlayerHorse.GetComponent<MAnimal>().Teleport(m_ClosestPlayerHorse.transform.position);
        Destroy(tempParent);

        // These arrays are what IdentifyDriver compares trigger colliders against.
        m_AllOpponentCols = m_SpawnedHorse.GetComponentsInChildren<Collider>();
        m_AllPlayerCols = m_ClosestPlayerHorse.GetComponentsInChildren<Collider>();

        // The activity is forced onto the player's cart but disabled, so driving cannot start
        // before OnStarted enables it.
        Player.Instance.ForceSetActivity(typeof(CartDrivingActivity), m_ClosestPlayerCart.gameObject);
        m_DriveActivity = Player.Instance.GetComponent<CartDrivingActivity>();
        m_DriveActivity.enabled = false;
    }

    private void PrepareFinalIK()
    {
        var interactions = m_NPC.GetComponent<RootMotion.FinalIK.InteractionSystem>();
        var interactObject = m_SpawnedCart.GetComponent<RootMotion.FinalIK.InteractionObject>();
        // Starts an interaction between each of four effectors and the cart's InteractionObject,
        // then logs each start result.
        var iLeftHand = interactions.StartInteraction(RootMotion.FinalIK.FullBodyBipedEffector.LeftHand, interactObject, true);
        var iRightHand = interactions.StartInteraction(RootMotion.FinalIK.FullBodyBipedEffector.RightHand, interactObject, true);
        var iLeftLeg = interactions.StartInteraction(RootMotion.FinalIK.FullBodyBipedEffector.RightFoot, interactObject, true);
        var iRightLeg = interactions.StartInteraction(RootMotion.FinalIK.FullBodyBipedEffector.LeftFoot, interactObject, true);
        Debug.Log("HandL: " + iLeftHand.ToString() + ", HandR: " + iRightHand.ToString() + ", FootL: " + iLeftLeg.ToString() + ", FootR: " + iRightLeg.ToString());
    }

    public override void OnStarted()
    {
        Debug.Log("RaceHorseCart.OnStarted");
        base.OnStarted();
        // m_RAI is created only in SetupDrivers, so this needs SetupDrivers to have run first.
        m_RAI.OnStarted();

        m_DriveActivity.enabled = true;
    }

    public override void OnFinished()
    {
        base.OnFinished();

        // The null check covers the case where the opponent's death already destroyed the race AI.
        if (m_RAI != null)
        {
            m_RAI.OnFinished();
        }
    }

    public override void OnRestored()
    {
        base.OnRestored();

        // The IK interactions are stopped before the NPC is moved back, so they no longer pull it
        // toward the cart.
        m_NPC.EnableFinalIK(false);
        m_NPC.GetComponent<RootMotion.FinalIK.InteractionSystem>().StopAll();

        // After the opponent horse died, OnOpponentAnimalDeath has already nulled the horse and
        // destroyed m_RAI, so this is skipped.
        if (m_SpawnedHorse != null)
        {
            m_RAI.OnRestored();
        }

        m_NPC.transform.position = m_vNPCInitPos;
        m_NPC.transform.rotation = m_qNPCInitRot;
        // After a death, the NPC was already reparented and m_tNPCParent cleared, so reparenting
        // happens only while the cart still exists.
        if (m_SpawnedCart != null)
        {
            m_NPC.transform.parent = m_tNPCParent;
        }

        // Re-enables the components switched off in SetupDrivers and restores root motion.
        m_NPC.enabled = m_NPCPath.enabled = m_NPCLook.enabled = m_NPCCollider.enabled = true;
        m_NPCAnimator.applyRootMotion = true;

        if (m_SpawnedHorse != null)
        {
            m_SpawnedHorse.GetHealth.OnDead -= OnOpponentAnimalDeath;
            Destroy(m_SpawnedHorse.gameObject);
            m_SpawnedHorse = null;
        }
        if (m_SpawnedCart != null)
        {
            Destroy(m_SpawnedCart.gameObject);
            m_SpawnedCart = null;
        }
        m_ClosestPlayerHorse = null;

        if (m_RAI != null)
        {
            Destroy(m_RAI);
            m_RAI = null;
        }
        m_NPC = null;
        m_NPCPath = null;
        m_NPCLook = null;
        m_NPCCollider = null;
        m_NPCAnimator = null;
        m_AllOpponentCols = null;
        m_AllPlayerCols = null;
        m_tNPCParent = null;
    }

    protected override int IdentifyDriver(Collider col)
    {
        // Both arrays are null before SetupDrivers and after OnRestored, giving -1. Player
        // colliders are checked first, so a collider in both arrays counts as the player.
        if (m_AllPlayerCols != null)
        {
            foreach (Collider c in m_AllPlayerCols)
            {
                if (c == col) return 0;
            }
            foreach (Collider c in m_AllOpponentCols)
            {
                if (c == col) return 1;
            }
        }

        return -1;
    }

    public override int OnGateTriggeredBy(RaceGate gate, Collider c)
    {
        int iRes = base.OnGateTriggeredBy(gate, c);
        // A result of 1 means the opponent passed, and m_iDriverGateIDs[1] is the opponent's
        // latest gate index. With 5 gates, passing index 3 targets gate 4, while passing index 4
        // leaves the target unchanged.
        if (iRes == 1 && m_RAI != null)
        {
            //opponent passed the gate, update target to the next gate
            if (m_iDriverGateIDs[1] + 1 < m_Gates.Length)
                m_RAI.SetTargetGate(GetGate(m_iDriverGateIDs[1] + 1));
        }

        return iRes;
    }

    public override bool IsPlayerPrepared()
    {
        //is there a horse closer than m_fMinRangeFromNPC that's pulling a Cart?
        AIAnimal2_0[] horses = DynamicsHolder.Instance.GetComponentsInChildren<AIAnimal2_0>() ?? new AIAnimal2_0[0];
        if (horses.Length == 0) return false;

        List<Transform> horseTransforms = new List<Transform>();
        foreach (AIAnimal2_0 h in horses)
        {
            // Only living horses that also carry AIHorseV2_0 are candidates.
            if (h.GetHealth.HP > 0 && h.GetComponent<AIHorseV2_0>() != null) //only alive horses for now
            {
                horseTransforms.Add(h.transform);
            }
        }
        if (horseTransforms.Count == 0) return false;

        Transform closestHorse = Utils.GetClosestTo(Player.Instance.transform.position, ref horseTransforms);

        Cart[] carts = DynamicsHolder.Instance.GetComponentsInChildren<Cart>() ?? new Cart[0];
        if (carts.Length == 0) return false;
        List<Transform> cartTransforms = new List<Transform>();
        foreach (Cart c in carts)
        {
            cartTransforms.Add(c.transform);
        }
        if (cartTransforms.Count == 0) return false;

        Transform closestCart = Utils.GetClosestTo(Player.Instance.transform.position, ref cartTransforms);

        // Both are stored even when a later check returns false, and SetupDrivers uses these
        // fields.
        m_ClosestPlayerHorse = closestHorse.GetComponent<AIHorseV2_0>();
        m_ClosestPlayerCart = closestCart.GetComponent<Cart>();
        
        if (!m_ClosestPlayerCart.IsConnectedTo(m_ClosestPlayerHorse.gameObject)) return false;

        // The horse must be within m_fMinRangeFromNPC of the player: with a range of 10, a horse 8
        // units away passes and one 12 units away fails.
        if (Vector3.Distance(m_ClosestPlayerHorse.transform.position, Player.Instance.transform.position) > m_fMinRangeFromNPC) return false;

        return true;
    }

    private void OnOpponentAnimalDeath()
    {
        // Undoes the seating the same way OnRestored does. The dead horse is only released here,
        // not destroyed, while the cart and race AI are destroyed.
        m_NPC.EnableFinalIK(false);
        m_NPC.GetComponent<RootMotion.FinalIK.InteractionSystem>().StopAll();

        m_NPC.transform.position = m_vNPCInitPos;
        m_NPC.transform.rotation = m_qNPCInitRot;
        m_NPC.transform.parent = m_tNPCParent;

        m_SpawnedHorse.GetHealth.OnDead -= OnOpponentAnimalDeath;
        m_SpawnedHorse = null;
        if (m_SpawnedCart != null)
        {
            m_SpawnedCart.ShowReins(false);
            Destroy(m_SpawnedCart.gameObject);
            m_SpawnedCart = null;
        }
        m_tNPCParent = null;

        Destroy(m_RAI);
        m_RAI = null;

        // The opponent's death ends the race through the same OnPlayerCheated path.
        OnPlayerCheated();
    }

    public override bool IsOpponentCheating()
    {
        // True exactly when at least one stimpack is configured for the opponent.
        return m_iOpponentStimpacksUsed > 0;
    }

    public override int GetCheatingItemCount()
    {
        return m_iOpponentStimpacksUsed;
    }
}
