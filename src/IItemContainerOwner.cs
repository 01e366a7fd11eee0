using System.Collections.Generic;

/// <summary>
/// A vehicle or machine holding item containers, whose food rots with the seasons.
/// </summary>
public interface IItemContainerOwner
{
	List<ItemContainer> GetItemContainers();
}
