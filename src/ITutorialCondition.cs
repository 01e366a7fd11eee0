/// <summary>
/// Tutorial condition contract: layout init, start, delay timer, boolean check.
/// </summary>
public interface ITutorialCondition
{
	void Init(bool showLayout, string layoutName);

	void ConditionStart();

	void DelayTimer();

	bool Condition();
}
