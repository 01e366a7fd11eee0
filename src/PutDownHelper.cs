/*
 * Holds a pending drop of items into the world and carries it out once a placement transform is
 * known. DropItems or ForcePuttingDownActivity record what to drop, from which window and how
 * many, then switch the player to a put-down or furnishing activity. PutDown later spawns stack
 * objects or places the single item at the given transform, removes the items from their source
 * and reports the drop to QuestManager. The recorded fields are the state shared between the two
 * phases; IsPuttingDownNow reports whether a drop is pending, and ClearItemsToPutDown resets it.
 */
using UnityEngine;

public class PutDownHelper
{
    private GUIItemGrabber _guiItemGrabber;
    private GUIContainerWindow PutDownPreviousOwner;
    public int PutDownDuplicates;
    public ItemStack ItemStackToPutDown
    {
        get;
        set;
    }

    public Item ItemToPutDown
    {
        get;
        set;
    }

    public PutDownHelper(GUIItemGrabber guiItemGrabber)
    {
        _guiItemGrabber = guiItemGrabber;
    }

	/// <summary>
	/// iStackCount is how many stack objects to spawn, vStackSpacing scales each stack's offset,
	/// and vThrowForce is applied to each stack's body. hanged makes a single item static.
	/// </summary>
	public void PutDown(Transform where, Transform newParent, int iStackCount, Vector3 vStackSpacing, Vector3 vThrowForce, bool hanged = false)
	{
        if (ItemStackToPutDown != null)
        {
            // A temporary copy of the stack prefab is placed and its DynamicItemStack child is
            // moved under DynamicsHolder and filled with the whole count. The copy is then
            // destroyed, leaving only the child in the scene.
            if (ItemStackToPutDown.IsDynamic)
            {
                ItemStack dynamicItemStack = Object.Instantiate(ItemStackToPutDown);
                dynamicItemStack.transform.position = where.position;
                dynamicItemStack.transform.rotation = where.rotation;
                var ds = dynamicItemStack.GetComponentInChildren<DynamicItemStack>(true);
                ds.transform.SetParent(DynamicsHolder.Instance.transform);
                ds.ForcedAddItems(ItemToPutDown.ItemData, PutDownDuplicates);
                dynamicItemStack.IsCopyDone = true;
                Object.Destroy(dynamicItemStack.gameObject);
                PutDownPreviousOwner.ItemContainer.RemoveItem(ItemToPutDown, PutDownDuplicates);
                QuestManager.Instance.OnPlayerGotRidOfItem(ItemToPutDown.ItemData);
            }
            else
            {
                // number tracks units still to place, and each stack takes up to its capacity. For
                // example, 25 units at 10 per stack fill 10, 10 and 5 across three stacks.
                int number = PutDownDuplicates;
                int maxPerStack = ItemStackToPutDown.GetMaxItemCountToReceive(ItemToPutDown.ItemData);
                // iStackCount also indexes the offset tables, so it must stay within their length.
                for (int i = 0; i < iStackCount; i++)
                {
                    ItemStack itemStack = Object.Instantiate(ItemStackToPutDown);
                    itemStack.transform.position = where.position;
                    itemStack.transform.rotation = where.rotation;
                    // Pattern 0 reads the first offset table, any other pattern the second. x runs
                    // along the target's forward, y up and z right, each scaled by the matching
                    // spacing component.
                    if (itemStack.GetPattern == 0)
                    {
                        itemStack.transform.position += where.forward * PuttingDownActivity.ms_vOffsets1[i].x * vStackSpacing.x + Vector3.up * PuttingDownActivity.ms_vOffsets1[i].y * vStackSpacing.y + where.right * PuttingDownActivity.ms_vOffsets1[i].z * vStackSpacing.z;

                    }
                    else
                    {
                        itemStack.transform.position += where.forward * PuttingDownActivity.ms_vOffsets2[i].x * vStackSpacing.x + Vector3.up * PuttingDownActivity.ms_vOffsets2[i].y * vStackSpacing.y + where.right * PuttingDownActivity.ms_vOffsets2[i].z * vStackSpacing.z;
                    }
                    int countForStack = maxPerStack;
                    if (countForStack > number)
                    {
                        countForStack = number;
                    }
                    itemStack.AddItems(ItemToPutDown.ItemData, countForStack);
                    PutDownPreviousOwner.ItemContainer.RemoveItem(ItemToPutDown, countForStack);
                    number -= countForStack;
                    itemStack.transform.parent = DynamicsHolder.Instance.transform;
                    if (newParent != null)
                    {
                        itemStack.SetupForTransport(newParent);
                    }
                    QuestManager.Instance.OnPlayerGotRidOfItem(ItemToPutDown.ItemData);
                    Rigidbody stackBody = itemStack.GetComponent<Rigidbody>();
                    // Multiplying by mass gives every stack the same change in velocity whatever
                    // its weight.
                    stackBody.AddForce(vThrowForce * stackBody.mass);
                    // Only throws stronger than 0.1 add a 3-second temporary collision reaction.
                    if (vThrowForce.magnitude > 0.1f)
                    {
                        itemStack.AddTemporaryCollisionReaction(3f, true, null);
                    }
                }
            }
        }
		else if (ItemToPutDown != null)
		{
			GUIItemSlot.Mode slotMode = _guiItemGrabber.GetSlotMode;
			// Drops from the player's own containers go through DropItem, whose returned item is
			// the one placed. Drops from other windows call DropItem with false and then remove
			// the units from that window.
			if (slotMode == GUIItemSlot.Mode.EquippedOrExistingItem)
			{
                Item item = ItemToPutDown;
                if (Player.Instance.Inventory.IsMyItemContainer(PutDownPreviousOwner.ItemContainer))
                {
                    item = Player.Instance.Inventory.DropItem(ItemToPutDown, PutDownDuplicates, true);
                    // Equipable stackable items also have one unit taken out of the inventory.
                    if (ItemToPutDown.ItemData.IsEquipable && ItemToPutDown.ItemData.IsStackable)
                    {
                        Player.Instance.Inventory.RemoveItem(item, 1, true);
                    }
                }
                else
                {
                    Player.Instance.Inventory.DropItem(ItemToPutDown, PutDownDuplicates, false);
                    PutDownPreviousOwner.ItemContainer.RemoveItem(ItemToPutDown, PutDownDuplicates, true);
                }
                // The equipped item is forgotten in this mode whichever container the item came
                // from.
                Player.Instance.Inventory.ForgetEquippedItem();
                RefreshItemPosition(item, where);
                // Hung items become static and others dropped, though SetItemToParent makes the
                // item static anyway when a parent is given.
                if (hanged)
                {
                    item.Initialize(Item.ItemState.STATIC);
                }
                else
                {
                    item.Initialize(Item.ItemState.DROPPED);
                }
                SetItemToParent(item, newParent);
                PutDownPreviousOwner.Refresh();
                RefreshItemPosition(item, where);
                QuestManager.Instance.OnPlayerGotRidOfItem(item.ItemData);
			}
			else if (slotMode == GUIItemSlot.Mode.ContainerOrVirtualItem)
			{
                Item item = this.ItemToPutDown;	
                if (Player.Instance.Inventory.IsMyItemContainer(PutDownPreviousOwner.ItemContainer))
                {
                    item = Player.Instance.Inventory.DropItem(this.ItemToPutDown, PutDownDuplicates, true);
                }
                else
                {
                    Player.Instance.Inventory.DropItem(this.ItemToPutDown, PutDownDuplicates, false);
                    PutDownPreviousOwner.ItemContainer.RemoveItem(ItemToPutDown, PutDownDuplicates, true);
                }
                RefreshItemPosition(item, where);
                SetItemToParent(item, newParent);
                PutDownPreviousOwner.Refresh();
                RefreshItemPosition(item, where);
                // In this mode the item state is set only when hung, apart from the static state
                // SetItemToParent applies under a parent.
                if (hanged)
                {
                    item.Initialize(Item.ItemState.STATIC);
                }
                QuestManager.Instance.OnPlayerGotRidOfItem(item.ItemData);
            }
            ClearItemsToPutDown();
        }
    }


