/// <summary>
/// Surface materials, with None as the default zero value.
/// </summary>
public enum SurfaceType
{
	None,
	Wood,
	Metal,
	Flesh
}
