/// <summary>
/// Implemented by components that show localized text: SystemScreen calls OnLanguageChange on
/// every such component after the language is switched, so each one can reload its texts and
/// sizes.
/// </summary>
public interface OnLanguageChange
{
	void OnLanguageChange();
}
