/// <summary>
/// Told what happens to an item it may use.
/// </summary>
public interface IItemUser
{
	void OnItemStored(Item item);

	void OnItemEquipped(Item item);

	void OnItemDestroyed(Item item);
}
