/// <summary>
/// How a consumable is served at the bar; smokes are None.
/// </summary>
public enum ConsumableType
{
	None,
	Food,
	Liquid
}
