using UnityEngine;

/// <summary>
/// The news feed (tweets) shown in the magazine content view as if it were a magazine: its own
/// title, description and cover, and no articles (no magazine has id -1, so none are read).
/// </summary>
public class PaperosDailyInfo : MagazineInfo{

	private const string titleKey       = "PaperosDaily_Title";
	private const string descriptionKey = "PaperosDaily_Description";
	private const string coverImageKey  = "PaperosDaily_CoverImage";

	public PaperosDailyInfo(){
		id         = -1;
		color      = string.Empty;
		coverImage = Language.GetFromCache(LanguageCode.AA, coverImageKey, "MagazineContent", false);
	}

	public override string Title{ get{ return Language.Get( titleKey, "MagazineContent"); } }
	public override string Description{ get{ return Language.Get( descriptionKey, "MagazineContent"); } }
}
