/// <summary>
/// Tag name constants for Unity objects; the BOAR constant holds the tag string ForestAnimal.
/// </summary>
public static class Tags
{
	public const string PLAYER = "Player";

	public const string BOAR = "ForestAnimal";

	public const string TREE = "Tree";

	public const string FOREST = "Forest";

	public const string NEST = "Nest";

	public const string BUILDING = "Building";

	public const string CONTAINERANIMALFOOD = "ContainerAnimalFood";
}
