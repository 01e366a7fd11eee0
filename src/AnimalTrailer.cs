/*
 * A towable livestock trailer that a tractor or the player's hands can pull, carrying animals
 * taken from the player's led group. Hitching adds a SpringJoint on the tractor and switches the
 * trailer active, which releases the wheel brakes, enables the connection limiter and hides the
 * front colliders; Disconnect, or tipping over in Update, reverses this. Loaded animals become
 * kinematic, lose their colliders and are pinned to the gathering point each frame until taken out
 * at a free exit point. The save string stores pose, tractor ID and animal IDs, which PostLoad
 * turns back into a hitch and a load.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using UnityEngine;
using Random = UnityEngine.Random;

public class AnimalTrailer : Vehicle, IInteractive, IJointConnectee, ISaveObject, IItemCarryingVehicle
{
    [Header("Comps")]
    [SerializeField]
    private WheelCollider[] m_WheelColliders;
    [SerializeField]
    private UnityEngine.Transform[] m_Wheels;
    [SerializeField]
    private UnityEngine.Transform m_tTractorPoint;
    [SerializeField]
    private UnityEngine.Transform m_tAnimalEntryExitPoint;
    [SerializeField]
    private UnityEngine.Transform[] m_tAnimalExitPoints;
    [SerializeField]
    private UnityEngine.Transform m_tAnimalGatheringPoint;
    [SerializeField]
    private UnityEngine.Transform m_tCenterOfMass;
    [SerializeField]
    private GameObject m_FrontCollidersParent;
    [Header("Audio")]
    [SerializeField]
    private AudioClip m_acConnectClip;
    [SerializeField]
    private AudioSource m_AudioSource_General;
    [Header("Params")]
    [SerializeField]
    private int m_iMaxAnimalCount = 20;
    [SerializeField]
    private string m_sLocName = "VehicleAnimalTrailer";
    [SerializeField]
    private float m_fAntiRollMul = 1f;
    [SerializeField]
    private Vector3 m_vTractorAnchor = new Vector3(0, 0.9f, 2.2f);
    /// <summary>
    /// Horizontal radius around m_tAnimalEntryExitPoint within which led animals can be loaded;
    /// OnDrawGizmosSelected draws it in the editor.
    /// </summary>
    [SerializeField]
    private float m_fAnimalAcceptanceRange = 10.0f;

    /// <summary>
    /// Horizontal velocity, refreshed only while active, so GetFlatVelocity keeps reporting the
    /// last towed speed after deactivation.
    /// </summary>
    private Vector3 m_vFlatVelocity = Vector3.zero;

    private List<AIAnimal2_0> m_AnimalsOnBoard = new List<AIAnimal2_0>();

    /// <summary>
    /// Animal save IDs read from the save string; they are kept here until PostLoad looks them up
    /// and loads the animals.
    /// </summary>
    private List<int> m_iAnimalIDs = new List<int>();
    private bool m_bActive;
    private bool m_bFallenOver;

    private Tractor m_Tractor;
    private UnityEngine.Rigidbody m_RB;

    private VehicleConnectionLimitter m_VCL;

    private AudioTires m_AudioTires;
    private HandPulledVehicle m_HPV;

    private UnityEngine.SpringJoint m_SJoint;

    private float m_fFlatVelocity;


    private CharacterState_LeadingHorse m_LeadState;

    /// <summary>
    /// Scratch buffer for the OverlapSphere results in GetFreeExitPoint.
    /// </summary>
    private UnityEngine.Collider[] m_TempColliders;

    /// <summary>
    /// Tractor save ID from the save string; 0 means not hitched, and PostLoad skips the lookup in
    /// that case.
    /// </summary>
    private int m_iTractorID;

    protected override void Awake()
    {
        base.Awake();

        m_RB = GetComponent<UnityEngine.Rigidbody>();
        // The rigidbody's centre of mass is taken from a placed child transform rather than
        // computed from the colliders.
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;
        m_VCL = GetComponent<VehicleConnectionLimitter>();
        // The trailer starts unhitched, so the connection limiter stays off until SetupTractor
        // enables it.
        m_VCL.Disable();
        m_AudioTires = GetComponent<AudioTires>();
        m_HPV = GetComponent<HandPulledVehicle>();

        // Starting inactive applies the wheel brakes so the trailer holds still until pulled.
        SetActive(false, null);
    }

    void Start()
    {
        SendRequestID();
        // The lead state is cached because GetInteractions and TryToTakeInLedAnimals read its led
        // animals list.
        m_LeadState = KazioStates.Instance.GetKazioStateByType<CharacterState_LeadingHorse>();
    }
    void Update()
    {
        CheckIfFallenOver();
        UpdateAnimalsOnBoard();
    }

    private void FixedUpdate()
    {
        if (m_bActive)
        {
            m_vFlatVelocity = m_RB.velocity;
            m_vFlatVelocity.y = 0;
            m_fFlatVelocity = m_vFlatVelocity.magnitude;
        }

        // Anti Roll
        if (transform.up.y > 0)
        {
            Vector3 vRight = transform.right;
            vRight.y = 0;
            float f = Vector3.Dot(transform.up, vRight.normalized);
            m_RB.AddTorque(transform.forward * f * m_fAntiRollMul * 1000);

            Vector3 vForward = transform.forward;
            vForward.y = 0;
            f = Vector3.Dot(transform.up, vForward.normalized);
            m_RB.AddTorque(-transform.right * f * m_fAntiRollMul * 1000);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(m_tAnimalEntryExitPoint.position, m_fAnimalAcceptanceRange);
    }

    public override void SetActive(bool b, UnityEngine.Transform tUser)
    {
        base.SetActive(b, tUser);
        m_bActive = b;
        m_AudioTires.enabled = b;
        // Active, brakes are released so the wheels roll under the tow; inactive, a brake torque
        // of 100 holds the trailer in place.
        foreach (UnityEngine.WheelCollider w in m_WheelColliders)
        {
            w.motorTorque = b ? 0.00001f : 0;
            w.brakeTorque = b ? 0 : 100;
        }
    }

    private void TryToConnect()
    {
        Tractor t = null;
        if (TryToConnectTractor(out t))
        {
            SetupTractor(t);
        }
        else
        {
            Debug.Log("There is no pulling entity");
            Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
        }
    }

    /// <summary>
    /// Searches near the hitch point for the closest tractor, passing the current one plus limits
    /// of 2 and 30, and reports whether one was found.
    /// </summary>
    private bool TryToConnectTractor(out Tractor tractor)
    {
        tractor = Tractor.DetectClosestTractorForConnection(m_tTractorPoint.position, transform, m_Tractor, 2f, 30);
        return tractor != null;
    }

    /// <summary>
    /// Requires a hitched tractor, since m_Tractor is dereferenced; every caller shown checks this
    /// or offers Detach only when a tractor is set. Setting m_SJoint to null right away makes
    /// IsConnected false at once, even though Unity destroys the component later in the frame.
    /// </summary>
    public void Disconnect()
    {
        Destroy(m_SJoint);

        m_SJoint = null;
        m_Tractor.Connectee = null;
        m_Tractor = null;
        SetActive(false, null);

        m_AudioSource_General.PlayOneShot(m_acConnectClip);

        m_VCL.Disable();

        m_FrontCollidersParent.SetActive(true);
    }

    /// <summary>
    /// Accepts only a tractor whose forward axis is within about 60 degrees of the trailer's,
    /// because a dot of 0.5 is cos 60; a tractor facing sideways or backwards gets a spoken
    /// refusal.
    /// </summary>
    private bool ValidateTractor(Tractor tractor)
    {
        if (Vector3.Dot(tractor.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
            return false;
        }

        return true;
    }

    /// <summary>
    /// If validation fails nothing changes, so the trailer stays unhitched and inactive.
    /// </summary>
    private void SetupTractor(Tractor tractor)
    {
        if (!ValidateTractor(tractor))
        {
            return;
        }

        m_Tractor = tractor;
        m_Tractor.OnConnectedWith(gameObject);

        // The joint is on the tractor's object, with the anchor at its rear connector and the
        // connected anchor at m_vTractorAnchor in trailer space. Turning off auto-configuration
        // keeps that explicit anchor.
        m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;

        m_SJoint.anchor = tractor.RearConnector.localPosition;
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = m_vTractorAnchor;
        m_SJoint.enablePreprocessing = false;

        // A stiff spring and damper with a 0.1 maximum distance keep the hitch points nearly
        // together while still allowing some give.
        m_SJoint.spring = 10000.0f;
        m_SJoint.damper = 1000.0f;
        m_SJoint.minDistance = 0.0f;
        m_SJoint.maxDistance = 0.1f;

        m_AudioSource_General.PlayOneShot(m_acConnectClip);

        SetActive(true, null);

        m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);

        // The front colliders stay off while the trailer is pulled; Disconnect and
        // OnHandPullingCanceled turn them back on.
        m_FrontCollidersParent.SetActive(false);
    }

    /// <summary>
    /// Sets the world identity rotation, so the trailer is set upright and its heading is also
    /// reset; position stays the same. Update recomputes the fallen-over flag next frame anyway.
    /// </summary>
    private void Reset()
    {
        m_bFallenOver = false;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    /// <summary>
    /// Hand pulling uses the same active state as tractor towing, with brakes released and front
    /// colliders hidden.
    /// </summary>
    public override void OnHandPullingStarted()
    {
        SetActive(true, null);
        m_FrontCollidersParent.SetActive(false);
        base.OnHandPullingStarted();
    }

    public override void OnHandPullingCanceled()
    {
        SetActive(false, null);
        m_FrontCollidersParent.SetActive(true);
        base.OnHandPullingCanceled();
    }

    #region IJointConnectee
    public UnityEngine.Transform GetMain()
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
    #endregion
    #region IExternalCommandUser
    public List<string> GetExternalCommands()
    {
        return null;
    }

    public void OnExternalCommand(int iCommandID)
    {

    }
    #endregion

    #region IInteractive
    public void AutoDisconnect()
    {
        if (m_Tractor != null)
            Disconnect();
    }

    /// <summary>
    /// True only when a joint exists and it belongs to the given object's tractor.
    /// </summary>
    public bool IsConnectedTo(GameObject who)
    {
        if (IsConnected())
        {
            if (m_Tractor != null && m_Tractor.gameObject == who)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Offers exactly one of three groups: a fallen trailer can only be reset; with the player in
    /// front, only Connect or Detach, returning before Inspect; from behind, loading and unloading
    /// as the led and on-board counts allow, followed by Inspect.
    /// </summary>
    public void GetInteractions(List<Interaction> list)
    {
        if (m_bFallenOver)
        {
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
            return;
        }

        if (IsPlayerInFront())
        {
            if (m_Tractor != null)
            {
                list.Add(new Interaction("Detach", null, gameObject, Disconnect));
                return;
            }
            else
            {
                list.Add(new Interaction("Connect", null, gameObject, TryToConnect));
                return;
            }
        }
        else
        {
            if (m_LeadState.Animals.Count > 0)
            {
                list.Add(new Interaction("Take_In_Animal", null, gameObject, TryToTakeInLedAnimals));
            }
            if (m_AnimalsOnBoard.Count > 0)
            {
                list.Add(new Interaction("Take_Out_Animal", null, gameObject, TakeOutLastAnimal));
            }
        }
        
        list.Add(new Interaction("Inspect", null, gameObject, Inspect));
    }
    #endregion
    /// <summary>
    /// Compares the horizontal direction from the trailer's origin to the player against the
    /// trailer's forward axis, so any point in the half-plane ahead counts as in front.
    /// </summary>
    private bool IsPlayerInFront()
    {
        Vector3 vPlToCart = Player.Instance.transform.position - transform.position;
        vPlToCart.y = 0;

        if (Vector3.Dot(vPlToCart.normalized, transform.forward) > 0.0f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A local up with y at 0.2 or less, a tilt of roughly 78 degrees or more, counts as fallen
    /// over and automatically unhitches the tractor.
    /// </summary>
    private void CheckIfFallenOver()
    {
        m_bFallenOver = transform.up.y <= 0.2f;

        if (m_bFallenOver && m_Tractor)
        {
            Disconnect();
        }
    }

    /// <summary>
    /// Animals are kinematic while carried, so their position and facing are copied from the
    /// gathering point every frame. A destroyed entry is removed, and the method then returns, so
    /// at most one is dropped per frame and no index shifted by RemoveAt is visited.
    /// </summary>
    private void UpdateAnimalsOnBoard()
    {
        for (int i = 0; i < m_AnimalsOnBoard.Count; i++)
        {
            if (m_AnimalsOnBoard[i])
            {
                m_AnimalsOnBoard[i].transform.position = m_tAnimalGatheringPoint.position;
                m_AnimalsOnBoard[i].transform.forward = m_tAnimalGatheringPoint.forward;
            }
            else
            {
                m_AnimalsOnBoard.RemoveAt(i);
                return;
            }
        }
    }

    private void Inspect()
    {
        GUIManager.Instance.OpenCartWindow(this, null);
    }

    /// <summary>
    /// Candidates go into a separate list first, so the loop that calls RemoveLedAnimal does not
    /// enumerate m_LeadState.Animals. Animals whose name contains "Fluffy", and any with an
    /// AIHorseV2_0 component, are excluded and only set the exceptions flag.
    /// </summary>
    private void TryToTakeInLedAnimals()
    {
        List<AIAnimal2_0> AIsToAdd = new List<AIAnimal2_0>();

        bool bCannotAddSomething = false;

        foreach (AIAnimal2_0 ai in m_LeadState.Animals)
        {
            if (ai.name.Contains("Fluffy"))
            {
                bCannotAddSomething = true;
                continue;
            }

            if (ai.gameObject.GetComponent<AIHorseV2_0>() != null)
            {
                bCannotAddSomething = true;
                continue;
            }

            AIsToAdd.Add(ai);
        }

        int iAddCount = 0;

        foreach (AIAnimal2_0 ai in AIsToAdd)
        {
            // Height is ignored, so with range 10 an animal 8 units away horizontally but 5 units
            // lower is still accepted.
            Vector3 vDistance = ai.transform.position - m_tAnimalEntryExitPoint.position;
            vDistance.y = 0;

            if (vDistance.magnitude <= m_fAnimalAcceptanceRange)
            {
                if (m_AnimalsOnBoard.Count < m_iMaxAnimalCount)
                {
                    m_LeadState.RemoveLedAnimal(ai);
                    AddAnimal(ai);
                    ++iAddCount;
                }
                else
                {
                    // Returning here keeps the animals already loaded, but the player hears only
                    // the full message and not the success line.
                    Player.Instance.SpeakAbility.Speak("AnimalTrailer_Full");
                    return;
                }
            }
        }

        // Only one line is spoken: success if anything was loaded, otherwise the exceptions line
        // if something was excluded, otherwise too far.
        if (iAddCount > 0)
        {
            Player.Instance.SpeakAbility.Speak("AnimalTrailer_AnimalsIn");
            return;
        }
        else
        {
            if (bCannotAddSomething)
            {
                Player.Instance.SpeakAbility.Speak("AnimalTrailer_Exceptions");
                return;
            }
            Player.Instance.SpeakAbility.Speak("AnimalTrailer_TooFar");
        }
    }

    /// <summary>
    /// Unloads in last-in, first-out order and requires a non-empty list; GetInteractions and
    /// AutoDropContents call it only when animals are aboard. It undoes AddAnimal by restoring
    /// normal mode, colliders, gravity and dynamic physics.
    /// </summary>
    private void TakeOutLastAnimal()
    {
        UnityEngine.Transform tTransform = GetFreeExitPoint();

        if (tTransform != null)
        {
            AIAnimal2_0 l_ai = m_AnimalsOnBoard[m_AnimalsOnBoard.Count - 1];
            m_AnimalsOnBoard.Remove(l_ai);
            l_ai.transform.position = tTransform.position;
            l_ai.transform.forward = tTransform.forward;
            l_ai.Mode = AIAnimal2_0.SystemMode.Normal;
            foreach (UnityEngine.Collider col in l_ai.GetComponentsInChildren<UnityEngine.Collider>(true))
            {
                col.enabled = true;
            }

            UnityEngine.Rigidbody rb = l_ai.GetComponent<UnityEngine.Rigidbody>();
            rb.useGravity = true;
            rb.isKinematic = false;

            l_ai.PlayRandomSoundNow(false);
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("AnimalTrailer_NoExitPoints");
        }
    }

    /// <summary>
    /// Exit points are tried in array order. The first whose sphere of radius 0.45, centred half a
    /// unit above it, overlaps nothing on the placement mask (triggers ignored) is chosen, and null
    /// means every exit is blocked.
    /// </summary>
    private UnityEngine.Transform GetFreeExitPoint()
    {
        for (int i = 0; i < m_tAnimalExitPoints.Length; i++)
        {
            m_TempColliders = UnityEngine.Physics.OverlapSphere(m_tAnimalExitPoints[i].position + Vector3.up * 0.5f, 0.45f, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);
            if (m_TempColliders.Length == 0)
                return m_tAnimalExitPoints[i];
        }
        return null;
    }

    /// <summary>
    /// Has no capacity or duplicate check; TryToTakeInLedAnimals checks the count first, while
    /// PostLoad adds saved animals directly.
    /// </summary>
    private void AddAnimal(AIAnimal2_0 ai)
    {
        ai.transform.position = m_tAnimalGatheringPoint.position;
        ai.transform.forward = m_tAnimalGatheringPoint.forward;
        ai.Mode = AIAnimal2_0.SystemMode.OnTransport;
        foreach (UnityEngine.Collider col in ai.GetComponentsInChildren<UnityEngine.Collider>(false))
        {
            col.enabled = false;
        }

        UnityEngine.Rigidbody rb = ai.GetComponent<UnityEngine.Rigidbody>();
        rb.useGravity = false;
        rb.isKinematic = true;

        m_AnimalsOnBoard.Add(ai);
    }

    public float GetFlatVelocity()
    {
        return m_fFlatVelocity;
    }

    public GameObject GetGO()
    {
        return gameObject;
    }

    public string GetName()
    {
        return m_sLocName;
    }

    /// <summary>
    /// Counts carried animals per ItemData using the animal shop's lookup, and skips animals with
    /// no trade item. For example, two animals that map to data A and one that maps to B give {A:2,
    /// B:1}.
    /// </summary>
    public Dictionary<ItemData, int> GetAllCarriedItemDatas()
    {
        Dictionary<ItemData, int> datas = new Dictionary<ItemData, int>();

        AnimalShop shop = GameObject.Find("AnimalTrader_Logic_0").GetComponent<AnimalShop>();

        for (int i = 0; i < m_AnimalsOnBoard.Count; i++)
        {
            LivestockTradeItem item = shop.GetLivestockItemFromAnimal(m_AnimalsOnBoard[i]);
            if (item != null)
            {
                if (datas.ContainsKey(item.ItemData))
                {
                    datas[item.ItemData]++;
                }
                else
                {
                    datas.Add(item.ItemData, 1);
                }
            }
        }
        return datas;
    }

    /// <summary>
    /// Merges by ItemData, so the first Item seen for a given data holds the combined count.
    /// </summary>
    private void AddToItemsInfo(Item item, int count, ref List<ItemFullInfo> infos)
    {
        for (int i = 0; i < infos.Count; i++)
        {
            if (infos[i].Data == item.ItemData)
            {
                infos[i].Count += count;
                return;
            }
        }
        infos.Add(new ItemFullInfo(item, count));
    }

    /// <summary>
    /// Same grouping as GetAllCarriedItemDatas, but keyed by the first Item found for each
    /// ItemData.
    /// </summary>
    public Dictionary<Item, int> GetAllCarriedItems()
    {
        Dictionary<Item, int> datas = new Dictionary<Item, int>();

        AnimalShop shop = GameObject.Find("AnimalTrader_Logic_0").GetComponent<AnimalShop>();
        List<ItemFullInfo> infos = new List<ItemFullInfo>();

        for (int i = 0; i < m_AnimalsOnBoard.Count; i++)
        {
            LivestockTradeItem item = shop.GetLivestockItemFromAnimal(m_AnimalsOnBoard[i]);
            if (item != null)
            {
                AddToItemsInfo(item, 1, ref infos);
            }
        }

        for (int i = 0; i < infos.Count; i++)
        {
            datas.Add(infos[i].Item, infos[i].Count);
        }

        return datas;
    }

    /// <summary>
    /// Matches animals by ItemData, removes them and destroys them, stopping once iCount matches
    /// are taken; with iCount 2, the loop breaks right after the second match. Matches are buffered
    /// first so m_AnimalsOnBoard is not changed while it is indexed.
    /// </summary>
    public void RemoveAndDestoyItems(ItemData itemData, int iCount)
    {
        List<AIAnimal2_0> bufferList = new List<AIAnimal2_0>();

        int iCounter = iCount;
        AnimalShop shop = GameObject.Find("AnimalTrader_Logic_0").GetComponent<AnimalShop>();
        for (int i = 0; i < m_AnimalsOnBoard.Count; i++)
        {
            LivestockTradeItem item = shop.GetLivestockItemFromAnimal(m_AnimalsOnBoard[i]);
            if (item != null)
            {
                if (item.ItemData == itemData)
                {
                    bufferList.Add(m_AnimalsOnBoard[i]);
                    --iCounter;
                }

                if (iCounter <= 0)
                    break;
            }
        }

        for (int i = 0; i < bufferList.Count; i++)
        {
            m_AnimalsOnBoard.Remove(bufferList[i]);
            Destroy(bufferList[i].gameObject);
        }
        bufferList.Clear();
    }

    public void AutoDropContents()
    {
        List<AIAnimal2_0> animals = new List<AIAnimal2_0>();

        // The snapshot fixes how many unload attempts are made.
        if (m_AnimalsOnBoard.Count > 0)
        {
            animals.AddRange(m_AnimalsOnBoard);
        }
        

        for (int i = 0; i < animals.Count; i++)
        {
            TakeOutLastAnimal();
        }

        // Any animals still aboard, because no exit point was free, are destroyed instead of being
        // dropped.
        for (int i = 0; i < m_AnimalsOnBoard.Count; i++)
        {
            Destroy(m_AnimalsOnBoard[i].gameObject);
        }

        m_AnimalsOnBoard.Clear();
    }
    public bool EnableSellingDirectly()
    {
        return false;
    }
    #region ISaveObject
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }


    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Builds "Basic&gt;x:y:z|qx:qy:qz:qw&lt;BasicConn&gt;id&lt;ConnAnimals&gt;ids&lt;Animals". For
    /// example, tractor 12 with animals 5 and 7 gives
    /// "Conn&gt;12&lt;ConnAnimals&gt;5:7&lt;Animals", and an empty trailer writes "EMPTY". Each
    /// trailing colon is stripped with Substring.
    /// </summary>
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

        string sConnected = "Conn>";
        if (m_Tractor)
        {
            sConnected += m_Tractor.SaveID + ":";
        }
        else
        {
            sConnected += "0" + ":";
        }

        sConnected = sConnected.Substring(0, sConnected.Length - 1);
        sConnected += "<Conn";

        string sAnimals = "Animals>";
        if (m_AnimalsOnBoard.Count == 0)
        {
            sAnimals += "EMPTY";
        }
        else
        {
            for (int i = 0; i < m_AnimalsOnBoard.Count; i++)
            {
                sAnimals += m_AnimalsOnBoard[i].SaveID + ":";
            }

            sAnimals = sAnimals.Substring(0, sAnimals.Length - 1);
        }
        sAnimals += "<Animals";

        sResult += sMain;
        sResult += sConnected;
        sResult += sAnimals;

        return sResult;
    }

    /// <summary>
    /// Applies the saved pose right away but only stores the tractor and animal IDs, which PostLoad
    /// resolves. The Animals section is optional, and its absence or "EMPTY" leaves the ID list
    /// unchanged.
    /// </summary>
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

        string sConnected = Utils.ExtractString(info, "Conn>", "<Conn");
        string[] sConnectedSplit = sConnected.Split(':');

        m_iTractorID = int.Parse(sConnectedSplit[0]);
        

        if (info.Contains("Animals>"))
        {
            string sAnimals = Utils.ExtractString(info, "Animals>", "<Animals");
            if (sAnimals != "EMPTY")
            {
                string[] sAnimalsIDs = sAnimals.Split(':');
                for (int i = 0; i < sAnimalsIDs.Length; i++)
                {
                    m_iAnimalIDs.Add(int.Parse(sAnimalsIDs[i]));
                }
            }
        }

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }

    /// <summary>
    /// The saved hitch goes through SetupTractor, so it is restored only if the loaded headings
    /// still pass ValidateTractor.
    /// </summary>
    public void PostLoad()
    {
        if (m_iTractorID != 0)
        {
            var savedTractor = SaveFileManager.Instance.GetSaveObjectByID(m_iTractorID);
            if (savedTractor != null)
            {
                Tractor tr = savedTractor.gameObject.GetComponent<Tractor>();
                if (tr != null)
                {
                    SetupTractor(tr);
                }
            }
        }

        for (int i = 0; i < m_iAnimalIDs.Count; i++)
        {
            var savedAnimal = SaveFileManager.Instance.GetSaveObjectByID(m_iAnimalIDs[i]);
            if (savedAnimal != null)
            {
                AIAnimal2_0 ai = savedAnimal.gameObject.GetComponent<AIAnimal2_0>();
                if (ai != null)
                {
                    AddAnimal(ai);
                }
            }
        }
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }
    public bool LoadedBySave { get; set; }
    #endregion
}
