/*
 * Holds one customer's order on a bar tray: the ordered items, a readiness flag per entry, and the
 * models placed on it. GenerateOrder fills the order from a BarMenu, sized by the customer NPC's
 * reputation value, and CheckOrder opens the order window. PutOn marks a matching entry ready and
 * animates its model onto a free food, drink or smoke point. OnServed and OnCanceled report back
 * to the assigned BarCustomer, and OnConsumption removes eaten entries and models. GetSaveData and
 * SetupFromData write and read a tagged text form of the tray's placement, order, readiness and
 * placed models.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarOrderTray : MonoBehaviour, IInteractive
{
    public int OrderCount { get { return m_Order.Count; } }

    /// <summary>
    /// Sum of ordered item prices, rebuilt by GenerateOrder.
    /// </summary>
    public int TotalOrderValue { get; set; }
    public int TipOrderValue { get; set; }

    [Header("Structure")]
    [SerializeField]
    Transform[] m_tFoodPoints;
    [SerializeField]
    Transform[] m_tDrinkPoints;
    [SerializeField]
    Transform[] m_tSmokePoints;
    [SerializeField]
    GameObject m_Cutlery;
    [SerializeField]
    GameObject m_AlcoholGlass;
    [SerializeField]
    GameObject m_AlcoholGlassMedium;

    [Header("Audio")]
    [SerializeField]
    AudioSource m_AS;
    [SerializeField]
    AudioClip[] m_acClips;

    BarCustomer m_Customer;
    public BarCustomer Customer { get { return m_Customer; } }

    List<ItemData> m_Order = new List<ItemData>();
    /// <summary>
    /// Index-aligned with m_Order. It is null until an order with at least one entry is generated
    /// or loaded.
    /// </summary>
    bool[]         m_bReadiness;

    /// <summary>
    /// Models in flight onto the tray, advanced every frame in Update.
    /// </summary>
    List<CraftingSlot.VisualItem>   m_VisualItems  = new List<CraftingSlot.VisualItem>();

    public ItemData GetOrderEntry( int idx )
    {
        return m_Order[idx];
    }
    public bool IsOrderEntryReady( int idx )
    {
        return m_bReadiness[idx];
    }

    public void GetInteractions( List<Interaction> list)
    {
        list.Add(new Interaction("Bar_CheckOrder", gameObject, CheckOrder));
    }

    #region Order Managemenet

    void Update()
    {
        foreach (var vi in m_VisualItems)
        {
            vi.Update(Time.smoothDeltaTime);
        }
    }

    void CheckOrder()
    {
        // An empty order makes the customer react instead of opening the window. The flag passed
        // is whether the time pass mode is nonzero.
        if (m_Order.Count == 0)
        {
            Customer.OnUnableToOrderAnything(TimeController.Instance.TimePassMode != 0);
            return;
        }

        GUIManager.Instance.OpenBarOrderTrayWindow(this);
    }

    public void AssignCustomer(BarCustomer bc)
    {
        m_Customer = bc;
        // The link runs both ways, so the customer can reach its tray.
        m_Customer.OrderTray = this;
    }

    public void Clear()
    {
        m_Order.Clear();
        m_bReadiness = null;
        TotalOrderValue = TipOrderValue = 0;
        m_Cutlery.SetActive(false);
        m_AlcoholGlass.SetActive(false);
        m_AlcoholGlassMedium.SetActive(false);

        // Destroys every model on every point, so a new order starts on an empty tray.
        for (int i = 0; i < m_tFoodPoints.Length; i++)
            Utils.DestroyChildrenOf(m_tFoodPoints[i]);
        for (int i = 0; i < m_tDrinkPoints.Length; i++)
            Utils.DestroyChildrenOf(m_tDrinkPoints[i]);
        for (int i = 0; i < m_tSmokePoints.Length; i++)
            Utils.DestroyChildrenOf(m_tSmokePoints[i]);
    }

    public void Kill()
    {
        // Unlinks the customer before the tray's object is destroyed.
        m_Customer.OrderTray = null;
        m_Customer = null;
        Destroy(gameObject);
    }

    public void GenerateOrder( BarMenu menu )
    {
        // An empty menu leaves the previous order untouched, because Clear is only reached after
        // this check.
        if (menu.IsEmpty() == true)
            return;

        Clear();
        
        // The customer NPC's reputation threshold sets how many items to aim for.
        int iRemains = m_Customer.NPC.MinBarReputationToCome;

        int iDrinks = 1;
        int iFood = 1;

        int iDrinksCount = menu.GetEntriesCount(ConsumableType.Liquid);
        int iFoodCount = menu.GetEntriesCount(ConsumableType.Food);

        // With a target of 1 or less, one of the two starting items is dropped at random.
        if (iDrinks + iFood > iRemains)
        {
            if (Utils.Chance(50))
                iFood = 0;
            else
                iDrinks = 0;
        }

        // Grows the order to the target. Half the time food is added while there are fewer than
        // two food items, otherwise a drink. For a target of 4, two items are added to the
        // starting 1 drink and 1 food.
        while (iDrinks + iFood < iRemains)
        {
            if (Utils.Chance(50))
            {
                if (iFood < 2)
                    iFood++;
                else
                    iDrinks++;
            }
            else
                iDrinks++;
        };

        // Caps the order at three drinks and two food items.
        if (iDrinks > 3)
            iDrinks = 3;
        if (iFood > 2)
            iFood = 2;

        // The menu's entry count per type also caps each count and can bring both to zero. The
        // fallback below then orders a single drink, or failing that a single food item.
        if (iFood > iFoodCount)
            iFood = iFoodCount;
        if (iDrinks > iDrinksCount)
            iDrinks = iDrinksCount;

        if (iFood == 0 && iDrinks == 0)
        {
            if(iDrinksCount > 0)
                iDrinks = 1;
            else if (iFoodCount > 0)
                iFood = 1;
        }

        for (int i = 0; i < iDrinks; i++)
        {
            bool IsPotentialGift;
            // Passes the NPC's potential gifts and the order built so far. A null result is
            // skipped, so the order can end with fewer drinks than iDrinks.
            ItemData id = menu.GetRandomEntry(ConsumableType.Liquid, m_Customer.NPC.PotentialGifts, m_Order, out IsPotentialGift);

            if (id != null)
            {
                m_Order.Add(id);
                TotalOrderValue += id.Price;

                // Each potential gift adds (reputation - 1) × 10 to the tip. A threshold of 3 adds
                // 20.
                if (IsPotentialGift)
                    TipOrderValue += (m_Customer.NPC.MinBarReputationToCome - 1) * 10;

                menu.RemoveItemData(id, 1000);
            }
        }

        for (int i = 0; i < iFood; i++)
        {
            bool IsPotentialGift;
            ItemData id = menu.GetRandomEntry(ConsumableType.Food, m_Customer.NPC.PotentialGifts, m_Order, out IsPotentialGift);
            if (id != null)
            {
                m_Order.Add(id);
                TotalOrderValue += id.Price;

                if (IsPotentialGift)
                    TipOrderValue += (m_Customer.NPC.MinBarReputationToCome - 1) * 10;

                menu.RemoveItemData(id, 1000);
            }
        }

        // A smoke item is added only for an NPC with LikeSmoke, and only when the menu has entries
        // of type None.
        if (m_Customer.NPC.LikeSmoke && menu.GetEntriesCount(ConsumableType.None) > 0)
        {
            bool IsPotentialGift;
            ItemData id = menu.GetRandomEntry(ConsumableType.None , m_Customer.NPC.PotentialGifts, m_Order, out IsPotentialGift);

            if (id != null)
            {
                m_Order.Add(id);
                TotalOrderValue += id.Price;

                if (IsPotentialGift)
                    TipOrderValue += (m_Customer.NPC.MinBarReputationToCome - 1) * 10;

                menu.RemoveItemData(id, 1000);
            }
        }

        // Readiness is allocated only for a non-empty order, and every entry starts not ready.
        if( m_Order.Count > 0)
            m_bReadiness = new bool[m_Order.Count];

        PlayRandomSound("TrayDown");
    }

    public void RemoveMyOrderFromMenu( BarMenu menu)
    {
        for (int i = 0; i < m_Order.Count; i++)
        {
            // Null entries are skipped. Each present entry is removed from the menu with a count
            // of 1.
            if ( m_Order[i] )
                menu.RemoveItemData(m_Order[i], 1);
        }
    }

    public bool IsOrderReady()
    {
        // True only when every entry is ready. Requires m_bReadiness to be allocated.
        for (int i = 0; i < m_bReadiness.Length; i++)
        {
            if (m_bReadiness[i] == false)
                return false;
        }

        return true;
    }

    public bool CanApply(ItemData data)
    {
        // Looks for any not-ready entry this item can fill. An entry with a heated version accepts
        // only that heated version, and any other entry accepts only the exact item.
        for (int i = 0; i < m_Order.Count; i++)
        {
            if (m_bReadiness[i] == false)
            {
                if (m_Order[i].HeatedVersion != null)
                {
                    if (m_Order[i].HeatedVersion == data)
                        return true;
                }
                else
                {
                    if (m_Order[i] == data)
                        return true;
                }
            }
        }

        return false;
    }

    public bool CheckForHeatedVersion(ItemData data)
    {
        // Examines only the first not-ready entry. It returns true if that entry has a heated
        // version and data is not it. It returns false otherwise, or when every entry is ready.
        for (int i = 0; i < m_Order.Count; i++)
        {
            if (m_bReadiness[i] == false)
                return (m_Order[i].HeatedVersion != null && m_Order[i].HeatedVersion != data);

        }

        return false;
    }

    /// <summary>
    /// Returns index of order entry tray is fullfilled for
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public int PutOn(ItemData data)
    {
        for (int i = 0; i < m_Order.Count; i++)
        {
            if (m_bReadiness[i] == false)
            {
                // Unlike CanApply, either the item itself or its heated version fills an entry.
                if (m_Order[i] == data || m_Order[i].HeatedVersion == data)
                {
                    m_bReadiness[i] = true;

                    // The spot is chosen by the placed item's type. If every matching point is
                    // taken, it is null and the model stays unparented.
                    Transform tAt = FindSpotFor(data);

                    GameObject go = Instantiate(data.BarTrayPrefab);
                    go.transform.parent = tAt;
                    go.transform.Rotate(Vector3.up, Random.Range(0, 360.0f), Space.Self);
                    // The model starts 0.4 units below the camera and is then driven by its
                    // VisualItem, which is given the backpack and the chosen spot.
                    go.transform.position = CameraController.Instance.transform.position + Vector3.down * 0.4f;

                    PlayRandomSound("Whoosh");

                    m_VisualItems.Add(new CraftingSlot.VisualItem(go, 0.0f, Player.Instance.Inventory.Backpack.transform,
                                                tAt, data, gameObject));

                    Customer.OnOrderProgress();

                    // Only the first match is filled, so two identical entries need two calls.
                    return i;
                }
            }
        }

        return -1;
    }
    public void PutOnForced( ItemData data, Transform parent)
    {
        // Places the model straight at the given point with a random yaw. There is no animation,
        // readiness change or sound. SetupFromData uses it to rebuild saved models.
        GameObject go = Instantiate(data.BarTrayPrefab);
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;
        go.transform.Rotate(Vector3.up, Random.Range(0, 360.0f), Space.Self);
    }

    public void OnVisualItemArrived( ItemData data)
    {
        // Food shows the cutlery. An alcoholic drink whose asset name contains Wine shows the
        // medium glass, and any other alcoholic drink not named Beer shows the regular glass. Each
        // type plays its own sound.
        if(data.ConsumableType == ConsumableType.Food)
        {
            m_Cutlery.SetActive(true);
            PlayRandomSound("Plate");
        }
        else if(data.ConsumableType == ConsumableType.Liquid)
        {
            if(data.NutritionValues.Alkohol > 0.0f)
            {
                if(data.name.Contains("Wine"))
                    m_AlcoholGlassMedium.SetActive(true);
                else if(data.name.Contains("Beer") == false)
                    m_AlcoholGlass.SetActive(true);
            }
            PlayRandomSound("Bottle");
        }
        else
            PlayRandomSound("Box");
    }

    Transform FindSpotFor( ItemData data )
    {
        // Returns the first empty point for the item's type, and any type other than Food or
        // Liquid uses the smoke points. Returns null when every matching point is occupied.
        if(data.ConsumableType == ConsumableType.Food)
        {
            for (int i = 0; i < m_tFoodPoints.Length; i++)
            {
                if (m_tFoodPoints[i].childCount == 0)
                    return m_tFoodPoints[i];
            }
        }
        else if (data.ConsumableType == ConsumableType.Liquid)
        {
            for (int i = 0; i < m_tDrinkPoints.Length; i++)
            {
                if (m_tDrinkPoints[i].childCount == 0)
                    return m_tDrinkPoints[i];
            }
        }
        else
        {
            for (int i = 0; i < m_tSmokePoints.Length; i++)
            {
                if (m_tSmokePoints[i].childCount == 0)
                    return m_tSmokePoints[i];
            }
        }

        return null;
    }    

    #endregion

    public void OnServed()
    {
        if (IsOrderReady())
            m_Customer.OnOrderServed();
        else
            m_Customer.OnOrderNotReady();
    }
    public void OnCanceled()
    {
        m_Customer.OnOrderCanceled();
    }
    public void OnConsumption()
    {
        if(m_Order.Count > 0)
        {
            // Removes the first entry of the order. The model that disappears is chosen separately
            // below.
            m_Order.RemoveAt(0);

            // Points are checked drinks first, then food, then smoke. Only the first occupied
            // point is cleared, so drinks vanish before food.
            List<Transform> LP = new List<Transform>();
            LP.AddRange(m_tDrinkPoints);
            LP.AddRange(m_tFoodPoints);
            LP.AddRange(m_tSmokePoints);

            if( LP.Count > 0)
            {
                for (int i = 0; i < LP.Count; i++)
                {
                    if (LP[i].childCount > 0)
                    {
                        Utils.DestroyChildrenOf(LP[i]);
                        break;
                    }
                }
            }
        }
    }

    #region Utils

    public void EnableColliders(bool b)
    {
        GetComponent<Collider>().enabled = b;
    }

    #endregion

    #region Audio

    public virtual void PlayRandomSound(string s)
    {
        List<AudioClip> l2p = new List<AudioClip>();

        // Collects clips whose names contain s. If none match, nothing plays.
        for (int i = 0; i < m_acClips.Length; i++)
        {
            if (m_acClips[i].name.Contains(s))
                l2p.Add(m_acClips[i]);
        }

        if (l2p.Count == 0)
            return;

        m_AS.PlayOneShot(l2p[Random.Range(0, l2p.Count)]);
    }
    public void MakeRandomSound()
    {
        // Plays any clip, whatever its name.
        m_AS.PlayOneShot(m_acClips[Random.Range(0, m_acClips.Length)]);
    }

    #endregion

    #region Saving

    public string GetSaveData()
    {
        // Produces LocPos>x:y:z:rx:ry:rz<LocPos followed by Order>, Ready> and OnMe> sections,
        // each a colon-separated list inside its own tags. For example, Ready>1:0<Ready stands for
        // a two-entry order with only the first entry ready.
        string sRet = "";

        // Position last in world where me has been placed
        string sLocPos = "LocPos>";
        Vector3 vPos = transform.localPosition;
        Vector3 vRot = transform.localEulerAngles;
        sLocPos += vPos.x + ":" + vPos.y + ":" + vPos.z + ":" + vRot.x + ":" + vRot.y + ":" + vRot.z;
        sLocPos += "<LocPos";

        // My order
        string sOrder = "Order>";
        for (int i = 0; i < m_Order.Count; i++)
        {
            sOrder += m_Order[i].name + ":";
        }
        // Drops the colon after the last name.
        sOrder = sOrder.Substring(0, sOrder.Length - 1);
        sOrder += "<Order";

        // Ready statuses for order
        string sReady = "Ready>";
        for (int i = 0; m_bReadiness != null && i < m_bReadiness.Length; i++)
        {
            sReady += (m_bReadiness[i] ? "1" : "0") + ":";
        }
        sReady = sReady.Substring(0, sReady.Length - 1);
        sReady += "<Ready";

        // Items placed on me
        string sOnMe = "OnMe>";
        // Writes one field per point, food then drink then smoke. Each field is the first child's
        // name, or null for an empty point. SetupFromData reads them back in this same order.
        for (int i = 0; i < m_tFoodPoints.Length; i++)
        {
            if( m_tFoodPoints[i].childCount == 0)
                sOnMe += "null";
            else
                sOnMe += m_tFoodPoints[i].GetChild(0).name;
            sOnMe += ":";
        }
        for (int i = 0; i < m_tDrinkPoints.Length; i++)
        {
            if (m_tDrinkPoints[i].childCount == 0)
                sOnMe += "null";
            else
                sOnMe += m_tDrinkPoints[i].GetChild(0).name;
            sOnMe += ":";
        }
        for (int i = 0; i < m_tSmokePoints.Length; i++)
        {
            if (m_tSmokePoints[i].childCount == 0)
                sOnMe += "null";
            else
                sOnMe += m_tSmokePoints[i].GetChild(0).name;
            sOnMe += ":";
        }
        sOnMe = sOnMe.Substring(0, sOnMe.Length - 1);
        sOnMe += "<OnMe";

        sRet += sLocPos;
        sRet += sOrder;
        sRet += sReady;
        sRet += sOnMe;

        return sRet;
    }
    /// <summary>
    /// Does not create saveble oobjects like post box or cutlery! Needs to be called after this object was spawned
    /// </summary>
    /// <param name="sData"></param>
    public void SetupFromData(string sData)
    {
        string[] split = new string[] { ":" };
        // Six colon-separated floats: position x, y, z, then Euler angles x, y, z.
        string[] localposSplit = Utils.ExtractString(sData, "LocPos>", "<LocPos").Split(new char[] { ':' });
        Vector3 vPos = new Vector3(Utils.GetFloat(localposSplit[0]), Utils.GetFloat(localposSplit[1]), Utils.GetFloat(localposSplit[2]));
        Vector3 vRot = new Vector3(Utils.GetFloat(localposSplit[3]), Utils.GetFloat(localposSplit[4]), Utils.GetFloat(localposSplit[5]));
        transform.localPosition = vPos;
        transform.localEulerAngles = vRot;

        string sOrderdData = Utils.ExtractString(sData, "Order>", "<Order");
        if (sOrderdData.Length > 0)
        {
            // Empty fields are dropped, and each name is resolved to its ItemData by
            // SaveFileManager. Entries are appended to whatever m_Order already holds.
            string[] orderSplit = sOrderdData.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < orderSplit.Length; i++)
            {
                m_Order.Add( SaveFileManager.Instance.GetItemDataByString(orderSplit[i]));
            }
        }

        if (m_Order.Count > 0)
            m_bReadiness = new bool[m_Order.Count];

        // A flag is true only for the text 1. The saved list needs at least as many fields as the
        // order has entries.
        if (sData.Contains("Ready>") && m_bReadiness != null)
        {
            string[] readySplit = Utils.ExtractString(sData, "Ready>", "<Ready").Split(split, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < m_bReadiness.Length; i++)
            {
                m_bReadiness[i] = readySplit[i] == "1" ? true : false;
            }
        }

        string sOnMe = Utils.ExtractString(sData, "OnMe>", "<OnMe");
        if (sOnMe.Length > 0)
        {
            string[] onMeSplit = sOnMe.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
            string sItemString;
            // xx walks onMeSplit across all three point groups, so the saved field count and order
            // must match the tray's point arrays.
            int xx = 0;
            for (int i = 0; i < m_tFoodPoints.Length; i++)
            {
                if (onMeSplit[xx] != "null")
                {
                    // Saved names are instance names, so the _Bar(Clone) text is stripped before
                    // lookup. An item with a heated version is placed as its heated version.
                    sItemString = onMeSplit[xx].Replace("_Bar(Clone)", "");
                    ItemData id = SaveFileManager.Instance.GetItemDataByString(sItemString);
                    if (id.HeatedVersion != null)
                        id = id.HeatedVersion;

                    PutOnForced(id, m_tFoodPoints[i]);
                }
                xx++;
            }
            for (int i = 0; i < m_tDrinkPoints.Length; i++)
            {
                if (onMeSplit[xx] != "null")
                {
                    sItemString = onMeSplit[xx].Replace("_Bar(Clone)", "");
                    ItemData id = SaveFileManager.Instance.GetItemDataByString(sItemString);
                    if (id.HeatedVersion != null)
                        id = id.HeatedVersion;

                    PutOnForced(id, m_tDrinkPoints[i]);
                }
                xx++;
            }
            for (int i = 0; i < m_tSmokePoints.Length; i++)
            {
                if (onMeSplit[xx] != "null")
                {
                    sItemString = onMeSplit[xx].Replace("_Bar(Clone)", "");
                    ItemData id = SaveFileManager.Instance.GetItemDataByString(sItemString);
                    if (id.HeatedVersion != null)
                        id = id.HeatedVersion;

                    PutOnForced(id, m_tSmokePoints[i]);
                }
                xx++;
            }
        }
    }

    #endregion
}
