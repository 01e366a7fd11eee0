/// <summary>
/// Sound variants combining strength, weak or powerful, with dry or wet.
/// </summary>
public enum SoundType
{
	WeakDry,
	WeakWet,
	PowerfulDry,
	PowerfulWet
}
