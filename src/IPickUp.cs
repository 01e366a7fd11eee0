/// <summary>
/// Contract for objects that can be picked up, yielding item data.
/// </summary>
public interface IPickUp
{
	ItemData PickUp();
}
