/// <summary>
/// Callbacks for player sleeping, in bed or not, getting up, sitting.
/// </summary>
public interface IOnPlayerSleepListener
{
	void OnSleep(bool bInBed);

	void OnGetUp();

	void OnSit();
}
