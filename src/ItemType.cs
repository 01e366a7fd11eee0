/// <summary>
/// Serializable item categories: plant, animal, clothing, or anything else.
/// </summary>
[System.Serializable]
public enum ItemType
{
	Plant,
	Animal,
	Other,
	Clothing
}
