/// <summary>
/// One level of a container upgrade: what it costs and how much capacity it adds.
/// </summary>
[System.Serializable]
public struct ContainerLvlCost
{
	public int Cost;

	public float CapacityIncrease;
}
