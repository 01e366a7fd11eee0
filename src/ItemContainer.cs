/*
 * Tracks what a container holds as a dictionary from live Item instances to counts. Items whose
 * data is stackable share one entry whose count grows; non-stackable items get one entry each with
 * a count of 1. Mutating methods recompute cached mass and space through RefreshMassAndSpace and
 * then invoke OnShouldCheckIt, so nested calls can raise that callback several times for one
 * operation. Capacity is the base capacity times a modifier, and free space is checked against the
 * cached total. GetContentInfoInString writes a '&'-separated text form that
 * SetContainerWithString parses back, destroying the current contents first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ItemContainer
{
    /// <summary>
    /// Base capacity before the modifier; with the default 200 and a modifier of 1.5,
    /// GetMaxCapacity and DeltaSpace both work from 300.
    /// </summary>
    private float _maxCapacity = 200;
    private float _customCapacityMod = 1;
    /// <summary>
    /// Raised at the end of nearly every add, remove, clear or load, including from inside other
    /// methods here, so listeners must tolerate repeated calls.
    /// </summary>
    public Action OnShouldCheckIt;
    /// <summary>
    /// For a stackable ItemData there is normally a single key whose value is the stack size; a
    /// non-stackable entry always maps to 1.
    /// </summary>
    public Dictionary<Item, int> ContainedItems { get; private set; }
    private Transform m_Transform;
    private bool m_bTakeOnly;
    private bool _immuneToSeasonWipe = false;

    public Transform GetTransform()
    {
        return m_Transform;
    }

    /// <summary>
    /// Cached totals, only written by RefreshMassAndSpace, so they go stale if ContainedItems
    /// changes without a refresh.
    /// </summary>
    private float m_fTotalMass { get; set; }
    private float m_fTotalSpace { get; set; }

    /// <summary>
    /// Changes only the base value; cached space is not refreshed, so DeltaSpace reflects the new
    /// capacity straight away.
    /// </summary>
    public float SetMaxCapacity
    {
        set
        {
            _maxCapacity = value;
        }
    }
    public float GetMaxCapacity
    {
        get
        {
            return _maxCapacity * _customCapacityMod;
        }
    }

    public bool GetImmuneToSeasonWipe
    {
        get
        {
            return _immuneToSeasonWipe;
        }
    }
    public bool SetImmuneToSeasoneWipe
    {
        set
        {
            _immuneToSeasonWipe = value;
        }
    }

    public float GetTotalMass() { return m_fTotalMass; }
    public float GetTotalSpace() { return m_fTotalSpace; }
    public bool IsTakeOnly() { return m_bTakeOnly; }

    public float SetCustomCapacityMod
    {
        set
        {
            _customCapacityMod = value;
        }
    }

    public ItemContainer(Transform myTransform, bool bTakeOnly)
    {
        m_Transform = myTransform;
        m_bTakeOnly = bTakeOnly;
        ContainedItems = new Dictionary<Item, int>();
    }
    /// <summary>
    /// Drops all entries without destroying their game objects, unlike RemoveAllItems; the caller
    /// stays responsible for those objects.
    /// </summary>
    public void Clear()
    {
        ContainedItems.Clear();
        
        RefreshMassAndSpace();

        OnShouldCheckIt?.Invoke();
    }
    /// <summary>
    /// Rebuilds the other container's contents here from ItemData and counts alone, spawning fresh
    /// instances; the source container is left as it is.
    /// </summary>
    public void AddItemsFromContainer(ItemContainer container)
    {
        foreach (var element in container.ContainedItems)
        {
            AddItemsFromData(element.Key.ItemData, element.Value);
        }

        RefreshMassAndSpace();

        OnShouldCheckIt?.Invoke();
    }
    /// <summary>
    /// Adds one unit and returns the instance that now holds it, or null when itemData is null.
    /// </summary>
    public Item AddItemFromData(ItemData itemData)
    {

        if (itemData == null)
            return null;
        Item spawnedItem = null;

        Item existingItem = GetItemByData(itemData);
       

        // The stack is incremented with bDontDestroySourceItem set because the source passed in is
        // the stored key itself; without it AddItem would destroy the stack's own object.
        if (existingItem && existingItem.ItemData.IsStackable)
        {
            AddItem(existingItem, 1, true);
            spawnedItem = existingItem;
        }
        else
        {
            // Both non-stackables and the first unit of a new stack get a freshly instantiated
            // prefab.
            Item newItem = MonoBehaviour.Instantiate(itemData.ItemPrefab);
            AddItem(newItem);

            spawnedItem = newItem;
        }

        RefreshMassAndSpace();

        OnShouldCheckIt?.Invoke();

        return spawnedItem;
    }
    public void AddItemsFromData(ItemData itemData, int iQuantity)
    {
        for (int i = 0; i < iQuantity; i++)
        {
            AddItemFromData(itemData);
        }

        OnShouldCheckIt?.Invoke();
    }
    /// <summary>
    /// Stackable items merge into an existing stack by adding iQuantity; a non-stackable item is
    /// stored once with count 1 and iQuantity is ignored. An item already present as a key is not
    /// added again.
    /// </summary>
    public void AddItem(Item item, int iQuantity = 1, bool bDontDestroySourceItem = false)
    {
        if (item.ItemData.IsStackable)
        {
            Item existingItem = GetItemByData(item.ItemData);
            if (existingItem)
            {
                ContainedItems[existingItem] += iQuantity;

                if (!bDontDestroySourceItem)
                {
                    // The incoming object is redundant once its quantity is merged into the
                    // existing stack.
                    MonoBehaviour.Destroy(item.gameObject);
                }
                else
                {
                    // When the source object is kept, equipable items are still told they were
                    // stored under this container's transform.
                    if(item.ItemData.IsEquipable && item.ItemData.IsStackable)
                    {
                        item.OnStored(m_Transform);
                    }
                }
            }
            else
            {
                if (!ContainedItems.ContainsKey(item))
                {
                    ContainedItems.Add(item, iQuantity);
                    item.OnStored(m_Transform);
                }
            }
        }
        else
        {
            if (!ContainedItems.ContainsKey(item))
            {
                ContainedItems.Add(item, 1);
                item.OnStored(m_Transform);
            }
        }
        RefreshMassAndSpace();

        OnShouldCheckIt?.Invoke();
    }

    /// <summary>
    /// delta is current minus target: holding 2 with a target of 5 gives -3, so three units are
    /// added; holding 5 with a target of 2 removes three. The info string is applied only to newly
    /// added units, and for stackables each call returns the same stack instance, so that one item
    /// reads the info repeatedly.
    /// </summary>
    public void SetNumberOfItemsWithInfo(ItemData itemData, int quantity, string info)
    {
        int delta = GetNumberOfItems(itemData) - quantity;
        if (delta < 0) // Have not enough
        {
            int k = Mathf.Abs(delta);
            for (int i = 0; i < k; i++)
            {
                Item item = AddItemFromData(itemData);
                item.ReadAdditionaInfoFromSave(info);
            }
        }
        else if (delta > 0) // Have too much
        {
            int howMuchToDiscard = delta;
            RemoveItemsByData(itemData, howMuchToDiscard);
        }

        OnShouldCheckIt?.Invoke();
    }
    public void SetNumberOfItems(ItemData itemData, int quantity)
    {
        int delta = GetNumberOfItems(itemData) - quantity;
        if (delta < 0) // Have not enough
        {
            int k = Mathf.Abs(delta);
            for (int i = 0; i < k; i++)
            {
                AddItemFromData(itemData);
            }
        }
        else if (delta > 0) // Have too much
        {
            int howMuchToDiscard = delta;
            RemoveItemsByData(itemData, howMuchToDiscard);
        }

        OnShouldCheckIt?.Invoke();
    }
    /// <summary>
    /// Only the first entry matching the data is removed and destroyed, whatever its stackability:
    /// a whole stack, but just one instance of a non-stackable item.
    /// </summary>
    public void RemoveAndDestroyAllItemsByData(ItemData data)
    {
        Item existingItem = GetItemByData(data);

        if(existingItem == null)
            return;

        {
            if (ContainedItems.ContainsKey(existingItem))
            {
                ContainedItems.Remove(existingItem);
                MonoBehaviour.Destroy(existingItem.gameObject);
            }
        }

        RefreshMassAndSpace();

        OnShouldCheckIt?.Invoke();
    }
    /// <summary>
    /// Removes one unit from the first matching entry; does nothing when no entry matches.
    /// </summary>
    public void RemoveItemByData(ItemData data)
    {
        Item existingItem = GetItemByData(data);

        if (existingItem)
        {
            RemoveItem(existingItem);
        }

        OnShouldCheckIt?.Invoke();
    }
    /// <summary>
    /// Decrements the count and drops the key once it reaches zero or below, so removing 5 from a
    /// stack of 3 empties it. Only stackable objects are destroyed here; a removed non-stackable
    /// object stays alive for the caller.
    /// </summary>
    public void RemoveItem(Item item, int iQuantity = 1, bool bDontDestroyItem = false)
    {
        if (ContainedItems.ContainsKey(item))
        {
            ContainedItems[item] -= iQuantity;

            if (ContainedItems[item] <= 0)
            {
                ContainedItems.Remove(item);

                if (item.ItemData.IsStackable && !bDontDestroyItem)
                    MonoBehaviour.Destroy(item.gameObject);
            }
        }

        RefreshMassAndSpace();

        OnShouldCheckIt?.Invoke();
    }

    /// <summary>
    /// Each pass removes one unit from whichever entry matches first, so asking for more than is
    /// held simply runs out of matches.
    /// </summary>
    public void RemoveItemsByData(ItemData data, int duplicates)
    {
        for (int i = 0; i < duplicates; i++)
        {
            RemoveItemByData(data);
        }

        RefreshMassAndSpace();

        OnShouldCheckIt?.Invoke();
    }
    /// <summary>
    /// Unlike Clear, destroys every stored game object before emptying the dictionary.
    /// </summary>
    public void RemoveAllItems()
    {

        foreach (var pair in ContainedItems)
        {
            if (pair.Key != null && pair.Key.gameObject != null)
                MonoBehaviour.Destroy(pair.Key.gameObject);
        }
        ContainedItems.Clear();

        RefreshMassAndSpace();

        OnShouldCheckIt?.Invoke();
    }

    /// <summary>
    /// First in Dictionary enumeration order, which the collection does not tie to insertion order.
    /// </summary>
    public ItemData GetFirstItemDataFromDictionary()
    {
        if (ContainedItems.Count == 0)
            return null;

        foreach (var pair in ContainedItems)
        {
            return pair.Key.ItemData;
        }

        return null;
    }
    public Item GetFirstItemFromDictionary()
    {
        if (ContainedItems.Count == 0)
            return null;

        foreach (var pair in ContainedItems)
        {
            return pair.Key;
        }

        return null;
    }
    public List<ItemData> GetListOfItemsData()
    {
        List<ItemData> list = new List<ItemData>();
        foreach (var pair in ContainedItems)
        {
            list.Add(pair.Key.ItemData);
        }

        return list;
    }

    /// <summary>
    /// Returns keys only, so a stack appears once regardless of its count.
    /// </summary>
    public List<Item> GetlIstOfItems()
    {
        List<Item> list = new List<Item>();
        foreach (var pair in ContainedItems)
        {
            list.Add(pair.Key);
        }

        return list;
    }
    /// <summary>
    /// With capacity 200, used space 190 and item size 3, floor(10 / 3) = 3 units fit, so a count
    /// of 4 returns false.
    /// </summary>
    public bool IsEnoughSpaceForItems(ItemData data, int count = 1)
    {
        return GetMaxItemCountToReceive(data) >= count;
    }

    /// <summary>
    /// When used space exceeds capacity, DeltaSpace is negative and so is this result.
    /// </summary>
    public int GetMaxItemCountToReceive(ItemData data)
    {
        return Mathf.FloorToInt(DeltaSpace() / data.Size);
    }

    public float DeltaSpace()
    {
        // Uses the cached space total, which for the player's inventory also includes the equipped
        // item.
        return (_maxCapacity * _customCapacityMod) - GetTotalSpace();
    }

    /// <summary>
    /// Clamps a requested discard to the count held under that exact instance: asking for 5 with 3
    /// held yields 3.
    /// </summary>
    public void LimitDiscardedItems(Item item, int howMany, out int actuallyDiscardedItems)
    {
        actuallyDiscardedItems = howMany;

        int numberOfItems = GetNumberOfItems(item);

        if (actuallyDiscardedItems > numberOfItems)
        {
            actuallyDiscardedItems = numberOfItems;
        }
    }
    public bool IsItemStoredInContainer(ItemData itemData)
    {
        foreach (var pair in ContainedItems)
        {
            if ((pair.Key.ItemData == itemData))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Sums counts over every entry of that data and stops once the truncated amount is reached;
    /// 2.9 is treated as 2. With no matching entry it returns false even for an amount of zero.
    /// </summary>
    public bool Contains(ItemData itemData, float fAmount)
    {
        int n = 0;
        foreach (var pair in ContainedItems)
        {
            if ((pair.Key.ItemData == itemData))
            {
                n += pair.Value;
                if (n >= (int)fAmount)
                    return true;
            }
        }

        return false;
    }

    public bool IsItemStoredInContainer(Item item)
    {
        foreach (var pair in ContainedItems)
        {
            if ((pair.Key == item))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The new dictionary shares the same Item objects; capacity, modifier, season-wipe flag and
    /// callback are not copied, and the cached totals stay zero until refreshed.
    /// </summary>
    public ItemContainer Clone()
    {
        return new ItemContainer(m_Transform, IsTakeOnly())
        {
            ContainedItems = new Dictionary<Item, int>(ContainedItems),
        };
    }
    public int GetNumberOfItems(Item item)
    {
        int n = 0;
        if (ContainedItems.ContainsKey(item))
        {
            n = ContainedItems[item];
        }

        return n;
    }
    public int GetNumberOfAllItems()
    {
        int n = 0;
        foreach (var key in ContainedItems.Keys)
        {
            n += ContainedItems[key];
        }

        return n;
    }
    /// <summary>
    /// Counts across all entries with this data, so several non-stackable instances each add 1.
    /// </summary>
    public int GetNumberOfItems(ItemData data)
    {
        int n = 0;
        foreach (var pair in ContainedItems)
        {
            if ((pair.Key.ItemData == data))
            {
                n += pair.Value;
            }
        }

        return n;
    }

    /// <summary>
    /// Writes entries as name|info|count joined by '&amp;', for example A||3&amp;B|x|1, where info
    /// is empty for stackables and taken from GiveAdditionalInfoSave otherwise. An empty container
    /// yields "emptyContainer", which SetContainerWithString recognizes.
    /// </summary>
    public string GetContentInfoInString()
    {
        string s = null;
        foreach (var pair in ContainedItems)
        {
            string moreInfo = (pair.Key.ItemData.IsStackable ? "" : pair.Key.GiveAdditionalInfoSave());

            s += string.Format("{0}|{1}|{2}&", pair.Key.ItemData.Name, moreInfo, pair.Value);
        }

        if (string.IsNullOrEmpty(s))
        {
            s = "emptyContainer";
            return s;
        }

        // Drops the trailing '&' left by the last entry.
        s = s.Remove(s.Length - 1);

        return s;
    }

    public Item GetItemByData(ItemData data)
    {
        foreach (var pair in ContainedItems)
        {
            if ((pair.Key.ItemData == data))
            {
                return pair.Key;
            }
        }
        return null;
    }
    public void GetItemsByData(ItemData data, ref List<Item> list)
    {
        foreach (var pair in ContainedItems)
        {
            if ((pair.Key.ItemData == data))
            {
                list.Add(pair.Key);
            }
        }
    }

    public bool IsEmpty()
    {
        return ContainedItems.Count == 0;
    }
    /// <summary>
    /// Totals are mass and size times count per entry; size 2 with count 3 adds 6 to space. Needs
    /// Player.Instance to be set whenever this runs.
    /// </summary>
    public void RefreshMassAndSpace()
    {
        m_fTotalMass = 0;
        m_fTotalSpace = 0;
        foreach (var pair in ContainedItems)
        {
            m_fTotalMass += pair.Key.ItemData.Mass * pair.Value;
            m_fTotalSpace += pair.Key.ItemData.Size * pair.Value;
        }

        var inventory = Player.Instance.Inventory;

        // The player's equipped item takes space but not mass in the inventory that owns it.
        if (inventory.IsMyItemContainer(this))
        {
            var equippedItem = inventory.EquippedItem;
            if (equippedItem != null)
            {
                m_fTotalSpace += equippedItem.ItemData.Size;
            }
        }
    }


    /// <summary>
    /// A separate format of name,count pairs joined by ':' with no per-item info; an empty
    /// container yields an empty string.
    /// </summary>
    public string GetSaveData()
    {
        string allInfo = "";

        foreach (var pair in ContainedItems)
        {
            allInfo += pair.Key.ItemData.name + "," + pair.Value + ":";
        }

        if (allInfo.Length == 0)
        {
            return "";
        }

        return allInfo.Substring(0, allInfo.Length - 1);
    }

    /// <summary>
    /// A null or empty string leaves the contents untouched; any other input first destroys all
    /// current items and then rebuilds from the GetContentInfoInString format.
    /// </summary>
    public void SetContainerWithString(string info)
    {
        if(string.IsNullOrEmpty(info)) 
        {
            OnShouldCheckIt?.Invoke();
            return;
        }

        RemoveAllItems();

        if (info == "emptyContainer")
        {
            OnShouldCheckIt?.Invoke();
            return;
        }

        // Replaces the '&' directly after these markers so the split below does not cut that
        // item's info into a separate record.
        info = info.Replace("<Gramophone>False&", "<Gramophone>False^");
        info = info.Replace("<Gramophone>True&", "<Gramophone>True^");

        string[] sep = info.Split('&');
        if (sep.Length != 0)
        {
            for (int i = 0; i < sep.Length; ++i)
            {
                string[] sInfo = sep[i].Split('|');
                
                // A record with more than three fields adds exactly one item: the name and
                // trailing count are dropped and the middle fields are rejoined, so N|a|b|1 passes
                // a|b to the item.
                if (sInfo.Length > 3) // it is animal with color
                {
                    Utils.DebugRed("it is animal");
                    ItemData data = SaveFileManager.Instance.GetItemDataByString(sInfo[0]);
                    Item newItem = AddItemFromData(data);

                    List<string> list = sInfo.ToList();

                    list.RemoveAt(0); //remove name 
                    list.RemoveAt(list.Count - 1); // remove duplicates

                    string tmp = null;
                    foreach (var element in list)
                    {
                        tmp += element + "|";
                    }

                    tmp = tmp.Remove(tmp.Length - 1, 1);

                    newItem.ReadAdditionaInfoFromSave(tmp);
                    continue;
                }

                // Normal record: field 2 is the count and field 1 is the info, applied to each new
                // unit when it is not empty.
                int duplicates = Utils.StringToInt(sInfo[2]);
                string additionalInfo = sInfo[1];
                ItemData itemData = SaveFileManager.Instance.GetItemDataByString(sInfo[0]);
                for (int j = 0; j < duplicates; j++)
                {
                    Item newItem = AddItemFromData(itemData);

                    if (!string.IsNullOrEmpty(additionalInfo))
                    {
                        newItem.ReadAdditionaInfoFromSave(additionalInfo);
                    }

                }
            }
        }

        OnShouldCheckIt?.Invoke();
    }

    /// <summary>
    /// Lists each entry's object name, data name and count, one per line, and tolerates destroyed
    /// keys.
    /// </summary>
    public string GetDebugItemsData()
    {
        string s = "";

        foreach (var pair in ContainedItems)
        {
            if (pair.Key != null)
            {
                s += pair.Key.name + " " + pair.Key.ItemData.name + "  " + pair.Value + "\n";
            }
            else
            {
                s += "null  "+ pair.Value+"\n";
            }
        }

        return s;
    }
}
