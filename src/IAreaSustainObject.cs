/// <summary>
/// An object that a multi-scene area freezes when the player leaves it and unfreezes on return.
/// </summary>
public interface IAreaSustainObject
{
	bool ShouldBeFrozen();

	void OnFrozenByArea();

	void OnUnfrozenByArea();
}
