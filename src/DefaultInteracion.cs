/// <summary>
/// What the main interaction does with an item.
/// </summary>
public enum DefaultInteracion
{
	Equip,
	Pick,
	Consume,
	Open,
	Carry
}
