/// <summary>
/// The build menu tab a building recipe is listed under; each name equals the lower-cased name
/// of its tab object.
/// </summary>
public enum CategoryOfBuilding
{
	others
}
