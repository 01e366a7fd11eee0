/*
 * Adds 3 bottles and 2 jars to the storage item's container, and each bonus callback adds the same
 * amount to both.
 */
using UnityEngine;


public class BottlesStorageTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Bottles_Storage";

    public override void CompleteTask()
    {
        Item pantry = WifeManager.Instance.GetStorage;
        ItemData bottleIngotData = SaveFileManager.Instance.GetItemDataByString("Bottle");
        ItemData jarIngotData = SaveFileManager.Instance.GetItemDataByString("Jar");

        int numberOfBottles = 3;
        int numberOfJars = 2;

        // The first callback gives 5 bottles and 4 jars, and the second gives 4 bottles and 3
        // jars.
        BonusBasedOnReliations(() => { numberOfBottles += 2; numberOfJars += 2; }, () => { numberOfBottles += 1; numberOfJars += 1; }); 

        pantry.ItemContainer.AddItemsFromData(bottleIngotData, numberOfBottles);
        pantry.ItemContainer.AddItemsFromData(jarIngotData, numberOfJars);
    }
}
