/*
 * Runs an outdoor cooking station: hot slots cook recipes while the attached Stove burns, a cold
 * slot prepares recipes only while the player has its window open, and the station keeps its own
 * firewood and water totals. The TimeController calls TimeHasChanged on each game-time step. That
 * call pauses or advances every hot slot, swaps steam and smoke effects and food-state materials
 * according to each slot's over-time, and toggles chimney smoke. Starting a recipe takes
 * ingredients from storage items found in a box around the station, or else from the player's
 * inventory, and subtracts the recipe's water. State is saved as marker-wrapped text and restored
 * in two steps: SetupFromData first, then PostLoad to re-link recipes and rebuild visuals.
 */
using FLProject;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KitchenExternal : CraftingStation, IInteractive, ITimeHasChangedListener, IKitchen
{
    /// <summary>
    /// Layer mask for the box query in GetContainerContaining; only colliders on these layers are
    /// searched for ingredient storage.
    /// </summary>
    [SerializeField] private LayerMask m_StorageObjects;
    /// <summary>
    /// Upper bound that AddWater clamps to; OnItemAdded also refuses water buckets once m_fWater
    /// has reached it.
    /// </summary>
    [SerializeField] private float m_fMaxWaterStored = 10f;
    /// <summary>
    /// Doubled to form the query box's half-extent along local Z, so the default of 10 gives a box
    /// 40 units long.
    /// </summary>
    [SerializeField] private float m_fCheckAreaLength = 10f;
    /// <summary>
    /// Doubled to form the query box's half-extent along local X, so the default of 10 gives a box
    /// 40 units wide.
    /// </summary>
    [SerializeField] private float m_fCheckAreaWidth = 10f;

    /// <summary>
    /// Fuel and water both start at 10 and are overwritten by SetupFromData when a save is loaded.
    /// </summary>
    private float m_fFirewood = 10f;
    private float m_fWater = 10f;
    private Stove m_Stove;
    private CraftingSlot m_ColdSlot;
    private ParticleSystem m_psChimneySmoke;
    private Light m_StoveSlotsLight;
    /// <summary>
    /// Sum of the fireplate efficiency multipliers divided by 4, written by RefreshStoveSlotsLight;
    /// it stays 0 until that method first runs, so the light stays dark until then.
    /// </summary>
    private float m_fStoveSlotsLightIntensity;
    private GameObject[] m_SlotFXs;

    public override void Awake()
    {
        base.Awake();

        m_Stove = GetComponent<Stove>();
        // Each lookup calls GetComponent on the result of transform.Find, so a missing child named
        // ColdSlot, ChimneySmokeFX or StoveSlotsLight throws here.
        m_ColdSlot = transform.Find("ColdSlot").GetComponent<CraftingSlot>();
        m_SlotFXs = new GameObject[SlotCount];
        m_psChimneySmoke = transform.Find("ChimneySmokeFX").GetComponent<ParticleSystem>();
        m_StoveSlotsLight = transform.Find("StoveSlotsLight").GetComponent<Light>();
    }

    private void Start()
    {
        // Every hot slot must carry a StoveFireplate; Refresh pushes its efficiency multiplier
        // into the slot before the first time step arrives.
        foreach(CraftingSlot cs in m_Slots)
        {
            cs.GetComponent<StoveFireplate>().Refresh();
        }

        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    private void Update()
    {
        // The light follows the stove's normalized firelight each frame, scaled by the fireplate
        // average; for example, 0.75 with firelight 0.5 gives 0.375.
        m_StoveSlotsLight.intensity = m_fStoveSlotsLightIntensity * m_Stove.GetFirelightIntensityNorm();
    }

    private void OnDestroy()
    {
        // The instance is checked first because it may already be gone when this object is
        // destroyed.
        if(TimeController.Instance)
        {
            TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        // When the version data locks the kitchen, the same UseStation entry speaks a locked line
        // instead of opening the window.
        if(Version.Instance.GetVersionData.LockKitchen)
        {
            list.Add(new Interaction("UseStation", null, gameObject, LockedMessage));
        }
        else
        {
            list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
        }
    }

    public override void OpenUI()
    {
        GUIManager.Instance.OpenKitchenExternalWindow(this);
        // Marking the player as present lets TimeHasChanged advance the cold slot; OnUIClosed
        // clears the flag again.
        m_bPlayerAtStation = true;
        // #LocalizedStringAsset CookingKitchen
        GUIKnowledgeBase.Instance.TryToShowTopic("CookingKitchen");
    }

    void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_KitchenLocked");
    }

    public void OnUIClosed()
    {
        m_bPlayerAtStation = false;
    }

    public void TimeHasChanged(DateTime date)
    {
        // DeltaTimeSpan is the game time that elapsed in this step; it is passed to each busy slot
        // in seconds.
        TimeSpan span = TimeController.Instance.DeltaTimeSpan;
        float fSeconds = (float)span.TotalSeconds;

        for(int i = 0; i < m_Slots.Length; i++)
        {
            CraftingSlot cs = m_Slots[i];
            // Every slot, busy or not, is put on hold while the stove is out.
            cs.SetOnHold(!m_Stove.IsBurning());

            if (cs.IsBusy())
            {
                // Overcook limit in seconds: TimeToOvercook in hours times 3600, divided by the
                // fireplate efficiency. For example, 0.5 h at efficiency 1.5 gives 1800 / 1.5 =
                // 1200 s, and at the lowest setting of 0.5 it stretches to 3600 s.
                float fEnd = ((CookingRecipe)cs.GetRecipe()).TimeToOvercook * 3600f / cs.Efficiency;
                float fOverTime = cs.GetOverTime();

                
                // Past the limit, steam gives way to smoke, which shows only while the stove
                // burns; before the limit, steam shows only while the stove burns. The HasFXAt
                // guards keep at most one spawned effect of each kind per slot.
                if (fOverTime > fEnd)
                {
                    // Overcooked
                    if (HasFXAt(cs, Kitchen.CookingFX.Steam)) { DestroyFXAtSlot(cs, Kitchen.CookingFX.Steam); }

                    if (m_Stove.IsBurning())
                    {
                        if (!HasFXAt(cs, Kitchen.CookingFX.Smoke)) { SpawnFXAtSlot(cs, Kitchen.CookingFX.Smoke); }
                    }
                    else
                    {
                        if (HasFXAt(cs, Kitchen.CookingFX.Smoke)) { DestroyFXAtSlot(cs, Kitchen.CookingFX.Smoke); }
                    }
                }
                else
                {
                    // still cooking
                    if (m_Stove.IsBurning())
                    {
                        if (!HasFXAt(cs, Kitchen.CookingFX.Steam)) { SpawnFXAtSlot(cs, Kitchen.CookingFX.Steam); }
                    }
                    else
                    {
                        if (HasFXAt(cs, Kitchen.CookingFX.Steam)) { DestroyFXAtSlot(cs, Kitchen.CookingFX.Steam); }
                    }
                }

                FoodStateMaterial fsm = cs.GetComponentInChildren<FoodStateMaterial>();
                if(fsm != null)
                {
                    // Material set chosen from over-time: zero or less is Raw, above zero but
                    // under the limit is Ready, and the limit or beyond is Burnt. With a 1200 s
                    // limit, 300 s reads Ready and 1500 s reads Burnt.
                    string sSet = "Raw";
                    if (fOverTime > 0)
                    {
                        if (fOverTime < fEnd)
                        {
                            sSet = "Ready";
                        }
                        else
                        {
                            sSet = "Burnt";
                        }
                    }
                    fsm.ApplySet(sSet);
                }

                // Time is applied after the visuals are updated, so what is shown reflects the
                // over-time from before this step.
                cs.OnTimePassed(fSeconds);
            }
        }

        // The cold slot needs no burning stove but advances only while the window is open, at
        // three times the elapsed time; a 60 s step counts as 180 s.
        if (m_ColdSlot && m_ColdSlot.IsBusy())
        {
            if (IsPlayerAtStation())
            {
                m_ColdSlot.OnTimePassed(fSeconds * 3f); // 3x speed if at station
            }
        }

        ParticleSystem.EmissionModule emissionModule = m_psChimneySmoke.emission;
        // Disabling emission stops new smoke while existing particles finish; Play restarts the
        // system once the stove burns again.
        emissionModule.enabled = m_Stove.IsBurning();
        if (emissionModule.enabled && !m_psChimneySmoke.isPlaying)
        {
            m_psChimneySmoke.Play();
        }
    }

    public override bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slot)
    {
        // A water bucket adds ceil(5 × Fill), so a bucket at 0.3 adds ceil(1.5) = 2. The bucket is
        // emptied even when AddWater clamps part of it away: 9 stored with a max of 10 ends at 10.
        if (item.TryGetComponent(out Bucket bucket) && bucket.IsFilledWith(Fluid.Type.Water))
        {
            float fToAdd = Mathf.CeilToInt(5f * bucket.Fill);
            if (m_fWater < m_fMaxWaterStored)
            {
                AddWater(fToAdd);
                bucket.OnEmptied();
                Kitchen.Instance.PlaySound_AddWater();
                return true;
            }
            else
            {
                // When the store is full the player comments, and the item falls through to the
                // fuel check below.
                Player.Instance.SpeakAbility.Speak("Kitchen_WaterFull");
            }
        }

        if (item.ItemData.BurnValue > 0)
        {
            // Fuel adds BurnValue per unit times the amount, and that many units, truncated to
            // int, leave the source container. Returning true tells the caller the item was
            // consumed.
            AddBurnValue(item.ItemData.BurnValue * fAmount);
            sourceContainer.RemoveItem(item, (int)fAmount);
            QuestManager.Instance.OnQuestEvent(Quest.Event.FirewoodAddedToKitchen);
            Kitchen.Instance.PlaySound_AddFirewood();
            return true;
        }
        return false;
    }

    public void AddWater(float f)
    {
        m_fWater += f;
        // The total is clamped to 0..m_fMaxWaterStored, so a negative amount passed here cannot
        // take it below zero.
        m_fWater = Mathf.Clamp(m_fWater, 0, m_fMaxWaterStored);

    }

    public void AddBurnValue(float burnValue)
    {
        m_fFirewood += burnValue;
    }

    public void RemoveFirewood(float fAmount)
    {
        m_fFirewood -= fAmount;
        // Floors at zero, so a caller may ask for more than is left.
        if (m_fFirewood < 0)
        {
            m_fFirewood = 0;
        }
    }

    public void StartCooking(int iSlotID, CookingRecipe recipe)
    {
        // Builds the vessel for the recipe's kind and places it one unit above the player. It is
        // then parented under the slot, keeping that world position, and given a random yaw.
        // AddVisualItem gets index 0 along with the backpack and slot transforms.
        GameObject visualization = Instantiate(Kitchen.Instance.GetVessel(recipe.GetVessel()));
        visualization.transform.position = Player.Instance.transform.position + Vector3.up;
        visualization.transform.SetParent(m_Slots[iSlotID].transform, true);
        visualization.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0f, 360f));
        m_Slots[iSlotID].AddVisualItem(visualization, 0, Player.Instance.Inventory.Backpack.transform, m_Slots[iSlotID].transform);
        
        // For frying pans
        if(recipe.GetVessel() == CookingRecipe.Vessel.FryingPan)
        {
            // Frying pans get a second visual, the recipe's own prefab, registered at index 1. It
            // is given the transform that FindTransform returns for Spawn under the vessel, or the
            // slot itself when that lookup yields none.
            GameObject removeOnFinish = Instantiate(recipe.VisualizationPrefab);
            Transform t = Utils.FindTransform(visualization.transform, "Spawn");
            Transform spawn = null;
            if(t)
            {
                spawn = t;
            }
            else
            {
                spawn = m_Slots[iSlotID].transform;
            }

            removeOnFinish.transform.position = Player.Instance.transform.position + Vector3.up;
            removeOnFinish.transform.SetParent(m_Slots[iSlotID].transform, true);
            removeOnFinish.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0f, 360f));
            m_Slots[iSlotID].AddVisualItem(removeOnFinish, 1, Player.Instance.Inventory.Backpack.transform, spawn);
        }


        // Steam and the vessel's audio clip are set up as the slot starts, matching the
        // still-cooking branch of TimeHasChanged.
        SpawnFXAtSlot(m_Slots[iSlotID], Kitchen.CookingFX.Steam);
        SetSlotAudio(m_Slots[iSlotID], Kitchen.Instance.GetAudioClip(recipe.GetVessel()));
        m_Slots[iSlotID].StartCrafting(recipe);

        for (int i = 0; i < recipe.Ingredients.Length; i++)
        {
            Ingredient ing = recipe.Ingredients[i];
            
            // Each ingredient comes whole from the first nearby container that holds the full
            // amount, otherwise from the player's inventory; amounts are never split across
            // sources.
            ItemContainer container = GetContainerContaining(recipe.Ingredients[i]);
            if(container != null)
            {
                container.RemoveItemsByData(ing._itemData, (int)ing._fAmount);
            }
            else
            {
                Player.Instance.Inventory.RemoveItem(ing._itemData, (int)ing._fAmount);
            }

        }

        // Each multi-ingredient entry takes the first alternative found nearby or on the player.
        if (recipe.MultiIngredients != null)
        {
            for (int i = 0; i < recipe.MultiIngredients.Length; i++)
            {
                // The break ends the search at the first alternative removed; if no alternative is
                // available, nothing is taken for that entry.
                for (int j = 0; j < recipe.MultiIngredients[i]._ings.Length; j++)
                {
                    Ingredient ing = recipe.MultiIngredients[i]._ings[j];

                    ItemContainer container = GetContainerContaining(ing);
                    if (container != null)
                    {
                        container.RemoveItemsByData(ing._itemData, (int)ing._fAmount);
                        break;
                    }
                    else if (Player.Instance.Inventory.Contains(ing._itemData, ing._fAmount))
                    {
                        Player.Instance.Inventory.RemoveItem(ing._itemData, (int)ing._fAmount);
                        break;
                    }
                }
            }
        }

        // Returned items go into the player's inventory, not back into storage.
        if(recipe.ReturnedIngredients != null)
        {
            for (int i = 0; i < recipe.ReturnedIngredients.Length; i++)
            {
                Ingredient ing = recipe.ReturnedIngredients[i];
                Player.Instance.Inventory.AddItemsToInventory(ing._itemData, (int)ing._fAmount);
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, true);
            }
        }


        // Water comes from the station's own store; HasWater compares that store against an
        // amount.
        m_fWater -= recipe.WaterUsage;
    }

    /// <summary>
    /// Cold recipes take plain ingredients, multi-ingredients and water. Returned items are not
    /// handled here.
    /// </summary>
    public void StartMaking(CookingRecipe recipe)
    {
        // Unlike StartCooking, no vessel, effects or audio are set up for the cold slot.
        m_ColdSlot.StartCrafting(recipe);

        for (int i = 0; i < recipe.Ingredients.Length; i++)
        {
            Ingredient ing = recipe.Ingredients[i];

            ItemContainer container = GetContainerContaining(recipe.Ingredients[i]);
            if (container != null)
            {
                container.RemoveItemsByData(ing._itemData, (int)ing._fAmount);
            }
            else
            {
                Player.Instance.Inventory.RemoveItem(ing._itemData, (int)ing._fAmount);
            }
        }

        if (recipe.MultiIngredients != null)
        {
            for (int i = 0; i < recipe.MultiIngredients.Length; i++)
            {
                for (int j = 0; j < recipe.MultiIngredients[i]._ings.Length; j++)
                {
                    Ingredient ing = recipe.MultiIngredients[i]._ings[j];

                    ItemContainer container = GetContainerContaining(ing);
                    if (container != null)
                    {
                        container.RemoveItemsByData(ing._itemData, (int)ing._fAmount);
                        break;
                    }
                    else if (Player.Instance.Inventory.Contains(ing._itemData, ing._fAmount))
                    {
                        Player.Instance.Inventory.RemoveItem(ing._itemData, (int)ing._fAmount);
                        break;
                    }
                }
            }
        }

        m_fWater -= recipe.WaterUsage;
    }

    public void MakeInstantly(CookingRecipe recipe)
    {
        // Skip is called right after StartCrafting. Ingredients and water are then taken exactly
        // as in StartMaking.
        m_ColdSlot.StartCrafting(recipe);
        m_ColdSlot.Skip();

        for (int i = 0; i < recipe.Ingredients.Length; i++)
        {
            Ingredient ing = recipe.Ingredients[i];

            ItemContainer container = GetContainerContaining(recipe.Ingredients[i]);
            if (container != null)
            {
                container.RemoveItemsByData(ing._itemData, (int)ing._fAmount);
            }
            else
            {
                Player.Instance.Inventory.RemoveItem(ing._itemData, (int)ing._fAmount);
            }
        }

        if (recipe.MultiIngredients != null)
        {
            for (int i = 0; i < recipe.MultiIngredients.Length; i++)
            {
                for (int j = 0; j < recipe.MultiIngredients[i]._ings.Length; j++)
                {
                    Ingredient ing = recipe.MultiIngredients[i]._ings[j];

                    ItemContainer container = GetContainerContaining(ing);
                    if (container != null)
                    {
                        container.RemoveItemsByData(ing._itemData, (int)ing._fAmount);
                        break;
                    }
                    else if (Player.Instance.Inventory.Contains(ing._itemData, ing._fAmount))
                    {
                        Player.Instance.Inventory.RemoveItem(ing._itemData, (int)ing._fAmount);
                        break;
                    }
                }
            }
        }

        m_fWater -= recipe.WaterUsage;
    }

    public void ClearSlot(CraftingSlot slot)
    {
        slot.Clear();
    }

    public void ChangeFireplateRadius(int iSlotID, int iDir)
    {
        // iSlotID arrives one-based and is shifted to an array index here, while
        // GetFireplateRadius and GetHotSlotEfficiency take zero-based indices. Any iDir other than
        // 1 lowers the setting.
        iSlotID = iSlotID - 1;
        if (iDir == 1)
        {
            m_Slots[iSlotID].GetComponent<StoveFireplate>().IncreaseRadius();
        }
        else
        {
            m_Slots[iSlotID].GetComponent<StoveFireplate>().DecreaseRadius();
        }

        // The light average is recomputed after every setting change.
        RefreshStoveSlotsLight();
    }

    public int GetFireplateRadius(int iSlotID)
    {
        return m_Slots[iSlotID].GetComponent<StoveFireplate>().CurrentSetting;
    }

    // ========================================================================

    private void SpawnFXAtSlot(CraftingSlot cs, Kitchen.CookingFX fxMode)
    {
        // The clone is placed at the transform FindTransform returns for FX under the slot, or at
        // the slot itself when that lookup yields none. It is parented there so it moves with the
        // slot.
        GameObject prefabFX = Instantiate(Kitchen.Instance.GetFXPrefab(fxMode));

        Transform t = Utils.FindTransform(cs.transform, "FX");
        if (t)
        {
            prefabFX.transform.position = t.position;
            prefabFX.transform.SetParent(t, true);
        }
        else
        {
            prefabFX.transform.position = cs.transform.position;
            prefabFX.transform.SetParent(cs.transform, true);
        }
    }

    private void DestroyFXAtSlot(CraftingSlot cs, Kitchen.CookingFX fxMode)
    {
        // Effects are found by name: Unity names a clone after its prefab plus (Clone), so this
        // relies on the prefab's name containing the enum name, such as Steam. Only the first
        // match is destroyed per call.
        ParticleSystem[] ps = cs.GetComponentsInChildren<ParticleSystem>();

        for(int i = 0; i < ps.Length; i++)
        {
            if(ps[i].name.Contains(fxMode.ToString()))
            {
                Debug.Log("Destroying " + ps[i].name + " at " + cs.name);
                // Destroy takes effect at the end of the frame, so the object can still be found
                // by HasFXAt within the same frame.
                Destroy(ps[i].gameObject);
                return;
            }
        }
    }

    private bool HasFXAt(CraftingSlot cs, Kitchen.CookingFX fxMode)
    {
        // Uses the same name match as DestroyFXAtSlot, against the particle systems under the
        // slot.
        ParticleSystem[] ps = cs.GetComponentsInChildren<ParticleSystem>();

        for (int i = 0; i < ps.Length; i++)
        {
            if (ps[i].name.Contains(fxMode.ToString()))
            {
                return true;
            }
        }
        return false;
    }

    private void SetSlotAudio(CraftingSlot cs, AudioClip ac)
    {
        cs.SetAudioClip(ac);
    }

    private void RefreshStoveSlotsLight()
    {
        m_fStoveSlotsLightIntensity = 0f;
        foreach(CraftingSlot cs in m_Slots)
        {
            m_fStoveSlotsLightIntensity += cs.GetComponent<StoveFireplate>().GetEfficiencyMul();
        }

        // The sum is divided by 4 regardless of slot count; four slots with multipliers 1, 1, 1.5
        // and 0.5 sum to 4 and give 1.
        m_fStoveSlotsLightIntensity = m_fStoveSlotsLightIntensity / 4f;
    }

    // ========================================================================

    public float GetHotSlotEfficiency(int iSlotID)
    {
        return m_Slots[iSlotID].Efficiency;
    }

    public Stove GetStove()
    {
        return m_Stove;
    }

    public CraftingSlot GetColdSlot()
    {
        return m_ColdSlot;
    }

    public float GetFirewoodLeft()
    {
        return m_fFirewood;
    }

    public float GetWaterLeft()
    {
        return m_fWater;
    }

    ItemContainer GetContainerContaining(Ingredient ing)
    {
        return GetContainerContaining(ing._itemData, ing._fAmount);
    }

    ItemContainer GetContainerContaining(ItemData data, float fAmount)
    {
        // OverlapBox takes half-extents, so the box spans 4 × width by 10 by 4 × length around the
        // station and rotates with it. Each hit is mapped to an Item on the collider or one of its
        // parents, and the first container holding the whole amount is returned; hit order is not
        // defined, so with several candidates any of them may be chosen.
        Collider[] cols = Physics.OverlapBox(transform.position, new Vector3(m_fCheckAreaWidth * 2f, 5f, m_fCheckAreaLength * 2f), transform.rotation, m_StorageObjects);

        for (int i = 0; i < cols.Length; i++)
        {
            Item item = cols[i].GetComponent<Item>();
            if (item == null) item = cols[i].GetComponentInParent<Item>();
            if (item != null)
            {
                if (item.ItemContainer != null)
                {
                    if (item.ItemContainer.Contains(data, fAmount))
                    {
                        return item.ItemContainer;
                    }
                }
            }
        }

        return null;
    }

    public bool HasIngredient(Ingredient ingredient)
    {
        // True when one nearby container, or the player's inventory alone, holds the full amount;
        // amounts split across sources do not count, which matches how StartCooking removes them.
        if(GetContainerContaining(ingredient) != null)
        {
            return true;
        }

        //Player also contains
        if (Player.Instance.Inventory.Contains(ingredient._itemData, ingredient._fAmount))
        {
            return true;
        }

        return false;
    }

    public bool HasMultiIngredient(MultiIngredient multi)
    {
        // Any single alternative is enough; an empty alternatives list yields false.
        for (int i = 0; i < multi._ings.Length; i++)
        {
            if(HasIngredient(multi._ings[i]))
            {
                return true;
            }
        }

        return false;
    }

    public bool HasWater(float fAmount)
    {
        return m_fWater >= fAmount;
    }

    #region Saving

    public string GetSaveData()
    {
        // Output is Resources>firewood:water<Resources, then Stove>…<Stove, ColdSlot>…<ColdSlot,
        // and one Slot{i}>…<Slot{i} per hot slot in index order. For example, firewood 12.5 and
        // water 3 give Resources>12.5:3<Resources.
        string s = "";

        string sSingle = "Resources>";
        sSingle += m_fFirewood + ":";
        sSingle += m_fWater;
        sSingle += "<Resources";

        /// Stove
        string ss = "Stove>";
        ss += m_Stove.GetSaveData();
        ss += "<Stove";

        /// Cold
        string sc = "ColdSlot>";
        sc += m_ColdSlot.GetSaveData();
        sc += "<ColdSlot";


        /// Slots
        string[] ssl = new string[m_Slots.Length];
        for(int i = 0; i < m_Slots.Length; i++)
        {
            ssl[i] = "Slot" + i + ">";
            ssl[i] += m_Slots[i].GetSaveData();
            ssl[i] += "<Slot" + i;

        }


        s += sSingle;
        s += ss;
        s += sc;
        for (int i = 0; i < m_Slots.Length; i++)
        {
            s += ssl[i];
        }

        return s;
    }

    public void SetupFromData(string info)
    {
        string sSingle = Utils.ExtractString(info, "Resources>", "<Resources");
        string ss = Utils.ExtractString(info, "Stove>", "<Stove");
        string sc = Utils.ExtractString(info, "ColdSlot>", "<ColdSlot");

        // Slot sections are looked up by index, so the save must have been written with the same
        // slot count as this station has.
        string[] ssl = new string[m_Slots.Length];
        for (int i = 0; i < m_Slots.Length; i++)
        {
            ssl[i] = Utils.ExtractString(info, "Slot" + i + ">", "<Slot" + i);
        }


        // data[0] is firewood and data[1] is water, the order in which GetSaveData writes them.
        string[] data = sSingle.Split(':');
        m_fFirewood = Utils.GetFloat(data[0]);
        m_fWater = Utils.GetFloat(data[1]);

        // The sub-objects only take in their data here; recipes are resolved later, in PostLoad.
        m_Stove.SetupFromData(ss);
        m_ColdSlot.SetupFromData(sc);

        for (int i = 0; i < m_Slots.Length; i++)
        {
            m_Slots[i].SetupFromData(ssl[i]);
        }
    }

    public void PostLoad()
    {
        // An empty loaded name means the slot was idle. This must run after SetupFromData, because
        // it reads the names that call stored.
        if (m_ColdSlot.GetLoadedRecipeName() != "")
        {
            CookingRecipe nextRecipe = Kitchen.Instance.GetRecipeByName(m_ColdSlot.GetLoadedRecipeName());
            if (nextRecipe != null)
            {
                m_ColdSlot.ContinueCrafting(nextRecipe);
            }
            else
            {
                Debug.LogError("Unable to find a recipe '" + m_ColdSlot.GetLoadedRecipeName() + "'");
            }
        }


        for (int i = 0; i < m_Slots.Length; i++)
        {
            if (m_Slots[i].GetLoadedRecipeName() != "")
            {
                CookingRecipe nextRecipe = Kitchen.Instance.GetRecipeByName(m_Slots[i].GetLoadedRecipeName());
                // An unknown recipe name is logged, and that slot is left without visuals or a
                // resumed recipe.
                if (nextRecipe == null)
                {
                    Debug.LogError("Unable to find a recipe '" + m_Slots[i].GetLoadedRecipeName() + "'");
                    continue;
                }

                // Add visualization
                GameObject visualization = Instantiate(Kitchen.Instance.GetVessel(nextRecipe.GetVessel()));
                // The visual setup repeats StartCooking's, but ContinueCrafting resumes the slot
                // rather than restarting it, and no ingredients or water are taken.
                visualization.transform.position = Player.Instance.transform.position + Vector3.up;
                visualization.transform.SetParent(m_Slots[i].transform, true);
                visualization.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0f, 360f));
                m_Slots[i].AddVisualItem(visualization, 0, Player.Instance.Inventory.Backpack.transform, m_Slots[i].transform);

                // For frying pans
                if (nextRecipe.GetVessel() == CookingRecipe.Vessel.FryingPan)
                {
                    GameObject removeOnFinish = Instantiate(nextRecipe.VisualizationPrefab);
                    Transform t = Utils.FindTransform(visualization.transform, "Spawn");
                    Transform spawn = null;
                    if (t)
                    {
                        spawn = t;
                    }
                    else
                    {
                        spawn = m_Slots[i].transform;
                    }

                    removeOnFinish.transform.position = Player.Instance.transform.position + Vector3.up;
                    removeOnFinish.transform.SetParent(m_Slots[i].transform, true);
                    removeOnFinish.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0f, 360f));
                    m_Slots[i].AddVisualItem(removeOnFinish, 1, Player.Instance.Inventory.Backpack.transform, spawn);
                }

                SpawnFXAtSlot(m_Slots[i], Kitchen.CookingFX.Steam);
                SetSlotAudio(m_Slots[i], Kitchen.Instance.GetAudioClip(nextRecipe.GetVessel()));
                m_Slots[i].ContinueCrafting(nextRecipe);
            }
        }

        // Stove visuals are refreshed once, after all slots have been restored.
        m_Stove.RefreshVisuals();
    }

    public int GetSlotCount()
    {
        return SlotCount;
    }

    #endregion
}
