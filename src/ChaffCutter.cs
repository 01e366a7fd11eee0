/*
 * Pulls accepted items into input containers when they collide with the cutter, and turns them
 * into a resulting item in paired output containers while its EnginePropelledMachine reports it is
 * propelled. Collisions fill the input side at frame time, and TimeController's game-time steps
 * drive batches from the input side to the output side. Output containers are also registered with
 * the ItemStackLauncher. Saving writes position, rotation, the connected engine's save ID and
 * every container's contents into one tagged string, and PostLoad reconnects that engine once all
 * objects exist. EnginePortable mounts on a machine and shows and animates a belt on the mounted
 * side, and EnginePortableFueled adds a fuel tank that drains over game time while the engine
 * runs.
 */
#region Using Directives

using UnityEngine;
using System;
using System.Linq;
using Steamworks ;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
	
#endregion	


public class ChaffCutter : Item, IInteractive, ITimeHasChangedListener, IItemContainerOwner, ISaveObject
{

    /// <summary>
    /// Animator parameter hash, computed once per instance so animator calls can pass an int
    /// instead of the string.
    /// </summary>
    int _packedInBoolAnimator = Animator.StringToHash("PackedIn");

    #region Enumerators, Inner Classes

    #endregion


    #region Variables Declaration

    [Header("General")]
    [SerializeField] ItemData[] m_ProcessableItems;
    /// <summary>
    /// One unit of this is added to an output container for each successful batch.
    /// </summary>
    [SerializeField] ItemData m_ResultingItem;
    /// <summary>
    /// Only read through CapacityLimit in this class.
    /// </summary>
    [SerializeField] int m_iMaxCapacity = 10000;
    [SerializeField] Transform[] m_tMechanism;
    /// <summary>
    /// Degrees per second for each entry of m_tMechanism, matched by index, so it needs at least as
    /// many entries.
    /// </summary>
    [SerializeField] float[] m_tMechanismAngularVels;
    /// <summary>
    /// Game-time seconds between batches, and the value the countdown resets to.
    /// </summary>
    [SerializeField] float m_fTimePerOneBatch = 5f;

    [Header("Audio")]
    [SerializeField] AudioSource m_AudioSourceLoop;
    [SerializeField] AudioClip m_acConnectClip;
    [SerializeField] AudioClip[] m_acDestroyClips;

    [Header("FX")]
    [SerializeField] Transform m_tWorkingParticlesParent;
    [SerializeField] GameObject[] m_DestroyFXs;
    [SerializeField] GameObject m_DestroyFXDefault;
    [SerializeField] Transform m_tFXSpawnPoint;

    /// <summary>
    /// Filled in Awake from the children of m_tWorkingParticlesParent, and toggled together by
    /// SetWorking.
    /// </summary>
    List<ParticleSystem> m_WorkingEmitters = new List<ParticleSystem>();

    EnginePropelledMachine m_EPM;
    Rigidbody m_RB;

    List<ItemContainer> _itemContainers = new List<ItemContainer>();
    /// <summary>
    /// Each input container is built from one of these transforms, in this order.
    /// </summary>
    [SerializeField] List<Transform> _itemContainerTransforms = new List<Transform>();

    List<ItemContainer> _processedContainers = new List<ItemContainer>();
    /// <summary>
    /// Paired by index with _itemContainerTransforms, so it needs at least as many entries.
    /// </summary>
    [SerializeField] List<Transform> _processedContainerTransforms = new List<Transform>();

    /// <summary>
    /// Game-time countdown to the next batch. It starts at 1, so the first batch comes after 1 game
    /// second of propulsion.
    /// </summary>
    float m_fTimeToNextBatch = 1f;
    ItemStackLauncher m_Launcher;
    bool m_bWorking;

    /// <summary>
    /// Recomputed every Tick from the current tilt.
    /// </summary>
    bool m_bFallenOver;
    /// <summary>
    /// Keeps Start and InitializeDropped from subscribing twice, and is cleared again in
    /// InitializeStored.
    /// </summary>
    bool m_bSubscribedToTM;

    /// <summary>
    /// Seconds left before another destroy effect may spawn. It is set to 0.5 by SpawnDestroyFX and
    /// counted down in Tick.
    /// </summary>
    float m_fDestroyFXCooldown = 0f;
    #endregion

    #region Properties
    public int CapacityLimit
    { get { return m_iMaxCapacity; } }

    public List<ItemContainer> ItemContainers
    { get { return _itemContainers; } }

    public List<ItemContainer> ProcessedContainers
    { get { return _processedContainers; } }

    #endregion

    #region Loading and closing

    protected override void Awake()
    {
        base.Awake();

        // Containers must exist before saves are read or items collide. The count guard inside
        // makes later calls do nothing.
        GenerateItemContainers();

        m_RB = GetComponent<Rigidbody>();
        m_EPM = GetComponent<EnginePropelledMachine>();

        // GetComponentsInChildren without includeInactive skips emitters on inactive children.
        var emitters = m_tWorkingParticlesParent.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < emitters.Length; i++)
        {
            m_WorkingEmitters.Add(emitters[i]);
        }

