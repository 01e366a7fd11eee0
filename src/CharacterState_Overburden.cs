using System;
/// <summary>
/// Mirrors Inventory.IsOverBurden on each game-time tick, starting when overburdened and ending
/// when not; the overrides only block a double start or end.
/// </summary>
public class CharacterState_Overburden : CharacterState
{
	private Inventory m_Inventory;
	public override void Start()
	{
		base.Start();
		m_Inventory = Player.Instance.Inventory;
	}
	public override void TimeHasChanged(DateTime date)
	{
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (!m_Inventory.IsOverBurden())
			{
				OnEnded();
			}
		}
		else if (m_Inventory.IsOverBurden())
		{
			OnStarted();
		}
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
		}
	}
}
