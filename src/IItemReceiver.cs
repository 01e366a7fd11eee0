/// <summary>
/// A window or station that items can be dragged onto.
/// </summary>
public interface IItemReceiver
{
	bool CanAddItem(ItemContainer sourceContainer);

	bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn);
}
