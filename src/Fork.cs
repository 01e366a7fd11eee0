/*
 * Turns a held fork into a tool that spears objects in front of it and later releases them.
 * OnForkStrike tests a capsule ahead of the fork. From a DynamicItemStack it pulls items;
 * FarmingResultObject results, loose items whose data name ends with "Cut", Gunk, or one liftable
 * ItemStack it pins onto the m_tPinPoints transforms; each animal body it touches takes damage
 * once. m_PinnedItems and m_PinnedItemStack share the carried state, and the item count picks the
 * next pin point. TryDroppingPinnedObjects only fires the "Drop" trigger and blocks Use.
 * OnDropObjects does the release: it merges the items into a nearby DynamicItemStack or throws
 * everything along the camera view, and it also runs when the fork is dropped or stored.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fork : Item
{
    #region INSPECTOR_FIELDS
    [SerializeField]
    AudioClip[]   m_StrikeSounds;
    /// <summary>
    /// Pin slots for carried objects; the pinned count is used directly as the next index, so
    /// capacity equals the array length, and OnDropObjects samples index 0, so at least one entry
    /// is required.
    /// </summary>
    [SerializeField]
    Transform[]   m_tPinPoints;
    /// <summary>
    /// Centre of the strike capsule, which reaches m_fStrikeCheckHeight along transform.forward to
    /// each side with radius m_fStrikeCheckRadius; OnDrawGizmosSelected draws its two end spheres.
    /// </summary>
    [SerializeField]
    Transform     m_tStrikeCheckPoint;
    [SerializeField]
    float         m_fStrikeDamage = 10.0f;
    [SerializeField]
    float         m_fStrikeCheckHeight = 0.5f;
    [SerializeField]
    float         m_fStrikeCheckRadius = 0.5f;
    [SerializeField]
    float         m_fThrowForce = 100.0f;
    /// <summary>
    /// Multiplied by the stack's rigidbody mass when thrown, so with the default 300 a stack of
    /// mass 2 receives a force of 600 along the camera forward.
    /// </summary>
    [SerializeField]
    float         m_fStackThrowForce = 300.0f;
    [SerializeField]
    float         m_fMaxAnimalMassToPin = 11.0f;
    #endregion

    AudioSource             m_AS            = null;
    Camera                  m_Camera        = null;
    /// <summary>
    /// At most one stack is carried; while set, IsStrikeCorrect fails and neither AddPinnedObject
    /// overload nor AddPinnedStack accepts anything.
    /// </summary>
    ItemStack               m_PinnedItemStack = null;
    /// <summary>
    /// Raised by TryDroppingPinnedObjects and lowered by OnDropObjects; in between, Use and
    /// repeated drop requests are ignored.
    /// </summary>
    bool                    m_bIsDropping   = false;

    /// <summary>
    /// Items sitting on pin points in pin order; Count is the index of the next free pin point, and
    /// a carried ItemStack is not included.
    /// </summary>
    List<GameObject>        m_PinnedItems   = new List<GameObject>();

    public override System.Type ItemHoldingBehaviourType
    {
        get
        {
            return typeof(ForkHoldingBehaviour);
        }
    }

    #region ITEM_FUNCTIONS
    public override void OnEquipped()
    {
        base.OnEquipped();
        // Cached because OnDropObjects throws released objects along this camera's forward
        // direction.
        m_Camera = CameraController.Instance.GetComponent<Camera>();
        m_AS = GetComponentInChildren<AudioSource>();

        GUIInteractions.Instance.ShowSpaceAction(true);
        GUIInteractions.Instance.SetupSpaceAction("DropForked");
    }

    public override void OnStored(Transform storageTransform)
    {
        base.OnStored(storageTransform);
        GUIInteractions.Instance.ShowSpaceAction(false);
    }

    protected override void InitializeDropped()
    {
        // Pinned objects are released before the base drop runs, so the fork never enters the
        // dropped state still carrying them.
        OnDropObjects();
        base.InitializeDropped();

        GUIInteractions.Instance.ShowSpaceAction(false);
    }

    public override void Tick()
    {
        base.Tick();

        // drop buddies smoothly :)
        if (CurrentItemState == ItemState.EQUIPPED)
        {
            // Only the first child of each pin point is eased toward it; the factor
            // smoothDeltaTime * 10 is about 0.17 at 60 fps, so roughly a sixth of the remaining
            // offset closes each frame and randomly placed items slide onto their pins.
            for (int i = 0; i < m_tPinPoints.Length; i++)
            {
                if (m_tPinPoints[i].childCount > 0)
                {
                    Transform t = m_tPinPoints[i].GetChild(0);
                    if (t != null)
                    {
                        t.transform.localPosition = Vector3.Lerp(t.transform.localPosition, Vector3.zero, Time.smoothDeltaTime * 10.0f);
                    }
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        if (m_tStrikeCheckPoint)
        { 
            Gizmos.DrawWireSphere(m_tStrikeCheckPoint.position - transform.forward * m_fStrikeCheckHeight, m_fStrikeCheckRadius);
            Gizmos.DrawWireSphere(m_tStrikeCheckPoint.position + transform.forward * m_fStrikeCheckHeight, m_fStrikeCheckRadius);
        }
    }

    public override void Use()
    {
        // No new strike starts while a drop is pending.
        if (m_bIsDropping)
        {
            return;
        }
        base.Use();
    }

    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();

        // Offers the "Hayfork" help topic each time the fork becomes equipped.
        GUIKnowledgeBase.Instance.TryToShowTopic("Hayfork");

        GUIInteractions.Instance.ShowSpaceAction(true);
        GUIInteractions.Instance.SetupSpaceAction("DropForked");
    }

    protected override void InitializeDropped(Vector3 overridePosition)
    {
        // Same release-before-base order as the parameterless drop, here for a drop to a given
        // position.
        OnDropObjects();
        base.InitializeDropped(overridePosition);
    }

    protected override void InitializeStored()
    {
        OnDropObjects();
        base.InitializeStored();
    }
    #endregion

    #region CUSTOM_FUNCTIONS

    public void OnForkStrike()
    {
        if (IsStrikeCorrect())
        {
            // The overlap is skipped entirely while a stack is carried.
            Collider[] colliders = Physics.OverlapCapsule(m_tStrikeCheckPoint.position - transform.forward * m_fStrikeCheckHeight, m_tStrikeCheckPoint.position + transform.forward * m_fStrikeCheckHeight, m_fStrikeCheckRadius);
            foreach (Collider it in colliders)
            {
                // Check for Dynamic stack first
                DynamicItemStack otherDis = it.gameObject.GetComponent<DynamicItemStack>();
                if (otherDis != null)
                {
                    // Example: 4 pin points with 1 pinned leaves 3 free; a stack holding 2 items
                    // lowers the take to 2.
                    int         iFreeSpots = m_tPinPoints.Length - GetPinnedCount();
                    if (iFreeSpots > 0)
                    {
                        if (iFreeSpots > otherDis.GetItemsCount())
                        {
                            iFreeSpots = otherDis.GetItemsCount();
                        }

                        TransferFromStack(otherDis, iFreeSpots);
                    }
                }

                // Re-evaluated per collider after any stack transfer, so a fork filled by that
                // transfer pins nothing more from the same strike.
                if (GetPinnedCount() < m_tPinPoints.Length &&
                    !m_PinnedItemStack)
                {
                    // Check Object
                    FarmingResultObject fro = it.GetComponent<FarmingResultObject>();
                    if (fro != null)
                    {
                        AddPinnedObject(fro);
                    }
                    else
                    {
                        // Check Item
                        Item item = it.GetComponent<Item>();
                        // Loose items are accepted only by this name suffix and keep the placement
                        // they had when parented.
                        if (item && item.ItemData.name.EndsWith("Cut"))
                        {
                            AddPinnedObject(item, false);
                        }

                        // Check ItemStack
                        ItemStack itemStack = it.GetComponent<ItemStack>();
                        // A stack is lifted only onto an empty fork; once it is set, the
                        // m_PinnedItemStack check above stops every later collider in this loop.
                        if (itemStack && itemStack.CanBeLiftedWithFork() && GetPinnedCount() == 0)
                        {
                            AddPinnedStack(itemStack);
                        }
                    }

                    // Same procedure, but for non-organic plants
                    Gunk pt = it.GetComponent<Gunk>();
                    // Checked for every collider that passes the capacity test, independently of
                    // the FarmingResultObject branch.
                    if (pt != null)
                    {
                        AddPinnedObject(pt, false);
                    }
                }
            }  // foreach

            // Several body-part colliders of one animal can fall inside the capsule; the set keyed
            // on its health component limits damage to once per strike.
            HashSet<Component> struckAnimals = new HashSet<Component>();
            foreach (Collider it in colliders)
            {
                // Check if we hit an animal
                BodyPartAnimal   bodyPart = it.GetComponent<BodyPartAnimal>();
                if (bodyPart != null && struckAnimals.Add(bodyPart.AnimalHealth))
                {
                    // Comparing the state before and after means the quest event fires only for
                    // the blow that kills, not for hitting an already dead animal.
                    bool bWasDead = bodyPart.AnimalHealth.StateHealth == AIHealth.HealthState.Dead;
                    // m_fStrikeDamage is truncated to an int before the body part multiplier
                    // applies, so a value of 10.9 counts as 10.
                    bodyPart.AnimalHealth.DealDamage( bodyPart.DamageMultiplier * (int)m_fStrikeDamage, AIHealth.Mode.MeleeWeapon, true);
                    if (!bWasDead && bodyPart.AnimalHealth.StateHealth == AIHealth.HealthState.Dead)
                    {
                        string name = bodyPart.AnimalHealth.GetComponent<AIAnimal2_0>().NameOfAnimal;
                        QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalShotDead, name);
                    }
                }
            }  // foreach
        }

        // Played on every call, including when a carried stack skipped the hit test.
        m_AS.PlayOneShot((m_StrikeSounds[Random.Range(0, m_StrikeSounds.Length)]));
    }

    public void OnDropObjects()
    {
        // Ends the drop begun by TryDroppingPinnedObjects, making Use available again.
        m_bIsDropping = false;
        DynamicItemStack dis = null;

        // Check for DynamicItemStack (the manure heap for example) first
        Collider[] colliders = Physics.OverlapSphere(m_tPinPoints[0].position, 0.5f);
        foreach(Collider it in colliders)
        { 
            DynamicItemStack otherDis = it.gameObject.GetComponent<DynamicItemStack>();
            if (otherDis != null)
            {
                dis = otherDis;
            }
        }

        if (dis != null)
        {
            // Merge with DynamicItemStack
            TransferAllToStack(dis);
        }
        else
        {
            // Just drop the object

            bool    bConvergeToMiddle = false;
            Vector3 vPos = m_tPinPoints[0].position;
            RaycastHit rcHit;
            // Probes terrain from 2 above the pin point to 1 below it; if the hit is less than 0.2
            // below the pin (ground at 0.9 with the pin at 1.0 gives -0.1), every item is raised
            // 0.8 before being thrown.
            if (Physics.Raycast(new Ray(vPos + new Vector3(0.0f, 2.0f, 0.0f), Vector3.down), out rcHit, 3.0f, Utils.ms_iLayerMask_Terrain))
            {
                if (rcHit.point.y - vPos.y > -0.2f)
                {
                    bConvergeToMiddle = true;
                }
            }

            foreach (GameObject it in m_PinnedItems)
            {
                if (it)
                {
                    Item item = it.GetComponent<Item>();
                    if (item)
                    {
                        item.Initialize(ItemState.DROPPED);
                        // The collider was disabled while the item was pinned.
                        it.GetComponent<Collider>().enabled = true;
                        if (bConvergeToMiddle)
                        {
                            it.transform.position += Vector3.up * 0.8f;
                        }
                        // m_Camera is assigned in OnEquipped, so this throw relies on the fork
                        // having been equipped earlier.
                        it.GetComponent<Rigidbody>().AddForce(m_Camera.transform.forward * m_fThrowForce);

                        // Expand if possible
                        ColliderScaler cs = it.GetComponent<ColliderScaler>();
                        if (cs != null)
                        {
                            // Undoes the FoldNow applied when the item was pinned; only items
                            // whose data name contains "Cut" also receive an AutoClumper.
                            cs.Unfold();

                            if (item.ItemData.name.Contains("Cut"))
                                it.gameObject.AddComponent<AutoClumper>();
                        }
                    }
                }
            }

            // Cleared regardless of entries that were already destroyed or carried no Item.
            m_PinnedItems.Clear();

            // Drop ItemStack as well
            if (m_PinnedItemStack)
            {
                Rigidbody rb = m_PinnedItemStack.GetComponent<Rigidbody>();
                rb.useGravity = true;
                // Reverses AddPinnedStack: physics and gravity resume, the collider returns, and
                // the stack is reparented from the pin point to DynamicsHolder.
                rb.isKinematic = false;

                m_PinnedItemStack.GetComponent<Collider>().enabled = true;
                m_PinnedItemStack.transform.parent = DynamicsHolder.Instance.transform;

                rb.AddForce(m_Camera.transform.forward * m_fStackThrowForce * rb.mass);

                m_PinnedItemStack = null;
            }
        }
    }

    /// <summary>
    /// Replaces a harvested result with freshly spawned items on the fork; the result is accepted
    /// only when all of its items fit on free pin points, otherwise it is left untouched.
    /// </summary>
    private void AddPinnedObject(FarmingResultObject fro)
    {
        // Can't put objects on the fork when it already holds a stack
        if (m_PinnedItemStack)
        {
            return;
        }

        // One new item is spawned per result, each at the next free pin point index; a result
        // with more items than free pin points is left where it is.
        if (fro.GetResultingItemsCount() > m_tPinPoints.Length - GetPinnedCount())
        {
            return;
        }

        // GetPinnedCount grows by one per pass, so spawned items fill consecutive pins; with 1
        // already pinned and 2 results, pins 1 and 2 are used.
        for (int i=0; i < fro.GetResultingItemsCount(); i++)
        {
            Ingredient ingredient = fro.GetResultingItem(i);

            Item newItem = Instantiate<Item>(ingredient._itemData.ItemPrefab);
            newItem.name = ingredient._itemData.ItemPrefab.name;
            newItem.transform.position = fro.transform.position + Random.rotation * (Vector3.forward * Random.Range(0.05f, 0.1f));    // Give some offset so that the forks rotation gets randomised.
            newItem.transform.rotation = Random.rotation;

            // Set to STATIC before parenting so the item is held by the pin transform rather than
            // by physics.
            newItem.Initialize(ItemState.STATIC);

            // The fork is holding the potato in plain space - transform.World settings still apply in this state.
            int iPinnedCount = GetPinnedCount();
            newItem.transform.SetParent(m_tPinPoints[iPinnedCount], true);

            // Disable the hitbox
            newItem.GetComponent<Collider>().enabled = false;

            ColliderScaler csc = newItem.GetComponent<ColliderScaler>();
            if (csc != null)
            {
                csc.FoldNow();
            }

            // Add it to Pinned Objects
            m_PinnedItems.Add(newItem.gameObject);
        }

        // The result is unregistered from any slot holder and destroyed only after all its items
        // have been spawned.
        ISlotSnapper snapper = fro.GetComponentInParent<ISlotSnapper>();
        if (snapper != null)
            snapper.OnObjectRemoved(fro.gameObject);

        Destroy(fro.gameObject);
    }

    /// <summary>
    /// Pins an existing item. Duplicates are ignored, and so is any item while a stack is carried.
    /// Callers must guarantee a free pin point, because the pinned count indexes m_tPinPoints
    /// unchecked; OnForkStrike checks capacity and TransferFromStack caps its take.
    /// </summary>
    void AddPinnedObject(Item item, bool bRandomPlacement)
    {
        // Is it already pinned?
        if (m_PinnedItems.Contains(item.gameObject))
        {
            return;
        }

        // Can't put items on the fork when it already holds a stack
        if (m_PinnedItemStack)
        {
            return;
        }

        // Is it inside slots?
        ISlotSnapper snapper = item.GetComponentInParent<ISlotSnapper>();
        if (snapper != null)
            snapper.OnObjectRemoved(item.gameObject);

        item.Initialize(ItemState.STATIC);

        // The fork is holding the potato in plain space - transform.World settings still apply in this state.
        int iPinnedCount = GetPinnedCount();
        item.transform.SetParent(m_tPinPoints[iPinnedCount], true);

        // Disable the hitbox
        item.GetComponent<Collider>().enabled = false;

        if (bRandomPlacement)
        {
            item.transform.rotation = Random.rotation;
            // The random offset of up to 0.4 is later eased back to the pin by Tick.
            item.transform.localPosition = Utils.RandomizeVector(Vector3.zero, 0.4f);
        }

        ColliderScaler csc = item.GetComponent<ColliderScaler>();
        if (csc != null)
        {
            csc.FoldNow();
        }

        // Add it to Pinned Objects
        m_PinnedItems.Add(item.gameObject);
    }

    /// <summary>
    /// The stack takes the pin point at the current count, which the strike only allows when that
    /// count is 0. It becomes kinematic without gravity and with its collider disabled, and it is
    /// tracked apart from m_PinnedItems.
    /// </summary>
    private void AddPinnedStack(ItemStack stack)
    {
        if (m_PinnedItemStack)
        {
            return;
        }

        ISlotSnapper snapper = stack.GetComponentInParent<ISlotSnapper>();
        if (snapper != null)
            snapper.OnObjectRemoved(stack.gameObject);

        int iPinnedCount = GetPinnedCount();
        stack.transform.SetParent(m_tPinPoints[iPinnedCount], true);

        stack.GetComponent<Rigidbody>().useGravity = false;
        stack.GetComponent<Rigidbody>().isKinematic = true;
        stack.GetComponent<Collider>().enabled = false;

        m_PinnedItemStack = stack;
    }

    /// <summary>
    /// Only starts the drop animation; objects are released when OnDropObjects runs, and repeat
    /// calls are ignored until it clears the flag.
    /// </summary>
    public void TryDroppingPinnedObjects()
    {
        if (m_bIsDropping)
        {
            return;
        }

        m_bIsDropping = true;
        Animator.SetTrigger("Drop");
    }

    private void TransferAllToStack(DynamicItemStack dis)
    {
        // Accepted items are gathered first and removed afterwards because m_PinnedItems cannot
        // change while it is being enumerated.
        List<GameObject> addedItems = new List<GameObject>();
        foreach (GameObject it in m_PinnedItems)
        {
            Item item = it.GetComponent<Item>();
            if (dis.AddItem(item, false))
            {
                addedItems.Add(it);
            }
        }

        // Remove added items
        foreach (GameObject it in addedItems)
        {
            m_PinnedItems.Remove(it);
        }
    }

    private void TransferFromStack(DynamicItemStack dis, int iToTake)
    {
        List<Item> items = new List<Item>();
        List<bool> bRandomized = new List<bool>();

        // The stack fills both lists in parallel, one placement flag per released item; its
        // combined mesh is rebuilt once they have been pinned.
        dis.GiveAndReleaseItems(ref items, ref bRandomized, iToTake);

        for (int i=0; i < items.Count; i++)
        {
            AddPinnedObject(items[i], bRandomized[i]);
        }

        dis.RefreshCombinedMesh();
    }
    #endregion

    bool IsStrikeCorrect()
    {
        // A strike counts only while no ItemStack is carried.
        return (m_PinnedItemStack == null);
    }

    int GetPinnedCount()
    {
        return (m_PinnedItems.Count);
    }
}
