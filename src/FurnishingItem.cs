/*
 * Turns an Item into placeable furniture that is either packed (a dropped, physical crate) or
 * installed (static, kinematic, with its model shown). The model is the object itself, a child
 * found by m_sFurniturePrefabName for scene-placed pieces, or an asset loaded asynchronously from
 * Resources. Install must run only after that model exists, which PostLoad ensures by hooking
 * Install onto OnModelLoaded before starting the load. GetInteractions offers sit, bed, clock,
 * game and refresh actions by UseMode, plus move, pack and material set actions during the
 * FirstNightAtHome checkpoint. The save stores pose, installed flag, paint mode and material set
 * index; loading restores the physics state, and PostLoad then finishes the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FurnishingItem : Item
{ 
    /// <summary>
    /// Half extents of the tabletop rectangle along local right and forward, used by HasInRectRange
    /// and drawn by the table gizmo.
    /// </summary>
    [SerializeField] private float m_fHalfWidh = 1.0f;
    [SerializeField] private float m_fHalfDepth = 1.0f;
    /// <summary>
    /// Name of the model child for scene-placed pieces, and of the asset under Resources/Furnishing
    /// for downloaded ones; when empty, PostLoad starts no model load.
    /// </summary>
    [SerializeField] private string m_sFurniturePrefabName = "";
    [SerializeField] private bool m_bCanBeDestroyed = true;
    [SerializeField] private bool m_bCanBeDisassemled = true;
    [Header("Furnishing stuff")]
    [SerializeField] private UseMode m_iUseMode; 
    /// <summary>
    /// Selects which interaction GetInteractions offers and which helper component RefreshComps
    /// caches.
    /// </summary>
    public enum UseMode 
    {
        None         = 0,
        Chair        = 1,
        Bed          = 2,
        Container    = 3,
        Clock        = 4,
        Thermometer  = 5,
        Table        = 6,
        GameStation  = 7,
        DanceFloor   = 8,
        Refreshable	 = 9,
        _MAX,
    }
    public GameObject Model => m_Model;
    [SerializeField] private ApplyMode m_iApplyMode;
    /// <summary>
    /// UnpackAndPlace enables the unpack and pack interactions; DefaultItemLike offers neither.
    /// </summary>
    public enum ApplyMode
    {
        UnpackAndPlace = 0,
        DefaultItemLike = 1,
        _MAX,
    }
    [SerializeField] private FurnitureSeat[] m_Seats;
    /// <summary>
    /// True for pieces already placed in the scene: Start installs them, and packing or destroying
    /// only deactivates them instead of destroying the object; InitializeStored clears it.
    /// </summary>
    [SerializeField] private bool m_bInstalledInScene = false;

    /// <summary>
    /// When set, the model is loaded from Resources at runtime and the root collider is turned off
    /// once installed.
    /// </summary>
    [SerializeField] private bool m_bRequiresDownload = false; 
    /// <summary>
    /// Flat pieces skip the overlap checks in MoveTo and OnDisappeared.
    /// </summary>
    [SerializeField] private bool m_bIsFlat; 
    [SerializeField] private float m_fFallDrag = 0f;
    [SerializeField] private float m_fGhostOffsetY = 1f;
    /// <summary>
    /// Shown only while packed: Install and the load path hide it, and Uninstall shows it again.
    /// </summary>
    [SerializeField] private GameObject m_ObjectToHideOnInstall = null;

    [SerializeField] private AudioClip m_acInstallClip = null;
    [SerializeField] private GameObject m_InstallFX = null;
    [SerializeField] private AudioClip[] m_acDestroyClips = null;
    [SerializeField] private GameObject m_DestroyFX = null;

    [SerializeField] private Ingredient[] m_DestroyRewards = null;
    [SerializeField] private Ingredient[] m_DisassembleRewards = null;

    private GameObject m_Model;
    private bool m_bInstalled = false;
    /// <summary>
    /// Paint mode read from the save as text: an integer, "Null" when there was no Paintable at
    /// save time, or empty when nothing was loaded; it is applied once the Paintable exists.
    /// </summary>
    private string m_sLoadedPaintMode = "";
    private Paintable m_Paintable;

    private Bed m_Bed;
    private Clock m_Clock;
    private Thermometer m_Thermometer;
    
    public float GhostOffsetY => m_fGhostOffsetY;
    /// <summary>
    /// Both require the piece to be installed, so a packed crate can be neither destroyed nor
    /// disassembled.
    /// </summary>
    public bool CanBeDestroyed => m_bCanBeDestroyed && m_bInstalled;
    public bool CanBeDisassembled => m_bCanBeDisassemled && m_bInstalled;

    /// <summary>
    /// Index into m_MatSets; ChangeMatSet cycles it and the save restores it.
    /// </summary>
    private int m_iMatSetID = 0;
    private MaterialSet[] m_MatSets = null;
    public UseMode GetUseMode => m_iUseMode;
    public FurnitureSeat[] AllSeats => m_Seats;
    public Action OnModelLoaded { get; set; }

    protected override void Awake()
    {
        base.Awake();
        // Pieces that need no download use their own object as the model, so IsModelReady is true
        // at once.
        if(!m_bRequiresDownload)
            m_Model = gameObject;
    }

    protected override void Start()
    {
        base.Start();
        
        if ( m_bInstalledInScene )
        {
            // Scene-placed pieces keep their model as a direct child named after
            // m_sFurniturePrefabName.
            m_Model = transform.Find(m_sFurniturePrefabName).gameObject;
            Install();
        }

        if ( m_bRequiresDownload )
        {
            if ( m_bInstalledInScene )
            {
                if ( m_Model )
                    SetupPaintable();
            }
        }

        SetupPaintable();
    }

    private void OnDrawGizmosSelected()
    {
        // Draws the table rectangle in the editor, the same area HasInRectRange accepts, with
        // corners at plus and minus m_fHalfDepth forward and m_fHalfWidh right.
        if ( m_iUseMode == UseMode.Table )
        {
            Gizmos.DrawLine(transform.position + transform.forward * m_fHalfDepth + transform.right * m_fHalfWidh, transform.position + transform.forward * m_fHalfDepth - transform.right * m_fHalfWidh);
            Gizmos.DrawLine(transform.position + transform.forward * m_fHalfDepth + transform.right * m_fHalfWidh, transform.position - transform.forward * m_fHalfDepth + transform.right * m_fHalfWidh);
            Gizmos.DrawLine(transform.position - transform.forward * m_fHalfDepth - transform.right * m_fHalfWidh, transform.position - transform.forward * m_fHalfDepth + transform.right * m_fHalfWidh);
            Gizmos.DrawLine(transform.position - transform.forward * m_fHalfDepth - transform.right * m_fHalfWidh, transform.position + transform.forward * m_fHalfDepth - transform.right * m_fHalfWidh);
        }
    }

    public override void GetInteractions(List<Interaction> list)
    {
        // Installed pieces offer one UseMode action; bed, clock and thermometer also need the
        // component cached by RefreshComps.
        if ( m_bInstalled )
        {
            if (m_iUseMode == UseMode.Bed && m_Bed)
            {
                m_Bed.GetInteractions(list);
            }
            else if ( m_iUseMode == UseMode.Clock && m_Clock )
            {
                m_Clock.GetInteractions(list);
            }            
            else if ( m_iUseMode == UseMode.Thermometer && m_Thermometer )
            {
                m_Thermometer.GetInteractions(list);
            }
            else if ( m_iUseMode == UseMode.Chair )
            {
                // Sitting is offered only while a seat is free.
                if ( GetFreeSeat() != null )
                    list.Add(new Interaction("DLC_1_Sit", null, gameObject, Sit));
            }
            else if ( m_iUseMode == UseMode.GameStation )
            {
                // With someone already seated the game setup opens; alone, the player only gets a
                // spoken message.
                if ( IsAnySeatTaken() )
                    list.Add(new Interaction("PlayGame", null, gameObject, UseAsGameStation));
                else
                    list.Add(new Interaction("PlayGame", null, gameObject, NoSingleGameMessage));
            }
            else if ( m_iUseMode == UseMode.Refreshable )
            {
                list.Add(new Interaction("Refresh", null, gameObject, RefreshManually));
            }            
            
            // Rearranging is limited to the FirstNightAtHome checkpoint and unlocked content, and
            // is refused while any seat is occupied.
            if ( GameManager.Instance.CurrentCheckpoint == Checkpoint.FirstNightAtHome && !ItemData.IsDLCLocked() && !IsAnySeatTaken() )
            {
                list.Add(new Interaction("DLC_1_MoveFurniture", typeof(FurnishingActivity), gameObject));

                if ( m_iApplyMode == ApplyMode.UnpackAndPlace )
                {
                    list.Add(new Interaction("DLC_1_PackFurniture", null, gameObject, Uninstall));
                }

                // The material cycle is offered only when there are at least two sets.
                if ( m_MatSets != null && m_MatSets.Length > 1 )
                {
                    list.Add(new Interaction("MaterialSetChange", null, gameObject, ChangeMatSet));
                }
            }
        }
        else
        {
            // A packed crate can only be unpacked, under the same checkpoint and content rules.
            if ( GameManager.Instance.CurrentCheckpoint == Checkpoint.FirstNightAtHome && !ItemData.IsDLCLocked() && m_iApplyMode == ApplyMode.UnpackAndPlace )
            {
                list.Add(new Interaction("DLC_1_UnpackFurnishCrate", typeof(FurnishingActivity), gameObject));
            }
        }

        // Base interactions are added last so the loops below can reorder or remove them.
        base.GetInteractions(list);

        //remove open ACT from furnishing stuff when not installed
        for ( int i = 0; i < list.Count; i++ )
        {
            // Only the first container-opening entry is handled: it is dropped for packed pieces
            // and moved to the front for installed ones.
            if ( list[i].ActivityType == typeof(OpeningItemContainerActivity) )
            {
                Interaction interaction = list[i];
                list.RemoveAt(i);

                if ( !m_bInstalled )
                    break;

                list.Insert(0, interaction);
                break;
            }
        }

        for ( int i = 0; i < list.Count; i++ )
        {
            // Installed furniture cannot be carried; only the first carrying entry is removed.
            if ( list[i].ActivityType == typeof(CarryingActivity) && m_bInstalled )
            {
                list.RemoveAt(i);
                break;
            }
        }

        // While a seat is occupied, an installed piece cannot be picked up either.
        if ( IsAnySeatTaken() )
        {
            for ( int i = 0; i < list.Count; i++ )
            {
                if ( list[i].ActivityType == typeof(PickingUpActivity) && m_bInstalled )
                {
                    list.RemoveAt(i);
                    break;
                }
            }
        }
    }

    protected override void InitializeStored()
    {
        base.InitializeStored();
        
        m_bInstalledInScene = false;
    }

    protected override void InitializeDropped() 
    {
        base.InitializeDropped();
        // A packed piece falls with its own drag value.
        Rigidbody.drag = m_fFallDrag;
    }

    private void RefreshManually()
    {	    
        // Sends Refresh to this object and every child; objects without a Refresh method are
        // ignored.
        BroadcastMessage("Refresh", SendMessageOptions.DontRequireReceiver);
    }

    public virtual bool IsModelReady()
    {
        return m_Model != null || !m_bRequiresDownload;
    }

    #region downloadingModel
    public void StartDownloadingModel()
    {
        StartCoroutine(CR_LoadModel());
    }

    private IEnumerator CR_LoadModel()
    {
        // Assets load from Resources/Furnishing/ followed by m_sFurniturePrefabName.
        ResourceRequest rr = Resources.LoadAsync<GameObject>("Furnishing/" + m_sFurniturePrefabName);
        // Yielding the request waits until the load is done, so the asset is ready on the next
        // line.
        yield return rr;

        GameObject o = rr.asset as GameObject;
        // The instance keeps the asset name, sits at the root's local origin with no rotation, and
        // stays inactive until Install activates it.
        m_Model = Instantiate(o);
        m_Model.name = o.name;
        m_Model.transform.SetParent(transform, false);
        m_Model.transform.localPosition = Vector3.zero;
        m_Model.transform.localEulerAngles = Vector3.zero;
        m_Model.SetActive(false);

        // The Paintable and material sets are looked up on the new model before the saved paint
        // mode is applied.
        SetupPaintable();

        if ( m_Paintable && m_sLoadedPaintMode != "Null" && m_sLoadedPaintMode != "" )
        {
            // The saved text is the integer value of the PaintMode enum written by
            // GiveAdditionalInfoSave.
            Paintable.PaintMode paintMode = (Paintable.PaintMode)int.Parse(m_sLoadedPaintMode);
            m_Paintable.ForcePaintMode(paintMode);
        }

        // Reapplies the current material set one second later through DelayedMatSetsRefresh.
        Invoke(nameof(DelayedMatSetsRefresh), 1f);

        // PostLoad subscribes Install here, so a loaded installed piece is installed only after
        // its model exists.
        OnModelLoaded?.Invoke();
    }
    #endregion

    
    public void Install()
    {
        // Requires m_Model to be set, which for downloaded pieces means after CR_LoadModel.
        m_bInstalled = true;
        m_Model.SetActive(true);

        InitializeStatic();
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.useGravity = true;
        // Installed pieces are kinematic, so physics no longer moves them.
        rb.isKinematic = true;
        if ( m_ObjectToHideOnInstall ) 
        {
            m_ObjectToHideOnInstall.SetActive(false);
        }

        // Drops the PostLoad subscription so a later OnModelLoaded does not install again.
        OnModelLoaded -= Install;

        if ( m_bRequiresDownload )
        {
            Collider.enabled = false;
        }

        // Caches the bed, clock or thermometer component now that the model is active.
        RefreshComps();
        
        if ( m_iUseMode == UseMode.None && !DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_1_PimpMyCottage) )
        {
            //if its stuff like climbing bars, the ctg guys would glitch up

            Collider[] colliders = GetComponentsInChildren<Collider>(true);
            foreach ( Collider col in colliders )
                col.gameObject.layer = (int)LayersCfg.Default;
        }

        if ( BarManager.Instance )
        {
            // Notifies BarManager of the change, as OnDisappeared also does.
            BarManager.Instance.RefreshFurnishing(false);
        }
    }
    
    public void InstallFX()
    {
        // Install sound and effect, also used for packing and disassembly; the effect is spawned
        // unparented at the piece's position.
        if ( m_acInstallClip != null)
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acInstallClip);
        
        if ( m_InstallFX != null )
        {
            GameObject fx = Instantiate(m_InstallFX);
            fx.name = m_InstallFX.name;
            fx.transform.position = transform.position;
        }
    }
    
    public void DestroyFX()
    {
        // One destroy clip is picked at random; the int overload of Random.Range excludes the
        // upper bound, so every index from 0 to Length-1 can come up.
        if ( m_acDestroyClips.Length > 0 )
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);
        
        if ( m_DestroyFX != null )
        {
            GameObject fx = Instantiate(m_DestroyFX);
            fx.name = m_DestroyFX.name;
            fx.transform.position = transform.position;
        }
    }

    private void Uninstall()
    {
        // Packing is refused while the container still holds items, and the piece stays installed.
        if ( ItemContainer != null )
        {
            if ( ItemContainer.GetNumberOfAllItems() > 0 )
            {
                Player.Instance.SpeakAbility.Speak("FurnishingNotEmptyToPack");
                return;
            }
        }

        m_bInstalled = false;

        if ( m_bInstalledInScene )
        {
            // A scene-placed piece is hidden and replaced by a fresh dropped copy of its item
            // prefab at the same pose, under DynamicsHolder.
            gameObject.SetActive(false);

            Item res = Instantiate<Item>(ItemData.ItemPrefab);

            res.transform.position = transform.position;
            res.transform.rotation = transform.rotation;
            res.transform.SetParent(DynamicsHolder.Instance.transform);
            res.Initialize(ItemState.DROPPED);
        }
        else
        {
            // Otherwise the same object becomes the packed crate again: model hidden, dropped
            // physics, crate shown.
            m_Model.SetActive(false);
            InitializeDropped();
            Rigidbody.useGravity = true;
            
            if ( m_ObjectToHideOnInstall )
            {
                m_ObjectToHideOnInstall.SetActive(true);
            }
        }
        
        InstallFX();
        // Releases any light items that were resting on or in the piece.
        OnDisappeared();
    }

    private void ChangeMatSet()
    {
        // Cycles through the sets; with 3 sets, index 2 becomes 3 and wraps to 0.
        m_iMatSetID++;
        if ( m_iMatSetID >= m_MatSets.Length )
            m_iMatSetID = 0;

        m_MatSets[m_iMatSetID].Apply();
    }

    private void Sit()
    {
        FurnitureSeat seat = GetFreeSeat();
        if ( seat != null )
        {
            // The seat stays taken by the player until something calls Release on it.
            Player.Instance.InputBasedMovementController.Sit(seat.SitPointPlayer);
            seat.CurrentUser = Player.Instance.gameObject;
        }
    }

    private void UseAsGameStation()
    {
        GUIManager.Instance.OpenBarMinigameSetup(this, BarMinigame.State.Idle);
    }

    private void NoSingleGameMessage()
    {
        Player.Instance.SpeakAbility.Speak("Bar_NoSingleGames");
    }

    /// <summary>
    /// Appends to the caller's list without clearing it; occupants without an AINPC component are
    /// skipped.
    /// </summary>
    public void FillSeatedNPCs(ref List<AINPC> npcs)
    {
        for( int i=0;i<m_Seats.Length; i++ )
        {
            if ( m_Seats[i].CurrentUser )
            {
                AINPC npc = m_Seats[i].CurrentUser.GetComponent<AINPC>();
                if ( npc )
                    npcs.Add(npc);
            }
        }
    }

    /// <summary>
    /// Returns the first free seat in array order, or null when all are taken or there are none.
    /// </summary>
    public FurnitureSeat GetFreeSeat()
    {
        for( int i=0; i<m_Seats.Length; i++ )
            if ( m_Seats[i].IsFree() )
                return m_Seats[i];

        return null;
    }

    public bool IsAnySeatTaken()
    {
        for( int i=0; i<m_Seats.Length; i++ )
            if ( !m_Seats[i].IsFree() )
                return true;

        return false;
    }

    /// <summary>
    /// Returns the first occupant other than except, or null.
    /// </summary>
    public GameObject GetAnyOtherSeatUser(GameObject except)
    {
        for (int i = 0; i < m_Seats.Length; i++)
            if (!m_Seats[i].IsFree() && m_Seats[i].CurrentUser != except)
                return m_Seats[i].CurrentUser;

        return null;
    }

    public void OnDestroyedByPlayer()
    {
        // Each reward entry is added to the inventory and shown in the pickup counter, with its
        // amount truncated to int for display.
        foreach ( Ingredient i in m_DestroyRewards )
        {
            Player.Instance.Inventory.AddItemsToInventory(i);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(i._itemData.Icon, (int)i._fAmount, true);
            DestroyFX();
        }

        // Scene-placed pieces are only deactivated and others destroyed; Destroy takes effect at
        // the end of the frame, so OnDisappeared can still read the model's bounds.
        if ( m_bInstalledInScene )
        {
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }

        OnDisappeared();
    }

    public void OnDisassembledByPlayer()
    {
        foreach ( Ingredient i in m_DisassembleRewards )
        {
            Player.Instance.Inventory.AddItemsToInventory(i);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(i._itemData.Icon, (int)i._fAmount, true);
            InstallFX();
        }

        if ( m_bInstalledInScene )
        {
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }

        OnDisappeared();
    }

    public void MoveTo(Transform newTransform, bool bCheckForOtherObjectsToMove)
    {
        // Flat pieces, or calls that skip the check, just snap to the target pose.
        if ( IsFlat() || !bCheckForOtherObjectsToMove )
        {
            transform.position = newTransform.position;
            transform.rotation = newTransform.rotation;
            return;
        }

        Transform ghostOverride = GetGhostOverride();
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        
        // The box is the ghost override's bounds with the bottom raised 0.25 and the top 0.1.
        // Example: bounds from y 0 to 0.1 become 0.25 to 0.2, so min is clamped to 0.19, leaving a
        // box 0.01 thick.
        Utils.GetExtentsOf(ghostOverride.gameObject, ref min, ref max);

        max.y += 0.1f;
        min.y += 0.25f;

        if ( min.y > max.y ) //i have no idea how this happens
        {
            min.y = max.y - 0.01f;
        }

        // OverlapBox takes a centre and half extents, hence both halvings.
        Vector3 pos = (max + min) * 0.5f;
        Vector3 ext = (max - min) * 0.5f;

        // Only placement-layer colliders count, and triggers are excluded.
        Collider[] cols = Physics.OverlapBox(pos, ext, ghostOverride.rotation, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);

        if ( cols.Length == 0 )
            return;

        List<(Transform, Transform)> itemsToMove = new List<(Transform, Transform)>();

        for( int i=0; i<cols.Length; i++ )
        {   
            // Colliders on child objects resolve to their owning Item.
            Item item = cols[i].GetComponent<Item>();
            if ( item == null ) 
                item = cols[i].GetComponentInParent<Item>();
            
            if ( item == null ) continue;
            
            // Items heavier than 2 mass units stay behind, as do items already parented here.
            if ( item.Rigidbody.mass > 2f ) continue;

            if ( item.transform.parent == transform ) continue;

            itemsToMove.Add((item.transform, item.transform.parent));
            // Light items are parented to the furniture so they ride along with the move, then
            // returned to their previous parents.
            item.transform.parent = transform;
        }

        transform.position = newTransform.position;
        transform.rotation = newTransform.rotation;

        for ( int i=0; i<itemsToMove.Count; i++ )
            itemsToMove[i].Item1.parent = itemsToMove[i].Item2;

        itemsToMove.Clear();
    }

    public void OnDisappeared()
    {
        // Runs after the piece is packed, destroyed or disassembled and uses the same box as
        // MoveTo, so light items that lay on it are released to fall.
        if ( IsFlat() ) return;

        Transform ghostOverride = GetGhostOverride();
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        
        Utils.GetExtentsOf(ghostOverride.gameObject, ref min, ref max);

        max.y += 0.1f;
        min.y += 0.25f;

        if ( min.y > max.y ) //i have no idea how this happens
        {
            min.y = max.y - 0.01f;
        }

        Vector3 pos = (max + min) * 0.5f;
        Vector3 ext = (max - min) * 0.5f;

        Collider[] cols = Physics.OverlapBox(pos, ext, ghostOverride.rotation, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);

        if ( cols.Length == 0 )
            return;

        for( int i=0; i<cols.Length; i++ )
        {   
            Item item = cols[i].GetComponent<Item>();
            if ( item == null ) 
                item = cols[i].GetComponentInParent<Item>();
            
            if ( item == null ) continue;

            // Harvestable items are left in place.
            HarvestAble harvestableItem = cols[i].GetComponent<HarvestAble>();

            if ( harvestableItem == null )
                harvestableItem = cols[i].GetComponentInParent<HarvestAble>();

            if ( harvestableItem != null )
                continue;

            FurnishingItem furnishingItem = item.GetComponent<FurnishingItem>();
            
            // Items up to 2 mass units become dropped items with gravity.
            if ( item.Rigidbody.mass <= 2f )
            {
                Transform originalItem = null;

                if ( furnishingItem != null )
                {
                    // Scene-placed furniture is re-parented to its previous parent after
                    // Initialize, keeping its world pose.
                    if ( furnishingItem.IsInstalledInScene() )
                        originalItem = furnishingItem.transform.parent;    
                }

                item.Initialize(ItemState.DROPPED);
                item.Rigidbody.useGravity = true;

                if ( originalItem != null )
                    item.transform.SetParent(originalItem, true);
            }
        }

        if ( BarManager.Instance )
            BarManager.Instance.RefreshFurnishing(false);
    }
    
    public bool IsInstalledInScene()
    {
        return m_bInstalledInScene; 
    }

    public bool IsInstalled()
    {
        return m_bInstalled;
    }

    public bool IsFlat()
    {
        return m_bIsFlat;
    }

    private void SetupPaintable()
    {
        // The Paintable is searched among inactive children too and kept out of its own saving,
        // since this item saves its mode in the Basic block.
        if( m_Model )
        {
            m_Paintable = m_Model.GetComponentInChildren<Paintable>(true);
            if ( m_Paintable )
            {
                m_Paintable.IgnoreSave = true;
            }

            // Applies the current set, which after a load is the saved index.
            m_MatSets = m_Model.GetComponentsInChildren<MaterialSet>();
            if ( m_MatSets != null && m_MatSets.Length > 0 )
            {
                m_MatSets[m_iMatSetID].Apply();
            }
        }
    }

    /// <summary>
    /// Variant hooks for subclasses; the base class has no variants.
    /// </summary>
    public virtual bool HasVariants()
    {
        return false;
    }

    public virtual int GetVariant()
    {
        return 0;
    }

    public virtual void ChangeVariant(int iDir)
    {
    }

    public virtual void ForceVariant(int iVar)
    {
    }

    public virtual Transform GetGhostOverride()
    {
        // Looks for a direct child named GhostOverride on the model; its bounds drive the overlap
        // box.
        return m_Model.transform.Find("GhostOverride");
    }

    
    public bool HasInRectRange(Vector3 vCheckPoint)
    {
        // Tests the point in the horizontal plane only. Normalized times distance equals the raw
        // projection: with both half sizes at 1, a point 0.5 right and 2 forward gives 2 > 1 and
        // fails. A point at the centre gives a zero vector and passes.
        Vector3 vectorToCheckPoint = (vCheckPoint - transform.position);
        vectorToCheckPoint.y = 0f;
        float distToCheckPoint = vectorToCheckPoint.magnitude;

        if ( Mathf.Abs(Vector3.Dot(vectorToCheckPoint.normalized, transform.right) * distToCheckPoint) > m_fHalfWidh )
            return false;

        if ( Mathf.Abs(Vector3.Dot(vectorToCheckPoint.normalized, transform.forward) * distToCheckPoint) > m_fHalfDepth )
            return false;

        return true;
    }

    #region SaveLoad
    public override string GiveAdditionalInfoSave()
    {
        string res = "";

        // Writes Basic>px:py:pz|rx:ry:rz:rw|installed|paint, then |set when material sets exist,
        // then <Basic; an installed piece with paint mode 2 and set 1 ends in |1|2|1<Basic. Paint
        // is Null without a Paintable.
        string ccBasic = "Basic>";
            Vector3 pos = transform.position;
            ccBasic += pos.x + ":" + pos.y + ":" + pos.z + "|";
            Quaternion rot = transform.rotation;
            ccBasic += rot.x + ":" + rot.y + ":" + rot.z + ":" + rot.w + "|";

            ccBasic += (m_bInstalled ? "1" : "0")+"|";

            if ( m_Paintable ) 
                ccBasic += (int)m_Paintable.CurrentMode;
            else
                ccBasic += "Null";

            if ( m_MatSets != null && m_MatSets.Length > 0 )
            {
                ccBasic += "|" + m_iMatSetID;
            }

        ccBasic += "<Basic";

        res += ccBasic;

        // Container contents follow in their own Cont>...<Cont block, after GenerateContainer
        // makes sure the container exists.
        if(ItemData.IsContainer)
        {
            GenerateContainer();
            string ccCont = "Cont>";
                ccCont += ItemContainer.GetContentInfoInString();
            ccCont += "<Cont";

            res += ccCont;
        }

        return res;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {    
        // Fields are read by position in the order GiveAdditionalInfoSave writes them; paint mode
        // and set index are optional and keep their current values when absent.
        string[] splat = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');

            string[] pos = splat[0].Split(':');
            Vector3 fPos = new Vector3(Utils.GetFloat(pos[0]), Utils.GetFloat(pos[1]), Utils.GetFloat(pos[2]));
            string[] rot = splat[1].Split(':');
            Quaternion fRot = new Quaternion(Utils.GetFloat(rot[0]), Utils.GetFloat(rot[1]), Utils.GetFloat(rot[2]), Utils.GetFloat(rot[3]));
            m_bInstalled = splat[2] == "1";

            if ( splat.Length > 3 )
            {
                m_sLoadedPaintMode = splat[3];
            }

            if ( splat.Length > 4 )
            {
                m_iMatSetID = int.Parse(splat[4]);
            }

            transform.position = fPos;
            transform.rotation = fRot;

        if(ItemData.IsContainer)
        {
            GenerateContainer();
            string splatCont = Utils.ExtractString(info, "Cont>", "<Cont");
            ItemContainer.SetContainerWithString(splatCont);
        }

        // Repeats Install's physics setup without touching the model, which may not exist yet;
        // scene pieces skip InitializeStatic, and PostLoad completes the rest.
        if ( m_bInstalled )
        {
            if ( !m_bInstalledInScene )
                InitializeStatic();

            Rigidbody rb = GetComponent<Rigidbody>();
            rb.useGravity = true;
            rb.isKinematic = true;
            if ( m_ObjectToHideOnInstall ) 
            {
                m_ObjectToHideOnInstall.SetActive(false);
            }

            if ( m_bRequiresDownload )
            {
                Collider.enabled = false;
            }
        }

        return null;
    }

    public override void PostLoad()
    {
        // Scene-placed pieces already have their model, so only the saved paint mode is applied;
        // others with a prefab name install once CR_LoadModel finishes.
        if ( m_bInstalled )
        {
            if ( m_bInstalledInScene )
            {
                if ( m_Paintable && m_sLoadedPaintMode != "Null" && m_sLoadedPaintMode != "" )
                {
                    Paintable.PaintMode paintMode = (Paintable.PaintMode)int.Parse(m_sLoadedPaintMode);
                    m_Paintable.ForcePaintMode(paintMode);
                }
            }
            else if ( m_sFurniturePrefabName != "" )
            {
                OnModelLoaded += Install;
                StartDownloadingModel();
            }
            
            // For downloaded pieces the model may still be loading here, so CR_LoadModel runs
            // SetupPaintable again once the model exists.
            RefreshComps();
            SetupPaintable();
        }
    }

    private void DelayedMatSetsRefresh()
    {
        if ( m_MatSets != null && m_MatSets.Length > 0 )
        {
            m_MatSets[m_iMatSetID].Apply();
        }
    }

    //when loading the scene it's more efficient than GetComponent every second
    private void RefreshComps()
    {
        // Only the component matching UseMode is cached; the other fields keep their earlier
        // values.
        if ( m_iUseMode == UseMode.Bed )
            m_Bed = GetComponentInChildren<Bed>();
        else if ( m_iUseMode == UseMode.Clock )
            m_Clock = GetComponentInChildren<Clock>();
        else if ( m_iUseMode == UseMode.Thermometer )
            m_Thermometer = GetComponentInChildren<Thermometer>();
    }
    #endregion

    /// <summary>
    /// Packed pieces are frozen by area like other items; installed ones are not.
    /// </summary>
    public override bool ShouldBeFrozen()
    {
        //installed ones must be under the spawn aera management
        return !m_bInstalled;
    }

    public override void OnFrozenByArea()
    {
        if ( !m_bInstalled )
            base.OnFrozenByArea();
    }

    public override void OnUnfrozenByArea()
    {
        if ( !m_bInstalled )
            base.OnUnfrozenByArea();
    }
}
