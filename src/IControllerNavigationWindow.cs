/// <summary>
/// A window that the gamepad navigation drives; ControllerNavigation calls these as it turns the
/// window's navigation on and off.
/// </summary>
public interface IControllerNavigationWindow
{
	void OnActivated();

	void OnDeactivated();

	void OnReactivated();

	/// <summary>
	/// True when the window handled the back button itself.
	/// </summary>
	bool OnBackAction();

	/// <summary>
	/// The slot an item taken from sourceSlot goes to, or null.
	/// </summary>
	GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot);
}
