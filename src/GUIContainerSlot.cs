/*
 * Slot for container or virtual items that remembers its item, so Drop can take the item out of
 * its container and place it in the world in front of the player.
 */
using TMPro;
using UnityEngine;

public class GUIContainerSlot : GUIItemSlot
{
    private Item _myItem;

    public override void Initialize(Item item, int duplicates, Mode mode = Mode.ContainerOrVirtualItem)
    {
        base.Initialize(item, duplicates, mode);
        _myItem = item;
    }

    public override void Drop()
    {
        // Each of the _duplicates passes removes one unit from the item's container, drops the
        // item one unit forward and one unit up from the player, and redraws every window.
        for (int i = 0; i < _duplicates; i++)
        {
            _myItem.ItemContainer.RemoveItem(_myItem, 1, false);

            Vector3 targetPosition = Player.Instance.transform.position +
                                     Player.Instance.transform.forward + Player.Instance.transform.up;

            _myItem.Initialize(Item.ItemState.DROPPED, targetPosition);
            GUIManager.Instance.RefreshAllWindows();
        }

    }
}
