/*
 * Gives a "Field" cheat category a list of labelled actions that spawn farm items, put items into
 * the player's inventory, fill a held bucket with manure or unlock kitchen mash recipes.
 * ReturnActions is the only public entry point. Each action is a parameterless method that reads
 * the current Player, SaveFileManager or scene singletons at the moment it runs, so nothing is
 * cached between calls. Items are looked up by string key in SaveFileManager, and the two
 * grass-heap spawners place stacks by raycasting down onto terrain.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using FLProject;
using Random = UnityEngine.Random;

public class FieldCheats : CheatCategory
{
    public override string GetNameOfCategory => "Field";

    /// <summary>
    /// Pairs each label with the method it triggers; entries keep the order in which they are
    /// added, so the list order is the order callers receive them.
    /// </summary>
    public override List<(string, Action)> ReturnActions()
    {
        List<(string name, Action act)> actions = new List<(string name, Action act)>();

        actions.Add(new("SpawnGrassHeap", SpawnGrassHeap));
        actions.Add(new("Spawn100GrassHeap", Spawn100GrassHeap));
        actions.Add(new("AddGrassCut", AddGrassCut));
        actions.Add(new("AddHayCut", AddHayCut));
        actions.Add(new("AddOatCut", AddOatCut));
        actions.Add(new("AddStrawCut", AddStrawCut));
        actions.Add(new("AddWheatCut", AddWheatCut));
        actions.Add(new("AddPlanterCabbage", AddPlanterCabbage));
        actions.Add(new("AddPlanterCarrot", AddPlanterCarrot));
        actions.Add(new("AddPlanterCorn", AddPlanterCorn));
        actions.Add(new("AddPlanterOnion", AddPlanterOnion));
        actions.Add(new("AddPlanterPea", AddPlanterPea));
        actions.Add(new("AddPlanterSunflower", AddPlanterSunflower));
        actions.Add(new("AddPlanterTabacco", AddPlanterTabacco));
        actions.Add(new("AddSeedBagOat", AddSeedBagOat));
        actions.Add(new("AddSeedBagWheat", AddSeedBagWheat));
        actions.Add(new("AddBeet", AddBeet));
        actions.Add(new("AddHoe", AddHoe));
        actions.Add(new("AddFlail", AddFlail));
        actions.Add(new("AddForks", AddForks));
        actions.Add(new("AddMilk", AddMilk));
        actions.Add(new("AddEngine", AddEngine));
        actions.Add(new("FillBucketWithManure", FillBucketWithManure));
        actions.Add(new("UnlockSmashRecipeInKitchen", UnlockSmashRecipeInKitchen));

        return actions;
    }

    /// <summary>
    /// Drops one grass heap on the terrain about one unit in front of the player. The stack prefab
    /// is instantiated before the raycast, so the heap is placed only when the ray finds terrain.
    /// </summary>
    void SpawnGrassHeap()
    {
        var item = SaveFileManager.Instance.GetItemDataByString("GrassCut");
        var stack = GameObject.Instantiate(item.ItemStackPrefab.gameObject);

        Transform hit = Player.Instance.transform;

        // The ray starts 10 units above the player and 1 unit along its forward, then casts 20
        // units down, so it finds terrain between 10 above and 10 below the player's height;
        // triggers are ignored.
        if (Physics.Raycast(new Ray(hit.position + Vector3.up * 10f + hit.forward, Vector3.down), out var result, 20f,
                Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore))
        {
            // The prefab's first child carries the DynamicItemStack and the root carries the
            // ItemStack wrapper.
            var dynamic = stack.transform.GetChild(0).GetComponent<DynamicItemStack>();
            var itemStack = stack.GetComponent<ItemStack>();
            // Reparenting to DynamicsHolder first keeps the dynamic stack alive when the wrapper
            // root is destroyed below, because destroying a GameObject also destroys its children;
            // worldPositionStays is true so the move does not shift it.
            dynamic.transform.SetParent(DynamicsHolder.Instance.transform, true);
            dynamic.transform.position = result.point;
            // Loads the heap with 35 units of GrassCut.
            dynamic.ForcedAddItems(item, 35);
            // The copy flag is set on the wrapper just before that wrapper is destroyed.
            itemStack.IsCopyDone = true;
            GameObject.Destroy(itemStack.gameObject);
        }
    }

    /// <summary>
    /// Same placement as SpawnGrassHeap, repeated over a 10 by 10 grid, giving up to 100 heaps of
    /// 35 GrassCut each.
    /// </summary>
    void Spawn100GrassHeap()
    {
        var item = SaveFileManager.Instance.GetItemDataByString("GrassCut");

        Transform player = Player.Instance.transform;

        // i steps forward and j steps right from the player in whole units, 0 to 9, so the grid
        // starts at the player's feet; for example i = 3, j = 5 casts 3 units ahead and 5 to the
        // right.
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                var stack = GameObject.Instantiate(item.ItemStackPrefab.gameObject);
                Vector3 forwardOffset = player.forward * i;
                Vector3 rightOffset = player.right * j;

                // Taller ray than the single spawner: it starts 20 units up and reaches 40,
                // covering terrain from 20 above to 20 below the player, which suits a grid that
                // may cover slopes.
                if (Physics.Raycast(new Ray(player.position + Vector3.up * 20f + forwardOffset + rightOffset,
                        Vector3.down), out var result, 40f,
                        Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore))
                {
                    var dynamic = stack.transform.GetChild(0).GetComponent<DynamicItemStack>();
                    var itemStack = stack.GetComponent<ItemStack>();
                    dynamic.transform.SetParent(DynamicsHolder.Instance.transform, true);
                    dynamic.transform.position = result.point;
                    dynamic.ForcedAddItems(item, 35);
                    itemStack.IsCopyDone = true;
                    GameObject.Destroy(itemStack.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// This adder and the others below it each add a single item whose key matches the method name,
    /// except where the key differs, such as Engine_S60.
    /// </summary>
    void AddGrassCut()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("GrassCut"));
    }
    void AddHayCut()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("HayCut"));
    }
    void AddOatCut()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("OatCut"));
    }
    void AddStrawCut()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("StrawCut"));
    }
    void AddWheatCut()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("WheatCut"));
    }
    void AddPlanterCabbage()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterCabbage"));
    }
    void AddPlanterCarrot()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterCarrot"));
    }
    void AddPlanterCorn()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterCorn"));
    }
    void AddPlanterOnion()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterOnion"));
    }
    void AddPlanterPea()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterPea"));
    }
    void AddPlanterSunflower()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterSunflower"));
    }
    void AddPlanterTabacco()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterTabacco"));
    }
    void AddSeedBagOat()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("SeedBagOat"));
    }
    void AddSeedBagWheat()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("SeedBagWheat"));
    }
    /// <summary>
    /// Adds five Beet items by calling the single-item add five times.
    /// </summary>
    void AddBeet()
    {
        Inventory inv = Player.Instance.Inventory;
        for (int i = 0; i < 5; i++)
        {   
            inv.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Beet"));
        }
    }

    void AddHoe()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Hoe"));
    }
    void AddFlail()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Flail"));
    }
    /// <summary>
    /// Adds two different items, Fork and Fork2, in one action.
    /// </summary>
    void AddForks()
    {
        Inventory inv = Player.Instance.Inventory;
        inv.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Fork"));
        inv.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Fork2"));
    }
    void AddMilk()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Milk"));
    }
    void AddEngine()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Engine_S60"));
    }

    /// <summary>
    /// Acts only when the player holds something and that object has a Bucket component; otherwise
    /// it does nothing.
    /// </summary>
    void FillBucketWithManure()
    {
        var itemCurrentlyInHands = Player.Instance.Inventory.EquippedItem;
        if (itemCurrentlyInHands != null)
        {
            Bucket bucket = itemCurrentlyInHands.GetComponent<Bucket>();
            if (bucket != null)
            {
                bucket.FillWith(Fluid.Type.Manure);
            }
        }
    }

    /// <summary>
    /// Unlocks six mash recipes on the first active Kitchen that Unity finds in the scene.
    /// </summary>
    void UnlockSmashRecipeInKitchen()
    {
        Kitchen foundKitchen = GameObject.FindObjectOfType<Kitchen>();
        foundKitchen.UnlockRecipe("Mash_Potato");
        foundKitchen.UnlockRecipe("Mash_Apple");
        foundKitchen.UnlockRecipe("Mash_Blueberry");
        foundKitchen.UnlockRecipe("Mash_Mead");
        foundKitchen.UnlockRecipe("Mash_Oat");
        foundKitchen.UnlockRecipe("Mash_Raspberry");
    }
}
