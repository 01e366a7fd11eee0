/// <summary>
/// Hooks an object exposes to run before and after saving.
/// </summary>
public interface IPrePostSave
{
	void PreSave();

	void PostSave();
}
