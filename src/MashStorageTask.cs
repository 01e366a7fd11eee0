/*
 * Adds random mash items to the storage container: 1 item, or 3 or 2 with the first or second
 * bonus callback. Six mash kinds are looked up by name. Each item is drawn on its own with equal
 * odds, so the same kind can come more than once.
 */
using System.Collections.Generic;
using UnityEngine;


public class MashStorageTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Mash_Storage";

    public override void CompleteTask()
    {
        ItemData mashAppleData = SaveFileManager.Instance.GetItemDataByString("Mash_Apple");
        ItemData mashBlueberryData = SaveFileManager.Instance.GetItemDataByString("Mash_Blueberry");
        ItemData mashMeadData = SaveFileManager.Instance.GetItemDataByString("Mash_Mead");
        ItemData mashOatData = SaveFileManager.Instance.GetItemDataByString("Mash_Oat");
        ItemData mashPotatoData = SaveFileManager.Instance.GetItemDataByString("Mash_Potato");
        ItemData mashRaspberryData = SaveFileManager.Instance.GetItemDataByString("Mash_Raspberry");


        List<ItemData> mashList = new List<ItemData>()
        {
             mashAppleData,
             mashBlueberryData,
             mashMeadData,
             mashOatData,
             mashPotatoData,
             mashRaspberryData
        };

        Item pantry = WifeManager.Instance.GetStorage;

        int numberOfMash = 1;

        BonusBasedOnReliations(() => { numberOfMash += 2; }, () => { numberOfMash += 1; });

        // Each pass adds a single item, so numberOfMash is also the number of draws.
        for (int i = 0; i < numberOfMash; i++)
        {
            // The int overload leaves out the max, so the index runs from 0 to 5 over the six
            // entries.
            int randNum = UnityEngine.Random.Range(0, mashList.Count);
            pantry.ItemContainer.AddItemFromData(mashList[randNum]);
        }
    }
}