        // Starts idle, with emission off and the loop audio stopped.
        SetWorking(false);
    }

    protected override void Start()
    {
        base.Start();
        TryToSubscibeToTM();

        AddMeToManager();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Mechanism spinning follows frame time and only shows motion. Batch processing runs
    /// separately in TimeHasChanged on game time.
    /// </summary>
    public override void Tick() 
    {
        base.Tick();

        CheckIfFallenOver();
        
        if (m_EPM.IsPropelledNow())
            for (int i = 0; i < m_tMechanism.Length; i++)
                m_tMechanism[i].Rotate(Vector3.left * Time.deltaTime * m_tMechanismAngularVels[i], Space.Self);

        // The cooldown may end slightly below zero, which is harmless because only a value above 0
        // blocks effects.
        if(m_fDestroyFXCooldown > 0)
        m_fDestroyFXCooldown -= Time.deltaTime;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        RemoveMeFromManager();
    }

    /// <summary>
    /// An ItemStack component takes precedence, so an object with both components is handled as a
    /// stack.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        ItemStack stack = collision.collider.GetComponent<ItemStack>();
        if (stack != null)
        {
            Process(stack);
        }
        else
        {
            Item item = collision.collider.GetComponent<Item>();
            if (item != null)
            {
                Process(item);
            }
        }
    }

    /// <summary>
    /// Moves a whole stack into one input container. A container already holding that ItemData is
    /// preferred, otherwise the first empty one is used. For example, with A holding 3 wheat and B
    /// empty, a 4-wheat stack makes A hold 7, while an oat stack would go to B. When neither kind
    /// of container exists, the stack stays in the world untouched.
    /// </summary>
    void Process(ItemStack stack)
    {
        ItemData id = stack.StoredItemData;
        if (!IsItemAvaible(id))
        {
            return;
        }

        int numberOfItems = stack.GetNumberOfItems(id);
        // An empty stack is ignored and left alive.
        if (numberOfItems == 0)
        {
            return;
        }

        foreach (ItemContainer container in _itemContainers)
        {
            if (container.GetNumberOfItems(id) > 0)
            {
                container.AddItemsFromData(id, numberOfItems);
                // The stack is destroyed only after its items have been added.
                Destroy(stack.gameObject);

                SpawnDestroyFX(id);
                return;
            }
        }

        foreach (ItemContainer container in _itemContainers)
        {
            if (container.GetNumberOfAllItems() == 0)
            {
                container.AddItemsFromData(id, numberOfItems);
                Destroy(stack.gameObject);
                
                SpawnDestroyFX(id);
                return;
            }
        }

    }

    /// <summary>
    /// Same container choice as the stack overload, but a single item adds exactly one unit.
    /// </summary>
    void Process(Item item)
    {
        if (!IsItemAvaible(item.ItemData))
        {
            return;
        }

        foreach (ItemContainer container in _itemContainers)
        {
            if (container.GetNumberOfItems(item.ItemData) > 0)
            {
                container.AddItemsFromData(item.ItemData, 1);
                Destroy(item.gameObject);

                SpawnDestroyFX(item.ItemData);
                return;
            }
        }

        foreach (ItemContainer container in _itemContainers)
        {
            if (container.GetNumberOfAllItems() == 0)
            {
                container.AddItemsFromData(item.ItemData, 1);
                Destroy(item.gameObject);

                SpawnDestroyFX(item.ItemData);
                return;
            }
        }
    }

    /// <summary>
    /// Looks for a prefab named "DestroyFX_" plus the ItemData asset name and falls back to
    /// m_DestroyFXDefault. The 0.5 s cooldown limits both the effect and the sound, but items
    /// absorbed during the cooldown are still stored.
    /// </summary>
    void SpawnDestroyFX(ItemData destroyed)
    {
        if (m_fDestroyFXCooldown > 0)
            return;

        string name = "DestroyFX_" + destroyed.name;
        foreach (GameObject fx in m_DestroyFXs)
        {
            if (fx.name == name)
            {
                GameObject newFX = Instantiate(fx);
                newFX.transform.position = m_tFXSpawnPoint.position;

                // Random.Range with int bounds excludes the maximum, so any clip index can be
                // chosen. This requires at least one clip.
                m_AudioSourceLoop.PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);
                m_fDestroyFXCooldown = 0.5f;

                return;
            }
        }

        GameObject defaultFX = Instantiate(m_DestroyFXDefault);
        defaultFX.transform.position = m_tFXSpawnPoint.position;

        m_AudioSourceLoop.PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);
        m_fDestroyFXCooldown = 0.5f;

        return;
    }

    /// <summary>
    /// Every batch calls this, so the loop audio is started only when it is not already playing,
    /// which avoids restarting it each time.
    /// </summary>
    void SetWorking(bool b)
    {
        m_bWorking = b;

        for (int i = 0; i < m_WorkingEmitters.Count; i++)
        {
            var emission = m_WorkingEmitters[i].emission;
            emission.enabled = b;
        }

        if (b)
        {
            if (m_AudioSourceLoop.isPlaying == false)
                m_AudioSourceLoop.Play();
        }
        else
        {
            m_AudioSourceLoop.Stop();
        }
    }

    /// <summary>
    /// The date argument is not used. The step length comes from TimeController.DeltaTimeSpan.
    /// </summary>
    public void TimeHasChanged(DateTime date)
    {
        if (m_EPM.IsPropelledNow())
        {
            TimeSpan tsTimeChange = TimeController.Instance.DeltaTimeSpan;
            float fDeltaSeconds = (float)tsTimeChange.TotalSeconds;

            if (fDeltaSeconds > m_fTimePerOneBatch)
            {
                // When a single time step spans more than one batch period, run enough batches to
                // cover it at once; e.g. 12 s with 5 s per batch gives FloorToInt(2.4) = 2 batches.
                // The leftover countdown is reset by each batch, not carried over.
                int bathcesToProcess = Mathf.FloorToInt(fDeltaSeconds / m_fTimePerOneBatch);
                // Makes sure a long step runs at least one batch.
                if (bathcesToProcess <= 0) bathcesToProcess = 1;

                for (int i = 0; i < bathcesToProcess; i++)
                    OnNextBatch();
            }
            else
            {
                // Short steps add up in the countdown. With a 5 s period and 2 s steps, the
                // initial 1 s expires on the first step, then a batch follows every third step,
                // because the reset discards the negative remainder.
                m_fTimeToNextBatch -= fDeltaSeconds;
                if (m_fTimeToNextBatch <= 0)
                    OnNextBatch();
            }
            
        }
        else
        {
            // Without propulsion only the effects stop. The countdown keeps its value for when the
            // engine resumes.
            if (m_bWorking)
                SetWorking(false);
        }
    }

    /// <summary>
    /// Makes at most one conversion per batch. It scans input containers in order, and the first
    /// one whose first item has enough units is consumed. If none qualifies, the machine shows as
    /// idle.
    /// </summary>
    void OnNextBatch()
    {
        m_fTimeToNextBatch = m_fTimePerOneBatch;

        for (int i = 0; i < _itemContainers.Count; i++)
        {
            Item itemToProcess = _itemContainers[i].GetFirstItemFromDictionary();
            if (itemToProcess != null)
            {
                // Units consumed per result are 10 divided by the item's Energy, after truncation.
                // Energy 3 needs 10/3 = 3 units, Energy 2.7 truncates to 2 and needs 5, Energy 0
                // counts as 1 and needs 10, and Energy 20 gives 0, which becomes 1.
                int rawUnits = (int)itemToProcess.ItemData.NutritionValues.Energy;
                if (rawUnits == 0) rawUnits = 1;
                int rawUnitsPerLitter = 10 / rawUnits;
                if (rawUnitsPerLitter == 0) rawUnitsPerLitter = 1;

                // A container with too few units is skipped and the scan moves on to the next one.
                if (_itemContainers[i].GetNumberOfItems(itemToProcess) >= rawUnitsPerLitter)
                {
                    int containerID = GetFreeProcessedContainerID(m_ResultingItem);
                    if (containerID != -1)
                        _processedContainers[containerID].AddItemsFromData(m_ResultingItem, 1);

                    // The input units are removed even when GetFreeProcessedContainerID found no
                    // place for the result.
                    _itemContainers[i].RemoveItemsByData(itemToProcess.ItemData, rawUnitsPerLitter);

                    SetWorking(true);
                    return;
                }
            }
        }

        SetWorking(false);
    }

    /// <summary>
    /// Returns the index of the first output container that is empty or whose first ItemData is the
    /// requested one, or -1. Only the first entry of each container is compared.
    /// </summary>
    int GetFreeProcessedContainerID(ItemData data)
    {
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            ItemData id = _processedContainers[i].GetFirstItemDataFromDictionary();
            if (id == null || id == data)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Builds input/output pairs once, by index. Only the output container of each pair is handed
    /// to the launcher. Awake, saving and loading all call this, and the Count check makes repeat
    /// calls do nothing.
    /// </summary>
    void GenerateItemContainers()
    {
        if (m_Launcher == null)
        {
            m_Launcher = GetComponent<ItemStackLauncher>();
        }

        if (_itemContainers.Count == 0)
        {
            for (int i = 0; i < _itemContainerTransforms.Count; i++)
            {
                ItemContainer cont = new ItemContainer(_itemContainerTransforms[i], false);
                _itemContainers.Add(cont);

                ItemContainer procCont = new ItemContainer(_processedContainerTransforms[i], false);
                _processedContainers.Add(procCont);
                m_Launcher.AddContainer(procCont);
            }
        }
    }

    /// <summary>
    /// Linear scan of m_ProcessableItems using reference equality.
    /// </summary>
    public bool IsItemAvaible(ItemData itemData)
    {
        foreach (ItemData d in m_ProcessableItems)
        {
            if (d == itemData)
                return true;
        }

        return false;
    }

    #endregion


    #region IInteractive implementation

    /// <summary>
    /// A fallen cutter offers only the reset action and skips the base interactions. Engine connect
    /// and disconnect options appear only while the EnginePropelledMachine's transform is parented
    /// directly under DynamicsHolder.
    /// </summary>
    public override void GetInteractions(List<Interaction> list)
    {
        if (m_bFallenOver)
        {
            list.Add(new Interaction("ResetVehicle", null, this.gameObject, Reset));
            return;
        }

        list.Add(new Interaction("Open", typeof(ThresherSetupActivity), gameObject));

        if (m_EPM.transform.parent == DynamicsHolder.Instance.transform)
        {
            if (m_EPM.IsConnected())
                list.Add(new Interaction("DisconnectEngine", null, this.gameObject, DisconnectEngine));
            else
                list.Add(new Interaction("ConnectEngine", null, this.gameObject, TryToConnectEngine));
        }

        base.GetInteractions(list);
    }


    /// <summary>
    /// Connects without an engine override.
    /// </summary>
    public void TryToConnectEngine()
    {
        m_EPM.TryToConnectEngine(null);
    }

    /// <summary>
    /// Used by PostLoad to reattach the specific engine that was saved.
    /// </summary>
    public void TryToConnectEngine(EnginePortable engineOverride)
    {
        m_EPM.TryToConnectEngine(engineOverride);
    }

    public void DisconnectEngine()
    {
        m_EPM.DisconnectEngine();
    }

    /// <summary>
    /// Faces the cutter along world forward, which discards its yaw. The fallen flag is recomputed
    /// on the next Tick either way.
    /// </summary>
    void Reset()
    {
        m_bFallenOver = false;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    /// <summary>
    /// An up vector Y of 0.2 or less means a tilt of about 78.5° or more from vertical, since
    /// acos(0.2) ≈ 78.5°.
    /// </summary>
    void CheckIfFallenOver()
    {
        m_bFallenOver = (transform.up.y <= 0.2f);
    }

    #endregion

    #region Saving and Loading  

    /// <summary>
    /// Processed contents are returned first, then inputs. Each entry with a positive count goes
    /// into the player's inventory, updates the on-screen item counter and is reported to
    /// QuestManager as a purchase, and then each container is cleared.
    /// </summary>
    void ReturnAllContentsToPlayer()
    {
        Inventory playerInventory = Player.Instance.Inventory;

        List<ItemContainer> containers = new List<ItemContainer>();
        containers.AddRange(this.ProcessedContainers);
        containers.AddRange(this.ItemContainers);

        foreach (ItemContainer cont in containers)
        {
            for (int i = 0; i < cont.ContainedItems.Count; i++)
            {
                KeyValuePair<Item, int> pair = cont.ContainedItems.ElementAt(i);
                if (pair.Value > 0)
                {
                    playerInventory.AddItemToInventory(pair.Key, pair.Value);

                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(pair.Key.ItemData.Icon, pair.Value, true);
                    QuestManager.Instance.OnPlayerBoughtItem(pair.Key.ItemData, pair.Value);
                }
            }

            cont.Clear();
        }
    }

    /// <summary>
    /// Subscribes at most once until InitializeStored clears the flag.
    /// </summary>
    void TryToSubscibeToTM()
    {
        if (!m_bSubscribedToTM)
        {
            TimeController.Instance.SubscribeTimeHasChangedListener(this);
            m_bSubscribedToTM = true;
        }
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        TryToSubscibeToTM();
    }

    /// <summary>
    /// Contents are returned and the engine disconnected before the base storage step. The flag is
    /// cleared so a later drop subscribes again.
    /// </summary>
    protected override void InitializeStored()
    {
        ReturnAllContentsToPlayer();
        m_EPM.DisconnectEngine();
        SetWorking(false);

        base.InitializeStored();
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);

        m_bSubscribedToTM = false;
    }

    /// <summary>
    /// Produces "Basic&gt;x:y:z|qx:qy:qz:qw&lt;Basic", then "Conn&gt;" with the engine save ID or
    /// 0, then "&lt;Conn", then "Conts&gt;c0^c1&lt;Conts" and "Procs&gt;p0^p1&lt;Procs".
    /// ReadAdditionaInfoFromSave splits on the same separators.
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string sToReturn = "";

        string basicInfo = "Basic>";
        Vector3 pos = this.transform.position;
        basicInfo += pos.x + ":" + pos.y + ":" + pos.z + "|";
        Quaternion q = this.transform.rotation;
        basicInfo += q.x + ":" + q.y + ":" + q.z + ":" + q.w;
        basicInfo += "<Basic";

        string connectionData = "Conn>";
        if (m_EPM.IsConnected())
            connectionData += m_EPM.GetSaveID();
        else
            connectionData += "0";
        connectionData += "<Conn";

        // Containers are built here too in case saving happens before Awake has created them.
        GenerateItemContainers();
        string itemContainsData = "Conts>";
        for (int i = 0; i < _itemContainers.Count; i++)
        {
            itemContainsData += _itemContainers[i].GetContentInfoInString() + "^";
        }
        // Drops the '^' after the last container's data.
        itemContainsData = itemContainsData.Remove(itemContainsData.Length - 1, 1);
        itemContainsData += "<Conts";

        string processedContainsData = "Procs>";
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            processedContainsData += _processedContainers[i].GetContentInfoInString() + "^";
        }
        processedContainsData = processedContainsData.Remove(processedContainsData.Length - 1, 1);
        processedContainsData += "<Procs";

        sToReturn += basicInfo;
        sToReturn += connectionData;
        sToReturn += itemContainsData;
        sToReturn += processedContainsData;

        return sToReturn;
    }

    /// <summary>
    /// Engine save ID read from the save, where 0 means no engine. PostLoad uses it once all save
    /// objects exist.
    /// </summary>
    int m_iEPMID = 0;

    /// <summary>
    /// Restores the transform, stores the engine ID for PostLoad and refills containers by index
    /// from the '^'-separated data. Always returns null.
    /// </summary>
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        base.ReadAdditionaInfoFromSave(info);

        string basicInfo = Utils.ExtractString(info, "Basic>", "<Basic");
        string[] basicInfoSplit = basicInfo.Split('|');

        string[] posSplit = basicInfoSplit[0].Split(':');
        Vector3 pos = new Vector3(Utils.GetFloat(posSplit[0]), Utils.GetFloat(posSplit[1]), Utils.GetFloat(posSplit[2]));
        string[] rotSplit = basicInfoSplit[1].Split(':');
        Quaternion q = new Quaternion(Utils.GetFloat(rotSplit[0]), Utils.GetFloat(rotSplit[1]), Utils.GetFloat(rotSplit[2]), Utils.GetFloat(rotSplit[3]));

        transform.position = pos;
        transform.rotation = q;

        string sConnectionData = Utils.ExtractString(info, "Conn>", "<Conn");
        if (sConnectionData != "")
        {
            // Colons are removed before the ID is parsed as an integer.
            sConnectionData = sConnectionData.Replace(":", "");
            int res;
            if (int.TryParse(sConnectionData, out res))
            {
                m_iEPMID = int.Parse(sConnectionData);
            }
            else
            {
                Debug.Log("Exception: ChaffCutter load sConnectionData: '" + sConnectionData + "'");
            }
        }

        // Containers must exist before their content strings are applied. A save without a Conts
        // or Procs section leaves those containers as they are.
        GenerateItemContainers();
        if (info.Contains("Conts>"))
        {
            string itemContainsData = Utils.ExtractString(info, "Conts>", "<Conts");
            string[] containersDataSplit = itemContainsData.Split('^');

            for (int i = 0; i < _itemContainers.Count; i++)
            {
				// The split entries are matched to containers by position, so this relies on the
				// save having at least as many entries as there are containers.
				_itemContainers[i].SetContainerWithString(containersDataSplit[i]);
            }
        }
        
        if (info.Contains("Procs>"))
        {
            string processedContainsData = Utils.ExtractString(info, "Procs>", "<Procs");
            string[] processedContainersDataSplit = processedContainsData.Split('^');

            for (int i = 0; i < _processedContainers.Count; i++)
            {
				_processedContainers[i].SetContainerWithString(processedContainersDataSplit[i]);
            }
        }

        return null;
    }

    public void AddMeToManager()
    {
        VehiclesManager.Instance.AddToManager(this);
    }

    public void RemoveMeFromManager()
    {
        VehiclesManager.Instance.RemoveFromManager(this);
    }

    /// <summary>
    /// Runs after every object has read its save, so the saved engine can now be found by ID and
    /// reconnected.
    /// </summary>
    public override void PostLoad()
    {
        base.PostLoad();

        if (m_iEPMID != 0)
        {
            MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID(m_iEPMID);
            if (mb != null)
            {
                EnginePortable ep = mb.gameObject.GetComponent<EnginePortable>();
                if (ep != null)
                {
                    TryToConnectEngine(ep);
                }
            }
        }
    }


    #endregion

    #region IItemContainerOwner

    /// <summary>
    /// Returns a new list each call, with inputs first and outputs after.
    /// </summary>
    public List<ItemContainer> GetItemContainers()
    {
        List<ItemContainer> containers = new List<ItemContainer>();
        containers.AddRange(_itemContainers);
        containers.AddRange(_processedContainers);
        return containers;
    }

    #endregion

    #region Picking

    /// <summary>
    /// A cutter with an engine connected is never frozen, which keeps it active with its engine.
    /// </summary>
    public override bool ShouldBeFrozen()
    {
        if (m_EPM.IsConnected())
            return false;

        return base.ShouldBeFrozen();
    }

    /// <summary>
    /// Area unfreezing is ignored while an engine is connected.
    /// </summary>
    public override void OnUnfrozenByArea()
    {
        if (!m_EPM.IsConnected())
        {
            base.OnUnfrozenByArea();
        }
    }

    /// <summary>
    /// Empties the containers into the player's inventory and disconnects the engine before the
    /// base carrying logic runs.
    /// </summary>
    public override void OnCarried()
    {
        ReturnAllContentsToPlayer();
        m_EPM.DisconnectEngine();
        SetWorking(false);

        base.OnCarried();
    }
    #endregion
}
/// <summary>
/// Portable engine that attaches to an EnginePropelledMachine through SetTarget, turns static a
/// second after connecting and, while on, animates a belt on the mounted side.
/// </summary>
public class EnginePortable : Item, IInteractive, ITimeHasChangedListener
{

