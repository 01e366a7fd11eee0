/*
 * Wraps an ItemContainer as a physical pile that the player can open, pick or lift, that gives or
 * takes items, and that is saved and restored as a string. Emptiness is checked a frame late:
 * Start and the container's OnShouldCheckIt event register the stack with ItemStackManager, whose
 * Update calls CheckItemStackEmpty. An empty permanent stack is hidden; any other closes the
 * container window, notifies a parent ISlotSnapper and destroys itself. A stack destroyed away
 * from DynamicsHolder leaves an inactive copy under its last parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemStack : MonoBehaviour, IInteractive, ISaveObject, IAreaSustainObject
{
    #region Editor

    [SerializeField]
    private string _itemStackName = "Item stack";
    [SerializeField]
    private ItemData _storedItemData = null;
    /// <summary>
    /// Capacity in the container's size units; copied into the container in Awake and divided by an
    /// item's Size in GetMaxItemCountToReceive.
    /// </summary>
    [SerializeField]
    private float m_fMaxCapacity = 100f;
    [SerializeField]
    private int _itemsStartCount;
    [SerializeField]
    private int _itemsPerPackage = 5;
    /// <summary>
    /// When set, an empty stack is hidden instead of destroyed, still offers interactions, and
    /// SetFrozen leaves its Rigidbody alone.
    /// </summary>
    [SerializeField]
    private bool m_bPermanent;
    [SerializeField]
    private bool m_bDynamic;
    [SerializeField]
    private Vector3 m_vSpacing = Vector3.one;
    [SerializeField]
    private int m_iPattern;
    [SerializeField]
    private bool m_bLiftable = false;
    [SerializeField]
    private bool m_bCanBeLiftedWithFork = false;

    [SerializeField]
    private AudioClip[] m_acTransferClips;
    [SerializeField]
    private GameObject m_DestroyFX;

    [NonSerialized]
    private Renderer[] m_Renderers;

    [NonSerialized]
    private Collider[] m_Colliders;

    public bool ReturnInteraction = true;

    /// <summary>
    /// Shared by every stack: while true, GetInteractions offers nothing on any of them.
    /// </summary>
    public static bool ms_bGlobalLock = false;

    private ItemContainer _itemContainer;

    private const bool _debugMode = false;

    [TextArea(30, 30)]
    [SerializeField]
    private string _debugLog;

    #endregion

    #region Properties

    public Rigidbody Rigidbody { get; private set; }
    public Collider Collider { get; private set; }

    public ItemContainer ItemContainer => _itemContainer;

    public ItemData StoredItemData => _storedItemData;
    public string ItemStackName => _itemStackName;
    public int ItemsPerPackage => _itemsPerPackage;
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }
    public Transform LastParent { get; set; }

    public bool IsCopyDone { get; set; }
    public float MaxCapacity => m_fMaxCapacity;

    #endregion

    #region Unity

    void Awake()
    {
        Rigidbody = GetComponent<Rigidbody>();
        Collider = GetComponent<Collider>();

        // Start adds the starting items to this container, so it has to exist by the end of Awake.
        if(_itemContainer == null)
        {
            _itemContainer = new ItemContainer(transform, false);
        }

        _itemContainer.SetMaxCapacity = m_fMaxCapacity;
        // A change the container flags is answered by registering with ItemStackManager, which
        // runs CheckItemStackEmpty in its next Update rather than at once.
        _itemContainer.OnShouldCheckIt += () =>
        {
            ItemStackManager.Instance.CheckItemStackEmpty(this);
        };

        // Gathered once; SetVisible and SetupForTransport work only on these arrays, so children
        // added later are not affected.
        m_Renderers = GetComponentsInChildren<Renderer>();
        m_Colliders = GetComponentsInChildren<Collider>();
    }

    void Start()
    {
        LastParent = transform.parent;

        // Ignore player collision
        Physics.IgnoreCollision(Player.Instance.Collider, Collider, true);
        // After two seconds ReinstateCollisions turns player collision back on.
        Invoke("ReinstateCollisions", 2f);

        if (_itemsStartCount > 0)
        {
            AddItems(_storedItemData, _itemsStartCount);
        }

        SendRequestID();

        // Check in the next frame
        ItemStackManager.Instance.CheckItemStackEmpty(this);
    }

    /// <summary>
    /// Called from ItemStackManager.Update; a non-empty stack is made visible again, which restores
    /// a permanent stack hidden by an earlier OnEmptied.
    /// </summary>
    public void CheckItemStackEmpty()
    {
        if (_itemContainer.IsEmpty())
        {
            OnEmptied();
        }
        else
        {
            SetVisible(true);
        }
    }
    
    void OnDestroy()
    {
        CheckCreateCopy();
    }

    #endregion

    #region Copy

    /// <summary>
    /// Runs from OnDestroy except while the application quits. A stack whose LastParent is not
    /// DynamicsHolder leaves an inactive prefab copy with the same name, position and rotation
    /// under that parent; IsCopyDone stops a second copy for the same stack.
    /// </summary>
    public void CheckCreateCopy()
    {
        if (QuitManager.GetIsApplicationQuitting)
        {
            return;
        }

        // Moved
        if (LastParent != DynamicsHolder.Instance.transform && IsCopyDone == false)
        {
            // The prefab is looked up by ItemStackName in the Stack category, spawned under this
            // transform and then reparented to LastParent.
            GameObject temp = Instantiate(SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName(ItemStackName, "Stack"), transform);
            temp.transform.SetParent(LastParent);
            temp.name = transform.name;
            temp.transform.position = transform.position;
            temp.transform.rotation = transform.rotation;
            temp.SetActive(false);
            IsCopyDone = true;
        }
    }

    #endregion

    #region Item interaction

    public void GetInteractions(List<Interaction> list)
    {
        // Needs ReturnInteraction set and the global lock off; a permanent stack offers
        // interactions even when empty. Open is always added, followed by Lift for liftable stacks
        // or Pick otherwise.
        if (ReturnInteraction && ms_bGlobalLock == false)
        {
            if (m_bPermanent || _itemContainer.IsEmpty() == false) // If there is something in - possible to take it out
            {
                list.Add(new Interaction("Open", typeof(OpeningItemContainerActivity), gameObject));
                if (m_bLiftable)
                {
                    list.Add(new Interaction("Lift", typeof(CarryingActivity), gameObject));
                }
                else
                {
                    list.Add(new Interaction("Pick", typeof(PickingUpActivity), gameObject));
                }
            }
        }
    }

    #endregion

    #region Util
    public void Randomize()
    {
        transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f));
        transform.localScale *= UnityEngine.Random.Range(0.8f, 1.2f);
    }

    /// <summary>
    /// Whole items of this data that fit in the full capacity, ignoring current content: capacity
    /// 100 and Size 30 gives 3.33, floored to 3.
    /// </summary>
    public int GetMaxItemCountToReceive(ItemData data)
    {
        return Mathf.FloorToInt(m_fMaxCapacity / data.Size);
    }

    /// <summary>
    /// Add items to container
    /// </summary>
    public void AddItems(ItemData data, int duplicates)
    {
        _itemContainer.AddItemsFromData(data, duplicates);
        // Adding to a hidden permanent stack shows it at once instead of waiting for the manager's
        // check.
        if (m_bPermanent && IsVisible == false)
        {
            SetVisible(true);
        }
    }

    public int GetNumberOfItems(ItemData itemData)
    {
        return _itemContainer.GetNumberOfItems(itemData);
    }

    /// <summary>
    /// Smaller of ItemsPerPackage and the stored count: with 5 per package, 12 stored gives 5 and 3
    /// stored gives 3.
    /// </summary>
    public int GetNumberOfItemsInNextPackage()
    {
        if(ItemsPerPackage <= ItemContainer.GetNumberOfItems(StoredItemData))
        {
            return ItemsPerPackage;
        }

        return ItemContainer.GetNumberOfItems(StoredItemData);        
    }

    /// <summary>
    /// Removes up to duplicates of the stored data one at a time, skipping once none is left, so
    /// asking for more than exist just empties it. Here the stack counts as emptied when none of
    /// the stored data remains, even if other data is still inside.
    /// </summary>
    public void RemoveItems(int duplicates)
    {
        for (int i = 0; i < duplicates; i++)
        {
            if (_itemContainer.IsItemStoredInContainer(_storedItemData))
            {
                _itemContainer.RemoveItemByData(_storedItemData);
            }
        }
        if(_itemContainer.GetNumberOfItems(_storedItemData) == 0)
        {
            OnEmptied();
        }

    }

    /// <summary>
    /// Same one-by-one removal for any data, but the stack counts as emptied only when the
    /// container holds no items at all.
    /// </summary>
    public void RemoveItems(ItemData itemData, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            if (_itemContainer.IsItemStoredInContainer(itemData))
            {
                _itemContainer.RemoveItemByData(itemData);
            }
        }
        if (_itemContainer.GetNumberOfAllItems() == 0)
        {
            OnEmptied();
        }
    }

    /// <summary>
    /// Permanent stacks are only hidden. Others close the container window, let a parent
    /// ISlotSnapper release this object and are destroyed, which runs CheckCreateCopy through
    /// OnDestroy.
    /// </summary>
    private void OnEmptied()
    {
        if (m_bPermanent)
        {
            SetVisible(false);
        }
        else
        {
            GUIManager.Instance.GUIContainerWindow.Close();
            ISlotSnapper slotSnaper = GetComponentInParent<ISlotSnapper>();
            if(slotSnaper != null)
            {
                slotSnaper.OnObjectRemoved(gameObject);
            }            
            Destroy(gameObject);
        }
    }

    private void ReinstateCollisions()
    {
        Physics.IgnoreCollision(Player.Instance.Collider, Collider, false);
    }

    /// <summary>
    /// Renderers and colliders switch together, so a hidden stack can neither be seen nor hit.
    /// </summary>
    private void SetVisible(bool b)
    {
        IsVisible = b;
        foreach (Renderer r in m_Renderers)
        {
            r.enabled = b;
        }
        foreach (Collider co  in m_Colliders)
        {
            co.enabled = b;
        }
    }

    private bool IsVisible { get; set; }

    /// <summary>
    /// Temporarily when in hand or on ground
    /// </summary>
    public void SetupForTransport(Transform tTransportParent)
    {
        // A null parent leaves the stack untouched. Otherwise it keeps its world pose, its
        // colliders become triggers and its body turns kinematic, so it follows the new parent
        // instead of being moved by physics.
        if (tTransportParent != null)
        {
            transform.SetParent(tTransportParent, true);
            foreach (Collider co in m_Colliders)
            {
                co.isTrigger = true;
            }
            Rigidbody.isKinematic = true;
        }
    }

    public void SetFrozen(bool b)
    {
        if (!m_bPermanent)
        {
            Rigidbody.isKinematic = b;
        }
    }

    public bool IsFrozen()
    {
        return Rigidbody.isKinematic;
    }

    public void InitDropped()
    {
        Rigidbody.useGravity = true;
        Rigidbody.isKinematic = false;
    }
    public bool IsDynamic => m_bDynamic;
    
    /// <summary>
    /// A stack with no stored data accepts any data; otherwise only that exact data.
    /// </summary>
    public bool CanTakeItem(ItemData data)
    {
        if(_storedItemData == null)
        {
            return true;
        }
        return _storedItemData == data; 
    }

    public void OnFireStarted()
    {
        GetComponent<Collider>().enabled = false;
        Rigidbody.isKinematic = true;
        Rigidbody.useGravity = false;
    }

    /// <summary>
    /// Collider and physics come back first, then the stack is treated as emptied, so a
    /// non-permanent stack is destroyed and a permanent one hidden.
    /// </summary>
    public void OnFireFinished()
    {
        GetComponent<Collider>().enabled = true;
        Rigidbody.isKinematic = false;
        Rigidbody.useGravity = true;
        OnEmptied();
    }

    #endregion

    #region Function

    public void AddTemporaryCollisionReaction(float fLifeTime, bool bDestroyOnCollision, Collider colToIgnore)
    {
        gameObject.AddComponent<TemporaryCollisionReaction>().Init(fLifeTime, bDestroyOnCollision, colToIgnore);
    }

    /// <summary>
    /// When the hit collider or its parent carries an Item whose data is a container, each data
    /// here is moved into that item's container, capped by what it can receive: 8 stored against
    /// room for 5 moves 5 and leaves 3.
    /// </summary>
    public void OnCollisionExternalCall(Collision collision)
    {
        bool bDestroy = false;

        Item hitItem = collision.collider.GetComponent<Item>();

        if(hitItem == null && collision.collider.transform.parent != null)
        {
            hitItem = collision.collider.transform.parent.GetComponent<Item>();
        }

        if (hitItem != null && hitItem.ItemData.IsContainer)
        {
            List<ItemData> datas = ItemContainer.GetListOfItemsData();
            int count;
            int put;
            int moved = 0;
            for (int i = 0; i < datas.Count; i++)
            {
                count = GetNumberOfItems(datas[i]);
                if(count > 0)
                {
                    put = hitItem.ItemContainer.GetMaxItemCountToReceive(datas[i]);
                    if (count > put)
                    {
                        count = put;
                    }
                    hitItem.ItemContainer.AddItemsFromData(datas[i], count);
                    ItemContainer.RemoveItemsByData(datas[i], count);
                    moved += count;
                }                
            }
            // The transfer effect plays only when something moved and m_DestroyFX is assigned,
            // with a random clip from m_acTransferClips.
            if(moved > 0)
            {
                bDestroy = true;
            }
        }

        if (bDestroy && m_DestroyFX)
        {
            GameObject temp = Instantiate(m_DestroyFX);
            temp.transform.position = transform.position;
            ParticleSystem[] particles = temp.GetComponentsInChildren<ParticleSystem>();
            foreach(ParticleSystem p in particles)
            {
                p.Play();
            }
            temp.GetComponentInChildren<AudioSource>().PlayOneShot(m_acTransferClips[UnityEngine.Random.Range(0, m_acTransferClips.Length)]);
        }
        // Destroyed whenever nothing is left, whether or not this collision moved anything.
        if(ItemContainer.GetNumberOfAllItems() == 0)
        {
            Destroy(gameObject);
        }
    }
    #endregion

    #region ISaveObject

    /// <summary>
    /// Saved as stored data name, container content and kinematic flag joined by '&amp;'; on load
    /// the middle parts are rejoined, so content holding '&amp;' survives the round trip.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        if (_itemContainer == null)
        {
            return null;
        }
        string contentString = _itemContainer.GetContentInfoInString();

        string dataName = null;
        if(_storedItemData != null)
        {
            dataName = _storedItemData.name;
        }

        string isKinematic = this.GetComponent<Rigidbody>().isKinematic.ToString();
        contentString = dataName + "&" + contentString + "&" + isKinematic;

        return contentString;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }


    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Reverses GiveAdditionalInfoSave: the first part selects the stored data, the last is taken
    /// as the kinematic flag only if it parses as a bool, and the parts between are rejoined with
    /// '&amp;' for the container. For "Hay&amp;a&amp;b&amp;True" that gives Hay, kinematic true and
    /// content "a&amp;b".
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        string[] temp = info.Split('&');

        if (temp[0] != null)
        {
            _storedItemData = SaveFileManager.Instance.GetItemDataByString(temp[0]);
        }

        temp = temp.Skip(1).ToArray();

        bool kinematicConverted;
        bool success = Boolean.TryParse(temp[temp.Length - 1], out kinematicConverted);
        if(success)
        {
            GetComponent<Rigidbody>().isKinematic = kinematicConverted;
            temp = temp.Take(temp.Length - 1).ToArray();
        }

        string ContentInfo = Utils.GetStringFromArrayWithBetween(temp, "&");
        _itemContainer.SetContainerWithString(ContentInfo);

        return null;        
    }

    public void PostLoad()
    {
        
    }
    #endregion

    #region IAreaSustainObject

    public string GetCategoryOfObjectDataBase()
    {
        return "Stack";
    }

    public bool HasAnyContent()
    {
        return (_itemContainer.IsEmpty() == false);
    }

    public bool CanBeLiftedWithFork()
    {
        return m_bCanBeLiftedWithFork;
    }

    /// <summary>
    /// An area freezes only stacks whose body is still non-kinematic.
    /// </summary>
    public bool ShouldBeFrozen()
    {
        return !IsFrozen();
    }

    public void OnFrozenByArea()
    {
        SetFrozen(true);
    }

    /// <summary>
    /// Unfreezing is applied only while the stack sits directly under DynamicsHolder.
    /// </summary>
    public void OnUnfrozenByArea()
    {
        // stack is not in hand - we can unfreze it
        if (transform.parent == DynamicsHolder.Instance.transform)
        {            
            SetFrozen(false);
        }
    }

    /// <summary>
    /// Editor-set spacing and pattern, exposed through IAreaSustainObject.
    /// </summary>
    public Vector3 GetSpacing => m_vSpacing;

    public int GetPattern => m_iPattern;
    #endregion
}
