/*
 * Runs a livestock shop that places bought animals and cages in the world, shows display animals
 * while open, and buys the animals or cages the player brings into its zones. Zone callbacks keep
 * spawn-point occupancy flags and the lists of player animals and cages for sale. Sales read those
 * flags to find a free spawn point, and they probe physics for a free cage spot. Update drives a
 * timer that spawns or removes display animals as the shop opens or closes, and it locks the shop
 * when a display animal is destroyed or hurt. The trader window reads the sale lists by index, and
 * OnAnimalBoughtFromPlayer prices, removes and destroys the chosen entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimalShop : Shop
{
    [Header("Fatness")]
    [SerializeField]
    private float m_fMinAnimalPriceMul_Fatness = 0.4f;
    [SerializeField]
    private float m_fMaxAnimalPriceMul_Fatness = 2.0f;

    [Header("Dirt")]
    [SerializeField]
    private float m_fMinAnimalPriceMul_Dirt = 0.1f;
    [SerializeField]
    private float m_fMaxAnimalPriceMul_Dirt = 1.0f;
    /// <summary>
    /// When set, OpenUI opens the animal trader window that buys the player's animals, not the
    /// normal shop window.
    /// </summary>
    [SerializeField]
    private bool m_bBuyingAnimalsFromPlayer;
    /// <summary>
    /// When set, display animals are put in StayStill mode, and display horses also have all
    /// rigidbody motion frozen.
    /// </summary>
    [SerializeField]
    private bool m_bBlockAnimalsFromWalking = true;

    [Header("")]
    [SerializeField]
    private Transform[] m_tAnimalSpawnPoints;
    [SerializeField]
    private Transform m_tCagePoint;
    [SerializeField] 
    private GameObject[] m_VisibleAnimalPrefabs;

    /// <summary>
    /// True while something is inside the spawn-point zone with the same index; GetFreeSlot returns
    /// the first false entry.
    /// </summary>
    private bool[] m_bSlots;
    private List<Transform> m_tVisibleAnimalTransforms = new List<Transform>();
    /// <summary>
    /// Display animals spawned by InitAnimals; an empty list makes the next refresh spawn them.
    /// </summary>
    private List<GameObject> m_Animals = new List<GameObject>();
    /// <summary>
    /// Starts at 3 seconds for the first refresh; RefreshAnimals resets it to 1 second, so later
    /// refreshes run once per second.
    /// </summary>
    private float m_fAnimalsRefreshTimer = 3.0f;
    /// <summary>
    /// Player animals standing in a sale zone, in entry order; the trader window and
    /// OnAnimalBoughtFromPlayer index into this list.
    /// </summary>
    private List<AIAnimal2_0> m_PlayersAnimalsForSale = new List<AIAnimal2_0>();
    private List<AnimalCage> m_PlayersCagesForSale = new List<AnimalCage>();

    protected override void Start()
    {
        base.Start();
        // Sized to the spawn points so the indices match; new bool arrays are false, so every slot
        // starts free.
        m_bSlots = new bool[m_tAnimalSpawnPoints.Length];
        for(int i=0; i<m_bSlots.Length; i++)
        {
            m_bSlots[i] = false;
        }
    }

    protected override void Update()
    {
        base.Update();

        m_fAnimalsRefreshTimer -= Time.deltaTime;
        if(m_fAnimalsRefreshTimer <= 0.0f)
        {
            RefreshAnimals();
        }
    }

    public override void OnItemsSoldToPlayer(ItemData data, int iQuantity)
    {
        // This is an exact type comparison, so only items whose prefab is exactly a
        // LivestockTradeItem take this path; subclasses fall through to the cage check and then
        // the base sale.
        if(data.ItemPrefab.GetType() == typeof(LivestockTradeItem))
        {
            Transform freeSlot = GetFreeSlot();
            if (freeSlot != null)
            {
                // The base sale runs only after a free spawn point is found; one unit of the
                // bought item is then removed from the inventory, and the live animal is spawned
                // in its place.
                base.OnItemsSoldToPlayer(data, iQuantity);

                LivestockTradeItem liveStockTradeItem = (LivestockTradeItem)data.ItemPrefab;
                GameObject animalObject = GameObject.Instantiate(liveStockTradeItem.AnimalSpawnPrefab);
                // Dropping the clone suffix keeps the name equal to the prefab name, which
                // GetLivestockItemFromAnimal matches when the animal is later sold back.
                animalObject.name = liveStockTradeItem.AnimalSpawnPrefab.name;
                animalObject.transform.position = freeSlot.position;
                animalObject.transform.rotation = freeSlot.rotation;

                AIAnimal2_0 animAnimal = animalObject.GetComponent<AIAnimal2_0>();
                // The new animal starts out following the player and being led.
                animAnimal.Mode = AIAnimal2_0.SystemMode.FollowPlayer;
                animAnimal.LeadAnimal();
                // A ForceColorVariant of -1 means a random color; any other value is passed to
                // SetColorOfAnimal.
                if (liveStockTradeItem.ForceColorVariant == -1)
                {
                    animAnimal.RandomizeColorOfAnimal();
                }
                else
                {
                    animAnimal.SetColorOfAnimal(liveStockTradeItem.ForceColorVariant);
                }

                Speak("LivestockTrade_Success");
                Player.Instance.Inventory.RemoveItem(data, 1);
                // Parented under the dynamics holder, keeping its world position and rotation.
                animalObject.transform.SetParent(DynamicsHolder.Instance.transform, true);
                QuestManager.Instance.OnPlayerGotNewAnimal(liveStockTradeItem.AnimalSpawnPrefab);
                CameraController.LookAtAndHighlight(animalObject, Color.green);
            }
            else
            {
                // When no spawn point is free, the player hears the no-space line and the base
                // sale does not run.
                Speak("LivestockTrade_NoSpace");
                Player.Instance.Inventory.RemoveItem(data, 1);
            }
        }
        else if(data.ItemPrefab.GetType() == typeof(AnimalCage))
        {
            // Cages are stacked on a grid at the cage point rather than placed at spawn points;
            // see GetFreeCageSlot.
            Vector3 freeCageSlot = Vector3.zero;
            if (GetFreeCageSlot(out freeCageSlot))
            {
                base.OnItemsSoldToPlayer(data, iQuantity);

                GameObject cage = GameObject.Instantiate(data.ItemPrefab.gameObject);
                cage.name = data.ItemPrefab.name;
                cage.transform.position = freeCageSlot;
                cage.transform.rotation = m_tCagePoint.rotation;

                Speak("LivestockTrade_Success");
                Player.Instance.Inventory.RemoveItem(data, 1);
                // The cage enters the world as a dropped item.
                cage.GetComponent<Item>().Initialize(Item.ItemState.DROPPED);
                cage.transform.SetParent(DynamicsHolder.Instance.transform, true);
                CameraController.LookAtAndHighlight(cage, Color.green);
            }
            else
            {
                Speak("LivestockTrade_NoSpace");
                Player.Instance.Inventory.RemoveItem(data, 1);
            }
        }
        else
        {
            // Any other item type is sold by the base shop, with no world placement.
            base.OnItemsSoldToPlayer(data, iQuantity);
        }
    }

    public override void OpenUI()
    {
        // When the version data locks shops, the shop only speaks a message and opens nothing.
        if (Version.Instance.GetVersionData.LockShops)
        {
            Speak("Demo_ShopsLocked");
        }
        else
        {
            if (m_bBuyingAnimalsFromPlayer)
            {
                // Player animals already in the sale zone are held still while the trader window
                // is open; OnUIClosed releases them.
                foreach (AIAnimal2_0 player_animal in m_PlayersAnimalsForSale)
                {
                    player_animal.Mode = AIAnimal2_0.SystemMode.StayStill;
                }
                GUIManager.Instance.OpenAnimalTraderWindow(this);
            }
            else
            {
                base.OpenUI();
            }
        }
        
    }

    public void OnUIClosed()
    {
        // Animals the player is leading go back to following; every other animal in the sale list
        // returns to Normal.
        CharacterState_LeadingHorse leadingComp = KazioStates.Instance.GetKazioStateByType<CharacterState_LeadingHorse>();
        foreach (AIAnimal2_0 player_animal in m_PlayersAnimalsForSale)
        {
            if (leadingComp.IsLeading(player_animal))
            {
                player_animal.Mode = AIAnimal2_0.SystemMode.FollowPlayer;
            }
            else
            {
                player_animal.Mode = AIAnimal2_0.SystemMode.Normal;
            }
        }
    }

    public override void OnZoneEntered(GameObject zone, GameObject who)
    {
        base.OnZoneEntered(zone, who);

        // A zone that is one of the spawn points only marks that slot as occupied; any other zone
        // is treated as the sale area.
        bool bIsSpawnZone = false;
        for(int i=0; i<m_tAnimalSpawnPoints.Length; i++)
        {
            if(zone == m_tAnimalSpawnPoints[i].gameObject)
            {
                m_bSlots[i] = true;
                bIsSpawnZone = true;
            }
        }

        if (!bIsSpawnZone)
        {
            AIAnimal2_0 animal = who.GetComponent<AIAnimal2_0>();
            AnimalCage cage = who.GetComponent<AnimalCage>();
            // An object with both components is recorded only as an animal; the Contains check
            // keeps each entry unique.
            if (animal != null)
            {
                if (!m_PlayersAnimalsForSale.Contains(animal))
                {
                    m_PlayersAnimalsForSale.Add(animal);
                }
            }
            else if (cage != null)
            {
                if (!m_PlayersCagesForSale.Contains(cage))
                {
                    m_PlayersCagesForSale.Add(cage);
                }
            }
        }
    }

    public override void OnZoneLeft(GameObject zone, GameObject who)
    {
        base.OnZoneLeft(zone, who);

        // Mirrors OnZoneEntered: leaving a spawn-point zone frees its slot, and leaving any other
        // zone drops the object from the sale lists.
        bool bIsSpawnZone = false;
        for (int i = 0; i < m_tAnimalSpawnPoints.Length; i++)
        {
            if (zone == m_tAnimalSpawnPoints[i].gameObject)
            {
                m_bSlots[i] = false;
                bIsSpawnZone = true;
            }
        }

        if (!bIsSpawnZone)
        {
            AIAnimal2_0 animal = who.GetComponent<AIAnimal2_0>();
            AnimalCage cage = who.GetComponent<AnimalCage>();
            if (animal != null)
            {
                if (m_PlayersAnimalsForSale.Contains(animal))
                {
                    m_PlayersAnimalsForSale.Remove(animal);
                }
            }
            else if (cage != null)
            {
                if (m_PlayersCagesForSale.Contains(cage))
                {
                    m_PlayersCagesForSale.Remove(cage);
                }
            }
        }
    }

    protected override void PrepareFromSetup(ShopSetup ss)
    {
        base.PrepareFromSetup(ss);

        // The places are cleared first because FillAnimalPlaces appends to the list; the setup
        // must be an AnimalShopSetup for the cast to yield an object.
        m_tVisibleAnimalTransforms.Clear();
        (ss as AnimalShopSetup).FillAnimalPlaces(ref m_tVisibleAnimalTransforms);
    }

    protected override void ClearSetup()
    {
        base.ClearSetup();
        // Only the references are dropped here; the emptied list makes RefreshAnimals spawn a
        // fresh set the next time the shop is open.
        m_Animals.Clear();
        m_tVisibleAnimalTransforms.Clear();
    }

    /// <summary>
    /// Scans the spawn points in array order and returns the first whose zone flag is false, or
    /// null when all of them are occupied.
    /// </summary>
    private Transform GetFreeSlot()
    {
        for (int i = 0; i < m_tAnimalSpawnPoints.Length; i++)
        {
            if(!m_bSlots[i])
            {
                return m_tAnimalSpawnPoints[i];
            }
        }
        return null;
    }

    private bool GetFreeCageSlot(out Vector3 v)
    {
        // The grid holds 50 rows of 3 cages, with each cell 0.6 units wide. Rows are tried from
        // the bottom up and columns left to right along the cage point's right axis, and the first
        // clear cell wins.
        int iMaxHeight = 50;
        int iMaxWidth = 3;
        float size = 0.6f;

        for (int h = 0; h < iMaxHeight; h++)
        {
            for (int w = 0; w < iMaxWidth; w++)
            {
                // The probe sits in the middle of the cell: for h = 1 and w = 2 it is 0.9 up and
                // 1.2 right of the cage point. It is tested with a sphere of radius 0.27 against
                // the put-down layers, ignoring triggers.
                Vector3 spawnPos = m_tCagePoint.position +
                    (Vector3.up * ((0.5f * size) + (h * size))) + 
                    (m_tCagePoint.right * w * size);
                Collider[] obstacles = Physics.OverlapSphere(spawnPos, 0.27f, Utils.ms_iLayerMask_Putdown, QueryTriggerInteraction.Ignore);
                if (obstacles.Length == 0)
                {
                    // The returned spot is offset 0.06 from the cell corner instead, so the same
                    // cell gives 0.66 up and 1.26 right.
                    v = m_tCagePoint.position +
                        (Vector3.up * ((0.1f * size) + (h * size))) +
                        (m_tCagePoint.right * ((0.1f * size) + (w * size)));
                    return true;
                }
            }
        }

        // When all 150 cells are blocked, v still receives the cage point and the caller gets
        // false.
        v = m_tCagePoint.position;
        return false;
    }

    private void RefreshAnimals()
    {
        m_fAnimalsRefreshTimer = 1.0f;

        // While the shop is open and loaded, display animals are spawned if missing and then
        // checked; once it is closed, any display animals are destroyed.
        if (IsOpen())
        {
            if(m_bAssetsLoaded)
            {
                if(m_Animals.Count == 0)
                {
                    InitAnimals();
                }
                // A destroyed display animal, or one below 95 percent health, locks the shop
                // temporarily and ends this refresh before the sale list is touched.
                for(int i=0; i< m_Animals.Count; i++)
                {
                    if(m_Animals[i] == null)
                    {
                        OnAnimalDamage();
                        return;
                    }

                    AIHealth health = m_Animals[i].GetComponent<AIHealth>();
                    if(health != null)
                    {
                        if(health.Ratio < 0.95f)
                        {
                            OnAnimalDamage();
                            return;
                        }
                    }
                }

                for (int i = 0; i < m_PlayersAnimalsForSale.Count; i++)
                {
                    if (m_PlayersAnimalsForSale[i] != null)
                    {
                        // Animals that are not being led or held are pinned in StayStill so they
                        // stay at the trader.
                        if (m_PlayersAnimalsForSale[i].Mode != AIAnimal2_0.SystemMode.FollowPlayer && 
                            m_PlayersAnimalsForSale[i].Mode != AIAnimal2_0.SystemMode.BeinHold)
                        {
                            m_PlayersAnimalsForSale[i].Mode = AIAnimal2_0.SystemMode.StayStill;
                        }
                    }
                    else
                    {
                        // A destroyed sale animal is removed and the refresh ends, so each refresh
                        // removes at most one such entry.
                        m_PlayersAnimalsForSale.RemoveAt(i);
                        return;
                    }
                }
            }
        }
        else
        {
            if(m_Animals.Count > 0)
            {
                ClearAnimals();
            }
        }
    }
    /// <summary>
    /// Spawns a display animal under each place whose name equals a display prefab's name; places
    /// without a match are skipped.
    /// </summary>
    private void InitAnimals()
    {
        for (int i = 0; i < m_tVisibleAnimalTransforms.Count; i++)
        {
            GameObject animPrefab = GetAnimalPrefabByName(m_tVisibleAnimalTransforms[i].name);
            if (animPrefab != null)
            {
                GameObject go = GameObject.Instantiate(animPrefab);
                if(go.GetComponent<AIHorseV2_0>() && m_bBlockAnimalsFromWalking)
                {
                    go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
                }

                go.transform.SetParent(m_tVisibleAnimalTransforms[i]);
                // The chained assignment zeroes both the local position and the local rotation, so
                // the animal sits exactly on its place.
                go.transform.localPosition = go.transform.localEulerAngles = Vector3.zero;
                go.layer = LayerMask.NameToLayer("Default");
                m_Animals.Add(go);

                AIAnimal2_0 aiAnimal = go.GetComponent<AIAnimal2_0>();
                if (aiAnimal != null)
                {
                    // Flags this copy as a show animal and sets it to be skipped by the animals
                    // manager and ignored by saving.
                    aiAnimal.SetShowAnimal = true;
                    if (m_bBlockAnimalsFromWalking)
                    {
                        aiAnimal.Mode = AIAnimal2_0.SystemMode.StayStill;
                    }
                    else
                    {
                        aiAnimal.Mode = AIAnimal2_0.SystemMode.Normal;
                    }
                    aiAnimal.SetSkipInAnimalsManager = true;
                    aiAnimal.IgnoreSave = true;
                    if(aiAnimal.StimpackParticles != null)
                    {
                        aiAnimal.StimpackParticles.gameObject.SetActive(false);
                    }
                    aiAnimal.RandomizeColorOfAnimal();
                }
                
            }
        }
    }

    /// <summary>
    /// Exact, case-sensitive name match; the first matching prefab wins, and null means no match.
    /// </summary>
    private GameObject GetAnimalPrefabByName(string sName)
    {
        for(int i=0; i< m_VisibleAnimalPrefabs.Length; i++)
        {
            if(m_VisibleAnimalPrefabs[i].name == sName)
            {
                return m_VisibleAnimalPrefabs[i];
            }
        }
        return null;
    }

    private void ClearAnimals()
    {
        for(int i=0; i<m_Animals.Count; i++)
        {
            // Destroy takes effect at the end of the frame, but the list is emptied now, so the
            // next open spawns a new set.
            Destroy(m_Animals[i]);
        }
        m_Animals.Clear();
    }

    private void OnAnimalDamage()
    {
        Debug.Log("AnimalShop.AnimalDamage");
        LockTemporarily(true);
    }

    public override bool CanMakeTransaction(ItemData data, int iItemCount, out string sReasonWhyNot)
    {
        // Only livestock needs a free spawn point up front; cages are not checked here, and their
        // grid space is probed only when the sale goes through.
        if (data.ItemPrefab.GetType() == typeof(LivestockTradeItem))
        {
            Transform freeSlot = GetFreeSlot();
            if (freeSlot != null)
            {
                return base.CanMakeTransaction(data, iItemCount, out sReasonWhyNot);
            }
            else
            {
                sReasonWhyNot = "LivestockTrade_NoSpace";
                return false;
            }
        }
        else
        {
            return base.CanMakeTransaction(data, iItemCount, out sReasonWhyNot);
        }
    }

    /// <summary>
    /// Index accessors for the trader window; the indices follow list order, which changes as
    /// objects enter and leave the zones.
    /// </summary>
    public int GetAnimalsForSaleCount()
    {
        return m_PlayersAnimalsForSale.Count;
    }
    public AIAnimal2_0 GetAnimalForSale(int idx)
    {
        return m_PlayersAnimalsForSale[idx];
    }
    public int GetCagesForSaleCount()
    {
        return m_PlayersCagesForSale.Count;
    }
    public AnimalCage GetCageForSale(int idx)
    {
        return m_PlayersCagesForSale[idx];
    }

    public void OnAnimalCageDestroyed(AnimalCage ac)
    {
        // Removes the cage from the sale list; List.Remove does nothing when the cage is absent.
        m_PlayersCagesForSale.Remove(ac);
    }

    /// <summary>
    /// Searches the default, improved and best stock, in that order, for a trade item whose spawn
    /// prefab name is contained in the animal's name. A cage entry matches through its own spawn
    /// prefab and yields the cage's trade item. The first hit wins, and null means nothing matched.
    /// </summary>
    public LivestockTradeItem GetLivestockItemFromAnimal(AIAnimal2_0 animal)
    {
        foreach (Ingredient ingredient in m_DefaultStock)
        {
            // An ingredient is read as either a livestock item or a cage; a prefab with both
            // components is treated as livestock.
            LivestockTradeItem lti = ingredient._itemData.ItemPrefab.GetComponent<LivestockTradeItem>();
            AnimalCage cage = ingredient._itemData.ItemPrefab.GetComponent<AnimalCage>();
            if (lti != null)
            {
                string sPrefabName = lti.AnimalSpawnPrefab.name;
                if(animal.name.Contains(sPrefabName))
                {
                    return lti;
                }
            }
            else if (cage != null)
            {
                string sPrefabName = cage.SpawnPrefab.name;
                if (animal.name.Contains(sPrefabName))
                {
                    return cage.LivestockTradeItem;
                }
            }
        }

        foreach (Ingredient ingredient in m_ImprovedStock)
        {
            LivestockTradeItem lti = ingredient._itemData.ItemPrefab.GetComponent<LivestockTradeItem>();
            AnimalCage cage = ingredient._itemData.ItemPrefab.GetComponent<AnimalCage>();
            if (lti != null)
            {
                string sPrefabName = lti.AnimalSpawnPrefab.name;
                if (animal.name.Contains(sPrefabName))
                {
                    return lti;
                }
            }
            else if (cage != null)
            {
                string sPrefabName = cage.SpawnPrefab.name;
                if (animal.name.Contains(sPrefabName))
                {
                    return cage.LivestockTradeItem;
                }
            }
        }

        foreach (Ingredient ingredient in m_BestStock)
        {
            LivestockTradeItem lti = ingredient._itemData.ItemPrefab.GetComponent<LivestockTradeItem>();
            AnimalCage cage = ingredient._itemData.ItemPrefab.GetComponent<AnimalCage>();
            if (lti != null)
            {
                string sPrefabName = lti.AnimalSpawnPrefab.name;
                if (animal.name.Contains(sPrefabName))
                {
                    return lti;
                }
            }
            else if (cage != null)
            {
                string sPrefabName = cage.SpawnPrefab.name;
                if (animal.name.Contains(sPrefabName))
                {
                    return cage.LivestockTradeItem;
                }
            }
        }

        return null;
    }

    public int GetSellPriceForAnimal(AIAnimal2_0 animal, ItemData itemData)
    {
        // Fatness and dirt are read on a 0 to 100 scale, and dirt is inverted so a clean animal
        // gets the high multiplier. Take fatness 50, dirt 20, a sell price of 100 and the field
        // defaults: fatness 0.5 gives 1.2, cleanliness 0.8 gives 0.82, and 100 × 1.2 × 0.82 =
        // 98.4, which rounds up to 99.
        float fFatness = Mathf.Clamp01(animal.GetHealth.GetFatness * 0.01f);
        float fDirt = 1.0f - Mathf.Clamp01(animal.Dirt * 0.01f);
        float fFatnessMul = Mathf.Lerp(m_fMinAnimalPriceMul_Fatness, m_fMaxAnimalPriceMul_Fatness, fFatness);
        float fDirtMul = Mathf.Lerp(m_fMinAnimalPriceMul_Dirt, m_fMaxAnimalPriceMul_Dirt, fDirt);

        return (Mathf.CeilToInt(GetSellPrice(itemData) * fFatnessMul * fDirtMul));
    }
    public int GetSellPriceForCage(AnimalCage cage, ItemData itemData)
    {
        float fFatness = Mathf.Clamp01(cage.GetFatness * 0.01f);
        // Cages have no dirt, so cleanliness is fixed at 1 and the dirt multiplier is always its
        // maximum; with the field defaults, fatness 50 on a sell price of 100 gives 120.
        float fDirt = 1.0f;
        float fFatnessMul = Mathf.Lerp(m_fMinAnimalPriceMul_Fatness, m_fMaxAnimalPriceMul_Fatness, fFatness);
        float fDirtMul = Mathf.Lerp(m_fMinAnimalPriceMul_Dirt, m_fMaxAnimalPriceMul_Dirt, fDirt);

        return (Mathf.CeilToInt(GetSellPrice(itemData) * fFatnessMul * fDirtMul));
    }

    public int OnAnimalBoughtFromPlayer(int iAnimalID, LivestockTradeItem lti)
    {
        // A trade item name containing CAGE_ selects the cage list, so iAnimalID indexes the cage
        // list in that case and the animal list otherwise.
        if (lti.name.Contains("CAGE_"))
        {
            AnimalCage animalc = m_PlayersCagesForSale[iAnimalID];
            // The price is looked up through the AIAnimal2_0 on the cage's spawn prefab, and it is
            // computed before the cage is removed and destroyed.
            int price = GetSellPriceForCage(animalc, GetLivestockItemFromAnimal(animalc.SpawnPrefab.GetComponent<AIAnimal2_0>()).ItemData);
            QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalSold);
            m_PlayersCagesForSale.Remove(animalc);
            Destroy(animalc.gameObject);
            // The trade item is taken out of the shop's stock and its object destroyed; the price
            // goes back to the caller.
            m_Stock.RemoveItem(lti, 1, false);
            Destroy(lti.gameObject);
            return price;
        }
        else
        {
            AIAnimal2_0 animal = m_PlayersAnimalsForSale[iAnimalID];
            int price = GetSellPriceForAnimal(animal, GetLivestockItemFromAnimal(animal).ItemData);
            QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalSold);
            m_PlayersAnimalsForSale.Remove(animal);
            animal.UntieAnimal(true);
            Destroy(animal.gameObject);
            m_Stock.RemoveItem(lti, 1, false);
            Destroy(lti.gameObject);
            return price;
        }
    }
}