    /// <summary>
    /// Sign of the prop wheel's rotation: +1 when mounted on the right, -1 on the left.
    /// </summary>
    float m_fPropWheelDir = 1f;

    [SerializeField] GameObject m_BeltLeft;
    [SerializeField] GameObject m_BeltRight;
    [SerializeField] Transform m_tPropWheel;
    [SerializeField] float m_fPropWheelSpeed;
    /// <summary>
    /// Rest position of the belt's middle, captured in TurnOn, around which Tick applies jitter.
    /// </summary>
    Vector3 m_vBeltMiddlePos = Vector3.zero;

    protected bool m_bOn;
    protected EnginePropelledMachine m_Target;
    bool m_bShowBelt = true;
    /// <summary>
    /// Countdown started at 1 s by SetTarget. When it runs out, the engine becomes STATIC and the
    /// belt is attached.
    /// </summary>
    float m_fAutoStaticTime;
    protected bool m_bRightMounted;

    protected override void Awake()
    {
        base.Awake();

        ShowBelt(false, false);
    }

    /// <summary>
    /// While the countdown runs, the belt is not animated. When it reaches zero and the target uses
    /// the engine's belt, the belt on the mounted side is shown and its "BoneThreshing_machine"
    /// bone is moved to the target's connection point.
    /// </summary>
    public override void Tick()
    {
        base.Tick();

        if(m_fAutoStaticTime > 0)
        {
            m_fAutoStaticTime -= Time.deltaTime;
            if (m_fAutoStaticTime <= 0)
            {
                Initialize(ItemState.STATIC);

                if (m_Target.GetBeltMode == EnginePropelledMachine.BeltMode.UseEngineBelt)
                {
                    ShowBelt(true, m_bRightMounted);
                    Transform t = null;
                    if (m_BeltLeft.activeSelf) t = Utils.FindTransform(m_BeltLeft.transform, "BoneThreshing_machine"); else t = Utils.FindTransform(m_BeltRight.transform, "BoneThreshing_machine");
                    t.position = m_Target.BeltConnectionPoint.position;
                }
            }
        }
        else
        {
            if (IsOn() && m_tBeltMiddle != null)
            {
                // Shakes the belt middle by up to ±0.02 vertically each frame and spins the prop
                // wheel in the mounted direction.
                m_tBeltMiddle.localPosition = m_vBeltMiddlePos + Vector3.up * UnityEngine.Random.Range(-0.02f, 0.02f);
                m_tPropWheel.Rotate(Vector3.left * Time.deltaTime * m_fPropWheelDir * m_fPropWheelSpeed, Space.Self);
            }
        }
    }

