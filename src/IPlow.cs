/// <summary>
/// Receives a plow blade's cancel notification together with its reason.
/// </summary>
public interface IPlow
{
	void OnCanceledByBlade(PlowBlade.CancelReason reason);
}
