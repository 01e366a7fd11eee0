/// <summary>
/// The two drivers of a race, as the gate triggers identify them.
/// </summary>
public enum DriverID
{
	Player = 0,
	Opponent = 1
}