    /// <summary>
    /// The base engine can always start. EnginePortableFueled adds a fuel condition.
    /// </summary>
    public virtual bool CanBeTurnedOn() { return true; }

    Transform m_tBeltMiddle;
    AnimatedUV m_AnimUV;
    /// <summary>
    /// Set from a save when the engine was running, so the running state is restored by PostLoad or
    /// on the next SetTarget connection.
    /// </summary>
    protected bool m_bPostOn;

    /// <summary>
    /// Caches the belt middle and its AnimatedUV from whichever belt applies, which needs a child
    /// named "Belt" and an AnimatedUV under it.
    /// </summary>
    public virtual void TurnOn()
    {
        if (CanBeTurnedOn())
        {
            m_bOn = true;
            // The left belt is used when it is shown; otherwise the right one, whose parts are found
            // even while it is hidden.
            if (m_BeltLeft.activeSelf)
            {
                m_tBeltMiddle = Utils.FindTransform(m_BeltLeft.transform, "Belt");
                m_AnimUV = m_BeltLeft.GetComponentInChildren<AnimatedUV>();
            }
            else
            {
                m_tBeltMiddle = Utils.FindTransform(m_BeltRight.transform, "Belt");
                m_AnimUV = m_BeltRight.GetComponentInChildren<AnimatedUV>(true);
            }

            m_vBeltMiddlePos = m_tBeltMiddle.localPosition;
            m_AnimUV.enabled = true;

            if (m_Target != null)
                m_Target.OnEngineTurnedOn();
        }
    }

