/*
 * Runs the miller's shop, places carried goods at machine spawn points, and turns stocked grain
 * into flour over game time once the windmill repairs quest is complete. Start subscribes to time
 * changes and caches the quest, and TimeHasChanged accumulates capped game seconds to run one
 * milling batch per hour. Sales of hand querns and carried items look for a spawn point with no
 * colliders nearby. Zone callbacks collect player objects whose item data matches the shop's
 * stock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MillerShop : Shop, ITimeHasChangedListener
{
    /// <summary>
    /// Upper bound on the grains milled per hourly batch, summed across all grain types.
    /// </summary>
    [SerializeField]
    private int m_iGrainsPerWorkBatch = 10;
    [SerializeField] 
    private Transform[] m_tMachineSpawnPoints;

    /// <summary>
    /// Grain types are tried in order; each one that is milled yields half as much
    /// m_ProcessingResult, rounded down.
    /// </summary>
    [SerializeField] 
    private ItemData[] m_ProcessableGrains;
    [SerializeField] 
    private ItemData m_ProcessingResult;

    private bool[] m_bSlots;

    /// <summary>
    /// Player objects in a shop zone whose item data appears in one of the stock tiers.
    /// </summary>
    private List<GameObject> m_PlayersMachinesForSale = new List<GameObject>();

    /// <summary>
    /// Game seconds since the last batch.
    /// </summary>
    private float m_fWorkTimer;
    private Quest m_WindmillRepairsQuest;
    
    protected override void Start()
    {
        base.Start();
        
        m_bSlots = new bool[m_tMachineSpawnPoints.Length];
        for(int i=0; i<m_bSlots.Length; i++)
        {
            m_bSlots[i] = false;
        }

        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        // This quest gates milling, the windmill hint and the working effects.
        m_WindmillRepairsQuest = QuestManager.Instance.GetQuestByName("Paul_1_Repairs");
    }

    public void TimeHasChanged(DateTime dt)
    {
        if (m_WindmillRepairsQuest.IsCompleted())
        {
            // Each step is capped at 3600 seconds, and the batch runs when the total passes 3600,
            // after which the total resets to zero. For example, 3000 plus a 1200 step runs the
            // batch and drops the 600 overflow, so a long time jump gives at most one batch.
            TimeSpan ts = TimeController.Instance.DeltaTimeSpan;
            float fDeltaSeconds = (float)ts.TotalSeconds;
            if(fDeltaSeconds > 3600.0f)
            {
                fDeltaSeconds = 3600.0f;
            }

            m_fWorkTimer += fDeltaSeconds;
            if (m_fWorkTimer > 3600.0f)
            {
                m_fWorkTimer = 0.0f;
                ProcessNow();
            }
        }
    }

    public override void OpenUI()
    {
        base.OpenUI();

        if (GUIManager.Instance.Shop.IsOpened && m_WindmillRepairsQuest.IsCompleted())
        {
            GUIManager.Instance.Shop.ShowWindmillHint(true);
        }
    }

    private void ProcessNow()
    {
        int iGrainsProcessed = 0;

        for (int i = 0; i < m_ProcessableGrains.Length; i++)
        {
            // A grain type is milled only when more than 2 are in stock, capped at the batch size:
            // 7 grains give 3 flour, and 15 grains give 5 flour from 10.
            int iGrainsCount = m_Stock.GetNumberOfItems(m_ProcessableGrains[i]);
            if (iGrainsCount > 2)
            {
                if (iGrainsCount > m_iGrainsPerWorkBatch)
                {
                    iGrainsCount = m_iGrainsPerWorkBatch;
                }
                iGrainsProcessed += iGrainsCount;

                m_Stock.RemoveItemsByData(m_ProcessableGrains[i], iGrainsCount);
                m_Stock.AddItemsFromData(m_ProcessingResult, iGrainsCount / 2);

                int iFlourCount = m_Stock.GetNumberOfItems(m_ProcessingResult);
                // The quest event carries the shop's total flour count as text.
                QuestManager.Instance.OnQuestEvent(Quest.Event.FlourCreatedAtWindmill, (iFlourCount + ""));
            }

            // This is checked after every grain type, so milling stops once the batch total
            // reaches the cap; later types wait for the next hour.
            if (iGrainsProcessed >= m_iGrainsPerWorkBatch)
            {
                return;
            }
        }
    }

    public override void OnItemsSoldToPlayer(ItemData data, int iQuantity)
    {
        // Hand querns (matched by exact type) and any item marked as carried are spawned at a free
        // machine spawn point instead of going to the inventory; one unit is removed from the
        // inventory after the base sale.
        if (data.ItemPrefab.GetType() == typeof(HandQuern))
        {
            Transform freeSlot = GetFreeSlot();
            if (freeSlot != null)
            {
                base.OnItemsSoldToPlayer(data, iQuantity);

                Item item = GameObject.Instantiate(data.ItemPrefab);
                item.name = data.ItemPrefab.name;
                item.transform.position = freeSlot.position;
                item.transform.rotation = freeSlot.rotation;

                Speak("MillerTrade_Success");
                Player.Instance.Inventory.RemoveItem(data, 1);
                item.transform.SetParent(DynamicsHolder.Instance.transform, true);
                CameraController.LookAtAndHighlight(item.gameObject, Color.green);
            }
            else
            {
                // Without space, the player only hears the no-space line, and the base sale does
                // not run.
                Speak("MillerTrade_NoSpace");
            }
        }
        else if (data.MustBeCarried)
        {
            Transform freeSlot = GetFreeSlot();
            if (freeSlot != null)
            {
                base.OnItemsSoldToPlayer(data, iQuantity);

                Item toCarry = GameObject.Instantiate(data.ItemPrefab);
                toCarry.name = data.ItemPrefab.name;
                toCarry.transform.position = freeSlot.position;
                toCarry.transform.rotation = freeSlot.rotation;

                Speak("MillerTrade_Success");
                Player.Instance.Inventory.RemoveItem(data, 1);
                toCarry.transform.SetParent(DynamicsHolder.Instance.transform, true);
                CameraController.LookAtAndHighlight(toCarry.gameObject, Color.green);
            }
            else
            {
                Speak("MillerTrade_NoSpace");
            }
        }
        else
        {
            base.OnItemsSoldToPlayer(data, iQuantity);
        }
    }

    /// <summary>
    /// A spawn point is free when a sphere of radius 1.5, placed 0.5 above it, touches no
    /// placement-layer collider, ignoring triggers. The first free point in array order is
    /// returned, or null if there is none.
    /// </summary>
    public Transform GetFreeSlot()
    {
        for (int i = 0; i < m_tMachineSpawnPoints.Length; i++)
        {
            Collider[] obstacles = Physics.OverlapSphere(m_tMachineSpawnPoints[i].position + Vector3.up * 0.5f, 1.5f, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);
            if (obstacles.Length == 0)
            {
                return m_tMachineSpawnPoints[i];
            }
        }
        return null;
    }

    public override bool CanMakeTransaction(ItemData data, int iItemCount, out string sReasonWhyNot)
    {
        // Only hand querns are checked for space before the sale; carried items are checked when
        // they are sold.
        if (data.ItemPrefab.GetType() == typeof(HandQuern))
        {
            Transform freeSlot = GetFreeSlot();
            if (freeSlot != null)
            {
                return base.CanMakeTransaction(data, iItemCount, out sReasonWhyNot);
            }
            else
            {
                sReasonWhyNot = "MillerTrade_NoSpace";
                return false;
            }
        }
        else
        {
            return base.CanMakeTransaction(data, iItemCount, out sReasonWhyNot);
        }
    }

    public int GetMachinesForSaleCount()
    {
        return m_PlayersMachinesForSale.Count;
    }
    public GameObject GetMachineForSale(int idx)
    {
        return m_PlayersMachinesForSale[idx];
    }

    public override void OnZoneEntered(GameObject zone, GameObject who)
    {
        base.OnZoneEntered(zone, who);

        // Any shop zone counts here; only objects with an Item whose data matches a stock entry
        // are kept, and each only once.
        if (!m_PlayersMachinesForSale.Contains(who) && FindMachineTradeItem(who) != null)
        {
            m_PlayersMachinesForSale.Add(who);
        }
    }
    public override void OnZoneLeft(GameObject zone, GameObject who)
    {
        base.OnZoneLeft(zone, who);

        if (m_PlayersMachinesForSale.Contains(who) && FindMachineTradeItem(who) != null)
        {
            m_PlayersMachinesForSale.Remove(who);
        }
    }
    /// <summary>
    /// Gathers all three stock tiers on each call and returns the first entry whose item data
    /// equals the object's, or null when the object has no Item or no entry matches.
    /// </summary>
    public ItemData FindMachineTradeItem(GameObject obj)
    {
        List<Ingredient> ingredients = new List<Ingredient>();
        ingredients.AddRange(m_DefaultStock);
        ingredients.AddRange(m_ImprovedStock);
        ingredients.AddRange(m_BestStock);

        Item item = obj.GetComponent<Item>();
        if(item == null)
        {
            return null;
        }

        foreach(Ingredient ingredient in ingredients)
        {
            if(ingredient._itemData == item.ItemData)
            {
                return ingredient._itemData;
            }
        }

        return null;
    }

    public override void OnSceneLoadedByArea(GameObject area)
    {
        base.OnSceneLoadedByArea(area);

        // The effects are refreshed after each area scene load.
        RefreshWorkingEffects();
    }

    public void RefreshWorkingEffects()
    {
        // Finds the windmill among active objects by name and does nothing if it is absent. When
        // the repairs quest is done, it plays the animation on the Windmill child, the first child
        // audio source and every child particle system.
        GameObject windmill = GameObject.Find("Windmill_building");
        if (windmill == null)
        {
            return;
        }

        if (QuestManager.Instance.GetQuestByName("Paul_1_Repairs").IsCompleted())
        {
            windmill.transform.Find("Windmill").GetComponent<Animation>().Play();
            windmill.GetComponentInChildren<AudioSource>().Play();
            foreach (ParticleSystem ps in windmill.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
    }
}
