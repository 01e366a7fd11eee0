/*
 * Holds the player's carried items: a backpack whose item container stores most items, plus one
 * equipped item held in hand with a behaviour component added for it. Adding, removing, equipping,
 * holstering and dropping go through the backpack container, and most of these then recompute the
 * carried weight. That weight feeds the overburden speed multipliers and the cached weight text.
 * Number keys 1 to 5 trigger quick-bar slots, which equip, holster or consume the first unbroken
 * matching item. The carrying limit is a base weight scaled by age, apathy, alcohol and game-mode
 * multipliers, plus a sum of per-object bonuses.
 */
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    /// <summary>
    /// These curves map the weight over the limit to a movement speed multiplier, on foot and on a
    /// bike, and are evaluated only while overburdened.
    /// </summary>
    [SerializeField] private AnimationCurve m_cOverburdenMultiplier;
    [SerializeField] private AnimationCurve m_cOverburdenMultiplierBike;

    /// <summary>
    /// These multiply the base carrying limit in GetMaxCarriedWeight; AlcoholCarryMul counts only
    /// while the player is drunk.
    /// </summary>
    public float OldAgeMul { get; set; } = 1.0f;
    public float ApathyMul { get; set; } = 1.0f;
    public float AlcoholCraveMul { get; set; } = 1.0f;
    public float AlcoholCarryMul { get; set; } = 1.0f;

    [SerializeField] float m_fMaxCarriedWeight = 30.0f;
    /// <summary>
    /// RefreshCarriedWeight recomputes this from the equipped item's mass plus the backpack's total
    /// mass; it stays stale until a refreshing method runs.
    /// </summary>
    private float m_fCarriedWeight;
    [Tooltip("Max weight of a single item to pick up. To prevent from lifting absurdly heavy objects.")]
    [SerializeField] float m_fMaxMassToPickUp = 20.0f;
    
    [Header("")]
    [SerializeField] private Transform _itemHolder;
    public Transform ItemHolder { get => _itemHolder; }

    [SerializeField] private AdditionalItemHolder _additionalItemHolder;
    public AdditionalItemHolder AdditionalItemHolder { get => _additionalItemHolder; }

    [SerializeField] Item _backpack;

    /// <summary>
    /// The item in hand is kept outside the backpack container, so counts and weights add it
    /// separately.
    /// </summary>
    [SerializeField] Item _equippedItem;
    public Item EquippedItem { get => _equippedItem; }
    public Item Backpack { get => _backpack; }

    public bool IsEquippedItemHidden { get; private set; }

    [Header("Random sounds for item manipulations")]
    [SerializeField] private AudioClip[] m_RandomUseSounds = default;

    #region Behaviour

    /// <summary>
    /// This component is added to this GameObject for the current equipped item and destroyed when
    /// that item is forgotten, deleted or dropped.
    /// </summary>
    private ItemHoldingBehaviour _itemHoldingBehaviour;

    #endregion

    /// <summary>
    /// Cached "carried / max" text rebuilt by RefreshCarriedWeight; the max part is truncated to an
    /// integer.
    /// </summary>
    private string m_sWeightStats = "0.0 / 30.0";    

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
            UseQuickItem(0);

        if (Input.GetKeyDown(KeyCode.Alpha2))
            UseQuickItem(1);

        if (Input.GetKeyDown(KeyCode.Alpha3))
            UseQuickItem(2);

        if (Input.GetKeyDown(KeyCode.Alpha4))
            UseQuickItem(3);

        if (Input.GetKeyDown(KeyCode.Alpha5))
            UseQuickItem(4);

        // Holstering needs an equipped item and no open GUI window; the number keys above have no
        // window check.
        if (EquippedItem && 
            !GUIManager.Instance.IsAnyWindowOpened &&
            SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Holster))
            HolsterEquippedItem();
    }

    /// <summary>
    /// Each container entry pairs an item with its count, and the backpack gets that many items
    /// built from the item's data.
    /// </summary>
    public void AddItemsFromContainer(ItemContainer itemContainer)
    {
        if (itemContainer == null)
            return;

        foreach (var item in itemContainer.ContainedItems)
        {
            AddItemsToInventory(item.Key.ItemData, item.Value);
        }
    }

    public bool IsItemInBackpack(ItemData itemData)
    {
        return _backpack.ItemContainer.IsItemStoredInContainer(itemData);
    }

    /// <summary>
    /// Adds an existing item instance; the other overloads build new items from data instead.
    /// </summary>
    public void AddItemToInventory(Item item, int duplicates = 1)
    {
        _backpack.ItemContainer.AddItem(item, duplicates);
        RefreshCarriedWeight();
    }

    public Item AddItemToInventory(ItemData itemData)
    {
        var addedItem = _backpack.ItemContainer.AddItemFromData(itemData);        
        RefreshCarriedWeight();
        return addedItem;
    }

    /// <summary>
    /// Adds one item at a time, so carried weight is recomputed after each one; a zero or negative
    /// count adds nothing.
    /// </summary>
    public void AddItemsToInventory(ItemData itemData, int duplicates)
    {
        for (int i = 0; i < duplicates; i++)
        {
            AddItemToInventory(itemData);
        }
    }

    public void AddItemsToInventory(Ingredient ing)
    {
        // The fractional amount is truncated toward zero, so 2.7 adds 2 items.
        AddItemsToInventory(ing._itemData, (int) ing._fAmount);
    }

    /// <summary>
    /// Unlike the add methods, these removals do not recompute carried weight themselves.
    /// </summary>
    public void RemoveItem(Item item, int iQuantity, bool bDontDestroyItem)
    {
        _backpack.ItemContainer.RemoveItem(item, iQuantity, bDontDestroyItem);
    }

    public void RemoveItem(ItemData itemData, int iQuantity)
    {
        _backpack.ItemContainer.RemoveItemsByData(itemData, iQuantity);
    }

    /// <summary>
    /// If the backpack holds enough of the data, the truncated amount is removed from it; otherwise
    /// the equipped item is destroyed instead.
    /// </summary>
    public void OnItemUsedUp(ItemData data, float fAmount)
    {
        if (Contains(data, fAmount))
        {
            RemoveItem(data, (int) fAmount);
        }
        else
        {
            DeleteEquippedItem();
        }
    }

    /// <summary>
    /// A single dropped item reuses its instance when it is equipped, unstackable or the last of
    /// its stack; otherwise a fresh copy is spawned from the prefab, so the stacked instance stays
    /// in the container. Larger quantities go into a new item-stack object. Returns the single
    /// dropped item, or null for stacks, for a zero quantity or when there is no stack prefab.
    /// </summary>
    public Item DropItem(Item item, int iQuantity, bool bAndRemoveFromMyContainer)
    {
        if (iQuantity == 1)
        {
            Item ret = null;
            if (EquippedItem != null && EquippedItem == item)
            {
                ret = item;
            }
            else if (!item.ItemData.IsStackable || _backpack.ItemContainer.GetNumberOfItems(item.ItemData) == 1)
            {
                ret = item;
            }
            else
            {
                ret = UnityEngine.Object.Instantiate(item.ItemData.ItemPrefab);
            }

            if (bAndRemoveFromMyContainer)
                _backpack.ItemContainer.RemoveItem(item, iQuantity, true);

            // The dropped item appears at the hand holder's position.
            Vector3 droppedPosition = ItemHolder.position;
            ret.Initialize(Item.ItemState.DROPPED, droppedPosition);
            return ret;
        }
        else if (iQuantity != 0 && item.ItemData.ItemStackPrefab != null)
        {   // Create item stacks

            var itemStack = UnityEngine.Object.Instantiate(item.ItemData.ItemStackPrefab);

            Vector3 droppedPosition = Player.Instance.Inventory.ItemHolder.position;
            itemStack.transform.position = droppedPosition;
            // The stack is thrown along the camera's forward direction at 2 units per second.
            itemStack.Rigidbody.velocity = CameraController.Instance.transform.forward * 2.0f;
            
            // A stack object with no stored data is randomized first. The dropped items are then
            // added to it and removed from the backpack whatever bAndRemoveFromMyContainer says.
            if (null == itemStack.StoredItemData)
                itemStack.Randomize();

            itemStack.AddItems(item.ItemData, iQuantity);
            _backpack.ItemContainer.RemoveItem(item, iQuantity, true);

            return null;
        }

        return null;
    }

    /// <summary>
    /// success is false when no item with this data is in the backpack; otherwise RemoveItemByData
    /// runs and the weight is recomputed.
    /// </summary>
    public void FindAndDestroyItemInBackpack(ItemData itemData, out bool success)
    {
        success = true;

        if (IsItemInBackpack(itemData))
        {
            _backpack.ItemContainer.RemoveItemByData(itemData);
            RefreshCarriedWeight();
        }
        else
        {
            success = false;
        }
    }

    public Item FindItem(ItemData data)
    {
        return _backpack.ItemContainer.GetItemByData(data);
    }
    public void FindItems(ItemData data, ref List<Item> list)
    {
        _backpack.ItemContainer.GetItemsByData(data, ref list);
    }

    public bool IsItemEquipped(Item item)
    {
        if (EquippedItem != null && EquippedItem == item)
        {
            return true;
        }

        return false;
    }

    public bool IsItemEquipped(ItemData data)
    {
        if (EquippedItem != null && EquippedItem.ItemData == data)
        {
            return true;
        }

        return false;
    }

    public int GetNumberOfItemsInBackpack(ItemData itemData)
    {
        return _backpack.ItemContainer.GetNumberOfItems(itemData);
    }
   
    /// <summary>
    /// The equipped item counts as one more: 3 in the backpack plus an equipped item of the same
    /// data gives 4. GetNumberOfItemsInBackpack leaves it out.
    /// </summary>
    public int GetNumberOfItems(ItemData itemData)
    {
        return _backpack.ItemContainer.GetNumberOfItems(itemData) + (IsItemEquipped(itemData) ? 1 : 0);
    }

    /// <summary>
    /// Because this uses the count that includes the equipped item, an equipped item meets an
    /// amount of 1 even when the backpack is empty.
    /// </summary>
    public bool HasItem(ItemData itemData, int iAmount)
    {
        return GetNumberOfItems(itemData) >= iAmount;
    }

    /// <summary>
    /// Re-equipping the same item does nothing, and a different current item goes back into the
    /// backpack before the swap. The new item is not taken out of the backpack here;
    /// TryToAutoEquipItem and UseQuickItem remove it after calling this.
    /// </summary>
    public void Equip(Item item)
    {
        var oldEquippedItem = _equippedItem;

        if (oldEquippedItem)
        {
            if (oldEquippedItem == item)
                return;

            AddItemToInventory(oldEquippedItem, 1);

            ForgetEquippedItem();
        }

        _equippedItem = item;

        item.OnEquipped();
        
        // The behaviour type is resolved by its Name alone through Type.GetType, then added as a
        // component and initialized with the item.
        _itemHoldingBehaviour = (ItemHoldingBehaviour)gameObject.AddComponent(System.Type.GetType(item.ItemHoldingBehaviourType.Name));
        _itemHoldingBehaviour.Initialize(item);

        RefreshCarriedWeight();

        GUIManager.Instance.RefreshAllWindows();

        PlayRandomSound();

        // A worn breakable item makes the player speak a warning; an empty text ID falls back to
        // the generic key.
        if (item.ItemData.CanBeBroken && item.IsWorn())
        {
            string message = item.ItemData.AlmostGoneTextID;
            if (message == "")
                message = "Item_AlmostBroken";
            Player.Instance.SpeakAbility.Speak(message);
        }

        _backpack.ItemContainer.RefreshMassAndSpace();

        var currentActivity = Player.Instance.CurrentActivity;
        if (currentActivity != null)
        {
            currentActivity.OnItemEquipped();
        }
    }

    /// <summary>
    /// Applies the item to the physiology iCount times but does not remove it; UseQuickItem removes
    /// it afterwards. A ConsumableItem component sets the alcohol carry and armor multipliers, and
    /// the carry multiplier only counts while the player is drunk.
    /// </summary>
    public void Consume(Item item, int iCount)
    {
        Debug.Log("Inventory.Consume " + iCount);
        for (int i = 0; i < iCount; i++)
        {
            Player.Instance.Physiology.Consume(item);            
        }

        ConsumableItem ci = item.GetComponent<ConsumableItem>();
        if(ci != null)
        {
            AlcoholCarryMul = ci.CarriedWeightMul;
            Player.Instance.Health.AlcoholArmorMul = ci.AlcoholArmorMul;
        }

        GUIManager.Instance.RefreshAllWindows();

        RefreshCarriedWeight();
    }

    public void TryToAutoEquipItem(ItemData data)
    {
        // Equipable data is refused while the equipped slot is hidden in the inventory GUI.
        if (data.IsEquipable && GUIManager.Instance.Inventory.IsEquippedSlotVisible() == false)
            return;

        List<Item> items = new List<Item>();
        FindItems(data, ref items);
        if (items.Count == 0)
            return;

        // The first unbroken match in list order is used; if every match is broken, the player
        // says so and nothing is equipped.
        Item firstNonBroken = null;
        foreach(var item in items)
        {
            if (item.IsBroken() == false)
            {
                firstNonBroken = item;
                break;
            }
        }

        if (firstNonBroken == null)
        {
            Player.Instance.SpeakAbility.Speak("Item_CannotEquipBroken");
            return;
        }

        // Equipping is skipped while swimming. With more than one item in a stack, a fresh
        // instance is equipped and one item is removed from the stack, so the stacked object stays
        // in the backpack. A single or unstackable item is equipped itself and then removed
        // without being destroyed.
        if (data.IsEquipable && Player.Instance.GetComponent<SubmersionChecker>().IsSwimming == false)
        {
            if (data.IsStackable)
            {
                int itemsInBackpack = GetNumberOfItemsInBackpack(data);

                if (itemsInBackpack == 1)
                {
                    Equip(firstNonBroken);
                    RemoveItem(firstNonBroken, 1, true);
                }
                else if (itemsInBackpack > 1)
                {
                    Item itemToEquip = UnityEngine.Object.Instantiate(data.ItemPrefab);
                    Equip(itemToEquip);
                    RemoveItem(firstNonBroken, 1, true);
                }
                else
                {
                    UnityEngine.Debug.Log("Exception: inventory equipping zero items");
                }
            }
            else
            {
                Equip(firstNonBroken);
                RemoveItem(firstNonBroken, 1, true);
            }

            Refresh();
            if (GUIManager.Instance.Inventory.IsOpened)
                GUIManager.Instance.Inventory.Refresh();
        }
    }
    
    /// <summary>
    /// The quick-bar slot is ignored while the player is dead or sleeping, or when the slot is
    /// empty. Pressing the slot of the equipped data holsters that item. Otherwise the first
    /// unbroken match is equipped as in TryToAutoEquipItem, or consumed and removed once if it is
    /// consumable.
    /// </summary>
    public void UseQuickItem(int idx)
    {
        if (Player.Instance.IsDead() || Player.Instance.Physiology.IsSleeping)
            return;

        ItemData data = GUIManager.Instance.Inventory.GetQuickBarItemData(idx);

        if (null == data)
            return;

        if (data.IsEquipable && GUIManager.Instance.Inventory.IsEquippedSlotVisible() == false)
            return;
        
        GUIItemGrabber.Instance.Clear();
        if (data.IsEquipable && IsItemEquipped(data))
        {
            HolsterEquippedItem();
            GUIManager.Instance.GUIItemContextMenu.Close();

            if (GUIManager.Instance.Inventory.IsOpened)
                GUIManager.Instance.Inventory.Refresh();
        }
        else
        {
            List<Item> items = new List<Item>();
            FindItems(data, ref items);
            if (items.Count == 0)
                return;

            Item firstNonBroken = null;
            foreach (var item in items)
            {
                if (item.IsBroken() == false)
                {
                    firstNonBroken = item;
                    break;
                }
            }

            if (firstNonBroken == null)
            {
                Player.Instance.SpeakAbility.Speak("Item_CannotEquipBroken");
                return;
            }
            
            if (data.IsEquipable)
            {                
                if (Player.Instance.GetComponent<SubmersionChecker>().IsSwimming == false)
                {
                    if (data.IsStackable)
                    {
                        int itemsInBackpack = GetNumberOfItemsInBackpack(data);
                        
                        if (itemsInBackpack == 1)
                        {
                            Equip(firstNonBroken);
                            RemoveItem(firstNonBroken, 1, true);
                        }
                        else if (itemsInBackpack > 1)
                        {
                            Item itemToEquip = UnityEngine.Object.Instantiate(data.ItemPrefab);
                            Equip(itemToEquip);
                            RemoveItem(firstNonBroken, 1, true);
                        }
                        else
                        {
                            UnityEngine.Debug.Log("Exception: inventory equipping zero items");
                        }
                    }
                    else
                    {
                        Equip(firstNonBroken);
                        RemoveItem(firstNonBroken, 1, true);
                    }

                    GUIManager.Instance.GUIItemContextMenu.Close();

                    if (GUIManager.Instance.Inventory.IsOpened)
                        GUIManager.Instance.Inventory.Refresh();
                }
            }
            else if (data.IsConsumable)
            {
                Consume(firstNonBroken, 1);
                RemoveItem(firstNonBroken, 1, true);

                GUIManager.Instance.GUIItemContextMenu.Close();

                if (GUIManager.Instance.Inventory.IsOpened)
                    GUIManager.Instance.Inventory.Refresh();
            }
        }

        GUIQuickItems.Instance.Refresh();
    }

    /// <summary>
    /// The hidden flag is stored even with no equipped item, but only an existing item is
    /// deactivated.
    /// </summary>
    internal void HideEquippedItem(bool hide)
    {
        IsEquippedItemHidden = hide;

        if (EquippedItem)
            EquippedItem.gameObject.SetActive(!IsEquippedItemHidden);
    }
    
    /// <summary>
    /// Equips a new instance made from the data's prefab; nothing is taken from the backpack.
    /// </summary>
    public Item Equip(ItemData itemData)
    {
        Item item = UnityEngine.Object.Instantiate(itemData.ItemPrefab);
        Equip(item);
        RefreshCarriedWeight();
        return item;
    }

    /// <summary>
    /// The item goes back into the backpack before the hand is released.
    /// </summary>
    public void HolsterEquippedItem()
    {
        if (EquippedItem)
        {
            var oldEquippedItem = EquippedItem;
            AddItemToInventory(oldEquippedItem, 1);
            ForgetEquippedItem();
        }
    }

    /// <summary>
    /// Empties the backpack and destroys the equipped item only when asked; the null-conditional
    /// lets this run when GUIManager has no instance.
    /// </summary>
    public void Clear(bool clearEquippedItem = false)
    {
        _backpack.ItemContainer.RemoveAllItems();
        if (clearEquippedItem)
            DeleteEquippedItem();

        GUIManager.Instance?.RefreshAllWindows();        

        RefreshCarriedWeight();
    }

    /// <summary>
    /// Releases the hand without destroying the item object, unlike DeleteEquippedItem: the item's
    /// holder is destroyed and the holding behaviour removed.
    /// </summary>
    public void ForgetEquippedItem()
    {
        if (_equippedItem)
        {
            _equippedItem.DestroyHolder();            
            _equippedItem = null;
        }
        if (_itemHoldingBehaviour)
        {
            UnityEngine.Object.Destroy(_itemHoldingBehaviour);
            _itemHoldingBehaviour = null;
        }

        _backpack.ItemContainer.RefreshMassAndSpace();

        RefreshCarriedWeight();
    }

    /// <summary>
    /// Destroys the equipped item's GameObject; carried weight is recomputed only when a holding
    /// behaviour was also present.
    /// </summary>
    public void DeleteEquippedItem()
    {
        if (_equippedItem)
        {
            UnityEngine.Object.Destroy(_equippedItem.gameObject);
            _equippedItem = null;
            if (_itemHoldingBehaviour)
            {
                UnityEngine.Object.Destroy(_itemHoldingBehaviour);
                _itemHoldingBehaviour = null;
                RefreshCarriedWeight();
            }
        }
    }

    /// <summary>
    /// The item is unhidden first so it is active when set to the dropped state, and then the slot
    /// is cleared.
    /// </summary>
    public void DropEquippedItem()
    {
        if (!_equippedItem)
        {
            UnityEngine.Debug.Log("Tried to drop item while no item was equipped");
            return;
        }

        HideEquippedItem(false);
        _equippedItem.Initialize(Item.ItemState.DROPPED);
        UnityEngine.Object.Destroy(_itemHoldingBehaviour);
        _equippedItem = null;
        GUIManager.Instance.RefreshAllWindows();

        RefreshCarriedWeight();
    }

    public void Refresh()
    {
        RefreshCarriedWeight();
    }

    /// <summary>
    /// Sums the equipped and backpack masses, then formats them, so 12.34 carried with a limit of
    /// 30.9 gives "12.3 / 30". The comma replacement keeps a dot in locales that write decimals
    /// with a comma.
    /// </summary>
    private void RefreshCarriedWeight()
    {
        m_fCarriedWeight = 0.0f;

        if (_equippedItem)
            m_fCarriedWeight += _equippedItem.ItemData.Mass;

        m_fCarriedWeight += _backpack.ItemContainer.GetTotalMass();

        m_sWeightStats = string.Format("{0:F1}", m_fCarriedWeight) + " / " + (int)GetMaxCarriedWeight();
        m_sWeightStats = m_sWeightStats.Replace(",", ".");
    }

    /// <summary>
    /// Skipped while a save is loading; the integer Random.Range excludes its upper bound, so any
    /// clip in m_RandomUseSounds can be picked.
    /// </summary>
    public void PlayRandomSound()
    {
        if (SaveFileManager.IsLoading)
            return;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_RandomUseSounds[UnityEngine.Random.Range(0, m_RandomUseSounds.Length)]);
    }

    /// <summary>
    /// The curve input is the excess over the limit: 35 carried with a 30 limit evaluates the curve
    /// at 5. At or under the limit the multiplier is 1.
    /// </summary>
    public float GetMovementSpeedMul()
    {
        float mul = m_fCarriedWeight - GetMaxCarriedWeight();
        if (IsOverBurden())
        {
            return m_cOverburdenMultiplier.Evaluate(mul);
        }

        return 1.0f;
    }

    public float GetBikeMovementSpeedMul()
    {
        float mul = m_fCarriedWeight - GetMaxCarriedWeight();
        if (IsOverBurden())
        {
            return m_cOverburdenMultiplierBike.Evaluate(mul);
        }

        return 1.0f;
    }

    public string GetWeightStats()
    {
        return m_sWeightStats;
    }

    public bool Contains(ItemData itemData, float fAmount)
    {
        return _backpack.ItemContainer.Contains(itemData, fAmount);
    }

    /// <summary>
    /// The test is strictly greater, so carrying exactly the limit is not overburdened.
    /// </summary>
    public bool IsOverBurden()
    {
        float max = GetMaxCarriedWeight();

        return m_fCarriedWeight > max;
    }
    public float MaxMassToPickUp { get => m_fMaxMassToPickUp; }

    private float m_fMaxCarriedWeightModifiersSum = 0;
    /// <summary>
    /// The base weight is multiplied by every multiplier and the bonus sum is then added, so 30 ×
    /// 0.8 with all other multipliers at 1, plus a bonus of 5, gives 29.
    /// </summary>
    public float GetMaxCarriedWeight()
    {
        return m_fMaxCarriedWeight * OldAgeMul * ApathyMul * AlcoholCraveMul * CustomModeManager.Instance.GetCapacityMulti * GetAlcoholCarryMul() + m_fMaxCarriedWeightModifiersSum;
    }

    private Dictionary<GameObject, float> m_fMaxCarriedWeightModifiers = new Dictionary<GameObject, float>();

    /// <summary>
    /// Each GameObject gives one bonus, and adding again for the same object keeps the first value.
    /// The sum is rebuilt, but the cached weight text is not refreshed.
    /// </summary>
    public void AddMaxCarriedWeightBonus(GameObject go, float fValue)
    {
        if (m_fMaxCarriedWeightModifiers.ContainsKey(go) == false)
        {
            m_fMaxCarriedWeightModifiers.Add(go, fValue);
        }

        RefreshMaxCarriedWeight();
    }

    public void RemoveMaxCarriedWeightBonus(GameObject go)
    {
        m_fMaxCarriedWeightModifiers.Remove(go);
        RefreshMaxCarriedWeight();
    }

    private void RefreshMaxCarriedWeight()
    {
        m_fMaxCarriedWeightModifiersSum = 0.0f;
        foreach (var kv in m_fMaxCarriedWeightModifiers)
        {
            m_fMaxCarriedWeightModifiersSum += kv.Value;
        }
    }

    /// <summary>
    /// AlcoholCarryMul applies only while the player is drunk; otherwise the multiplier is 1.
    /// </summary>
    private float GetAlcoholCarryMul()
    {
        if (!Player.Instance.IsDrunk)
            return 1.0f;

        return AlcoholCarryMul;
    }

    public bool IsMyItemContainer(ItemContainer ic)
    {
        return _backpack.ItemContainer == ic;
    }
}
