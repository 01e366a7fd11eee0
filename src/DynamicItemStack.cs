/*
 * Keeps items at fixed slot positions, one per child transform, plus an optional overflow
 * ItemContainer that holds up to m_iOvercapacity more. Items arrive by trigger contact, AddItem or
 * save data. Items added without forcing glide to their slot in Update. Once none are still
 * moving, the visible slot items are merged into one combined LOD mesh and hidden. Picking and
 * removal take from the overflow container first, then from the slots from the highest index down,
 * and a stack that is not permanent destroys itself once it is empty. Init sizes m_Items from the
 * child count on first use, so the slot children must exist before the stack is first queried.
 * Save data holds a "Basic" section of name^count pairs for slot items and a "Container" section
 * produced by the overflow container.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Besides holding items, the stack offers a Pick interaction to the player and writes and reads
/// its contents through the save-object methods near the end of the class.
/// </summary>
public class DynamicItemStack : MonoBehaviour, IInteractive, ISaveObject
{
    /// <summary>
    /// Assigned through SaveFileManager.GiveSaveID, which Start requests via SendRequestID.
    /// </summary>
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    /// <summary>
    /// Raised once per item added or removed, not once per operation, so a five-item pick can
    /// notify listeners five times.
    /// </summary>
    public System.Action OnContentsChangedEvent { get; set; }

    /// <summary>
    /// Read only in Pick, where picking an item whose name contains "Hay" unlocks the HeyHay
    /// achievement if it is not already unlocked locally.
    /// </summary>
    private bool _fromHaystand = false;

    public bool SetFromHayStand { set { _fromHaystand = value; } }

    private void Start() { SendRequestID(); }

    /// <summary>
    /// Spacing is the grid step in world units used by RecalculatePoints and AddPointAt. With the
    /// default Variance of 0.15, each slot is jittered by up to 0.35 * 0.15 = 0.0525 on each axis.
    /// Margin insets points from the collider surface.
    /// </summary>
    public float Spacing { get; set; } = 0.35f;
    public float Variance { get; set; } = 0.15f;
    public float Margin { get; set; } = 0.2f;

    /// <summary>
    /// Stays null until GenerateContainer runs, which Init, overflow adds and the save and info
    /// methods trigger.
    /// </summary>
    public ItemContainer ItemContainer { get; private set; }

    /// <summary>
    /// AddItem accepts an item only if its ItemData is one of these exact references, so an empty
    /// array rejects every item.
    /// </summary>
    [SerializeField] public ItemData[] m_ApplicableItemDatas;
    [SerializeField] public bool m_bPermament = false;
    /// <summary>
    /// Extra capacity beyond the slots, stored in ItemContainer rather than shown at a slot.
    /// </summary>
    [SerializeField] public int m_iOvercapacity = 0;

    /// <summary>
    /// Zero means "not initialised", and many methods call Init when they see it. A stack with no
    /// children stays at zero, so Init runs again on each of those calls.
    /// </summary>
    private int m_iPointCount = 0;
    /// <summary>
    /// Parallel to the child transforms: m_Items[i] is the item placed at child i, or null if that
    /// slot is empty.
    /// </summary>
    private Item[] m_Items;

    /// <summary>
    /// The combined object is created under the stack's parent rather than under the stack, so it
    /// is not removed with the children and ClearCombinedMesh must destroy it explicitly.
    /// </summary>
    private GameObject m_CombineObject;
    private GameObject[] m_CombineLODObjects;
    private Mesh[] m_CombinedMeshes;
    private MeshFilter[] m_CombinedFilters;
    private MeshRenderer[] m_CombinedMeshRenderers;

    /// <summary>
    /// Items still travelling to their slot. While this list is non-empty, Pick is not offered and
    /// the combined mesh is not rebuilt.
    /// </summary>
    List<IncomingItem> m_IncomingItems = new List<IncomingItem>();

    /// <summary>
    /// Tracks one item gliding from m_vStartPos to the position of slot m_iSlotID, using m_fFade as
    /// the 0 to 1 interpolation factor.
    /// </summary>
    private class IncomingItem
    {
        public Transform m_tTransform = null;
        public int m_iSlotID = 0;

        public float m_fFade = 0.0f;
        public Vector3 m_vStartPos = Vector3.zero;

        public IncomingItem(Transform t, Vector3 vStartPos, int iSlotID)
        {
            m_tTransform = t;
            m_vStartPos = vStartPos;
            m_iSlotID = iSlotID;
        }
    }

    private void Awake()
    {
        // Slots are normally sized here, before any trigger or query reaches the stack.
        if (m_iPointCount == 0) Init();
    }

    private void Update()
    {
        // After any removal the method returns at once, so entries that come after the removed one
        // wait until the next frame to move on.
        for (int i = 0; i < m_IncomingItems.Count; i++)
        {
            // Drops an entry whose item was destroyed while it was still travelling.
            if (m_IncomingItems[i] == null || !m_IncomingItems[i].m_tTransform)
            {
                m_IncomingItems.RemoveAt(i);
                return;
            }
            // The fade grows by 2 per second, so a glide lasts about 0.5 s; at 60 fps that is
            // about 30 frames.
            m_IncomingItems[i].m_fFade = Mathf.Clamp01(m_IncomingItems[i].m_fFade + Time.smoothDeltaTime * 2.0f);
            // The target is read from the slot child every frame, so the item still lands
            // correctly if the stack moves during the glide.
            m_IncomingItems[i].m_tTransform.position = Vector3.Lerp(m_IncomingItems[i].m_vStartPos, transform.GetChild(m_IncomingItems[i].m_iSlotID).position, m_IncomingItems[i].m_fFade);

            if (m_IncomingItems[i].m_fFade >= 1.0f)
            {
                m_IncomingItems.RemoveAt(i);
                // The merge captures item positions, so it is rebuilt only after the last
                // in-flight item has landed.
                if (m_IncomingItems.Count == 0) RefreshCombinedMesh();
                return;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Checks the parent as well so that items whose collider sits on a child object are still
        // found.
        Item item = other.GetComponent<Item>();
        if (item == null) item = other.GetComponentInParent<Item>();
        if (item == null) return;
        if (item.IsEquipped()) return;
        // Ignores items that are already inside any stack, this one included, so resting items are
        // not added twice or taken from another stack.
        if (item.GetComponentInParent<DynamicItemStack>() != null) return;

        AddItem(item);
    }

    public void GetInteractions(List<Interaction> list)
    {
        // Offered only when the stack holds something and no item is still gliding to its slot.
        if (GetItemsCount() > 0 && m_IncomingItems.Count == 0) list.Add(new Interaction("Pick", null, gameObject, Pick));
    }

    void Init()
    {
        // Each child transform is one slot, so the child count fixes the number of slots.
        m_iPointCount = transform.childCount;
        m_Items = new Item[m_iPointCount];
        GenerateContainer();
    }

    void Pick()
    {
        // One pick takes at most five items, fewer if the stack holds fewer.
        int iPickCount = 5;
        int iCount = GetItemsCount();

        if (iPickCount > iCount) iPickCount = iCount;

        Inventory inventory = Player.Instance.Inventory;

        // Searches inactive objects too, because slot items are deactivated once the stack's
        // combined mesh is built. The backpack capacity is then computed for this one item's data.
        Item i = transform.GetComponentInChildren<Item>(true);

        if (i == null)
        {
            Debug.LogError("Exception: DynamicItemStack is Picking but has no Item, m_iItemsCount = " + iCount);
            DestroyContents();
            return;
        }

        ItemData data = i.ItemData;

        int maxItemCountToReceive = inventory.Backpack.ItemContainer.GetMaxItemCountToReceive(data);
        // Example: the stack holds 7 and the backpack can take 3, so the count goes from min(5, 7)
        // = 5 and is clamped to 3.
        iPickCount = Mathf.Clamp(iPickCount, 0, maxItemCountToReceive);
        if (iPickCount > 0)
        {
            List<Item> foundItems = new List<Item>();
            List<bool> randomPlacements = new List<bool>();
            // May call Destroy on this stack when it becomes empty. Unity defers Destroy to the
            // end of the frame, so the rest of this method still runs.
            GiveAndReleaseItems(ref foundItems, ref randomPlacements, iPickCount);

            // Walks the released items in reverse, so the last item released is added to the
            // inventory first.
            for (int x = foundItems.Count - 1; x > -1; x--)
            {
                if (_fromHaystand && !AchievementsManager.Instance.CheckAchievementLocal(AchievementNames.HeyHay) && foundItems[x].name.Contains("Hay"))
                {
                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.HeyHay);
                }
                inventory.AddItemToInventory(foundItems[x]);
            }

            // The slots just emptied must drop out of the merged mesh.
            RefreshCombinedMesh();
        }
        else
        {

            // Reached when the backpack cannot take even one item of this kind; nothing is removed
            // from the stack.
            SpeakAbility.SpeakNoMoreSpace();
        }
    }

    /// <summary>
    /// Rebuilds the slots from the collider's shape. It clears all children, then walks a Y-Z grid
    /// over the object's extents. For each grid cell it casts rays along world X from 100 units out
    /// on both sides to find where the collider surface is entered, and places points along the
    /// chord between the two hits.
    /// </summary>
    public void RecalculatePoints()
    {
        Clear();

        Vector3 e1 = Vector3.zero, e2 = Vector3.zero;
        Utils.GetExtentsOf(gameObject, ref e1, ref e2);

        float fs = Spacing;
        // The X count is only logged; the number of points along X comes from the chord length
        // further down.
        int xs = Mathf.FloorToInt((e2.x - e1.x) / fs);
        int ys = Mathf.FloorToInt((e2.y - e1.y) / fs);
        int zs = Mathf.FloorToInt((e2.z - e1.z) / fs);
        Debug.Log(xs + "," + ys + "," + zs);

        Collider c = GetComponent<Collider>();
        Ray r;
        RaycastHit hit;
        int uift = 0; int it = 0;
        for (int yi = 0; yi < ys; yi++)
        {
            for (int zi = 0; zi < zs; zi++)
            {
                // Cell centre: half a step into the cell, plus Margin, above and in front of the
                // lower extent corner.
                Vector3 vp = e1 + Vector3.forward * ((zi + 0.5f) * fs + Margin) + Vector3.up * ((yi + 0.5f) * fs + Margin);
                bool bL = false;
                bool bR = false;
                Vector3 vStartL = Vector3.zero;
                Vector3 vStartR = Vector3.zero;
                r = new Ray();

                r.origin = vp - Vector3.right * 100;
                r.direction = Vector3.right;
                // The rays have length 200, enough to pass right through the collider from 100
                // units away on either side.
                if (c.Raycast(r, out hit, 200))
                {
                    bL = true;
                    vStartL = hit.point;
                } 

                r.origin = vp + Vector3.right * 100;
                r.direction = Vector3.left;
                if (c.Raycast(r, out hit, 200))
                {
                    bR = true;
                    vStartR = hit.point;
                }

                // Cells where either ray misses the collider get no points.
                if (bL && bR)
                {
                    Vector3 d = vStartR - vStartL;
                    // Example: a chord of 1.5 with Margin 0.2 and Spacing 0.35 gives ceil((1.5 -
                    // 0.4) / 0.35) = ceil(3.14) = 4 points, at 0.2, 0.55, 0.9 and 1.25 from the
                    // left hit.
                    int xs_ = Mathf.CeilToInt((d.magnitude - 2.0f * Margin) / fs);
                    for (int xi = 0; xi < xs_; xi++)
                    {
                        // The counter `it` runs across the whole scan, so the point names are
                        // unique and numbered in creation order.
                        AddPointAt(vStartL + d.normalized * (xi * fs + Margin), it);
                        it++;
                    }
                } else
                {
                    Debug.Log(bL + "," + bR);
                }

                // Counts every grid cell checked, whether or not it produced points.
                uift++;
            }
        }


        Debug.Log("Points created: " + transform.childCount + "\nChecks: " + uift);
    }

    /// <summary>
    /// Adds a jittered point at each current child's position. The existing children are kept, so
    /// the stack ends with both the originals and the new points.
    /// </summary>
    public void CreatePointsFromChildren()
    {
        List<Transform> all = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) all.Add(transform.GetChild(i));

        if (all.Count == 0)
        {

            Debug.Log("There are no children in the stack!");
            return;
        }


        for (int i = 0; i < all.Count; i++)
        {
            AddPointAt(all[i].position, i);
        }

        Debug.Log("Points created: " + all.Count);

    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.gray;
        // The sphere radius is a fixed 0.35 and does not follow Spacing.
        for (int i = 0; i < transform.childCount; i++) Gizmos.DrawWireSphere(transform.GetChild(i).position, 0.35f);
        
        Gizmos.color = Color.white;
    }

    void AddPointAt(Vector3 v, int iID)
    {
        // The point is named by its index and offset by a uniform random amount in ±Spacing *
        // Variance on each axis.
        GameObject o = new GameObject(iID + "") { transform = { position = v + new Vector3(UnityEngine.Random.Range(-Spacing * Variance, Spacing*Variance), UnityEngine.Random.Range(-Spacing * Variance, Spacing*Variance), UnityEngine.Random.Range(-Spacing * Variance, Spacing*Variance)) } };
        // Parenting keeps the world position, so the jitter survives any transform the stack has.
        o.transform.SetParent(transform, true);
    }

    /// <summary>
    /// Removes every slot child, along with any items parented under them, clears the slot
    /// references, and resets the count so that the next query runs Init again.
    /// </summary>
    public void Clear()
    {
        Utils.DestroyChildrenOf(transform);
        for (int i = 0; i < m_iPointCount; i++) m_Items[i] = null;
        m_iPointCount = 0;
    }

    public bool AddItem(Item item, bool bForceAtPosition = false)
    {
        // Rejects wrong item types before any slot work or Init is done.
        if (!IsApplicable(item)) return false;

        if (m_iPointCount == 0) Init();

        // The item goes into the first empty slot in index order.
        for (int i = 0; i < m_iPointCount; i++)
        {
            if (!m_Items[i])
            {
                item.Initialize(Item.ItemState.STATIC);
                item.transform.SetParent(transform.GetChild(i), true);
                // Disabling the collider stops the resting item from firing OnTriggerEnter on this
                // stack or on others.
                item.GetComponent<Collider>().enabled = false;
                m_Items[i] = item;
                OnContentsChangedEvent?.Invoke();

                // Forced adds snap into place with a random rotation and do not rebuild the merged
                // mesh, so callers such as ForcedAddItems refresh it afterwards. Other adds are
                // queued to glide from where the item currently is.
                if(bForceAtPosition)
                {
                    item.transform.position = transform.GetChild(i).position;
                    item.transform.rotation = UnityEngine.Random.rotation;
                } else
                {
                    m_IncomingItems.Add(new IncomingItem(item.transform, item.transform.position, i));
                }

                AutoClumper ac = item.GetComponent<AutoClumper>();
                if (ac != null) ac.SelfDestruct();


                return true;
            }
        }

        // Overflow is used only when every slot is taken. Example: with m_iOvercapacity 3 and a
        // container already holding 3 items, the add returns false.
        if (m_iOvercapacity > 0)
        {
            GenerateContainer();
            if(ItemContainer.GetNumberOfAllItems() < m_iOvercapacity)
            {
                ItemContainer.AddItem(item);
                OnContentsChangedEvent?.Invoke();
                return true;
            }
         
        }


        // False means the item was not placed anywhere and stays where it was.
        return false;
    }

    /// <summary>
    /// Swaps the slot item only if its data matches fromData. The new instance takes the old one's
    /// pose and slot parent. No event is raised and the merged mesh is not rebuilt.
    /// </summary>
    public void ReplaceItemAt(int idx, ItemData fromData, ItemData toData)
    {
        if (m_Items[idx])
        {
            Item original = m_Items[idx];
            if(original.ItemData == fromData)
            {
                Item n = Instantiate<Item>(toData.ItemPrefab);
                n.transform.position = original.transform.position;
                n.transform.rotation = original.transform.rotation;
                n.Initialize(Item.ItemState.STATIC);
                n.transform.parent = original.transform.parent;
                m_Items[idx] = n;
                Destroy(original.gameObject);
            }
        }
    }

    /// <summary>
    /// Only swaps references in every slot that holds toBeReplaced. It does not reparent or destroy
    /// either object.
    /// </summary>
    public void ReplaceItem(Item toBeReplaced, Item replacement)
    {
        for (int i = 0; i < m_Items.Length; i++)
        {
            if (m_Items[i] == toBeReplaced)
                m_Items[i] = replacement;
        }
    }

    /// <summary>
    /// Empties the slot only if its item matches the given data. No event is raised and the merged
    /// mesh is not rebuilt.
    /// </summary>
    public void RemoveItemAt(int idx, ItemData data)
    {
        if (m_Items[idx])
        {
            Item original = m_Items[idx];
            if (original.ItemData == data)
            {
                m_Items[idx] = null;
                Destroy(original.gameObject);
            }
        }
    }

    /// <summary>
    /// Destroys slot items only; whatever is in the overflow container stays there.
    /// </summary>
    public void DestroyContents()
    {
        for (int i = 0; i < m_iPointCount; i++)
        {
            if (m_Items[i])
            {
                Destroy(m_Items[i].gameObject);
            }
        }

        for (int i = 0; i < m_iPointCount; i++) m_Items[i] = null;

        OnContentsChangedEvent?.Invoke();

        RefreshCombinedMesh();
    }

    /// <summary>
    /// Stops at the first item AddItem rejects and destroys that instance. Example: 10 requested
    /// with 6 free slots and no overcapacity gives 6 placed and the 7th destroyed. The mesh is
    /// rebuilt once, at the end.
    /// </summary>
    public void ForcedAddItems(ItemData data, int iCount)
    {
        for (int i = 0; i < iCount; i++)
        {
            Item item = Instantiate<Item>(data.ItemPrefab);
            if(!AddItem(item, true)) { Destroy(item.gameObject); break; }
        }

        RefreshCombinedMesh();
    }

    /// <summary>
    /// Appends to the caller's lists. Overflow items are handed out as fresh instances flagged true
    /// in randomPlacements; slot items are handed out as the existing objects flagged false. Both
    /// kinds are reparented to DynamicsHolder.
    /// </summary>
    public void GiveAndReleaseItems(ref List<Item> items, ref List<bool> randomPlacements, int iCount)
    {
        // `i` keeps the requested count as the loop bound while iCount counts down what is still
        // owed.
        for (int i = iCount, x = 0; x < i; x++)
        {
            if (ItemContainer.GetNumberOfAllItems() > 0)
            {
                iCount--;
                OnContentsChangedEvent?.Invoke();
                Item original = ItemContainer.GetFirstItemFromDictionary();
                Item item = Instantiate<Item>(original.ItemData.ItemPrefab);
                item.name = original.name;
                item.transform.SetParent(DynamicsHolder.Instance.transform, true);
                items.Add(item);
                randomPlacements.Add(true);
                ItemContainer.RemoveItem(original);
                // When the container covers the whole request, the method returns here without the
                // emptiness check the slot path makes.
                if (iCount <= 0) return;
            }
        }

        if (m_iPointCount == 0) Init();

        for (int i = m_iPointCount - 1; i >= 0; i--)
        {
            if (m_Items[i])
            {
                Item item = m_Items[i];
                items.Add(item);
                randomPlacements.Add(false);
                m_Items[i] = null;
                item.transform.SetParent(DynamicsHolder.Instance.transform, true);
                OnContentsChangedEvent?.Invoke();
                iCount--;
                if (iCount <= 0)
                {
                    // Destroys the stack once this call has emptied it, unless it is permanent.
                    if (GetItemsCount() <= 0 && !m_bPermament) Destroy(gameObject);
                    return;
                }
            }
        }

        // Reached when the stack held fewer items than requested.
        TryToAutoDestruct();
    }

    /// <summary>
    /// Adds one entry per slot item to the given container by its data. The slot items stay in this
    /// stack, and overflow items are not transferred.
    /// </summary>
    public void TransferAll(ItemContainer ic)
    {
        for (int i = 0; i < m_iPointCount; i++)
        {
            if (m_Items[i])
            {
                ic.AddItemFromData(m_Items[i].ItemData);
            }
        }
    }

    public void TryToAutoDestruct()
    {
        if (m_bPermament) return;
        if (GetItemsCount() <= 0)
        {
            // The in-flight list is cleared so no further glides are tracked for a stack that is
            // being destroyed.
            m_IncomingItems.Clear();
            Destroy(gameObject);
        }
    }

    public void RemoveItems(ItemData data, int iCount)
    {
        // Clamps the count to the stack's total of this data, across slots and container, so the
        // loops below stop at what exists.
        if (iCount > GetNumberOfItems(data)) iCount = GetNumberOfItems(data);

        for (int i = iCount, x = 0; x < i; x++)
        {
            // Removes from the overflow container first, like GiveAndReleaseItems.
            if (ItemContainer.GetNumberOfItems(data) > 0)
            {
                iCount--;
                OnContentsChangedEvent?.Invoke();
                ItemContainer.RemoveItemByData(data);
                if (iCount <= 0) return;
            }
        }

        if (m_iPointCount == 0) Init();

        // Slots are searched from the highest index down, skipping items of other data.
        for (int i = m_iPointCount - 1; i >= 0; i--)
        {
            if (m_Items[i])
            {
                Item item = m_Items[i];
                if (item.ItemData == data)
                {
                    item.transform.SetParent(DynamicsHolder.Instance.transform, true);
                    Destroy(item.gameObject);
                    OnContentsChangedEvent?.Invoke();
                    iCount--;
                    m_Items[i] = null;
                    if (iCount <= 0)
                    {
                        if (GetItemsCount() <= 0 && !m_bPermament) Destroy(gameObject);
                        return;
                    }
                }
            }
        }

        if (GetItemsCount() <= 0 && !m_bPermament) Destroy(gameObject);
    }

    /// <summary>
    /// Appends to the list without clearing it, comparing each flailable slot item's own position
    /// against the range; overflow items are not checked.
    /// </summary>
    public void GetFlailablesInRange(Vector3 vCenter, float fRange, ref List<FlailableItem> list)
    {
        if (m_iPointCount == 0) Init();

        for (int i = m_iPointCount-1; i >= 0; i--)
        {
            if (m_Items[i])
            {
                FlailableItem fi = m_Items[i].GetComponent<FlailableItem>();
                if(fi != null)
                {
                    if(Vector3.Distance(vCenter, fi.transform.position) <= fRange)
                    {
                        list.Add(fi);
                    }
                }
            }
        }
    }

    bool IsApplicable(Item item)
    {
        foreach (var data in m_ApplicableItemDatas)
        {
            // Comparison is by reference, not by name.
            if (data == item.ItemData) return true;
        }
        return false;
    }

    /// <summary>
    /// Counts filled slots plus all overflow items, and initialises the stack first if needed.
    /// </summary>
    public int GetItemsCount()
    {
        if (m_iPointCount == 0) Init();

        int iCount = 0;

        for (int i = 0; i < m_iPointCount; i++) if (m_Items[i]) iCount++;
        if (ItemContainer != null) iCount += ItemContainer.GetNumberOfAllItems();

        return iCount;
    }

    public int GetMaxPointsCount()
    {
        if (m_iPointCount == 0) Init();
        return m_iPointCount;
    }

    public Transform GetPoint(int idx)
    {
        return transform.GetChild(idx);
    }

    /// <summary>
    /// Returns false before the slot array exists. Unity's implicit bool makes a destroyed item
    /// count as empty.
    /// </summary>
    public bool HasItemAt(int idx)
    {
        if (m_Items == null) return false;
        return m_Items[idx];
    }

    public Item GetItemAt(int idx)
    {
        return m_Items[idx];
    }

    /// <summary>
    /// Checks capacity only, not item type. Example: 8 slots and m_iOvercapacity 2 accept items
    /// while the total is below 10.
    /// </summary>
    public bool CanAcceptItems()
    {
        return (GetItemsCount() < (GetMaxPointsCount() + m_iOvercapacity));
    }

    /// <summary>
    /// Safe to call repeatedly; it only creates the container once.
    /// </summary>
    public void GenerateContainer()
    {
        if (ItemContainer == null)
        {
            ItemContainer = new ItemContainer(transform, false);
        }
    }

    /// <summary>
    /// Builds "Name^count" entries joined by ':' for slot items only, in dictionary order, or
    /// returns "Empty" when no slot holds an item.
    /// </summary>
    public string GetStoredItemDatasInfo()
    {
        string sReturn = "";

        Dictionary<string, int> dictCountForEachItem = new Dictionary<string, int>();

        for (int i = 0; i < m_iPointCount; i++)
        {
            if (m_Items[i])
            {
                string sName = m_Items[i].ItemData.name;
                if (dictCountForEachItem.ContainsKey(sName))
                {
                    dictCountForEachItem[sName]++;
                } else
                {
                    dictCountForEachItem.Add(sName, 1);
                }
            }
        }

        if (dictCountForEachItem.Count > 0)
        {
            foreach (var pair in dictCountForEachItem)
            {
                sReturn += pair.Key + "^" + pair.Value + ":";
            }
            // Drops the trailing ':' left by the loop.
            sReturn = sReturn.Substring(0, sReturn.Length - 1);
        }
        else
        {
            sReturn = "Empty";
        }

        return sReturn;
    }

    public string GetContainerInfo()
    {
        GenerateContainer();
        return ItemContainer.GetContentInfoInString();
    }

    public void SetupContainerFromData(string sData)
    {
        GenerateContainer();
        ItemContainer.SetContainerWithString(sData);
    }

    /// <summary>
    /// Accepts either the name^count format from GetStoredItemDatasInfo, or plain names separated
    /// by ':' where each name adds one item and "NULL" entries are skipped. "Empty", an empty
    /// string and null add nothing.
    /// </summary>
    public void SetupFromData(string sData)
    {
        if(sData == "Empty")
        {
            return;
        }

        if(sData == "" || sData == null)
        {
            return;
        }

        if(m_iPointCount == 0) Init();

        if (sData.Contains("^"))
        {
            string[] ss;
            if (sData.Contains(":")) ss = sData.Split(':');
            else ss = new string[] { sData };

            for (int i = 0; i < ss.Length; i++)
            {
                string[] s = ss[i].Split('^');

                // Example: "Apple^3:Pear^2" adds 3 Apple items, then 2 Pear items. A count that is
                // not an integer makes int.Parse throw.
                ForcedAddItems(SaveFileManager.Instance.GetItemDataByString(s[0]), int.Parse(s[1]));
            }
        }
        else
        {
            if (sData.Contains(":"))
            {
                string[] s = sData.Split(':');
                for (int i = 0; i < s.Length; i++)
                {
                    if(s[i]!="NULL") ForcedAddItems(SaveFileManager.Instance.GetItemDataByString(s[i]), 1);
                }
            }
            else
            {
                if(sData != "NULL") ForcedAddItems(SaveFileManager.Instance.GetItemDataByString(sData), 1);
            }
        }
    }

    /// <summary>
    /// Sums matching slot items and the container's count for this data. It relies on ItemContainer
    /// existing, which Init ensures.
    /// </summary>
    public int GetNumberOfItems(ItemData data)
    {
        int i = 0;
        if (m_iPointCount == 0) Init();
        for (int ix = 0; ix < m_iPointCount; ix++) if (m_Items[ix] && m_Items[ix].ItemData == data) i++;
        i += ItemContainer.GetNumberOfItems(data);
        return i;
    }

    /// <summary>
    /// True only while a merged mesh exists, so a stack that holds items but was not merged (rotten
    /// items, items still gliding, no LODGroup) reports false.
    /// </summary>
    public bool HasAnyContent() { return m_CombineObject != null; }

    public bool IsPermanent()
    {
        return m_bPermament;
    }

    public void OnFireStarted()
    {
        // Turning the collider off stops the burning stack from being used or fed through its
        // trigger.
        GetComponent<Collider>().enabled = false;
    }

    public void OnFireFinished()
    {
        DestroyContents();

        // A permanent stack survives the fire empty and becomes usable again; any other stack is
        // removed.
        if (m_bPermament) GetComponent<Collider>().enabled = true;
        else Destroy(gameObject);
    }

    /// <summary>
    /// Replaces the slot items' renderers with one mesh per LOD level, each with one submesh per
    /// distinct material, under a new LODGroup object. Every early return leaves the slot items
    /// active and visible.
    /// </summary>
    public void RefreshCombinedMesh()
    {
        ClearCombinedMesh();

        if (m_Items == null) return;
        if (m_Items.Length == 0) return;

        if(GetComponentsInChildren<MeshFilter>(true).Length == 0)
        {
            return;
        }

        bool bHasGarbage = false;

        for (int i = 0; i < m_Items.Length; i++)
        {
            if (m_Items[i])
            {
                // Items are reactivated first, so every exit below leaves them visible and the
                // later component lookups can see them.
                m_Items[i].gameObject.SetActive(true);
                // Any slot item whose data name contains "Rotten" cancels the merge for the whole
                // stack.
                if (!bHasGarbage &&  m_Items[i].ItemData.name.Contains("Rotten")) bHasGarbage = true;
            }
        }

        if (bHasGarbage) return;

        LODGroup lodgroup = GetComponentInChildren<LODGroup>();
        if (lodgroup == null) return;
        // The LOD count comes from the first LODGroup found under the stack. Each slot item is
        // read up to this many LODs.
        int iLODCount = lodgroup.lodCount;

        m_CombineObject = new GameObject("DynamicStack_Combined");
        // The combined object is a sibling of the stack. Its position is copied in world or local
        // space depending on whether the stack sits under DynamicsHolder.
        m_CombineObject.transform.parent = transform.parent;
        if (transform.parent == DynamicsHolder.Instance.transform)
        {
            m_CombineObject.transform.position = transform.position;
            m_CombineObject.transform.eulerAngles = Vector3.zero;
        }
        else
        {
            m_CombineObject.transform.localPosition = transform.localPosition;
            m_CombineObject.transform.localEulerAngles = Vector3.zero;
        }


        LODGroup group = m_CombineObject.AddComponent<LODGroup>();
        LOD[] allLODs = new LOD[iLODCount];

        m_CombineLODObjects = new GameObject[iLODCount];
        m_CombinedMeshes = new Mesh[iLODCount];
        m_CombinedMeshRenderers = new MeshRenderer[iLODCount];
        m_CombinedFilters = new MeshFilter[iLODCount];

        List<MeshFilter>[] allMeshList = new List<MeshFilter>[iLODCount];
        List<MeshFilter>[] allMeshList_ = new List<MeshFilter>[iLODCount];
        for (int i = 0; i < iLODCount; i++)
        {
            allMeshList[i] = new List<MeshFilter>();
            allMeshList_[i] = new List<MeshFilter>();
        }

        List<int> allRowsIDs = new List<int>();

        List<Material> allMaterials = new List<Material>();

        // Holds one reference mesh per LOD, taken from the first slot item. Its index count is
        // later used as a fixed block size for every item.
        Mesh[] m = new Mesh[iLODCount];

        for (int i = 0; i < m_Items.Length; i++)
        {
            if (m_Items[i])
            {
                LOD[] lods = m_Items[i].GetComponentInChildren<LODGroup>().GetLODs();

                for (int lod = 0; lod < lods.Length; lod++)
                {
                    // Filled only once, from the first item with a LODGroup.
                    if(m[0] == null)
                    {
                        for (int x = 0; x < iLODCount; x++)
                        {
                            m[x] = lods[x].renderers[0].GetComponent<MeshFilter>().sharedMesh;
                        }
                    }


                    for (int lodMeshID = 0; lodMeshID < lods[lod].renderers.Length; lodMeshID++)
                    {
                        

                        // Collects every distinct shared material across all renderers and LODs of
                        // all slot items.
                        Material[] allMat = lods[lod].renderers[lodMeshID].sharedMaterials;
                        for (int mat = 0; mat < allMat.Length; mat++)
                        {
                            if (!allMaterials.Contains(allMat[mat]))
                            {
                                allMaterials.Add(allMat[mat]);
                            }
                        }
                    }
                }


            }
        }

        int m_iMatCount = allMaterials.Count;

        // rowCount[k] counts the items whose first LOD0 renderer uses material k. allRowsIDs
        // records that material index once per item, in slot order.
        int[] rowCount = new int[m_iMatCount];

        for (int i = 0; i < m_Items.Length; i++)
        {
            if (m_Items[i])
            {
                LOD[] lods = m_Items[i].GetComponentInChildren<LODGroup>().GetLODs();

                for (int lod = 0; lod < lods.Length; lod++)
                {
                    for (int lodMeshID = 0; lodMeshID < lods[lod].renderers.Length; lodMeshID++)
                    {
                        MeshFilter mf = lods[lod].renderers[lodMeshID].GetComponent<MeshFilter>();
                        // Meshes are appended per LOD in slot order, so item number k supplies the
                        // k-th combine instance of each LOD.
                        allMeshList[lod].Add(mf);
                    }
                }

                for (int mat = 0; mat < allMaterials.Count; mat++)
                {
                    if(lods[0].renderers[0].sharedMaterial == allMaterials[mat])
                    {
                        allRowsIDs.Add(mat);
                        rowCount[mat]++;
                        break;
                    }
                }
            }
        }

        // The merged LODs switch at the screen heights of the slot items' own LODs.
        LOD[] itemLODs = lodgroup.GetLODs();

        Material[] allMaterials_ = new Material[allMaterials.Count];

        for (int allMat = 0; allMat < allMaterials.Count; allMat++) allMaterials_[allMat] = allMaterials[allMat];

        for (int lod = 0; lod < iLODCount; lod++)
        {
            m_CombinedMeshes[lod] = new Mesh();
            m_CombinedMeshes[lod].name = name + "_mesh_" + lod;

            CombineInstance[] combineInstances = new CombineInstance[allMeshList[lod].Count];

            for (int i = 0; i < allMeshList[lod].Count; i++)
            {
                combineInstances[i].mesh = allMeshList[lod][i].sharedMesh;
                // Subtracting the stack's world position keeps vertices in world rotation but
                // relative to the stack. This matches the combined object, whose rotation is
                // forced to identity below.
                Matrix4x4 mat = allMeshList[lod][i].transform.localToWorldMatrix;
                mat[0,3] = mat[0, 3] - transform.position.x;
                mat[1, 3] = mat[1, 3] - transform.position.y;
                mat[2, 3] = mat[2, 3] - transform.position.z;
                combineInstances[i].transform = mat;
                combineInstances[i].subMeshIndex = 0;
            }

            // Merging submeshes gives a single index list in which, when each item contributes one
            // mesh of `marker` indices, item k occupies indices k*marker up to (k+1)*marker.
            m_CombinedMeshes[lod].CombineMeshes(combineInstances, true, true);
            m_CombinedMeshes[lod].subMeshCount = m_iMatCount;

            int marker = m[lod].triangles.Length;
            int[] allTriangles = m_CombinedMeshes[lod].triangles;
            for (int mat = 0; mat < m_iMatCount; mat++)
            {
                // Example: with marker 36 and 3 of 5 items using material 0, this array holds 108
                // indices, copied from the blocks of those 3 items.
                int[] allMatTriangles = new int[rowCount[mat] * marker];

                int loc = 0;

                for (int x = 0; x < allRowsIDs.Count; x++)
                {
                    if (allRowsIDs[x] == mat)
                    {
                        for (int t = 0; t < marker; t++)
                        {
                            allMatTriangles[loc + t] = allTriangles[x * marker + t];
                        }
                        loc += marker;
                    }
                }


                // Submesh number `mat` receives the triangles of every item that uses material
                // `mat`, matching the material array order.
                m_CombinedMeshes[lod].SetTriangles(allMatTriangles, mat);
            }

            m_CombineLODObjects[lod] = new GameObject("LOD" + lod);
            m_CombineLODObjects[lod].transform.parent = m_CombineObject.transform;
            // The chained assignment sets both localPosition and localEulerAngles to zero.
            m_CombineLODObjects[lod].transform.localPosition = m_CombineLODObjects[lod].transform.localEulerAngles = Vector3.zero;
            m_CombinedMeshRenderers[lod] = m_CombineLODObjects[lod].AddComponent<MeshRenderer>();
            // Every LOD renderer gets the full material list, so submesh index equals material
            // index.
            m_CombinedMeshRenderers[lod].sharedMaterials = allMaterials_;
            m_CombinedFilters[lod] = m_CombineLODObjects[lod].AddComponent<MeshFilter>();
            m_CombinedFilters[lod].sharedMesh = m_CombinedMeshes[lod];
            allLODs[lod] = new LOD(itemLODs[lod].screenRelativeTransitionHeight, new Renderer[1] {m_CombinedMeshRenderers[lod]});
        }


        group.SetLODs(allLODs);
        group.RecalculateBounds();

        Transform par = m_CombineObject.transform.parent;

        // Unparenting, setting identity and reparenting gives the object identity world rotation
        // whatever the parent's rotation, which matches the world-rotation vertex data.
        m_CombineObject.transform.parent = null;
        m_CombineObject.transform.rotation = Quaternion.identity;
        m_CombineObject.transform.parent = par;

        for (int i = 0; i < m_Items.Length; i++)
        {
            if (m_Items[i])
            {
                // The originals stay in m_Items but are hidden; the next refresh reactivates them
                // before merging again.
                m_Items[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Destroying the combined object also removes its LOD children. The generated meshes are not
    /// owned by any GameObject, so they are destroyed one by one.
    /// </summary>
    void ClearCombinedMesh()
    {
        if(m_CombineObject != null)
        {
            Destroy(m_CombineObject);
            m_CombineObject = null;

            for (int i = 0; i < m_CombinedMeshes.Length; i++)
            {
                Destroy(m_CombinedMeshes[i]);
                m_CombinedMeshes[i] = null;

                Destroy(m_CombinedMeshRenderers[i]);
                m_CombinedMeshRenderers[i] = null;

                Destroy(m_CombinedFilters[i]);
                m_CombinedFilters[i] = null;
            }
            m_CombinedMeshes = null;
            m_CombinedMeshRenderers = null;
            m_CombinedFilters = null;
        }
    }

    public GameObject GetCombinedObject() { return m_CombineObject; }

    public string GetCategoryOfObjectDataBase()
    {
        return "Stack";
    }

    /// <summary>
    /// Produces "Basic&gt;" + name^count pairs + "&lt;Basic" followed by "Container&gt;" + the
    /// container's string + "&lt;Container". An empty stack writes nothing between the Basic tags,
    /// with no "Empty" marker.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string sBack = "";

        string sBasic = "Basic>";

        Dictionary<string, int> dictCountForEachItem = new Dictionary<string, int>();

        for (int i = 0; i < m_iPointCount; i++)
        {
            if (m_Items[i])
            {
                string sName = m_Items[i].ItemData.name;
                if (dictCountForEachItem.ContainsKey(sName))
                {
                    dictCountForEachItem[sName]++;
                }
                else
                {
                    dictCountForEachItem.Add(sName, 1);
                }
            }
        }

        string sData = "";

        if (dictCountForEachItem.Count > 0)
        {
            foreach (var pair in dictCountForEachItem)
            {
                sData += pair.Key + "^" + pair.Value + ":";
            }
            sData = sData.Substring(0, sData.Length - 1);

            sBasic += sData;
        }

        sBasic += "<Basic";

        if (ItemContainer == null)
        {
            GenerateContainer();
        }

        string sContainer = "Container>" + ItemContainer.GetContentInfoInString() + "<Container";

        sBack += sBasic;
        sBack += sContainer;

        return sBack;
    }

    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Each tagged section is applied only if both of its markers are present. Slot items are
    /// restored before the container.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        if (info.Contains("Basic>") && info.Contains("<Basic"))
        {

            string sForBasic = Utils.ExtractString(info, "Basic>", "<Basic");
            SetupFromData(sForBasic);
        }

        if (info.Contains("Container>") && info.Contains("<Container"))
        {

            string sForContainer = Utils.ExtractString(info, "Container>", "<Container");
            GenerateContainer();
            ItemContainer.SetContainerWithString(sForContainer);
        }

        return null;
    }

    /// <summary>
    /// Registers with the save manager, which assigns SaveID.
    /// </summary>
    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public void PostLoad()
    {

    }
}
