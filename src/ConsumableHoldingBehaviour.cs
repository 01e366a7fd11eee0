/// <summary>
/// Using the held item makes the player consume it, then runs its Use.
/// </summary>
public class ConsumableHoldingBehaviour : ItemHoldingBehaviour
{
	protected override void OnItemUsed()
	{
		Player.Instance.Physiology.Consume(base.Item);
		base.OnItemUsed();
	}
}
