/*
 * Supplies the "Bar" cheat category. Its actions advance the bar questline, blow up the ruins with
 * an armed bomb, and spawn bar furniture in front of the player. Others fill the inventory with
 * stock, shift reputation and call BarManager customer routines directly. Items are looked up by
 * name through SaveFileManager. Inventory grants go through AddToInventory, which skips names that
 * resolve to nothing. World objects go through Spawn, which places them under DynamicsHolder as
 * dropped items.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BarCheats : CheatCategory
{
    public override string GetNameOfCategory => "Bar";

    public override List<(string, Action)> ReturnActions()
    {
        List<(string, Action)> actions = new List<(string, Action)>();

        actions.Add(("Ready questline", ReadyQuest));
        actions.Add(("Detonate ruins", DetonateRuins));
        actions.Add(("Force complete quest", CompleteQuest));

        actions.Add(("Spawn food table", () => { Spawn("FoodTable_0"); }));
        actions.Add(("Spawn game table", () => { Spawn("GameTable_0"); }));
        actions.Add(("Spawn blackboard", () => { Spawn("Blackboard"); }));

        actions.Add(("Firewood to EQ", AddFirewood));
        actions.Add(("Booze to EQ", AddBooze));
        actions.Add(("Meals to EQ", AddMeals));
        actions.Add(("Perfects to EQ", AddPerfectMeals));
        actions.Add(("Desserts to EQ", AddDesserts));
        actions.Add(("Music & dancing to EQ", AddDancingStuff));

        actions.Add(("Rep +25", IncreaseReputation));
        actions.Add(("Rep -25", DecreaseReputation));
        actions.Add(("Max Rep", MaxReputation));

        // These method-group entries capture BarManager.Instance at the moment ReturnActions runs.
        // The instance must exist then, and it is the instance that gets invoked even if Instance
        // later refers to another object.
        actions.Add(("New customer", BarManager.Instance.CheckForNewCustomer));
        actions.Add(("Hurry customers", BarManager.Instance.HurryCustomers));
        actions.Add(("Gaming customers", BarManager.Instance.GamingCustomers));
        actions.Add(("Dancing customers", BarManager.Instance.DancingCustomers));
        actions.Add(("Keep customers", BarManager.Instance.KeepCustomers));
        actions.Add(("Keep dancing", BarManager.Instance.KeepDancing));

        // These lambdas read BarManager.Instance each time they run. The strings passed are
        // customer identifiers, which differ from the button labels for Stan and Alice.
        actions.Add(("Spawn Ludvic", () => { BarManager.Instance.BringCustomerByName("Ludvic"); }));
        actions.Add(("Spawn Tekla", () => { BarManager.Instance.BringCustomerByName("Tekla"); }));
        actions.Add(("Spawn Ann", () => { BarManager.Instance.BringCustomerByName("Ann"); }));
        actions.Add(("Spawn Stan", () => { BarManager.Instance.BringCustomerByName("PGR_Stan"); }));
        actions.Add(("Spawn Alice", () => { BarManager.Instance.BringCustomerByName("Alice_Miller"); }));

        return actions;
    }

    /// <summary>
    /// Marks the three prerequisite quests completed with no rewards pending, then makes the "Bar"
    /// quest available. The GetQuestByName results are used directly, so each of these names must
    /// resolve to a quest.
    /// </summary>
    void ReadyQuest()
    {
        QuestManager manager = QuestManager.Instance;

        Quest quest = manager.GetQuestByName("CantStopProgress");
        quest.SetCompleted(true);
        quest.SetRewardsPending(false);

        quest = manager.GetQuestByName("SmellOfModernity");
        quest.SetCompleted(true);
        quest.SetRewardsPending(false);

        quest = manager.GetQuestByName("OutOfTheDarkness");
        quest.SetCompleted(true);
        quest.SetRewardsPending(false);

        quest = manager.GetQuestByName("Bar");
        quest.SetAvailable();
    }

    void DetonateRuins()
    {
        // Instantiates the bomb item's prefab, which must carry a Bomb component. It is moved to
        // the "Target" child of the Bar_Phase_0_Clear quest object, initialized as dropped and
        // then armed, so it goes off wherever that target sits.
        Bomb bomb = UnityEngine.Object.Instantiate(SaveFileManager.Instance.GetItemDataByString("Bomb").ItemPrefab).GetComponent<Bomb>();
        bomb.transform.parent = DynamicsHolder.Instance.transform;
        Transform spawn = QuestManager.Instance.GetQuestByName("Bar_Phase_0_Clear").transform.Find("Target");
        bomb.transform.position = spawn.position;
        bomb.Initialize(Item.ItemState.DROPPED);
        bomb.ArmBomb();
    }

    /// <summary>
    /// Completes only the first sub-quest, in index order, that is started but not yet completed,
    /// then stops. Repeated presses therefore step through the questline one sub-quest at a time.
    /// If no sub-quest is in progress, nothing changes.
    /// </summary>
    void CompleteQuest()
    {
        Quest quest = QuestManager.Instance.GetQuestByName("Bar");

        int subQuestCount = quest.GetSubQuestCount();

        for (int i = 0; i < subQuestCount; i++)
        {
            Quest subQuest = quest.GetSubQuest(i);

            if (!subQuest.IsCompleted() && subQuest.IsStarted())
            {
                subQuest.SetCompleted(true);
                break;
            }
        }
    }

    void IncreaseReputation()
    {
        // Goes through the same OnReputationChange handler as other callers, passing null as the
        // first argument and an empty string as the third. These buttons step reputation by +25 or
        // -25.
        BarManager.Instance.OnReputationChange(null, 25, "");
    }

    void DecreaseReputation()
    {
        BarManager.Instance.OnReputationChange(null, -25, "");
    }

    void MaxReputation()
    {
        BarManager.Instance.MaxReputation();
    }

    void AddFirewood()
    {
        AddToInventory("FirewoodLog", 20);
    }

    void AddBooze()
    {
        AddToInventory("VodkaBottle", 5);
        AddToInventory("Beer", 5);
        AddToInventory("BeerDark", 5);
        AddToInventory("Cider", 5);
        AddToInventory("Moonshine", 5);
        AddToInventory("Tincture_Blueberry", 5);
        AddToInventory("Tincture_Raspberry", 5);
        AddToInventory("Mead", 5);
        AddToInventory("WarmingCoffee", 5);
        AddToInventory("WarmingTea", 5);
    }

    void AddMeals()
    {
        AddToInventory("Broth", 2);
        AddToInventory("Borscht", 2);
        AddToInventory("HunterStew", 2);
        AddToInventory("FriedFish", 2);
        AddToInventory("FriedMeat", 2);
        AddToInventory("FriedPoultry", 2);
        AddToInventory("MushroomSoup", 2);
        AddToInventory("TomatoSoup", 2);
        AddToInventory("CucumberSoup", 2);
        AddToInventory("PeasAndCabbage", 2);
        AddToInventory("CookedCorn", 2);
        AddToInventory("DumplingsMeatCabbage", 2);
        AddToInventory("ScrambledEggs", 2);
        AddToInventory("BreadRollWithHam", 1);
        AddToInventory("Cigarette", 3);
    }

    void AddPerfectMeals()
    {
        AddToInventory("Broth_Perfect", 1);
        AddToInventory("FriedMeat_Perfect", 1);
        AddToInventory("HunterStew_Perfect", 1);
    }

    void AddDesserts()
    {
        AddToInventory("ApplePieSlice", 4);
        AddToInventory("SandCakeSlice", 4);
        AddToInventory("StrawberryPieSlice", 4);
        AddToInventory("BlueberryPieSlice", 4);
        AddToInventory("SandwichWithJam", 1);
        AddToInventory("BreadRollWithJam", 1);
        AddToInventory("Cookies", 1);
    }

    void AddDancingStuff()
    {
        AddToInventory("Gramophone", 1);
        AddToInventory("DanceFloor_0", 2);
        AddToInventory("MusicRecord_1", 1);
        AddToInventory("MusicRecord_2", 1);
        AddToInventory("MusicRecord_3", 1);
        AddToInventory("MusicRecord_4", 1);
        AddToInventory("MusicRecord_5", 1);
    }

    /// <summary>
    /// Grants iCount of the named item. If the name lookup yields nothing, the grant is skipped
    /// without error.
    /// </summary>
    void AddToInventory(string sName, int iCount)
    {
        ItemData data = SaveFileManager.Instance.GetItemDataByString(sName);

        if (data)
        {
            Player.Instance.Inventory.AddItemsToInventory(data, iCount);
        }
    }

    void Spawn(string sName)
    {
        ItemData itemData = SaveFileManager.Instance.GetItemDataByString(sName);

        if (itemData != null)
        {
            Item item = UnityEngine.Object.Instantiate(itemData.ItemPrefab);
            // Places the item 2 units ahead of the player and 1 unit up. For example, a player at
            // (0,0,0) facing +Z gets it at (0,1,2). SetParent with true keeps that world position
            // when the item moves under DynamicsHolder.
            item.transform.position = Player.Instance.transform.position + Player.Instance.transform.forward * 2.0f + Vector3.up;
            item.transform.SetParent(DynamicsHolder.Instance.transform, true);
            item.Initialize(Item.ItemState.DROPPED);
        }
    }
}