    private void RefreshItemPosition(Item item, Transform trans)
    {
        item.transform.position = trans.position;
        item.transform.rotation = trans.rotation;
    }

    private void SetItemToParent(Item item, Transform newParent)
    {
        // With a null parent the item stays free in the world. With a parent it keeps its world
        // pose, becomes static and notifies any ISlotSnapper on that parent.
        if (newParent != null)
        {
            item.transform.SetParent(newParent, true);
            item.Initialize(Item.ItemState.STATIC);
            ISlotSnapper slotSnapper = newParent.GetComponent<ISlotSnapper>();
            if (slotSnapper != null)
            {
                slotSnapper.OnItemPlaced(item);
            }
        }
    }
    /// <summary>
    /// Кидання предмету на землю
    /// </summary>  
    public void DropItems()
    {
        // With no source window there is nothing to drop; Unity's bool conversion also treats a
        // destroyed window as missing.
        if (!_guiItemGrabber.GetPreviousOwner)
            return;

        Item item = _guiItemGrabber.GetItem;
        // More than one unit with a stack prefab takes the stack path. A single unit, or an item
        // without a stack prefab, is dropped alone as one unit.
        if (_guiItemGrabber.GetDuplicates > 1 && item.ItemData.ItemStackPrefab != null)
        {
            PrepareItemStackToPutDown(item);
            Player.Instance.ForceSetActivity(typeof(PuttingDownActivity), _guiItemGrabber.gameObject);
        }
        else
        {
            GUIItemSlot.Mode slotMode = _guiItemGrabber.GetSlotMode;
            if (slotMode == GUIItemSlot.Mode.ContainerOrVirtualItem)
            {
                // A furnishing item from a container starts the furnishing activity on its own
                // object instead of recording a put-down.
                FurnishingItem furnishingItem = item.GetComponent<FurnishingItem>();
                if (furnishingItem != null)
                {
                    Player.Instance.ForceSetActivity(typeof(FurnishingActivity), furnishingItem.gameObject);
                }
                else
                {
                    PrepareItemToPutDown(item);
                    Player.Instance.ForceSetActivity(typeof(PuttingDownActivity), _guiItemGrabber.gameObject);
                }
            }
            else if (slotMode == GUIItemSlot.Mode.EquippedOrExistingItem)
            {
                Debug.Log("HERE");
                PrepareItemToPutDown(item);
                Player.Instance.ForceSetActivity(typeof(PuttingDownActivity), _guiItemGrabber.gameObject);
            }
            else
            {
                Debug.LogError("Grabber error");
            }
        }
        // The grabber can be cleared now because the pending drop lives in this helper's fields.
        _guiItemGrabber.Clear();
    }



