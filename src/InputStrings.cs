/// <summary>
/// Names of the input axes.
/// </summary>
public static class InputStrings
{
	public const string MouseXAxis = "Mouse X";

	public const string MouseYAxis = "Mouse Y";
}
