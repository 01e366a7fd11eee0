/*
 * Supplies a cheat menu category of building actions, returned as a list that pairs each label
 * with a method. Most of the methods add construction items to the player's inventory, looking up
 * each item by its string key through SaveFileManager. The other three act on the scene instead.
 * RepairAllBuildings and DestroyElectricityNearby run a physics sphere query around the player,
 * and EasyPainting searches the whole scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingCheats : CheatCategory
{
    public override string GetNameOfCategory => "Building";

    public override List<(string, System.Action)> ReturnActions()
    {
        // A new list is built on every call, so each caller gets its own list, and changing it
        // does not affect later calls.
        List<(string, System.Action)> voidList = new List<(string, System.Action)>();

        // The label is only display text that happens to match the method name, so renaming a
        // method leaves its label unchanged.
        voidList.Add(("AddPaintsToEQ", AddPaintsToEQ));
        voidList.Add(("AddRoofingToEQ", AddRoofingToEQ));
        voidList.Add(("AddSticks", AddSticks));
        voidList.Add(("AddPlank", AddPlank));
        voidList.Add(("AddJunk", AddJunk));
        voidList.Add(("AddAzbestos", AddAzbestos));
        voidList.Add(("AddConcreteBlocks", AddConcreteBlocks));
        voidList.Add(("AddLighbulbs", AddLighbulbs));
        voidList.Add(("AddLogsToEq", AddLogsToEq));
        voidList.Add(("RepairAllBuildings", RepairAllBuildings));
        voidList.Add(("DestroyElectricityNearby", DestroyElectricityNearby));
        voidList.Add(("EasyPainting", EasyPainting));

        return voidList;

      
    }

    /// <summary>
    /// Adds one of each of six brush items by calling AddItemToInventory once per key, unlike the
    /// stack cheats below, which pass a count.
    /// </summary>
    void AddPaintsToEQ()
    {
        Inventory inventory = Player.Instance.Inventory;
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PaintBrush_Blue"));
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PaintBrush_Clear"));
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PaintBrush_Green"));
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PaintBrush_Orange"));
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PaintBrush_Red"));
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("PaintBrush_White"));

    }

    /// <summary>
    /// Uses the same one-item-per-key pattern as AddPaintsToEQ, with four roofing keys.
    /// </summary>
    void AddRoofingToEQ()
    {
        Inventory inventory = Player.Instance.Inventory;
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Roof_CorrugatedSteel"));
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Roof_Diamond_plates"));
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Roof_Ceramic_tiles_1"));
        inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Roof_Ceramic_tiles_2"));

    }

    void AddSticks()
    {
        // Adds ten FirewoodBranch items, where most of the other material cheats here add five.
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("FirewoodBranch"), 10);
    }

    void AddPlank()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("WoodenPlank"), 5);
    }

    void AddJunk()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("Junk"), 5);
    }

    void AddAzbestos()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("AsbestosBoard"), 5);
    }

    void AddConcreteBlocks()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("ConcreteBlock"), 5);
    }

    void AddLighbulbs()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("Lightbulb"), 5);
    }

    void RepairAllBuildings()
    {
        // Finds colliders within 50 units of the player, on the "Building" layer only.
        // QueryTriggerInteraction.Collide makes trigger colliders count as well.
        Collider[] colliders = Physics.OverlapSphere(Player.Instance.transform.position, 50f, LayerMask.GetMask("Building"), QueryTriggerInteraction.Collide);

        foreach (Collider collider in colliders)
        {

            // The lookup only checks the collider's own GameObject, so a BuildingManager on a
            // parent object is not found. A building with several colliders in range can have
            // RepairBuilding called more than once.
            BuildingManager building = collider.gameObject.GetComponent<BuildingManager>();


            if (building)
            {
                building.RepairBuilding();
            }
        }
    }

    void DestroyElectricityNearby()
    {
        // The mask ~0 includes every layer, but the radius of 2 limits the query to objects right
        // around the player's position. Triggers are included here too.
        Collider[] colliders = Physics.OverlapSphere(Player.Instance.transform.position, 2, ~0, QueryTriggerInteraction.Collide);

        foreach (Collider collider in colliders)
        {

            ElectrycitySetupObject electryticity = collider.GetComponent<ElectrycitySetupObject>();


            if (electryticity)
            {
                // Calls the component's own Destroy method, which is not Unity's static
                // Object.Destroy.
                electryticity.Destroy();
            }
        }
    }

    /// <summary>
    /// Declared after DestroyElectricityNearby but listed earlier in ReturnActions, so the order of
    /// the list comes only from the Add calls.
    /// </summary>
    void AddLogsToEq()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("Log"), 5);
    }

    void EasyPainting()
    {
        // Searches the whole scene rather than a radius, so every Paintable found at that moment
        // gets MakeEasy. Objects that appear after the call are not touched by it.
        List<Paintable> paintables = Utils.FindAllObjectsOfTypeInScene<Paintable>();

        foreach (Paintable paintable in paintables)
        {
            paintable.MakeEasy();
        }
    }
}
