/// <summary>
/// A pulled machine with its own panel in GUIFarmingMachine.
/// </summary>
public interface IFarmingMachine
{
	void SetupGUI();

	void RefreshGUI();
}