    /// <summary>
    /// Always marks the engine off and notifies any target, even when it was already off.
    /// </summary>
    public virtual void TurnOff()
    {
        m_bOn = false;
        // The cached belt references are cleared only when TurnOn had set them.
        if (m_tBeltMiddle != null)
        {
            m_AnimUV.enabled = false;
            m_AnimUV = null;
            m_tBeltMiddle = null;
        }

        if (m_Target != null)
            m_Target.OnEngineTurnedOff();
    }

    /// <summary>
    /// Empty hook for subclasses that react to game time.
    /// </summary>
    public virtual void TimeHasChanged(DateTime date)
    {

    }

    #region IInteractive implementation

    /// <summary>
    /// Items that must be carried offer Lift, others offer Pick. The base interactions are not
    /// added.
    /// </summary>
    public override void GetInteractions(List<Interaction> list)
    {
        if (ItemData.MustBeCarried)
            list.Add(new Interaction("Lift", typeof(CarryingActivity), gameObject));
        else
            list.Add(new Interaction("Pick", typeof(PickingUpActivity), gameObject));
    }

    /// <summary>
    /// Connecting notifies the machine, records the side, starts the 1 s static countdown and
    /// restores a saved running state. Disconnecting notifies the old target, hides the belts and
    /// turns the engine off. m_Target is assigned last, so calls made inside this method still see
    /// the previous target.
    /// </summary>
    public void SetTarget(EnginePropelledMachine epm, bool bRight, bool bUseMyBelt)
    {
        m_fPropWheelDir = bRight ? 1f : -1f;

        if(epm != null)
        {
            epm.OnConnectedTo(this);
            m_bRightMounted = bRight;
            m_fAutoStaticTime = 1f;
            if(m_bPostOn)
            {
                m_bPostOn = false;
                ShowBelt(bUseMyBelt, m_bRightMounted);
                TurnOn();
            }
        }
        else
        {
            m_fAutoStaticTime = 0f;
            if (m_Target != null)
                m_Target.OnDisconnected();

            ShowBelt(false, false);
            if (IsOn())
                TurnOff();
        }

        m_Target = epm;
    }

