/// <summary>
/// Adds to default use handling: the additional input drops objects pinned on the fork, and each
/// frame the space prompt is set to DropForked.
/// </summary>
public class ForkHoldingBehaviour : ItemHoldingBehaviour
{
	private Fork m_Fork;

	private GUIInteractions m_Interactions;

	public override void Initialize(Item item)
	{
		base.Initialize(item);
		m_Fork = item.GetComponent<Fork>();
		m_Interactions = GUIInteractions.Instance;
	}

	public override void Update()
	{
		base.Update();
		if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItemAdditional))
		{
			m_Fork.TryDroppingPinnedObjects();
		}
		// Only an empty space slot is filled, so another space action already set is left in
		// place.
		if (!m_Interactions.IsSpaceActionSet())
		{
			m_Interactions.ShowSpaceAction(true);
			m_Interactions.SetupSpaceAction("DropForked");
		}
	}
}