    public void PrepareItemStackToPutDown(Item _item)
    {
        ItemToPutDown = _item;
        ItemStackToPutDown = _item.ItemData.ItemStackPrefab;
        PutDownPreviousOwner = _guiItemGrabber.GetPreviousOwner;
        // Keeps the full grabbed count, whereas PrepareItemToPutDown records a single unit.
        PutDownDuplicates = _guiItemGrabber.GetDuplicates;
    }

    public void PrepareItemToPutDown(Item _item)
    {
        ItemToPutDown = _item;
        ItemStackToPutDown = null;
        PutDownPreviousOwner = _guiItemGrabber.GetPreviousOwner;
        PutDownDuplicates = 1;
    }

    public void ClearItemsToPutDown()
    {
        ItemStackToPutDown = null;
        ItemToPutDown = null;
        PutDownPreviousOwner = null;
        PutDownDuplicates = 0;
    }

    /// <summary>
    /// Додвовий ф-ал для кидання. Хітрий обхр дефолтного вибіру контейнеру.
    /// </summary>
    public void ForcePuttingDownActivity(Item _item, int iCount, GUIContainerWindow containerWindow, GUIItemSlot itemSlot)
    {
        // Same split as DropItems, but with a caller-given count and source window. The slot's
        // mode is copied into the grabber because PutDown reads it from there.
        if (iCount > 1 && _item.ItemData.ItemStackPrefab != null)
        {
            ItemToPutDown = _item;
            ItemStackToPutDown = _item.ItemData.ItemStackPrefab;
            PutDownPreviousOwner = containerWindow;
            PutDownDuplicates = iCount;
        }
        else
        {
            ItemToPutDown = _item;
            ItemStackToPutDown = null;
            PutDownPreviousOwner = containerWindow;
            PutDownDuplicates = 1;
        }
		_guiItemGrabber.SetSlotMode = itemSlot.m_iMode;
        Player.Instance.ForceSetActivity(typeof(PuttingDownActivity), _guiItemGrabber.gameObject);
    }

    public bool IsPuttingDownNow()
    {
        // Either field is enough, since both preparation paths set ItemToPutDown and only stack
        // drops set ItemStackToPutDown.
        return ItemToPutDown != null || ItemStackToPutDown != null;
    }
}
