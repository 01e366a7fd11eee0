/// <summary>
/// A head body part whose damage multiplier is 10.
/// </summary>
public class HeadAnimal : BodyPartAnimal
{
	protected override void Awake()
	{
		base.Awake();
		_damagemultiplier = 10;
	}
}
