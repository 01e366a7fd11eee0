/// <summary>
/// Layer numbers of the project's layer setup.
/// </summary>
public enum LayersCfg
{
	Default = 0
}
