/*
 * Runs a baking station whose slots cook recipes only while the attached Stove burns, fuelled by
 * firewood dropped onto it. Each TimeController step pauses or advances every slot and toggles
 * chimney smoke. It also posts a message the first time a slot's over-time lands between zero and
 * its overcook limit. Ingredients come from one assigned storage Item or from the player's
 * inventory. Saving writes firewood, stove and slot sections, and PostLoad must follow
 * LoadInformation to resolve the saved recipe names.
 */
using AwesomeTechnologies.VegetationSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FLProject;

public class Oven : CraftingStation, IInteractive, ITimeHasChangedListener, ISaveManager
{
    /// <summary>
    /// A single container is searched for ingredients, unlike the kitchen's area search.
    /// </summary>
    [SerializeField] private Item m_Storage;
    [Header("Audio")]
    [SerializeField] private AudioClip[] m_AddFirewoodClips;

    private float m_fFirewood = 10f;
    private ParticleSystem m_psChimneySmoke;
    private Stove m_Stove;
    /// <summary>
    /// One flag per slot: it is set when the ready message is posted and reset by StartBaking, so
    /// each bake posts at most once.
    /// </summary>
    private bool[] _notifications;

    public override void Awake()
    {
        base.Awake();

        m_Stove = GetComponent<Stove>();
        m_psChimneySmoke = transform.Find("ChimneySmokeFX").GetComponent<ParticleSystem>();

        // Sized from m_Slots after base.Awake, so its indices match the slot indices.
        _notifications = new bool[m_Slots.Length];
        for(int i = 0; i < m_Slots.Length; i++)
        {
            _notifications[i] = false;
        }
    }

    private void Start()
    {
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    public void GetInteractions(List<Interaction> list)
    {
        if (Version.Instance.GetVersionData.LockKitchen)
        {
            list.Add(new Interaction("UseStation", null, gameObject, LockedMessage));
        }
        else
        {
            // The window opens only when the required downloadable content is available; otherwise
            // a locked line is spoken.
            if(DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_2_SpreadTheBread))
            {
                list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
            }
            else
            {
                // #LocalizedStringAsset Oven_DLCLocked
                list.Add(new Interaction("UseStation", null, gameObject, DLCLockedMessage));
            }
        }
    }

    public override void OpenUI()
    {
        GUIManager.Instance.OpenOvenWindow(this);
        m_bPlayerAtStation = true;
        GUIKnowledgeBase.Instance.TryToShowTopic("Baking");
    }

    public void OnUIClosed()
    {
        m_bPlayerAtStation = false;
    }

