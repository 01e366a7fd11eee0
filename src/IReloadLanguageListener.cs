/// <summary>
/// Single callback asking an object to reload language-dependent content.
/// </summary>
public interface IReloadLanguageListener
{
	void ReloadLanguage();
}
