/*
 * Adds 50 of the "Fuel" item to the storage container. The first bonus callback raises this to 65
 * and the second to 55.
 */
using UnityEngine;


public class FuelPantryTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Storage_Fuel";

    public override void CompleteTask()
    {
        Item pantry = WifeManager.Instance.GetStorage;
        ItemData firewoodItemData = SaveFileManager.Instance.GetItemDataByString("Fuel");

        int numberOfFuel = 50 ;

        BonusBasedOnReliations(() => { numberOfFuel += 15; }, () => { numberOfFuel += 5; });

        pantry.ItemContainer.AddItemsFromData(firewoodItemData, numberOfFuel);
    }
}
