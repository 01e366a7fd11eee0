/// <summary>
/// Layers that objects are moved to and back: outlined objects (build places while demolishing,
/// built or activated electricity objects) and the default layer.
/// </summary>
public enum LayersEnum
{
	DefaultLayer = 0,
	OutlineTheObject = 10
}
