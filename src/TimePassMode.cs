/// <summary>
/// Ways time passes: normal, sleeping, time lapse, stopped, fast travel.
/// </summary>
public enum TimePassMode
{
	Normal,
	Sleeping,
	TimeLapse,
	Stop,
	FastTravel
}