    public bool IsOn()
    {
        return m_bOn;
    }

    public bool IsConnected()
    {
        return m_Target != null;
    }

    public bool IsRightMounted()
    {
        return m_bRightMounted;
    }

    /// <summary>
    /// When shown, exactly one belt is active: the right one if bRight is true, otherwise the left.
    /// When hidden, both are off.
    /// </summary>
    protected void ShowBelt(bool b, bool bRight)
    {
        if (b)
        {
            m_BeltLeft.SetActive(!bRight);
            m_BeltRight.SetActive(bRight);
        }
        else
        {
            m_BeltLeft.SetActive(false);
            m_BeltRight.SetActive(false);
        }
    }

    #endregion

    #region Saving and Loading    

    #region Container

    /// <summary>
    /// Disconnects through the target before turning off and storing.
    /// </summary>
    protected override void InitializeStored()
    {
        if (m_Target != null)
            m_Target.DisconnectEngine();

        TurnOff();
        base.InitializeStored();
    }

    #endregion

    #region Picking

    /// <summary>
    /// Disconnects through the target before turning off and then carrying.
    /// </summary>
    public override void OnCarried()
    {
        if (m_Target != null)
            m_Target.DisconnectEngine();

        TurnOff();
        base.OnCarried();
    }
    /// <summary>
    /// A connected engine is never frozen.
    /// </summary>
    public override bool ShouldBeFrozen()
    {
        if (m_Target != null)
            return false;

        return base.ShouldBeFrozen();
    }

