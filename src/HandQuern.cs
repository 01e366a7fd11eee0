/*
 * Converts accepted items dropped onto the quern into a result item over game time. Items or
 * stacks that collide with it are sorted into input ItemContainers. While PlayerAtWork is set,
 * TimeHasChanged from the TimeController runs batches that take a fixed count of one item from an
 * input container and add one m_ResultingItem to a processed container. SetWorking ties the wheel
 * spin, particles and loop audio to that activity. Carrying or storing the quern returns all
 * container contents to the player, and saving writes position, rotation and both container sets
 * to a tagged string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HandQuern : Item, IInteractive, IItemContainerOwner, ITimeHasChangedListener
{
    #region FIELDS
    /// <summary>
    /// Filled in Awake from every particle system under m_tWorkingParticlesParent; SetWorking
    /// toggles their emission together.
    /// </summary>
    private List<ParticleSystem> m_WorkingEmitters = new List<ParticleSystem>();
    /// <summary>
    /// Input units consumed for one result unit, all taken from one container in one batch.
    /// </summary>
    [SerializeField] private int m_iGrainBagsPerFlourUnit = 5;
    /// <summary>
    /// Game seconds per batch.
    /// </summary>
    [SerializeField] private float m_fTimePerOneBatch = 5;
    [SerializeField] private ItemData[] m_ProcessableItems;
    [SerializeField] private ItemData m_ResultingItem;
    [SerializeField] private int m_iMaxCapacity = 10000;
    [SerializeField] private Transform m_tQuernWheel;
    [SerializeField] private float m_fQuernWheelVel = 30f;
    private Rigidbody m_RB;

    [Header("Audio")]
    [SerializeField] private AudioSource m_AudioSourceLoop;
    [SerializeField] private AudioClip[] m_acDestroyClips;

    [Header("FX")]
    [SerializeField] private Transform m_tWorkingParticlesParent;
    [SerializeField] private GameObject[] m_DestroyFXs;
    [SerializeField] private GameObject m_DestroyFXDefault;
    [SerializeField] private Transform m_tFXSpawnPoint;
    private float m_fDestroyFXCooldown;

    /// <summary>
    /// Paired lists: input container i and processed container i are built from the transforms at
    /// the same index.
    /// </summary>
    private List<ItemContainer> _itemContainers = new List<ItemContainer>();
    private List<ItemContainer> _processedContainers = new List<ItemContainer>();
    [SerializeField] private List<Transform> _itemContainerTransforms;
    [SerializeField] private List<Transform> _processedContainerTransforms;

    public List<ItemContainer> ItemContainers => _itemContainers;
    public List<ItemContainer> ProcessedContainers => _processedContainers;
    public int CapacityLimit => m_iMaxCapacity;
    public bool PlayerAtWork { get; set; }
    /// <summary>
    /// Starts at 1, so with small time steps the first batch runs after one game second; each batch
    /// then resets it to m_fTimePerOneBatch.
    /// </summary>
    private float m_fTimeToNextBatch = 1f;

    private float m_fAutoStaticTime;
    private bool m_bWorking;
    private bool m_bFallenOver;
    /// <summary>
    /// Guards against a double subscription, since both Start and InitializeDropped try to
    /// subscribe.
    /// </summary>
    private bool m_bSubscribedToTM;

    #endregion

    #region EVENTS

    protected override void Awake()
    {
        base.Awake();

        // Containers are built before anything reads them; the guard inside lets later calls reuse
        // them.
        GenerateItemContainers();

        m_RB = GetComponent<Rigidbody>();

        ParticleSystem[] ps = m_tWorkingParticlesParent.GetComponentsInChildren<ParticleSystem>();

        foreach (var emitter in ps)
        {
            m_WorkingEmitters.Add(emitter);
        }

        // Starts idle, with emitters and loop audio off.
        SetWorking(false);
    }

    protected override void Start()
    {
        base.Start();
        TryToSubscibeToTM();
        AddMeToManager();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        RemoveMeFromManager();
    }

    public override void Tick()
    {
        base.Tick();
        // Fallen state is recomputed each frame, so the reset interaction appears as soon as the
        // quern tips over.
        CheckIfFallenOver();
        if (m_bWorking)
        {
            // The wheel spins about its local up axis at m_fQuernWheelVel degrees per second while
            // working.
            m_tQuernWheel.Rotate(Vector3.up * Time.deltaTime * m_fQuernWheelVel, Space.Self);
        }


        // Same auto-static rule as after a drop: asleep and tilted at most about 26 degrees for
        // m_fAutoStaticTime seconds in total.
        if (m_fAutoStaticTime > 0f && m_RB.IsSleeping() && Vector3.Dot(transform.up, Vector3.up) >= 0.9f)
        {
            m_fAutoStaticTime -= Time.deltaTime;
            if (m_fAutoStaticTime <= 0f)
            {
                Debug.Log("STATIC");
                Initialize(ItemState.STATIC);
            }
        }


        if (m_fDestroyFXCooldown > 0f) m_fDestroyFXCooldown -= Time.deltaTime;
    }

    private void GenerateItemContainers()
    {
        // Building only when empty lets Awake, save and load all call this without duplicating
        // containers; _processedContainerTransforms needs at least as many entries as
        // _itemContainerTransforms.
        if (_itemContainers.Count == 0)
        {
            for (int i = 0; i < _itemContainerTransforms.Count; i++)
            {
                ItemContainer itemContainerGuess = new ItemContainer(_itemContainerTransforms[i], false);
                _itemContainers.Add(itemContainerGuess);

                itemContainerGuess = new ItemContainer(_processedContainerTransforms[i], false);
                _processedContainers.Add(itemContainerGuess);
            }
        }
    }

    private void Reset()
    {
        m_bFallenOver = false;
        // Stands the quern upright, facing world forward.
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    private void CheckIfFallenOver()
    {
        // Counts as fallen once the up axis points 0.2 or less upward, roughly 78 degrees or more
        // from vertical.
        m_bFallenOver = transform.up.y <= 0.2f;
    }

    private void ReturnAllContentsToPlayer()
    {
        Inventory inventory = Player.Instance.Inventory;
        List<ItemContainer> list = new List<ItemContainer>();
        // Processed containers are emptied first, then inputs; each positive entry goes to the
        // inventory, shows in the pickup counter and is reported to QuestManager as bought, and
        // each container is cleared afterwards.
        list.AddRange(ProcessedContainers);
        list.AddRange(ItemContainers);

        foreach (ItemContainer container in list)
        {
            for (int i = 0; i < container.ContainedItems.Count; i++)
            {
                var element = container.ContainedItems.ElementAt(i);
                if (element.Value > 0)
                {
                    inventory.AddItemToInventory(element.Key, element.Value);
                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(element.Key.ItemData.Icon, element.Value, true);
                    QuestManager.Instance.OnPlayerBoughtItem(element.Key.ItemData, element.Value);
                }
            }
            container.Clear();
        }
    }

    private void TryToSubscibeToTM()
    {
        if (!m_bSubscribedToTM)
        {
            TimeController.Instance.SubscribeTimeHasChangedListener(this);
            m_bSubscribedToTM = true;
        }
    }


    private void SetWorking(bool b)
    {
        m_bWorking = b;

        for (int i = 0; i < m_WorkingEmitters.Count; i++)
        {
            var temp = m_WorkingEmitters[i].emission;
            temp.enabled = b;
        }

        if (b)
        {
            if (!m_AudioSourceLoop.isPlaying)
            {
                m_AudioSourceLoop.Play();
            }
        }
        else
        {
            m_AudioSourceLoop.Stop();
        }
    }

    public void TimeHasChanged(DateTime date)
    {
        // Batches run only while the player works the quern; otherwise the quern winds down to
        // idle.
        if (PlayerAtWork)
        {
            TimeSpan delta = TimeController.Instance.DeltaTimeSpan;
            float fDeltaSeconds = (float)delta.TotalSeconds;

            // A long time skip runs several batches at once; example: 12 seconds with 5 per batch
            // runs FloorToInt(2.4) = 2 batches.
            if (fDeltaSeconds > m_fTimePerOneBatch)
            {
                int n = Mathf.FloorToInt(fDeltaSeconds / m_fTimePerOneBatch);
                if (n <= 0) n = 1;

                // Any remainder of a long skip is not carried over; the last batch simply resets
                // the countdown.
                for (int i = 0; i < n; i++)
                {
                    OnNextBatch();
                }
            }
            else
            {
                // Short steps accumulate: once the countdown is reset to 5, steps of 2 seconds
                // give 5 → 3 → 1 → −1, so a batch runs on the third step.
                m_fTimeToNextBatch -= fDeltaSeconds;
                if (m_fTimeToNextBatch <= 0f)
                {
                    OnNextBatch();
                }
            }
        }
        else
        {
            if (m_bWorking)
                SetWorking(false);
        }

    }

    /// <summary>
    /// Runs at most one batch: the first input container holding at least m_iGrainBagsPerFlourUnit
    /// of its first item pays them for one result unit and work continues; if no container
    /// qualifies, work stops.
    /// </summary>
    private void OnNextBatch()
    {
        m_fTimeToNextBatch = m_fTimePerOneBatch;

        for (int c = 0; c < _itemContainers.Count; c++)
        {
            var first = _itemContainers[c].GetFirstItemFromDictionary();
            //one item data in any container is defined
            if (first != null)
            {
                int needed = m_iGrainBagsPerFlourUnit;

                //this container has more than enough to process (or just enough)
                if (_itemContainers[c].GetNumberOfItems(first) >= needed)
                {
                    //look for compatible or empty result container (or null)
                    int selected_res_container = GetFreeProcessedContainerID(m_ResultingItem);
                    if (selected_res_container != -1)
                    {
                        _processedContainers[selected_res_container].AddItemsFromData(m_ResultingItem, 1);
                    }

                    _itemContainers[c].RemoveItemsByData(first.ItemData, needed);

                    SetWorking(true);
                    return;
                }
                else //not enough resources, skip this container
                {
                    continue;
                }
            }
        }

        SetWorking(false);
    }

    /// <summary>
    /// First processed container that is empty or already holds this data; −1 when every one holds
    /// something else.
    /// </summary>
    private int GetFreeProcessedContainerID(ItemData data)
    {
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            ItemData stored = _processedContainers[i].GetFirstItemDataFromDictionary();
            if (stored == null || stored == data)
                return i;
        }
        return -1;
    }
    #endregion

    #region INTERACT METHODS
    public override void GetInteractions(List<Interaction> list)
    {
        if (m_bFallenOver)
        {
            // A tipped-over quern offers only the reset action.
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
        }
        else
        {
            // Opening the setup activity needs the DLC; without it, the same action only speaks a
            // locked message.
            if (DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_2_SpreadTheBread) == true)
            {
                list.Add(new Interaction("Open", typeof(ThresherSetupActivity), gameObject));
            }
            else
            {
                list.Add(new Interaction("Open", null, gameObject, LockedMessage));
            }

            // Base interactions are added only while the quern is upright.
            base.GetInteractions(list);
        }
    }

    private void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("HandQuern_DLCLocked");
    }

    #endregion

    #region OTHER METHODS
    public bool IsItemAvailable(ItemData itemData)
    {
        foreach(var item in m_ProcessableItems)
        {
            if(item == itemData)
            {
                return true;
            }
        }
        return false;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // A colliding stack is handled as a whole; otherwise a single item is tried.
        ItemStack itemStack = collision.collider.GetComponent<ItemStack>();
        if (itemStack != null) Process(itemStack);
        else
        {
            Item item = collision.collider.GetComponent<Item>();
            if (item != null) Process(item);
        }
    }

    /// <summary>
    /// An accepted item goes to a container already holding it, else to the first empty one, and is
    /// then destroyed; if neither exists, the item stays in the world untouched.
    /// </summary>
    private void Process(Item item)
    {
        if (!IsItemAvailable(item.ItemData))
        {
            return;
        }

        //look for containers that already have stuff
        foreach (var cont in _itemContainers)
        {
            if (cont.GetNumberOfItems(item.ItemData) > 0)
            {
                cont.AddItemsFromData(item.ItemData, 1);
                Destroy(item.gameObject);
                SpawnDestroyFX(item.ItemData);
                return;
            }
        }

        //look for empty containers
        foreach (var cont in _itemContainers)
        {
            if (cont.GetNumberOfAllItems() == 0)
            {
                cont.AddItemsFromData(item.ItemData, 1);
                Destroy(item.gameObject);
                SpawnDestroyFX(item.ItemData);
                return;
            }
        }
    }

    /// <summary>
    /// Same placement as for one item, but the whole stack count moves at once: a stack of 7 goes
    /// into one container as 7.
    /// </summary>
    private void Process(ItemStack stack)
    {
        var data = stack.StoredItemData;
        if (!IsItemAvailable(data))
        { //not for processing here
            return;
        }

        int count = stack.GetNumberOfItems(data);
        // An empty stack is left alone.
        if(count == 0)
        {
            return;
        }

        //look for containers that already have stuff
        foreach (var cont in _itemContainers)
        {
            if (cont.GetNumberOfItems(data) > 0)
            {
                cont.AddItemsFromData(data, count);
                Destroy(stack.gameObject);
                SpawnDestroyFX(data);
                return;
            }
        }

        //look for empty containers
        foreach (var cont in _itemContainers)
        {
            if (cont.GetNumberOfAllItems() == 0)
            {
                cont.AddItemsFromData(data, count);
                Destroy(stack.gameObject);
                SpawnDestroyFX(data);
                return;
            }
        }
    }

    /// <summary>
    /// Effects and sound are throttled to one per 0.5 seconds through m_fDestroyFXCooldown, counted
    /// down in Tick; a prefab named DestroyFX_ plus the item's name is preferred, else the default
    /// prefab.
    /// </summary>
    private void SpawnDestroyFX(ItemData destroyed)
    {
        if (m_fDestroyFXCooldown > 0f)
            return;

        var prefabname = "DestroyFX_" + destroyed.name;
        foreach(var fx in m_DestroyFXs)
        {
            if(fx.name == prefabname)
            {
                var go = Instantiate(fx);
                go.transform.position = m_tFXSpawnPoint.position;
                m_AudioSourceLoop.PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);
                m_fDestroyFXCooldown = 0.5f;
                return;
            }
        }

        //no special FX for given data, default
        
        var goo = Instantiate(m_DestroyFXDefault);
        goo.transform.position = m_tFXSpawnPoint.position;
        m_AudioSourceLoop.PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);
        m_fDestroyFXCooldown = 0.5f;
        return;
    }

    #endregion

    #region INITIALIZATION

    protected override void InitializeDropped()
    {
        base.InitializeDropped();

        TryToSubscibeToTM();

        m_fAutoStaticTime = 1f;
    }

    protected override void InitializeStored()
    {
        // Contents are returned before the base stored state applies.
        ReturnAllContentsToPlayer();

        SetWorking(false);

        base.InitializeStored();

        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
        // Cleared so a later drop or Start subscribes again.
        m_bSubscribedToTM = false;
    }

    #endregion

    #region SAVING/LOADING RELATED

    /// <summary>
    /// Writes sections Basic (position|rotation|auto-static time), Conts and Procs, with containers
    /// joined by ^ and the trailing ^ removed; ReadAdditionaInfoFromSave splits on the same
    /// separators.
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string infoToPass = "";

        string SectionBasic = "Basic>";
        SectionBasic += transform.position.x + ":" + transform.position.y + ":" + transform.position.z + "|";
        SectionBasic += transform.rotation.x + ":" + transform.rotation.y + ":" + transform.rotation.z + ":" + transform.rotation.w + "|";
        SectionBasic += m_fAutoStaticTime;
        SectionBasic += "<Basic";

        // Containers are built here if needed, so the saved count matches what loading expects.
        GenerateItemContainers();
        string SectionCont = "Conts>";
        for (int i = 0; i < _itemContainers.Count; i++)
        {
            SectionCont += _itemContainers[i].GetContentInfoInString() + "^";
        }
        SectionCont = SectionCont.Remove(SectionCont.Length - 1, 1);
        SectionCont += "<Conts";

        string SectionProc = "Procs>";
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            SectionProc += _processedContainers[i].GetContentInfoInString() + "^";
        }
        SectionProc = SectionProc.Remove(SectionProc.Length - 1, 1);
        SectionProc += "<Procs";

        infoToPass += SectionBasic;
        infoToPass += SectionCont;
        infoToPass += SectionProc;

        return infoToPass;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        base.ReadAdditionaInfoFromSave(info);

        string SectionBasic = Utils.ExtractString(info, "Basic>", "<Basic");
        var data = SectionBasic.Split('|');
        var pos = data[0].Split(':');
        var rot = data[1].Split(':');
        var pos_vec = new Vector3(Utils.GetFloat(pos[0]), Utils.GetFloat(pos[1]), Utils.GetFloat(pos[2]));
        var rot_quat = new Quaternion(Utils.GetFloat(rot[0]), Utils.GetFloat(rot[1]), Utils.GetFloat(rot[2]), Utils.GetFloat(rot[3]));

        // A Basic section without the third field leaves m_fAutoStaticTime unchanged.
        if (data.Length > 2)
        {
            m_fAutoStaticTime = Utils.GetFloat(data[2]);
        }

        transform.position = pos_vec;
        transform.rotation = rot_quat;

        GenerateItemContainers();

        // A missing Conts or Procs section leaves those containers as built; a present one needs
        // one ^-separated entry per container.
        if (info.Contains("Conts>"))
        {
            string SectionCont = Utils.ExtractString(info, "Conts>", "<Conts");
            var contData = SectionCont.Split('^');

            for (int i = 0; i < _itemContainers.Count; i++)
            {
                _itemContainers[i].SetContainerWithString(contData[i]);
            }
        }

        if (info.Contains("Procs>"))
        {
            string SectionProc = Utils.ExtractString(info, "Procs>", "<Procs");
            var procData = SectionProc.Split('^');

            for (int i = 0; i < _processedContainers.Count; i++)
            {
                _processedContainers[i].SetContainerWithString(procData[i]);
            }
        }

        return null;
    }

    /// <summary>
    /// Registration with VehiclesManager lasts from Start until OnDestroy.
    /// </summary>
    public void AddMeToManager()
    {
        VehiclesManager.Instance.AddToManager(this);
    }

    public void RemoveMeFromManager()
    {
        VehiclesManager.Instance.RemoveFromManager(this);
    }

    #endregion

    public List<ItemContainer> GetItemContainers()
    {
        // Returns a new list with the inputs first, then the processed containers.
        List<ItemContainer> list = new List<ItemContainer>();
        list.AddRange(_itemContainers);
        list.AddRange(_processedContainers);
        return list;
    }

    public override void OnCarried()
    {
        // Picking the quern up empties it to the player and stops work before the base carried
        // logic runs.
        ReturnAllContentsToPlayer();
        SetWorking(false);
        base.OnCarried();
    }
}
