/*
 * Runs a slaughter station where a dead animal is placed on one of three slots and turned into
 * inventory items by a time-driven recipe. Placing an animal, whether found near slot 0, dropped
 * in as an item or forced, sets ReadyToWork and picks the recipe. OnBegin starts work in the
 * sleeping time mode with a fixed camera, and cancelling or closing the window pauses the work or
 * releases the animal. Time ticks advance the slot only while the player is at the station, and
 * OnFinished pays out and resets. The state is saved as a colon-separated string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SlaughterBench : CraftingStation, IInteractive, ITimeHasChangedListener, ISaveManager
{
    /// <summary>
    /// Empty holds no animal; ReadyToWork has an animal placed; Progress is work running; OnHold is
    /// paused work that OnResume restarts.
    /// </summary>
    public enum Mode
    {
        Empty,
        ReadyToWork,
        Progress,
        OnHold
    }
    /// <summary>
    /// Read from the animal's DeadAnimalItem; GetSlotForAnimal maps OnTable, HangingLow and
    /// HangingHigh to slots 0, 1 and 2.
    /// </summary>
    public enum SlotMode
    {
        OnTable,
        HangingLow,
        HangingHigh
    }
    /// <summary>
    /// Camera poses; one is picked at random whenever SetupCamera runs in Progress.
    /// </summary>
    [SerializeField] private Transform[] m_tCamPoints;
    [SerializeField] private LayerMask m_AnimalLayerMask;
    
    private Mode m_iMode = Mode.Empty;
    private AnimalDead m_CurrentAnimal;
    private CraftingSlot m_CurrentSlot;
    /// <summary>
    /// Instantiated hanging prefab shown in place of the hidden animal; this bench destroys it in
    /// Clear.
    /// </summary>
    private GameObject m_HangingAnimal;
    /// <summary>
    /// Set by CheckForAnimal or ForceUsingAnimalDead, then placed by OpenUI.
    /// </summary>
    private AnimalDead m_AnimalReadyForProcessing;

    private List<CraftingRecipe> m_Recipes = new List<CraftingRecipe>();

    /// <summary>
    /// Pose before placement; ReleaseCurrentAnimal puts the animal back here when work is cancelled
    /// before it starts.
    /// </summary>
    private Vector3 m_vInitAnimalPos = Vector3.zero;
    private Quaternion m_qInitAnimalRot = Quaternion.identity;

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1); 

    private Transform m_tInitAnimalParent;

    private void Start()
    {
        // Keeps only recipes from the Recipes/Slaughter resource folder that are typed for the
        // Slaughter station; GetRecipe searches them in this order.
        foreach (CraftingRecipe recipe in Resources.LoadAll<CraftingRecipe>("Recipes/Slaughter"))
        {
            if(recipe.CraftingStationType == CraftingStation.Type.Slaughter)
            {
                m_Recipes.Add(recipe);
            }
        }

        Debug.Log("Slaughter has found " + m_Recipes.Count + " recipes.");

        // Subscribing here lets TimeHasChanged advance slaughter work on each time tick.
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    public void GetInteractions(List<Interaction> list)
    {
        // Exactly one UseStation interaction is added, and the first case that matches wins:
        // locked build, animal already on the bench, a fresh dead animal near slot 0, otherwise
        // the empty message.
        if (Version.Instance.GetVersionData.LockSlaughter)
        {
            list.Add(new Interaction("UseStation", null, gameObject, LockedMessage));
            return;
        }
        
        if (m_CurrentAnimal != null)
        {
            list.Add(new Interaction("UseStation", null, gameObject, OnContinue));
            return;
        }

        // CheckForAnimal also stores the animal that OpenUI will place, so it runs before that
        // interaction can be chosen.
        if (CheckForAnimal())
        {
            list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
            return;
        }

        list.Add(new Interaction("UseStation", null, gameObject, EmptyMessage));
        return;
    }

    private bool CheckForAnimal()
    {
        Vector3 pos = m_Slots[0].transform.position;
        // Half extents of 1, 1 and 2 give a 2 by 2 by 4 box centred on slot 0 and turned with it;
        // trigger colliders count too.
        Collider[] hit = Physics.OverlapBox(pos, new Vector3(1, 1, 2), m_Slots[0].transform.rotation, m_AnimalLayerMask, QueryTriggerInteraction.Collide);

        if (hit.Length == 0)
        {
            return false;
        }

        AnimalDead result = null;

        // The start value is large, so the first valid animal always becomes the nearest so far.
        float tmpDist = 100000000f, dist;

        AnimalDead ad;
        AnimalHealth health;
        foreach (Collider collider in hit)
        {
            ad = collider.GetComponent<AnimalDead>();

            if (ad == null)
            {
                continue;
            }

            health = collider.GetComponent<AnimalHealth>();

            // Skips bodies whose health is anything but Dead; objects with no AnimalHealth are
            // accepted.
            if (health && health.StateHealth != AIHealth.HealthState.Dead)
            {
                continue;
            }

            // The closest valid animal wins; for example, candidates 1.5 and 0.8 away give the one
            // at 0.8.
            dist = Vector3.Distance(pos, ad.transform.position);

            if (dist < tmpDist)
            {
                tmpDist = dist;
                result = ad;
            }
        }

        // Stored even when null, so a failed check clears an earlier candidate.
        m_AnimalReadyForProcessing = result; 
        return m_AnimalReadyForProcessing != null;
    }

    public void ForceUsingAnimalDead(AnimalDead ad)
    {
        // Skips the overlap search and places the given animal directly.
        m_AnimalReadyForProcessing = ad;
        OpenUI();
    }

    public override void OpenUI()
    {
        GUIManager.Instance.OpenSlaughterWindow(this);
        m_bPlayerAtStation = true;
        // Places the candidate at once, so CheckForAnimal or ForceUsingAnimalDead must have set it
        // beforehand.
        OnAnimalPlaced(m_AnimalReadyForProcessing);

        GUIKnowledgeBase.Instance.TryToShowTopic("SlaughterBench");
    }

    private void OnContinue()
    {
        // Reopens the window for the animal already on the bench without placing anything.
        GUIManager.Instance.OpenSlaughterWindow(this);
        m_bPlayerAtStation = true;

        GUIKnowledgeBase.Instance.TryToShowTopic("SlaughterBench");
    }

    private void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_SlaughterLocked");
    }

    private void EmptyMessage()
    {
        Player.Instance.SpeakAbility.Speak("SlaughterBench_Empty");
    }

    public void OnUIClosed()
    {
        m_bPlayerAtStation = false;

        // Pauses a running slot before OnCancel, which either marks Progress as OnHold or releases
        // an animal whose work has not started.
        if(m_CurrentSlot != null && m_CurrentSlot.IsBusy())
        {
            m_CurrentSlot.SetOnHold(true);
        }

        OnCancel();
    }

    public void TimeHasChanged(DateTime date)
    {
        if (m_CurrentSlot == null)
        {
            return;
        }

        TimeSpan timeSpan = TimeController.Instance.DeltaTimeSpan;
        // Converts the game-time step to seconds for the slot; for example, a 2 minute step
        // becomes 120.
        float deltaTimeSeconds = (float)timeSpan.TotalSeconds;

        // Work advances only while the slot is busy, the player is at the station and work is not
        // paused. A tick that completes the work triggers the payout at once.
        if (m_CurrentSlot.IsBusy() && IsPlayerAtStation() && !m_CurrentSlot.IsOnHold())
        {
            m_CurrentSlot.OnTimePassed(deltaTimeSeconds);

            if (m_CurrentSlot.IsDone())
            {
                OnFinished();
            }
        }
    }

    public override bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slot)
    {
        // Accepts an item only while the bench is empty and only if it carries AnimalDead;
        // otherwise it returns false and leaves the item in its container.
        if (m_iMode == Mode.Empty)
        {
            AnimalDead animal = item.GetComponent<AnimalDead>();
            if (animal != null)
            {
                // Takes the item out of its source container before placing it, with the amount
                // truncated to an integer.
                sourceContainer.RemoveItem(item, (int)fAmount, false);
                OnAnimalPlaced(animal);
                return true;
            }
            else
            {
                Debug.Log("No AnimalDead component");
            }
        }
        else
        {
            Debug.Log("Bench is not empty");
        }
        return false;
    }

    public void OnBegin()
    {
        // The mode is set before SetupCamera, which reads it to choose the fixed work camera.
        m_iMode = Mode.Progress;
        m_CurrentSlot.StartCrafting(CurrentRecipe);
        // Switches time to the sleeping pass mode while working; OnCancel and OnFinished set it
        // back to Normal.
        TimeController.Instance.SetTimePassMode(TimePassMode.Sleeping);
        SetupCamera();
    }

    public void OnCancel()
    {
        // Before work starts, cancelling returns the animal to its earlier pose and empties the
        // bench; during work it only pauses and keeps the animal and slot.
        if (m_iMode == Mode.ReadyToWork)
        {
            ReleaseCurrentAnimal();
            Clear();
        }
        else if (m_iMode == Mode.Progress)
        {
            Debug.Log("ON HOLD");
            m_iMode = Mode.OnHold;
            m_CurrentSlot.SetOnHold(true);
            TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
            SetupCamera();
        }
    }

    public void OnResume()
    {
        // Restarts paused work; with no slot there is nothing to resume, so the bench is reset to
        // Empty.
        if (m_CurrentSlot != null)
        {
            m_iMode = Mode.Progress;
            m_CurrentSlot.SetOnHold(false);
            TimeController.Instance.SetTimePassMode(TimePassMode.Sleeping);
            SetupCamera();
        }
        else
        {
            Debug.Log("Exception: Resuming slaughter with no CurrentSlot!");
            Clear();
        }
    }

    private void OnFinished()
    {
        // Albino achievements depend on the recipe asset name containing White plus the animal
        // kind; for example, a name with White and Fox unlocks the fox one.
        if(CurrentRecipe.name.Contains("White"))
        {
            if (CurrentRecipe.name.Contains("Boar"))
            {
                AchievementsManager.Instance.UnlockAchievement(AchievementNames.AlbinoBoarHunter);
            }
            if (CurrentRecipe.name.Contains("Fox"))
            {
                AchievementsManager.Instance.UnlockAchievement(AchievementNames.AlbinoFoxHunter);
            }
            if (CurrentRecipe.name.Contains("Deer"))
            {
                AchievementsManager.Instance.UnlockAchievement(AchievementNames.AlbinoDeerHunter);
            }
        }

        foreach (Ingredient ingredient in CurrentRecipe.ResultingItems)
        {
            // Hungry animals give half the amount rounded up, so 3 becomes 1.5 and then 2; the
            // animal's extra loot for that item is then added.
            int final = Mathf.CeilToInt(m_CurrentAnimal.IsHungry ? ingredient._fAmount / 2f : ingredient._fAmount);

            final += m_CurrentAnimal.GetLootCount(ingredient._itemData);

            Player.Instance.Inventory.AddItemsToInventory(ingredient._itemData, final);
            QuestManager.Instance.OnPlayerBoughtItem(ingredient._itemData, final);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon, final, true);
        }

        // The processed animal is destroyed, and Clear then removes any hanging copy.
        Destroy(m_CurrentAnimal.gameObject);

        m_CurrentSlot.Clear();
        Clear();
        // Clear has already set Empty, so SetupCamera gives the camera back to the player.
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
        SetupCamera();
        GUIManager.Instance.CloseAllWindows();
    }

    private void ReleaseCurrentAnimal()
    {
        if (m_CurrentAnimal != null)
        {
            // Restores the pose saved in OnAnimalPlaced and reactivates the animal, which was
            // hidden if a hanging prefab was used.
            m_CurrentAnimal.transform.position = m_vInitAnimalPos;
            m_CurrentAnimal.transform.rotation = m_qInitAnimalRot;
            m_CurrentAnimal.transform.parent = m_tInitAnimalParent;
            m_CurrentAnimal.gameObject.SetActive(true);
        }
    }

    private void Clear()
    {
        // Only forgets the animal and leaves its object in the scene, whereas the hanging copy is
        // destroyed.
        if (m_CurrentAnimal != null)
        {
            m_CurrentAnimal = null;
        }

        if (m_HangingAnimal != null)
        {
            Destroy(m_HangingAnimal);
            m_HangingAnimal = null;
        }

        CurrentRecipe = null;
        m_CurrentSlot = null;
        m_iMode = Mode.Empty;
    }

    private void OnAnimalPlaced(AnimalDead dead)
    {
        Debug.Log("SlaughterBench.OnAnimalPlaced " + dead.name + ", data: " + dead.DeadItemData);

        m_CurrentAnimal = dead;

        // Store pos
        m_vInitAnimalPos = m_CurrentAnimal.transform.position;
        m_qInitAnimalRot = m_CurrentAnimal.transform.rotation;
        m_tInitAnimalParent = m_CurrentAnimal.transform.parent;

        GameObject prefab = null;
        // Also returns the hanging prefab, which is null for animals without a DeadAnimalItem.
        m_CurrentSlot = GetSlotForAnimal(dead, out prefab);

        m_CurrentAnimal.transform.position = m_CurrentSlot.transform.position;
        // Parents the animal with its world position kept; zeroing the local angles then aligns it
        // with the slot's rotation.
        m_CurrentAnimal.transform.SetParent(m_CurrentSlot.transform, true);
        m_CurrentAnimal.transform.localEulerAngles = Vector3.zero;

        // With a hanging prefab, the real animal is hidden and a copy is shown under the slot in
        // the same pose.
        if(prefab != null)
        {
            m_CurrentAnimal.gameObject.SetActive(false);
            m_HangingAnimal = Instantiate(prefab);
            m_HangingAnimal.transform.position = m_CurrentAnimal.transform.position;
            m_HangingAnimal.transform.rotation = m_CurrentAnimal.transform.rotation;
            m_HangingAnimal.transform.SetParent(m_CurrentSlot.transform, true);
        }
        else
        {
            m_CurrentAnimal.gameObject.SetActive(true);
            m_HangingAnimal = null;
        }

        Player.Instance.Inventory.PlayRandomSound();

        // The mode is ReadyToWork even when GetRecipe finds no match and leaves CurrentRecipe
        // null.
        m_iMode = Mode.ReadyToWork;
        CurrentRecipe = GetRecipe(m_CurrentAnimal);
    }

    private void SetupCamera()
    {
        // In Progress the camera controller is disabled, the player mesh is shown and the camera
        // snaps to a random point; in every other mode the controller is re-enabled and the mesh
        // hidden.
        if(m_iMode == Mode.Progress)
        {
            CameraController.Instance.enabled = false;
            CameraController.Instance.ShowPlayerMesh(true);
            Transform point = GetRandomCamPoint();
            CameraController.Instance.transform.position = point.position;
            CameraController.Instance.transform.rotation = point.rotation;
        } else
        {
            CameraController.Instance.ShowPlayerMesh(false);
            CameraController.Instance.enabled = true;
        }
    }

    private CraftingRecipe GetRecipe(AnimalDead deadAnimal)
    {
        Debug.Log("SL: Looking for recipe " + deadAnimal.name);
        foreach (CraftingRecipe recipe in m_Recipes)
        {
            // Compares the animal's item data with each recipe's first ingredient only, and the
            // first match wins.
            if(recipe.Ingredients[0]._itemData == deadAnimal.DeadItemData)
            {
                return recipe;
            }
        }
        return null;
    }

    private Transform GetRandomCamPoint()
    {
        // The integer Random.Range excludes its upper bound, so any index from 0 to Length minus 1
        // can be picked.
        return m_tCamPoints[UnityEngine.Random.Range(0, m_tCamPoints.Length)];
    }

    private CraftingSlot GetSlotForAnimal(AnimalDead dead, out GameObject hangingPrefab)
    {
        // Animals without a DeadAnimalItem, or with a slot mode outside the three handled, fall
        // back to slot 0 with no hanging prefab.
        DeadAnimalItem item = dead.GetComponent<DeadAnimalItem>();
        if(item != null)
        {
            hangingPrefab = item.HaningPrefab;
            if (item.SlaughterSlotMode == SlotMode.OnTable)
            {
                return m_Slots[0];
            }
            else if (item.SlaughterSlotMode == SlotMode.HangingLow)
            {
                return m_Slots[1];
            }
            else if (item.SlaughterSlotMode == SlotMode.HangingHigh)
            {
                return m_Slots[2];
            }
        }

        hangingPrefab = null;
        return m_Slots[0];
    }

    public float GetWorkTimeLeft()
    {
        // Reads from the current slot, which is only set while an animal is on the bench.
        return m_CurrentSlot.GetWorkTimeLeft();
    }

    public bool CanCloseUINow()
    {
        // Closing the window is blocked only while work is in Progress.
        return m_iMode != Mode.Progress;
    }

    public Mode CurrentMode
    {
        get { return m_iMode; }
    }

    public AnimalDead CurrentAnimal
    {
        get { return m_CurrentAnimal; }
    }

    public CraftingRecipe CurrentRecipe { get; private set; }

    public string SaveInformation()
    {
        string result = "";

        // The format is mode:name:harvested:slot data. For example, an empty bench saves 0:0:0:0,
        // and a harvested animal named DeadBoar in Progress saves 2:DeadBoar:1: followed by the
        // slot data.
        result += (int)m_iMode + ":";
        if (m_CurrentAnimal != null)
        {
            result += m_CurrentAnimal.name + ":" + (m_CurrentAnimal.IsHarvested ? "1" : "0") + ":";
        }
        else
        {
            result += "0:0:";
        }

        if (m_CurrentSlot != null)
        {
            result += m_CurrentSlot.GetSaveData();
        } else
        {
            result += "0";
        }

        Debug.Log(result);

        return result;
    }

    public void LoadInformation(string info)
    {
        string[] data = info.Split(':');
        // A name field of 0 means no animal was saved; otherwise the animal is rebuilt before the
        // mode is applied.
        if (data[1] != "0")
        {
            SetupCurrentAnimalFromData(data[1], data[2] == "1");
        }
        // Set after the animal, whose placing leaves the bench ReadyToWork.
        m_iMode = (Mode)int.Parse(data[0]);

        // The slot is only set by placing the animal, so slot data is applied after the animal has
        // been rebuilt.
        if (data[3] != "0")
        {
            m_CurrentSlot.SetupFromData(data[3]);
        }
    }

    public void PostLoad()
    {
        // A loaded copy is instantiated with no parent, so no origin parent is stored; its current
        // pose on the slot then becomes the release point for a later cancel.
        if (m_CurrentAnimal != null && m_tInitAnimalParent == null)
        {
            m_vInitAnimalPos = m_CurrentAnimal.transform.position;
            m_qInitAnimalRot = m_CurrentAnimal.transform.rotation;
            m_tInitAnimalParent = m_CurrentAnimal.transform.parent;
        }
    }

    private void SetupCurrentAnimalFromData(string sID, bool bHarvested)
    {
        // Turns a saved scene name into a prefab name. For example, BoarV2(Clone) loses (Clone),
        // lacks a Dead prefix and is cut at its first V, giving DeadBoar.
        sID = sID.Replace("(Clone)", "");
        sID = sID.Replace("_0", "");
        if (!sID.Contains("Dead"))
        {
            int firstV = sID.IndexOf("V");
            if(firstV != -1)
            {
                sID = "Dead" + sID.Substring(0, firstV);
            }
            else
            {
                sID = "Dead" + sID;
            }
        }

        // When no prefab of that name exists under Dead Animals, no animal is restored.
        GameObject dead = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName(sID, "Dead Animals");
        if (dead == null) { return; }

        
        // OnAnimalPlaced below sets ReadyToWork; LoadInformation then sets the saved mode.
        m_iMode = Mode.OnHold;


        // Spawn prefab from resources
        GameObject copy = Instantiate(dead);
        // Renamed so that SaveInformation writes the prefab name rather than one with a (Clone)
        // suffix.
        copy.name = sID;

        // Add a copy of an AnimalDead script, if prefab does not have one
        AnimalDead dComp = copy.GetComponent<AnimalDead>();
        if (dComp == null)
        {
            dComp = copy.AddComponent<AnimalDead>();
        }

        // Copy properties
        dComp.SetHarvested(bHarvested);

        // Copy loot from source
        AnimalDead source = GetDeadAnimal(sID);
        if (source != null)
        {
            // Gives the source the dead name before its loot is cloned into the new copy.
            source.PrefabAnimalName = sID;
            dComp.CloneLoot(source);
        }
        else{
            Debug.LogError("Dead source not found for " + sID);
        }
        

        // Fire
        OnAnimalPlaced(dComp);
    }

    private AnimalDead GetDeadAnimal(string sName)
    {
        // Maps a dead name to the live animal; for example, DeadBoar looks for prefabs containing
        // Boar among home animals, then forest animals.
        sName = sName.Replace("Dead", "");
        GameObject animal = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabContainsName(sName, "Home Animals");
        if(animal == null)
        {
            animal = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabContainsName(sName, "Forest Animals");
        }

        if(animal != null)
        {
            return animal.GetComponent<AnimalDead>();
        }
        return null;
    }
}
