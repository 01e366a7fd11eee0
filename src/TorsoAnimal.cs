/// <summary>
/// A torso body part whose damage multiplier is 5.
/// </summary>
public class TorsoAnimal : BodyPartAnimal
{
	protected override void Awake()
	{
		base.Awake();
		_damagemultiplier = 5;
	}
}