    /// <summary>
    /// Area unfreezing is ignored while connected.
    /// </summary>
    public override void OnUnfrozenByArea()
    {
        if (m_Target == null)
        {
            base.OnUnfrozenByArea();
        }
    }

    #endregion

    #endregion
}
/// <summary>
/// Fuel-driven engine that is refueled from the player's backpack in whole units, at most five per
/// action, and burns fuel per game second while on.
/// </summary>
public class EnginePortableFueled : EnginePortable
{
    [SerializeField] ItemData m_FuelItemData;
    [SerializeField] AudioClip m_acFuelTransferSound;
    [SerializeField] float m_fMaxFuelCapacity = 20f;
    /// <summary>
    /// Fuel burned per game second while running. At 0.1, a full 20-unit tank lasts 200 game
    /// seconds.
    /// </summary>
    [SerializeField] float m_fFuelUsageRate = 0.1f;
    [SerializeField] ParticleSystem m_FumeFX;
    [SerializeField] AudioClip m_acStartSound;
    [SerializeField] AudioClip m_acStopSound;
    [SerializeField] AudioSource m_asMainLoop;
    float m_fFuel;

    protected override void Awake()
    {
        base.Awake();

        // Starts with the loop stopped and fumes off. Outside save loading, this also plays the
        // stop clip.
        TurnOff();
    }

    protected override void Start()
    {
        base.Start();
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    #region ITimeHasChangedListener

    /// <summary>
    /// Fuel may drop below zero within one step. The engine turns off on the next step, once fuel
    /// is no longer positive.
    /// </summary>
    public override void TimeHasChanged(DateTime date)
    {
        base.TimeHasChanged(date);

        TimeSpan tsTimeChange = TimeController.Instance.DeltaTimeSpan;
        float fDeltaSeconds = (float)tsTimeChange.TotalSeconds;

        if (IsOn())
        {
            if (m_fFuel > 0)
            {
                m_fFuel -= fDeltaSeconds * m_fFuelUsageRate;
            }
            else
            {
                TurnOff();
            }
        }
    }

    #endregion

    #region Methods

    #region IInteractive implementation

    /// <summary>
    /// AddFuel is appended and then the whole list is reversed, so from an empty list the result is
    /// AddFuel, the on/off toggle and then Lift or Pick.
    /// </summary>
    public override void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("AddFuel", null, this.gameObject, AddFuelFromPlayer));

