/*
 * A building holding an item with a container: once scaffolded, the item is kept out of its own
 * saving and copying. Its contents travel in the building's save string instead, and demolition
 * passes the container to the player's inventory.
 */
using UnityEngine;

public class ChestBuilding : Building
{
    [SerializeField] private Item _item;
    public override void OnScaffolding(int activeSnapPointIndex, int index = -1, bool checkHeights = true, DataForDoubleSnap d = null)
    {
        base.OnScaffolding(activeSnapPointIndex, index, true);
        _item.SetDisableCreateCopy = true;
        _item.IgnoreSave = true;
    }

    public override void DestroyBuilding()
    {
        // The player's inventory receives the container before the base teardown runs.
        Player.Instance.Inventory.AddItemsFromContainer(_item.ItemContainer);
        base.DestroyBuilding();
    }

    public override string GiveAdditionalInfoForSave()
    {
        return _item.ItemContainer.GetContentInfoInString();
    }

    public override void LoadAdditionalInfoFromSave(string info)
    {
        RefreshRepairState();
        _item.ItemContainer.SetContainerWithString(info);  
    }
}
