/*
 * Handles yearly food rot when the rot custom mode is on. On each new time period, period 0 and
 * period 1 post warnings, and period 2 wipes perishable items. The wipe covers loose world items,
 * chests and storage, the backpack, item stacks and animal feeders, and puts rotten food in place
 * where an item's data asks for it. _alreadyCheckedThisYear blocks a second wipe in the same year;
 * it is reset when period 0 begins and is saved through SaveInformation and LoadInformation.
 * CheckItemContainer and CheckDynamicItemStack are static, so other code can use them, with
 * justRemoveFood to skip the rotten replacements.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static TimePeriodPreset;

public class SeasonFoodManager : MonoBehaviour, ISaveManager
{
    /// <summary>
    /// Wipe calls this with no null check, so it needs a subscriber before a wipe runs. With
    /// several subscribers, only the last one's return value is added to the count.
    /// </summary>
    public System.Func<int> OnRotFood;

    public static SeasonFoodManager Instance;
    bool _alreadyCheckedThisYear = false;
    public (int, int) LoadedSeasonID { get; set; } = new(-1, -1);

    /// <summary>
    /// Both delays are in seconds: the first delays the feed message, and the second delays the
    /// spoken line through WaitForSeconds, which uses scaled time.
    /// </summary>
    const float _timeDelay = 20f;
    const float _kaziuSpeechDelay = 40;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        TimeController.Instance.OnNewTimePeriod += CheckFood;
    }

    void CheckFood()
    {
        if(!CustomModeManager.Instance.GetRot)
        {
            return;
        }

        // The reset happens before the loading check, so reaching period 0 during a load still
        // clears the flag, while messages and the wipe are skipped.
        if (TimeController.Instance.CurrentTimePeriodID == 0)
        {
            _alreadyCheckedThisYear = false;
        }

        if (SaveFileManager.IsLoading)
        {
            return;
        }

        if (_alreadyCheckedThisYear)
        {
            return;
        }

        // Only periods 0, 1 and 2 do anything; the wipe itself happens in period 2.
        switch (TimeController.Instance.CurrentTimePeriodID)
        {
            case 0:
                GUIManager.Instance.GUITwitter.ShowLocalizedMessageWithDelay("Two_Months_Wipe", "SeasonFood", _timeDelay);
                StartCoroutine(KaziuSpeech("Two_Months_Wipe_Talk"));
                break;
            case 1:
                GUIManager.Instance.GUITwitter.ShowLocalizedMessageWithDelay("One_Month_Wipe", "SeasonFood", _timeDelay);
                StartCoroutine(KaziuSpeech("One_Month_Wipe_Talk"));
                break;
            case 2:
                WipeSummary();
                StartCoroutine(KaziuSpeech("Season_Food_Wipe_Talk"));
                break;
        }
    }

    public void WipeSummary()
    {
        // Ends the feeding activity and closes the inventory and container windows before any
        // items are destroyed.
        PutFoodInAnimalContainerActivity putFoodInAnimalContainerActivity = Player.Instance.GetComponent<PutFoodInAnimalContainerActivity>();
        if (putFoodInAnimalContainerActivity)
        {
            putFoodInAnimalContainerActivity.EndActivity();
        }
        GUIManager.Instance.Inventory.Close();
        GUIManager.Instance.GUIAnimalFoodContainer.Close();
        GUIManager.Instance.GUIContainerWindow.Close();

            int wipedCount = Wipe();
            Utils.DebugGreen("SeasonFoodManager: checking food");

            // The message is the localized text, a colon and the count, for example "…:7".
            GUIManager.Instance.GUITwitter.ShowMessageWithDelay((LocalizedTexts.Get("Season_Food_Wipe")) + ":" + wipedCount.ToString(), "SeasonFood", _timeDelay);
    }

    IEnumerator KaziuSpeech(string speech)
    {
        yield return new WaitForSeconds(_kaziuSpeechDelay);

        Player player = Player.Instance;
        // The line is skipped if the player is asleep when the delay ends.
        if (!player.Physiology.IsSleeping) player.SpeakAbility.Speak(speech);
    }

    int Wipe()
    {
        ItemData itemData = SaveFileManager.Instance.GetItemDataByString("RottenFood");
        int result = 0;

        // Loose items under DynamicsHolder are replaced in place: the rot prefab gets the same
        // position, rotation and parent.
        Item[] dynamicItems = DynamicsHolder.Instance.transform.GetComponentsInChildren<Item>();
        for (int i = dynamicItems.Length - 1; i >= 0; i--)
        {
            ItemData currentItemData = dynamicItems[i].ItemData;
            if (CheckWipeForItemData(currentItemData))
            {
                if (currentItemData.SpawnRotOnWipe)
                {
                    Transform itemTransform = dynamicItems[i].transform;
                    Instantiate(itemData.ItemPrefab, itemTransform.position, itemTransform.rotation, itemTransform.parent);
                }
                Destroy(dynamicItems[i].gameObject);
                result++;
            }
        }

        // Only items named "Chest" or "Storage" have their containers checked here.
        foreach(Item item in FindObjectsOfType<Item>())
        {
            if(item.ItemData.Name == "Chest" || item.ItemData.Name == "Storage")
            {
                result += CheckItemContainer(item.ItemContainer);
            }
        }

        result += CheckItemContainer(Player.Instance.Inventory.Backpack.ItemContainer);

        foreach(ItemStack itemStack in FindObjectsOfType<ItemStack>())
        {
            result += CheckItemContainer(itemStack.ItemContainer);
        }

        foreach (DynamicItemStack itemStack in FindObjectsOfType<DynamicItemStack>())
        {
            Debug.Log(itemStack.transform.parent.name);
            result += CheckDynamicItemStack(itemStack);
        }

        foreach (AnimalFoodContainer animalFoodContainer in FindObjectsOfType<AnimalFoodContainer>())
        {
            foreach(ItemContainer container in animalFoodContainer.ItemContainers)
            {
                result += CheckItemContainer(container);
            }
        }

        result += OnRotFood();

        // The flag is set by any wipe, including a direct call to WipeSummary.
        _alreadyCheckedThisYear = true;

        return result;
    }

    public static int CheckItemContainer(ItemContainer ic, bool justRemoveFood = false)
    {
        if (ic.GetImmuneToSeasonWipe) return 0;

        ItemData itemData = SaveFileManager.Instance.GetItemDataByString("RottenFood");
        int result = 0;
        // Matches are collected first and removed afterwards, so the container does not change
        // while ContainedItems is being enumerated.
        List<(ItemData, int)> itemsToCheck = new List<(ItemData, int)>();

        foreach (KeyValuePair<Item, int> containedItem in ic.ContainedItems)
        {
            ItemData currentItemData = containedItem.Key.ItemData;

            if (CheckWipeForItemData(currentItemData))
            {
                // Each entry's count becomes the amount of rotten food added back; items kept on
                // their own (not stacked) are one entry each.
                int correctAmount = containedItem.Value;
                itemsToCheck.Add((currentItemData, correctAmount));
            }
        }

        foreach ((ItemData, int) item in itemsToCheck)
        {
            // This removes every item with that data. If one data appears in two entries, for
            // example apples 3 and 2, the first removal takes all of them, and the rotten food
            // added is still 3 + 2.
            ic.RemoveAndDestroyAllItemsByData(item.Item1);
            if (!justRemoveFood)
                if (item.Item1.SpawnRotOnWipe) ic.AddItemsFromData(itemData, item.Item2);
            // Removed items count even when no rotten food replaces them.
            result += item.Item2;
        }

        return result;
    }

    public static int CheckDynamicItemStack(DynamicItemStack dis, bool justRemoveFood = false)
    {
        ItemData itemData = SaveFileManager.Instance.GetItemDataByString("RottenFood");

        int result = 0;

        // Every occupied point holds one item, so each match adds exactly one to the count.
        for (int i = 0; i < dis.GetMaxPointsCount(); i++)
        {
            if (dis.HasItemAt(i))
            {
                ItemData currentItemData = dis.GetItemAt(i).ItemData;

                if (CheckWipeForItemData(currentItemData))
                {
                    if (currentItemData.SpawnRotOnWipe) 
                        dis.ReplaceItemAt(i, currentItemData, itemData);
                    else
                        dis.RemoveItemAt(i, currentItemData);

                    result++;
                }
            }
        }

        // The stack's ItemContainer is also checked, but only when m_iOvercapacity is above zero.
        if(dis.m_iOvercapacity > 0)
        {
            result += CheckItemContainer(dis.ItemContainer);
        }


        // The combined mesh is rebuilt only when something was removed or replaced.
        if(result > 0) dis.RefreshCombinedMesh();

        return result;
    }

    static bool CheckWipeForItemData(ItemData itemData)
    {
        // An item counts as perishable if it is consumable, animal food or raw, unless it is
        // flagged immune.
        return (itemData.IsConsumable || itemData.IsForAnimals || itemData.IsRaw) && itemData.IsImmuneToSeasonWipe == false;
    }

    /// <summary>
    /// Only the flag is saved, as "True" or "False"; bool.Parse reads these back and throws on any
    /// other text.
    /// </summary>
    public string SaveInformation() => _alreadyCheckedThisYear.ToString();
    public void LoadInformation(string info) => _alreadyCheckedThisYear = bool.Parse(info);
    public void PostLoad() { }
}
