using System.Collections.Generic;

/// <summary>
/// Something the player can aim at and act on; it adds what it offers to the list.
/// </summary>
public interface IInteractive
{
	void GetInteractions(List<Interaction> list);
}