    void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_KitchenLocked");
    }

    void DLCLockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Oven_DLCLocked");
    }

    public void TimeHasChanged(System.DateTime date)
    {
        System.TimeSpan span = TimeController.Instance.DeltaTimeSpan;
        float fSeconds = (float)span.TotalSeconds;

        for (int i = 0; i < m_Slots.Length; i++)
        {
            CraftingSlot cs = m_Slots[i];
            cs.SetOnHold(!m_Stove.IsBurning());

            if (cs.IsBusy())
            {
                // Same limit as the kitchen uses: TimeToOvercook of 1 h at efficiency 2 gives 3600
                // / 2 = 1800 s.
                float fEnd = ((CookingRecipe)cs.GetRecipe()).TimeToOvercook * 3600f / cs.Efficiency;
                float fOverTime = cs.GetOverTime();

                // The check runs before OnTimePassed, so it sees the over-time as of the previous
                // step.
                if(fOverTime > 0 && fOverTime < fEnd && !_notifications[i])
                {
                    _notifications[i] = true;
                    GUIManager.Instance.GUITwitter.ShowMessage(LocalizedTexts.Get(cs.GetRecipe().name), "Kitchen");
                }
                
                cs.OnTimePassed(fSeconds);
            }
        }

        ParticleSystem.EmissionModule emissionModule = m_psChimneySmoke.emission;
        emissionModule.enabled = m_Stove.IsBurning();
        if (emissionModule.enabled && !m_psChimneySmoke.isPlaying)
        {
            m_psChimneySmoke.Play();
        }
    }

    public override bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slot)
    {
        if (item.ItemData.BurnValue > 0)
        {
            AddBurnValue(item.ItemData.BurnValue * fAmount);
            sourceContainer.RemoveItem(item, (int)fAmount);
            QuestManager.Instance.OnQuestEvent(Quest.Event.FirewoodAddedToKitchen);
            // A random clip from m_AddFirewoodClips plays on the player's speech audio source; the
            // array must not be empty, or the index is out of range.
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_AddFirewoodClips[Random.Range(0, m_AddFirewoodClips.Length)]);
            return true;
        }
        return false;
    }

    public void AddBurnValue(float burnValue)
    {
        m_fFirewood += burnValue;
    }

    public void RemoveFirewood(float fAmount)
    {
        m_fFirewood -= fAmount;
        if (m_fFirewood < 0)
        {
            m_fFirewood = 0;
        }
    }

    public void ClearSlot(CraftingSlot slot)
    {
        slot.Clear();
    }

    public void StartBaking(int iSlotID, CookingRecipe recipe)
    {
        // Clears this slot's notice flag so the new bake can post its own message.
        _notifications[iSlotID] = false;
        m_Slots[iSlotID].StartCrafting(recipe);

        for (int i = 0; i < recipe.Ingredients.Length; i++)
        {
            Ingredient ing = recipe.Ingredients[i];
            // Each ingredient comes whole from storage when storage holds the full amount,
            // otherwise from the player's inventory.
            if (m_Storage.ItemContainer.Contains(ing._itemData, ing._fAmount))
            {
                m_Storage.ItemContainer.RemoveItemsByData(ing._itemData, (int)ing._fAmount);
            }
            else
            {
                Player.Instance.Inventory.RemoveItem(ing._itemData, (int)ing._fAmount);
            }
        }

        for(int i = 0; i < recipe.ReturnedIngredients.Length; i++)
        {
            Ingredient ing = recipe.ReturnedIngredients[i];
            Player.Instance.Inventory.AddItemsToInventory(ing._itemData, (int)ing._fAmount);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, true);
        }
    }

    public Stove GetStove()
    {
        return m_Stove;
    }

    public Item GetStorage()
    {
        return m_Storage;
    }

    public float GetFirewoodLeft()
    {
        return m_fFirewood;
    }

    public bool HasIngredient(Ingredient ingredient)
    {
        // True when storage alone, or the player's inventory alone, holds the full amount.
        if (m_Storage.ItemContainer.Contains(ingredient._itemData, ingredient._fAmount))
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

    #region Saving

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

    public string SaveInformation()
    {
        // Output is Basic>firewood<Basic, then Stove>…<Stove, then Slot{i}>…<Slot{i} per slot; for
        // example, firewood 4 gives Basic>4<Basic.
        string s = "";

        string sns = "Basic>";
        sns += m_fFirewood;
        sns += "<Basic";

        /// Stove
        string ss = "Stove>";
        ss += m_Stove.GetSaveData();
        ss += "<Stove";

        /// Slots
        string[] ssl = new string[m_Slots.Length];
        for (int i = 0; i < m_Slots.Length; i++)
        {
            ssl[i] = "Slot" + i + ">";
            ssl[i] += m_Slots[i].GetSaveData();
            ssl[i] += "<Slot" + i;

        }

        s += sns;
        s += ss;
        for (int i = 0; i < m_Slots.Length; i++)
        {
            s += ssl[i];
        }

        return s;
    }

    public void LoadInformation(string info)
    {
        string sNS = Utils.ExtractString(info, "Basic>", "<Basic");
        string ss = Utils.ExtractString(info, "Stove>", "<Stove");

        string[] ssl = new string[m_Slots.Length];
        for (int i = 0; i < m_Slots.Length; i++)
        {
            ssl[i] = Utils.ExtractString(info, "Slot" + i + ">", "<Slot" + i);
        }


        // The Basic section holds only the firewood value.
        m_fFirewood = Utils.GetFloat(sNS);

        m_Stove.SetupFromData(ss);

        for (int i = 0; i < m_Slots.Length; i++)
        {
            m_Slots[i].SetupFromData(ssl[i]);
        }
    }

    public void PostLoad()
    {
        for (int i = 0; i < m_Slots.Length; i++)
        {
            // Resumes each slot whose saved recipe name is non-empty; unlike the kitchen, no
            // visuals, effects or audio are rebuilt here.
            if (m_Slots[i].GetLoadedRecipeName() != "")
            {
                CookingRecipe nextRecipe = Kitchen.Instance.GetRecipeByName(m_Slots[i].GetLoadedRecipeName());
                if (nextRecipe == null)
                {
                    Debug.LogError("Unable to find a recipe '" + m_Slots[i].GetLoadedRecipeName() + "'");
                    continue;
                }
                m_Slots[i].ContinueCrafting(nextRecipe);
            }
        }

        m_Stove.RefreshVisuals();
    }

    #endregion
}
