// Stand-in for the localization package's LanguageCode: ISO-like codes, one per string table
// (Resources/Languages/<CODE>.json). Besides the languages, the tables AA, AB, AS and AY hold extra
// columns of the game's text sheets (speaker, portrait, teleport, mood), read with GetFromCache.
public enum LanguageCode
{
	AA,
	AB,
	AS,
	AY,
	DE,
	EN,
	ES,
	FR,
	IT,
	PT_BR,
	RU
}
