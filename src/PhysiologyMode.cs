/// <summary>
/// Selects between normal physiology behaviour and a tutorial mode.
/// </summary>
public enum PhysiologyMode
{
	normal,
	tutorial
}
