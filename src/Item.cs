/*
 * Item is a world object the player can interact with, and it moves between four states. When
 * static, it sits kinematic in the scene. When equipped, it sits at the origin of a holder under
 * the player's inventory. When dropped, it is physical under DynamicsHolder. When stored, it is
 * inactive under a storage transform. Initialize dispatches to a per-state routine that sets the
 * layer, Rigidbody, Collider, Animator and shadows; OnStored, OnEquipped and OnDestroy run it or
 * tear down, then notify every registered IItemUser. Damaging uses raise a counter that ItemData
 * turns into an Ok, Worn or Broken state, and that counter, plus container contents and upgrade
 * level, is written to and parsed from a marker-delimited save string. When a scene item first
 * leaves its place, a disabled copy can be instantiated at its recorded parent and pose.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(Collider))]
public class Item : MonoBehaviour, IInteractive, ISaveObject, IAreaSustainObject
{
    /// <summary>
    /// Assigned from outside; WorldItemsRemoveCheck releases the spawner cell and then nulls this,
    /// so the release happens at most once per assignment.
    /// </summary>
    public WorldItemsManager WorldItemsManager { get; set; }
    public int SpawnerIndex { get; set; }
    public int SpawnerCellID { get; set; }

    public GameObject GetObjectForOutline { get => _gameObjectForOutline; }
    [SerializeField] protected GameObject _gameObjectForOutline;

    /// <summary>
    /// CreateCopyItem sets this to true on the copy and false on the original, so the original
    /// produces at most one copy before the flag passes on.
    /// </summary>
    public bool IsItemFromScene { get; set; } = true;
    public string StatsForUI { get; set; } = "";

    /// <summary>
    /// Filled by CheckParent together with the world position and euler rotation at that moment;
    /// CreateCopyItem uses all three to place a copy where the item was.
    /// </summary>
    protected Transform _lastParent { get; set; }
    protected Vector3 _posInLastParent { get; set; }
    protected Vector3 _rotInLastParent { get; set; }
    protected bool _isAiming { get; set; }

    public bool IsAiming { get => _isAiming; }

    public bool IsQuestRelated { get; set; }
    public bool IsProtected { get; set; }

    /// <summary>
    /// Write-only; when true, OnDamagingUsage counts nothing and loading does not restore the Worn
    /// or Broken state.
    /// </summary>
    public bool SetImmuneToDamage { set { _immuneToDamage = value; } }

    /// <summary>
    /// Read by OnUsageFinished, which applies one damaging usage and clears the flag.
    /// </summary>
    protected bool ShouldUseDamage { get; set; }

    public virtual bool HasMultipleContainers { get { return false; } }
    public bool SetDisableCreateCopy { set { _disableCreateCopy = value; } }
    private bool _disableCreateCopy { get; set; }

    public virtual Type ItemHoldingBehaviourType => typeof(ItemHoldingBehaviour);
    public ItemData ItemData { get => _itemData; }
    public ItemContainer ItemContainer { get; private set; } = null;
    public Rigidbody Rigidbody { get; protected set; }
    public Collider Collider { get; protected set; }
    public Animator Animator { get; protected set; }
    public ItemState CurrentItemState { get; protected set; }
    public DamageState CurrentDamageState { get; set; }
    protected GameObject MyItemHolder { get; private set; }

	public bool UseCustomContainerName { get { return _useCustomContainerName; } }
	public string CustomContainerName { get { return _customContainerName; } }

    public int SaveID { get; set; }
    public virtual bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; } = false;
    public int GetCurrentContainerLvl { get { return _currentContainerLvl; } }

    /// <summary>
    /// Listeners told about store, equip and destroy; AddPotentialUser keeps the list free of
    /// duplicates.
    /// </summary>
    private List<IItemUser> m_PotentialUsers = new List<IItemUser>();

    public enum DamageState
    {
        Ok,
        Worn,
        Broken,
        _MAX
    };

    public enum ItemState
    {
        STATIC,
        EQUIPPED,
        DROPPED,
        STORED
    }

    /// <summary>
    /// Adds the interaction matching ItemData.DefaultInteracion first, if the item's flags allow
    /// it, then appends every other applicable one not already present, so the default is listed
    /// first. Adds nothing when ReturnInteraction is false, there is no ItemData, the component is
    /// disabled or the item is under a Player. Example: default Consume on an equipable,
    /// consumable, non-carried, non-container item gives Consume, Equip, Pick.
    /// </summary>
    public virtual void GetInteractions(List<Interaction> list)
    {
        if (!ReturnInteraction)
            return;

        if (!_itemData || GetComponentInParent<Player>() != null || !enabled)
            return;

        Interaction equip = new Interaction("Equip", typeof(EquippingActivity), gameObject);
        Interaction pick = new Interaction("Pick", typeof(PickingUpActivity), gameObject);
        Interaction lift = new Interaction("Lift", typeof(CarryingActivity), gameObject);
        Interaction consume = new Interaction("Consume", typeof(ConsumingActivity), gameObject);
        Interaction open = new Interaction("Open", typeof(OpeningItemContainerActivity), gameObject);
        if (ItemData.DefaultInteracion == DefaultInteracion.Equip)
        {
            if (ItemData.IsEquipable)
                list.Add(equip);
        }
        else if (ItemData.DefaultInteracion == DefaultInteracion.Pick)
        {
            if (!ItemData.IsContainer)
            {
                if (ItemData.MustBeCarried)
                    list.Add(lift);
                else
                    list.Add(pick);
            }
        }
        else if (ItemData.DefaultInteracion == DefaultInteracion.Consume)
        {
            if (ItemData.IsConsumable)
                list.Add(consume);
        }
        else if (ItemData.DefaultInteracion == DefaultInteracion.Open)
        {
            if (ItemData.IsContainer)
                list.Add(open);
        }
        else if (ItemData.DefaultInteracion == DefaultInteracion.Carry)
        {
            if (ItemData.MustBeCarried)
                list.Add(lift);
            else
                list.Add(pick);
        }

        // Contains works here because the same Interaction instances created above are compared.
        if (ItemData.IsEquipable && !list.Contains(equip))
            list.Add(equip);

        // Carried items get Lift instead of Pick. This block never offers Pick to a container, so
        // a container only gets Pick when its default interaction is Carry and it is not
        // MustBeCarried.
        if (ItemData.MustBeCarried)
        {
            if (!list.Contains(lift))
                list.Add(lift);
        }
        else if (!list.Contains(pick) && !ItemData.IsContainer)
        {
            list.Add(pick);
        }

        if (ItemData.IsConsumable && !list.Contains(consume))
            list.Add(consume);

        if (ItemData.IsContainer && !list.Contains(open))
            list.Add(open);
    }

    /// <summary>
    /// Ensures an Animator (added disabled), a Rigidbody and a Collider (a BoxCollider if none)
    /// exist before anything else uses them.
    /// </summary>
    protected virtual void Awake()
    {
        Animator = GetComponent<Animator>();
        if (!Animator)
        {
            Animator = gameObject.AddComponent<Animator>();
            Animator.enabled = false;
        }

        Rigidbody = GetComponent<Rigidbody>();
        if (!Rigidbody)
        {
            Rigidbody = gameObject.AddComponent<Rigidbody>();
        }
        // Remembers whether the prefab used Continuous detection; the kinematic states switch it
        // to Discrete, and InitializeDropped restores Continuous only when this is set.
        m_bContinousCollisionDetection = Rigidbody.collisionDetectionMode == CollisionDetectionMode.Continuous;

        Collider = GetComponent<Collider>();
        if (!Collider)
        {
            Collider = gameObject.AddComponent<BoxCollider>();
        }

        // Subclasses that report HasMultipleContainers skip the single container built here.
        if (ItemData.IsContainer && !HasMultipleContainers)
        {
            GenerateContainer();
        }

        if (ItemData.QuestRelated)
        {
            IsQuestRelated = true;
        }
    }

    /// <summary>
    /// Items already parented under an Inventory, or initialized before Start, keep their state
    /// instead of being forced to STATIC.
    /// </summary>
    protected virtual void Start()
    {
        if (GetComponentInParent<Inventory>() == null && !_isInitialized)
            Initialize(ItemState.STATIC);

        SendRequestID();
        // Records the starting parent and pose, which later copies rely on.
        CheckParent();
    }

    protected virtual void OnEnable()
    {
        // Registration follows enable and disable; OnDestroy also unregisters.
        ItemsManager.Instance.AddToBase(this);
    }

    protected virtual void OnDisable()
    {
        ItemsManager.Instance.RemoveFromBase(this);
    }

    /// <summary>
    /// Resets aiming each call and re-applies the ItemData holder offsets. Aiming is true only when
    /// equipped, no GUI window is open, ItemData allows it and the Zoom input is held; the speed
    /// float is 1 while the player runs, else 0.
    /// </summary>
    public virtual void Tick()
    {
        _isAiming = false;
        if (_doIHaveItemHolder)
        {
            MyItemHolder.transform.localPosition = ItemData.EquippedPositionOffset;
            MyItemHolder.transform.localEulerAngles = ItemData.EquippedEulerOffset;
            if (CurrentItemState == ItemState.EQUIPPED)
            {
                if (GUIManager.Instance.IsAnyWindowOpened)
                {
                    Animator.SetBool(_ACIsAimingBoolAnimator, false);
                }
                else
                {
                    _isAiming = ItemData.AllowAiming && SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.Zoom);
                    Animator.SetBool(_ACIsAimingBoolAnimator, _isAiming);
                }
				bool run = Player.Instance.InputBasedMovementController.IsRunning;
				Animator.SetFloat(_ACSpeedFloatAnimator, run ? 1 : 0);
            }
        }
    }

	public virtual void Initialize(ItemState itemState, Vector3 overridePosition)
	{
		Initialize(itemState);
		// Equipped items are snapped to their holder's origin, so the override position is ignored
		// for that state.
		if (itemState != ItemState.EQUIPPED)
		{
			transform.position = overridePosition;
		}
	}

    /// <summary>
    /// CurrentItemState is assigned after the per-state routine, so during that routine it still
    /// holds the previous state.
    /// </summary>
    public virtual void Initialize(ItemState itemState)
    {
        switch (itemState)
        {
            case ItemState.STATIC: InitializeStatic(); break;
            case ItemState.EQUIPPED: InitializeEquipped(); break;
            case ItemState.DROPPED: InitializeDropped(); break;
            case ItemState.STORED: InitializeStored(); break;
        }
        CurrentItemState = itemState;
        // Stops Start from re-initializing the item as STATIC.
        _isInitialized = true;
    }

    protected virtual void InitializeStatic()
    {
        gameObject.SetLayer(_itemLayer, _setItemLayerToChildren);
        if (MyItemHolder != null)
        {
            // Unparents first when the holder is the direct parent, so destroying the holder does
            // not destroy the item with it.
            if (MyItemHolder == transform.parent.gameObject)
            {
                transform.parent = null;
            }

            GameObject.Destroy(MyItemHolder);
            MyItemHolder = null;
            _doIHaveItemHolder = false;
        }

        if (Animator)
            Animator.enabled = false;

        if (Rigidbody)
        {
            if (m_bContinousCollisionDetection)
                Rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            Rigidbody.isKinematic = true;
        }

        if (Collider)
        {
            Collider.enabled = true;
            // Whether a static item is a trigger is chosen per prefab; the dropped state always
            // makes it solid.
            Collider.isTrigger = m_bBecomeTriggerWhenStatic;
        }

        gameObject.SetActive(true);

        SetShadowsVisible(true);
    }

    /// <summary>
    /// Reuses an existing holder or creates one, parents it under the player's Inventory.ItemHolder
    /// with the ItemData offsets, and zeroes the item inside it. The collider is off and the body
    /// kinematic while held, and shadows are off.
    /// </summary>
    protected virtual void InitializeEquipped()
    {
        gameObject.SetLayer(_characterLayer, true);

        if (m_bContinousCollisionDetection)
            Rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
        Rigidbody.isKinematic = true;
        Collider.enabled = false;

        var inv = Player.Instance.GetComponent<Inventory>();

        if (MyItemHolder == null)
            MyItemHolder = new GameObject(name + " holder");
        MyItemHolder.transform.parent = inv.ItemHolder;
        MyItemHolder.transform.localPosition = ItemData.EquippedPositionOffset;
        MyItemHolder.transform.localEulerAngles = ItemData.EquippedEulerOffset;
        _doIHaveItemHolder = true;

        Animator.enabled = true;
        transform.parent = MyItemHolder.transform;

        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;

        gameObject.SetActive(true);

        SetShadowsVisible(false);
        Animator.Rebind();
    }

    /// <summary>
    /// Sets the position before the dropped routine so the physics starts from the override point.
    /// </summary>
    protected virtual void InitializeDropped(Vector3 overridePosition)
    {
        transform.position = overridePosition;
        InitializeDropped();
    }

    protected virtual void InitializeDropped()
    {
        gameObject.SetLayer(_itemLayer, _setItemLayerToChildren);

        // Dropped items live under DynamicsHolder; ShouldBeFrozen and OnUnfrozenByArea test for
        // that parent.
        transform.parent = DynamicsHolder.Instance.transform;

        DestroyHolder();

        // Plays the reset state at normalized time 1 and steps the Animator 0.1 s so the reset
        // pose is applied before the Animator is disabled.
        if (m_bDelayedAnimatorResetRequired)
        {
            Animator.Play("ItemReset", -1, 1f);
            Animator.Update(0.1f);
        }
        Animator.enabled = false;
        Rigidbody.isKinematic = false;
        if (m_bContinousCollisionDetection)
            Rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;

        if (Collider)
        {
            Collider.enabled = true;
            Collider.isTrigger = false;
        }

        gameObject.SetActive(true);

        SetShadowsVisible(true);

        // Player collisions stay off for one second, then ReinstateCollisions re-enables them
        // through the Invoke below.
        Physics.IgnoreCollision(Player.Instance.Collider, Collider, true);
        Invoke("ReinstateCollisions", 1.0f);

        // Returns renderer objects from the in-hand layer to the item layer, if that is
        // configured.
        SetLayerToNotClipping(false);
    }

    /// <summary>
    /// Stored items are kinematic, colliderless and inactive; the Animator is rebound so it starts
    /// clean when equipped again.
    /// </summary>
    protected virtual void InitializeStored()
    {
        DestroyHolder();

        if (m_bDelayedAnimatorResetRequired)
        {
            Animator.Play("ItemReset", -1, 1f);
            Animator.Update(0.1f);
        }

        Animator.Rebind();
        Animator.enabled = false;

        if (m_bContinousCollisionDetection)
            Rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
        Rigidbody.isKinematic = true;
        Collider.enabled = false;

        gameObject.SetActive(false);

        SetShadowsVisible(true);
    }

    public virtual void OnStored(Transform storageTransform)
    {
        // Only storage whose transform is named "Backpack" triggers a copy. The copy uses
        // _lastParent before CheckParent below replaces it with the storage transform, so this
        // order matters.
        if (storageTransform != null && storageTransform.name == "Backpack")
        {
            CheckCreateCopy(_lastParent);
        }
        transform.parent = storageTransform;
        CheckParent();
        transform.localPosition = Vector3.zero;
        Initialize(ItemState.STORED);
        // Frees the spawner cell the item came from.
        WorldItemsRemoveCheck();
        foreach (IItemUser user in m_PotentialUsers)
        {
            user.OnItemStored(this);
        }
    }

    public virtual void OnEquipped()
    {
        // CheckParent runs before the copy here, so the copy uses the parent and pose recorded at
        // this moment.
        CheckParent();
        CheckCreateCopy(_lastParent);
        Initialize(ItemState.EQUIPPED);
        RestartAnimator();
        WorldItemsRemoveCheck();
        foreach (IItemUser user in m_PotentialUsers)
        {
            user.OnItemEquipped(this);
        }
        SetLayerToNotClipping(true);
    }

    /// <summary>
    /// Skipped while the application quits; otherwise it unregisters, removes any holder, may leave
    /// a copy, frees the spawner cell and notifies users.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (QuitManager.GetIsApplicationQuitting)
            return;

        ItemsManager.Instance.RemoveFromBase(this);

        DestroyHolder();
        CheckParent();
        CheckCreateCopy(_lastParent);
        WorldItemsRemoveCheck();
        foreach (IItemUser user in m_PotentialUsers)
        {
            user.OnItemDestroyed(this);
        }
    }

    /// <summary>
    /// Hook called by CheckParent with the previous parent, before the stored parent and pose are
    /// overwritten.
    /// </summary>
    protected virtual void OnChangeParent(Transform lastParent)
    {
    }

    protected virtual void RestartAnimator()
    {
        Animator.enabled = true;
        Animator.Rebind();
    }

    /// <summary>
    /// Ignored while the put-down helper is active; otherwise fires the use trigger and stamps the
    /// time that IsReadyToUse compares against.
    /// </summary>
    public virtual void Use()
    {
        if (GUIItemGrabber.Instance.GetPutDownHelper.IsPuttingDownNow())
            return;

        Animator.SetTrigger(_ACUseItemTriggerAnimator);
        _lastTimeUsed = Time.time;
    }

    public void OnUsageFinished()
    {
        if (ShouldUseDamage)
        {
            OnDamagingUsage();
            ShouldUseDamage = false;
        }
    }

    /// <summary>
    /// Adds iUseCount - 1 because OnDamagingUsage adds the last one; with a count of 5 and
    /// iUseCount 3, the count becomes 7, then 8.
    /// </summary>
    public void OnForcedDamagingUsage(int iUseCount)
    {
        m_iUseCount += iUseCount - 1;
        OnDamagingUsage();
    }

    /// <summary>
    /// Counts one use only for breakable, unbroken, non-immune items and checks the broken
    /// threshold before the worn one. It returns true only when BreakNow destroyed the item; worn
    /// and unchanged results return false.
    /// </summary>
    public virtual bool OnDamagingUsage()
    {
        if (ItemData.CanBeBroken && !IsBroken() && !_immuneToDamage)
		{
			++m_iUseCount;

			if (ItemData.IsBrokenNow(m_iUseCount))
			{
				bool didDiscard = BreakNow();
				if (ItemData.BreakSound != null)
					Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(ItemData.BreakSound);
				return didDiscard;
			}
			else if (ItemData.IsWornNow(m_iUseCount))
			{
				string it = ItemData.AlmostGoneTextID;
				// Items discarded after breaking use their own almost-gone text ID, falling back
				// to the generic one when it is empty.
				if (it == "")
					it = "Item_AlmostBroken";

				// The first switch to Worn always speaks; later worn uses speak only when
				// Utils.Chance(40) passes.
				if (CurrentDamageState != DamageState.Worn)
				{
					CurrentDamageState = DamageState.Worn;
					if (ItemData.DiscardAfterBreak)
						Player.Instance.SpeakAbility.Speak(it);
					else
						Player.Instance.SpeakAbility.Speak("Item_AlmostBroken");
				}
				else if (Utils.Chance(40))
				{
					if (ItemData.DiscardAfterBreak)
						Player.Instance.SpeakAbility.Speak(it);
					else
						Player.Instance.SpeakAbility.Speak("Item_AlmostBroken");
				}

				return false;
			}
		}
		return false;
    }

    public bool IsBroken()
    {
        return CurrentDamageState == DamageState.Broken;
    }

    public bool IsWorn()
    {
        return CurrentDamageState == DamageState.Worn;
    }

    /// <summary>
    /// Inverts ItemData's usage fraction: a UsageNormalized of 0.25 gives 0.75.
    /// </summary>
    public float GetDamageNormalized()
    {
        return 1.0f - ItemData.UsageNormalized(m_iUseCount);
    }

    /// <summary>
    /// Marks the item Broken and holsters it if equipped. Discard-after-break items then leave the
    /// inventory and are destroyed, returning true; others stay, broken, and return false.
    /// </summary>
    protected virtual bool BreakNow()
    {
        CurrentDamageState = DamageState.Broken;

        Inventory inventory = Player.Instance.Inventory;
        if (inventory.EquippedItem == this)
            inventory.HolsterEquippedItem();

        if (ItemData.DiscardAfterBreak)
        {
            string it = ItemData.DiscardTextID;
            if (it == "")
                it = "Item_Gone";

            Player.Instance.SpeakAbility.Speak(it);
            inventory.RemoveItem(this, 1, false);

            Destroy(gameObject);

            return true;
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Item_Broken");
            return false;
        }
    }

    public virtual void OnRepaired()
    {
        CurrentDamageState = DamageState.Ok;
        // Clearing the counter along with the state keeps the next OnDamagingUsage from seeing the
        // old wear.
        m_iUseCount = 0;
    }

    /// <summary>
    /// _lastTimeUsed starts at negative infinity, so the first use is ready at once; with a
    /// cooldown of 2 and a use at 10, the item is ready after 12.
    /// </summary>
    public virtual bool IsReadyToUse()
    {
        return Time.time - _lastTimeUsed > ItemData.UseCooldown;
    }

    public bool IsEquipped()
    {
        return CurrentItemState == ItemState.EQUIPPED;
    }

    public virtual void Open()
    { }

    /// <summary>
    /// Snapshots the world position and rotation but the local scale.
    /// </summary>
    internal ItemDto GetItemDto()
    {
        ItemDto newItemDto = new ItemDto()
        {
            ItemData = this.ItemData,
            Position = transform.position,
            Rotation = transform.rotation,
            Scale = transform.localScale
        };
        return newItemDto;
    }

    /// <summary>
    /// Runs only while no container exists, so repeated calls keep the contents. It adds each
    /// default slot's ItemData Duplicates times and starts at the base capacity; the level methods
    /// add the upgrades.
    /// </summary>
    public void GenerateContainer()
    {
        if (this.ItemContainer != null)
            return;

        this.ItemContainer = new ItemContainer(this.transform, this.ItemData.IsTakeOnly);
        this.ItemContainer.SetImmuneToSeasoneWipe = _itemContainerImmuneToSeason;
        this.ItemContainer.SetMaxCapacity = _containerCapacity;
        foreach (var item in _defaultStoredItems)
        {
            for (int i = 0; i < item.Duplicates; i++)
            {
                this.ItemContainer.AddItemFromData(item.ItemData);
            }
        }
    }

    public void DestroyHolder()
    {
        if (MyItemHolder != null)
        {
            GameObject.Destroy(MyItemHolder);
            MyItemHolder = null;
            _doIHaveItemHolder = false;
        }
    }

    /// <summary>
    /// True moves every renderer object to "ItemInHand"; false restores the item layer only when
    /// _setItemLayerToChildren is set and otherwise leaves layers as they are.
    /// </summary>
    protected void SetLayerToNotClipping(bool b)
    {
        var comps = gameObject.GetComponentsInChildren<Renderer>();
        if (comps == null)
            return;

        foreach (var item in comps)
        {
            if (b)
            {
                item.gameObject.SetLayer(LayerMask.NameToLayer("ItemInHand"), true);
            }
            else if (_setItemLayerToChildren)
            {
                item.gameObject.SetLayer(_itemLayer, true);
            }
        }
    }

    private void ReinstateCollisions()
    {
        Physics.IgnoreCollision(Player.Instance.Collider, Collider, false);
    }

    private void SetShadowsVisible(bool b)
    {
        // Includes inactive children, so stored items keep consistent shadow settings.
        foreach (var child in base.GetComponentsInChildren<Renderer>(true))
        {
            child.shadowCastingMode = b ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    public void AddPotentialUser(IItemUser user)
    {
        if (!m_PotentialUsers.Contains(user))
            m_PotentialUsers.Add(user);
    }

    public void RemovePotentialUser(IItemUser user)
    {
        m_PotentialUsers.Remove(user);
    }

    public virtual void EmptyMultipleContainersWhenPickUp()
    { }

    /// <summary>
    /// Returns -1 at the last level, else the cost of the next entry; with three entries, level 1
    /// returns entry 2's cost and level 2 returns -1.
    /// </summary>
    public int GetCostForLevelIncrease()
    {
        if (_currentContainerLvl == _unlocksContainerLvl.Length - 1)
            return -1;

        return _unlocksContainerLvl[_currentContainerLvl + 1].Cost;
    }
    public void IncreaseLevel()
    {
        _currentContainerLvl++;
        // Capacity is the base plus CapacityIncrease of every entry from 0 through the current
        // level. Base 200 with increases 0, 50 and 100 at level 2 gives 350.
        _currentContainerLvl = Mathf.Clamp(_currentContainerLvl, 0, _unlocksContainerLvl.Length - 1);
        float newVal = _containerCapacity;
        for (int i = 0; i < _currentContainerLvl + 1; i++)
        {
            newVal += _unlocksContainerLvl[i].CapacityIncrease;
        }
        this.ItemContainer.SetMaxCapacity = newVal;
    }
    /// <summary>
    /// Does the same recomputation for an absolute level, clamped into range, and does nothing when
    /// no levels are configured; the loader calls it.
    /// </summary>
    public void SetCurrentLevel(int inLevel)
    {
        if (_unlocksContainerLvl == null || _unlocksContainerLvl.Length == 0)
            return;
        _currentContainerLvl = inLevel;
        _currentContainerLvl = Mathf.Clamp(_currentContainerLvl, 0, _unlocksContainerLvl.Length - 1);
        float newVal = _containerCapacity;
        for (int i = 0; i < _currentContainerLvl + 1; i++)
        {
            newVal += _unlocksContainerLvl[i].CapacityIncrease;
        }
        this.ItemContainer.SetMaxCapacity = newVal;
    }

    public void PlayAudioOnOpen()
    {
        if (_onOpenClips == null || _onOpenClips.Length == 0)
            return;
        // Unity's integer Random.Range excludes the maximum, so any clip index is valid.
        var index = UnityEngine.Random.Range(0, _onOpenClips.Length);
        Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(this._onOpenClips[index]);
    }

    /// <summary>
    /// A copy is made only when savegames are enabled, no load is running, the item still counts as
    /// a scene item, both managers exist, the name lacks Unity's "(Clone)" suffix, and the save
    /// manager does not skip this object.
    /// </summary>
    private void CheckCreateCopy(Transform lastParent)
    {
        if (!Version.Instance.GetVersionData.EnableSavegame)
            return;

        if (SaveFileManager.IsLoading) return;
        if (!IsItemFromScene) return;

        WorldItemsManager worldItemsManager = global::WorldItemsManager.Instance;
        SaveFileManager saveFileManager = SaveFileManager.Instance;
        if (worldItemsManager != null && saveFileManager != null)
        {
            if (((!gameObject.transform.name.Contains("(Clone)"))
            && (!SaveFileManager.Instance.SkipObjectInSaveFile(gameObject))))
            {
                CreateCopyItem(lastParent);
            }
        }
    }

    /// <summary>
    /// Records the first non-null parent, and on each later change calls OnChangeParent with the
    /// old parent before storing the new parent with the current world pose. A later change to no
    /// parent stores null.
    /// </summary>
    protected virtual void CheckParent()
    {
        Transform currentParent = transform.parent;
        if (_lastParent != null)
        {
            if (_lastParent != currentParent)
            {
                OnChangeParent(_lastParent);
                _lastParent = currentParent;
                _posInLastParent = transform.position;
                _rotInLastParent = transform.rotation.eulerAngles;
            }
        }
        else
        {
            if (currentParent != null)
            {
                _lastParent = currentParent;
                _posInLastParent = transform.position;
                _rotInLastParent = transform.rotation.eulerAngles;
            }
        }
    }

    /// <summary>
    /// Does nothing unless GameManager.Instance.Day05.EnableCopyItems is on and copying is not
    /// disabled. The copy gets this item's save string, so it carries the same wear and contents,
    /// and this item's name.
    /// </summary>
    private void CreateCopyItem(Transform lastParent)
    {
        if (!GameManager.Instance.Day05.EnableCopyItems || _disableCreateCopy)
            return;

        string infoForCopy = GiveAdditionalInfoSave();

        GameObject newGO = GameObject.Instantiate(this.ItemData.ItemPrefab.gameObject);
        Item item = newGO.GetComponent<Item>();
        item.ReadAdditionaInfoFromSave(infoForCopy);
        item.IsItemFromScene = true;
        newGO.transform.name = transform.name;
        this.IsItemFromScene = false;
        // SetParent keeps the world pose, then the recorded world pose is applied; the copy stays
        // inactive.
        if (lastParent != null)
            newGO.transform.SetParent(lastParent, true);
        newGO.transform.SetPositionAndRotation(_posInLastParent, Quaternion.Euler(_rotInLastParent));
        newGO.SetActive(false);
        string parentNameString = transform.parent != null ? transform.parent.name : null;
        Debug.Log("Name of created object: " + newGO.name + " ,Time: " + Time.time + " parent of item before: " + parentNameString);
    }

    /// <summary>
    /// Builds content + "&lt;level&gt;" + level + "&lt;broke&gt;" + count, dropping the parts that
    /// do not apply. Content C at level 1 with 3 uses gives "C&lt;level&gt;1&lt;broke&gt;3"; a
    /// breakable non-container gives "&lt;broke&gt;3", because null concatenates as empty.
    /// </summary>
    public virtual string GiveAdditionalInfoSave()
    {
        string saveString = null;
        if (this._itemData.IsContainer)
        {
            GenerateContainer();
            saveString = this.ItemContainer.GetContentInfoInString();
            saveString += LevelSplit + _currentContainerLvl;
        }
        if (this.ItemData.CanBeBroken)
        {
            saveString += BrokeSplit + m_iUseCount;
        }
        return saveString;
    }

    #region ISaveObject implementation
    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public void SetLoadedBySave(bool b = true)
    {
        LoadedBySave = b;
    }

    /// <summary>
    /// Parses the string GiveAdditionalInfoSave builds, from the end. Breakable items first take
    /// the use count after "^" or "&lt;broke&gt;", or the whole non-empty string, then set Broken
    /// or Worn from it unless immune. Containers then split on "&lt;level&gt;". Returns the content
    /// split on '&amp;', or null when there is no container content.
    /// </summary>
    public virtual string[] ReadAdditionaInfoFromSave(string info)
    {
        if (this.ItemData.CanBeBroken && info != null)
        {
            if (info.Contains("^"))
            {
                var idStringAndUseCount = info.Split('^');
                info = idStringAndUseCount[0];
                m_iUseCount = int.Parse(idStringAndUseCount[1]);
            }
            else if (info.Contains(BrokeSplit))
            {
                string[] splitList = { BrokeSplit };
                var words = info.Split(splitList, StringSplitOptions.None);
                m_iUseCount = int.Parse(words[1]);
                info = words[0];
            }
            else if (info != "")
            {
                m_iUseCount = int.Parse(info);
            }

            if (!_immuneToDamage)
            {
                if (ItemData.IsBrokenNow(m_iUseCount))
                {
                    CurrentDamageState = DamageState.Broken;
                }
                else if (ItemData.IsWornNow(m_iUseCount))
                {
                    CurrentDamageState = DamageState.Worn;
                }
            }
        }
        if (this.ItemData.IsContainer)
        {
            GenerateContainer();
            if (!string.IsNullOrEmpty(info))
            {
                string[] splitList = { LevelSplit };
                var words = info.Split(splitList, StringSplitOptions.None);

                // Only the last piece is the level, so extra markers are rejoined into the
                // content: "A<level>B<level>2" yields content "A<level>B" and level "2".
                if (words.Length > 2)
                {
                    string[] newArray = new string[2];
                    newArray[0] = "";
                    for (int i = 1; i < words.Length - 1; i++)
                    {
                        newArray[0] += LevelSplit + words[i];
                    }
                    newArray[0] = words[0] + newArray[0];
                    newArray[1] = words[words.Length - 1];
                    words = newArray;
                }
                this.ItemContainer.SetContainerWithString(words[0]);
                var splitArray = words[0].Split('&');
                if (words.Length > 1)
                {
                    SetCurrentLevel(Utils.GetInt(words[1]));
                }
                return splitArray;
            }
        }
        return null;
    }
    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }
    public virtual void PostLoad()
    {}
    #endregion

    #region WorldItems
    protected void WorldItemsMarkAsHarvested()
    {
        // Marks this item's spawner cell as harvested, if a manager is assigned.
        if (this.WorldItemsManager)
            this.WorldItemsManager.MarkHarvested(SpawnerIndex, SpawnerCellID);
    }

    private void WorldItemsRemoveCheck()
    {
        if (this.WorldItemsManager)
        {
            this.WorldItemsManager.RemoveItemFromPositionInUseFromCloseCells(SpawnerIndex, SpawnerCellID);
            this.WorldItemsManager = null;
        }
    }
    #endregion

    #region IAreaSustainObject implementation
    /// <summary>
    /// Only items under DynamicsHolder that are dropped or still non-kinematic can freeze. Hangable
    /// items freeze only while their body is non-kinematic.
    /// </summary>
    public virtual bool ShouldBeFrozen()
    {
        if (CurrentItemState == ItemState.DROPPED || (Rigidbody != null && !Rigidbody.isKinematic))
        {
            if (transform.parent == DynamicsHolder.Instance.transform)
                return !ItemData.Hangable || (Rigidbody != null && !Rigidbody.isKinematic);
        }
        return false;
    }

    /// <summary>
    /// Freezing turns the item static (kinematic). Unfreezing re-drops only non-hangable items
    /// still under DynamicsHolder.
    /// </summary>
    public virtual void OnFrozenByArea()
    {
        Initialize(ItemState.STATIC);
    }

    public virtual void OnUnfrozenByArea()
    {
        if (transform.parent == DynamicsHolder.Instance.transform && !ItemData.Hangable)
            Initialize(ItemState.DROPPED);
    }
    #endregion

    public virtual void OnCarried()
    { }

    #region privates
    #region serialize
    [SerializeField] private ItemData _itemData;
    [Tooltip("Whether to make this object a trigger when InitializeStatic is called. Trigger will be off for dropping and falling, but will be restored when static is called.")]
    [SerializeField] private bool m_bBecomeTriggerWhenStatic;
    [Tooltip("Some items need to animated themselves back to default configurations.")]
    [SerializeField] private bool m_bDelayedAnimatorResetRequired;
    
    [SerializeField]
    private bool _setItemLayerToChildren = true;
    [Header("This list wont update during runtime")]
    [SerializeField] private List<ItemSlot> _defaultStoredItems = new List<ItemSlot>(20);
    /// <summary>
    /// Base container capacity; the level upgrades are added on top of it.
    /// </summary>
    [SerializeField] private float _containerCapacity = 200;
    #endregion serialize

    #region InitializeFunctionVariables
    /// <summary>
    /// Negative infinity makes IsReadyToUse true before the first use.
    /// </summary>
    protected float _lastTimeUsed = float.NegativeInfinity;
    private bool _isInitialized = false;
    private bool m_bContinousCollisionDetection = false;
    protected int m_iUseCount = 0;
    private bool _immuneToDamage = false;
    /// <summary>
    /// Hashed once so Tick and Use avoid string lookups on the Animator.
    /// </summary>
    protected int _ACSpeedFloatAnimator = Animator.StringToHash("CharacterSpeed");
    protected int _ACUseItemTriggerAnimator = Animator.StringToHash("UseItem");
    protected int _ACIsAimingBoolAnimator = Animator.StringToHash("IsAiming");
    protected bool _doIHaveItemHolder = false;
    /// <summary>
    /// When false, GetInteractions offers nothing.
    /// </summary>
    public bool ReturnInteraction = true;

    private const int _characterLayer = 20;
    private const int _itemLayer = 10;
    #endregion InitializeFunctionVariables

    #region Container Specific
    [SerializeField] private bool _itemContainerImmuneToSeason = false;
    #region Container
    [Header("Container")]
    [SerializeField] private bool _useCustomContainerName;
    [SerializeField] private string _customContainerName;
    [SerializeField] private AudioClip[] _onOpenClips;
    #endregion Container
    #region Safe
    [Header("Fridge")]
    [SerializeField] private ContainerLvlCost[] _unlocksContainerLvl;
    /// <summary>
    /// Index into _unlocksContainerLvl, clamped by IncreaseLevel and SetCurrentLevel;
    /// GetCurrentContainerLvl exposes it and it is saved after "&lt;level&gt;".
    /// </summary>
    private int _currentContainerLvl = 0;
    #endregion Safe
    #endregion Container Specific

    #region Loading
    /// <summary>
    /// Markers in the save string; loading splits on them, so they separate the content, level and
    /// use count.
    /// </summary>
    public const string BrokeSplit = "<broke>";
    public const string LevelSplit = "<level>";
    #endregion Loading
    #endregion privates
}
