/// <summary>
/// Vehicle callback receiving an option from VehicleInteractivePart's interaction enum.
/// </summary>
public interface IVehicle
{
	void OnInteractionOption(VehicleInteractivePart.InteractionOption option);
}
