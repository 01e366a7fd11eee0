/*
 * Puts ammunition and one grenade into the storage item from WifeManager when the task completes.
 * A coin flip picks the grenade kind, and the ammo count starts at 4 before the bonus callbacks
 * raise it.
 */
using UnityEngine;

public class AmmoPantryTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Storage_Ammo";

    public override void CompleteTask()
    {
        Item pantry = WifeManager.Instance.GetStorage;
        SaveFileManager dbItems = SaveFileManager.Instance;

        ItemData ammoPallet = dbItems.GetItemDataByString("Ammunition");

        ItemData grenade = null;

        // With int bounds, Random.Range leaves out the upper bound, so 0 and 1 are equally likely:
        // each grenade kind comes half the time.
        if(UnityEngine.Random.Range(0, 2) == 0)
        {
            grenade = dbItems.GetItemDataByString("RussianGrenade");
        }
        else
        {
            grenade = dbItems.GetItemDataByString("GermanGrenade");
        }
        int numberOfAmmo = 4;

        // The first callback adds 2 and the second adds 1, so the count becomes 6 or 5 if
        // BonusBasedOnReliations runs one of them.
        BonusBasedOnReliations(() => { numberOfAmmo += 2; }, () => { numberOfAmmo += 1; });

        pantry.ItemContainer.AddItemsFromData(ammoPallet, numberOfAmmo);

        pantry.ItemContainer.AddItemsFromData(grenade, 1);
    }
}