        list.Reverse();
        if (IsOn())
            list.Add(new Interaction("Turn_Light_Off", null, this.gameObject, TurnOff));
        else           
            list.Add(new Interaction("Turn_Light_On", null, this.gameObject, TurnOn));


        base.GetInteractions(list);
    }

    public override bool CanBeTurnedOn()
    {
        return m_fFuel > 0;
    }

    /// <summary>
    /// The base TurnOn does nothing without fuel, so IsOn afterwards shows whether the engine
    /// started. If it did not, the player's no-fuel line is spoken. The start clip is skipped
    /// during save loading.
    /// </summary>
    public override void TurnOn()
    {
        base.TurnOn();

        bool bStarted = IsOn();
        if(bStarted)
        {
            m_asMainLoop.Play();
            if (!SaveFileManager.IsLoading)
                m_asMainLoop.PlayOneShot(m_acStartSound);
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Tractor_PlayerHasNoFuelOnHim");
        }

        {
            // Fume emission follows whether the engine started.
            var emission = m_FumeFX.emission;
            emission.enabled = bStarted;
        }
    }

    /// <summary>
    /// The stop clip is skipped during save loading.
    /// </summary>
    public override void TurnOff()
    {
        base.TurnOff();

        m_asMainLoop.Stop();
        if(!SaveFileManager.IsLoading)
            m_asMainLoop.PlayOneShot(m_acStopSound);

        var emission = m_FumeFX.emission;
        emission.enabled = false;
    }

    public void AddFuelFromPlayer()
    {
        if (m_fFuel >= m_fMaxFuelCapacity)
        {
            Player.Instance.SpeakAbility.Speak("Tractor_FuelTankFull");
            return;
        }


        Inventory inv = Player.Instance.Inventory;
        int i = inv.GetNumberOfItemsInBackpack(m_FuelItemData);
        if (i <= 0)
        {
            Player.Instance.SpeakAbility.Speak("Tractor_PlayerHasNoFuelOnHim");
            return;
        }

        // Room is the truncated capacity minus the rounded-up current fuel, then capped at 5 and
        // at the backpack count. With 20 capacity and 12.3 fuel, room is 20 − 13 = 7, which
        // becomes 5, or 3 if the backpack holds only 3.
        int transfer = (int)m_fMaxFuelCapacity - Mathf.CeilToInt(m_fFuel);
        if (transfer > 5) transfer = 5;
        if (transfer > i) transfer = i;

        m_fFuel += transfer;
        inv.RemoveItem(m_FuelItemData, transfer);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_FuelItemData.Icon, transfer, false);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFuelTransferSound);
        QuestManager.Instance.OnQuestEvent(Quest.Event.TractorFueled);
    }
    #endregion

    #region Saving and Loading  

    #region Container

    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    /// <summary>
    /// Remaining fuel goes back to the player before the tank is zeroed. Storage also ends the
    /// game-time subscription.
    /// </summary>
    protected override void InitializeStored()
    {
        if (m_fFuel > 0)
            TransferFuelToPlayer();
        m_fFuel = 0;
        base.InitializeStored();
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    void TransferFuelToPlayer()
    {
        // Fractional fuel is rounded up, so 2.1 in the tank returns 3 fuel items.
        int fuel = Mathf.CeilToInt(m_fFuel);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_FuelItemData.Icon, fuel, true);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFuelTransferSound);
        Player.Instance.Inventory.AddItemsToInventory(m_FuelItemData, fuel);
    }

    #endregion

    /// <summary>
    /// Writes "Basic&gt;fuel:on:right&lt;Basic", for example "Basic&gt;12.5:1:0&lt;Basic" for a
    /// running left-mounted engine with 12.5 fuel.
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string sToReturn = "";

        string basicInfo = "Basic>";
        basicInfo += m_fFuel + ":";
        basicInfo += (IsOn() ? 1 : 0) + ":";
        basicInfo += (m_bRightMounted ? 1 : 0);
        basicInfo += "<Basic";

        sToReturn += basicInfo;

        return sToReturn;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        base.ReadAdditionaInfoFromSave(info);

        string basicInfo = Utils.ExtractString(info, "Basic>", "<Basic");
        string[] basicInfoSplit = basicInfo.Split(':');

        m_fFuel = Utils.GetFloat(basicInfoSplit[0]);
        // The running flag is not applied here. It becomes m_bPostOn, which PostLoad or SetTarget
        // act on later.
        m_bPostOn = (basicInfoSplit[1] == "1");
        m_bRightMounted = (basicInfoSplit[2] == "1");

        return null;
    }


    public override void PostLoad()
    {
        base.PostLoad();

        // Restores the running state after loading by showing the belt on the saved side and
        // starting the engine, which only succeeds if the saved fuel is above zero.
        if(m_bPostOn)
        {
            ShowBelt(true, m_bRightMounted);
            TurnOn();
        }
    }
    #endregion

    #endregion
}
