/*
 * A placeable chest building that owns an item container. While scaffolded, the item is kept from
 * being copied or saved, and placement is valid only while CheckGround passes over the
 * ground-check points. Destroying the chest moves its contents into the player's inventory, and
 * the contents are saved and restored as a string.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShedChest : Building
{
    [SerializeField]
    private Item _item;

    [SerializeField]
    private List<Transform> _pointsToCheckGround;

    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);

        // Sizes the distance list with one zero entry per ground-check point.
        _distanceFromGround = new List<float>(new float[_pointsToCheckGround.Count]);
    }

    public override void OnScaffolding(int activeSnapPointIndex, int index = -1, bool checkHeights = true, DataForDoubleSnap d = null)
    {
        // Always forces the height check on and drops any double-snap data.
        base.OnScaffolding(activeSnapPointIndex, index, true);
        _item.SetDisableCreateCopy = true;
        _item.IgnoreSave = true;
    }

    public override void UpdateInActivity(bool snapped)
    {
        base.UpdateInActivity(snapped);

        _validHeight = CheckGround(_pointsToCheckGround, 1f, false);
    }


    public override void DestroyBuilding()
    {
        // The contents are handed to the player before the base class removes the building.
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
