/*
 * Builds magazine data from localisation tables, where every value is looked up by a key made from
 * the magazine number and, for articles, the article number. MagazineInfo.ReadFromLocalisation
 * fills a magazine's colour and image fields once. Its Articles list is loaded only on first
 * access, through Article.ReadFromLocalisation, and each article then points back to its magazine.
 * Titles, descriptions and price texts are looked up again on every read, while unlock state comes
 * from GameManager by the article's id string.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MagazineInfo{

	/// <summary>
	/// Each format takes the magazine number as {0}, so magazine 3's title key is "Mag3_Title".
	/// </summary>
	private const string titleFormat            = "Mag{0}_Title";
	private const string descriptionFormat      = "Mag{0}_Description";
	private const string coverImageFormat       = "Mag{0}_CoverImage";
	private const string adImage1Format         = "Mag{0}_AdImage1";
	private const string adImage2Format         = "Mag{0}_AdImage2";
	private const string adImage3Format         = "Mag{0}_AdImage3";
	private const string colorFormat            = "Mag{0}_Color";

	public int id;
	public string coverImage;

	public bool useRealAds;
	public string adImage1;
	public string adImage2;
	public string adImage3;
	public string adImage4;

	/// <summary>
	/// These link fields and adImage4 are not set by ReadFromLocalisation.
	/// </summary>
	public string realAdLink0;
	public string realAdLink1;
	public string realAdLink2;
	public string realAdLink3;

	public string color;
	private List<Article> articles;

	public virtual string Title{ get{ return Language.Get( string.Format( titleFormat, id ), "MagazineContent"); } }
	public virtual string Description{ get{ return Language.Get( string.Format( descriptionFormat, id ), "MagazineContent"); } }

	/// <summary>
	/// Fraction of unlockable articles already unlocked. Error and Text articles don't count, so 2
	/// unlocked out of 3 counted articles gives 0.666.
	/// </summary>
	public float UnlockPct{
		get{
			int maxUnlockables = 0;
			int numUnlocked = 0;
			foreach( Article x in Articles ){
				if( x.contentType == Article.ContentType.Error || x.contentType == Article.ContentType.Text){
					continue;
				}
				maxUnlockables++;
				if( x.IsUnlocked() ){
					numUnlocked++;
				}
			}
			return (float)numUnlocked / (float)maxUnlockables;
		}
	}


	/// <summary>
	/// Loaded on the first get and cached. Article numbers start at 1, and loading stops at the
	/// first number with no title, so the articles must be numbered without gaps.
	/// </summary>
	public List<Article> Articles{
		get{
			if( articles == null ){
				articles = new List<Article>();
				int index = 1;

				Article a;
				while( (a = Article.ReadFromLocalisation(id, index)) != null){
					// The index advances before the Removed check, so a removed article still uses
					// up its number and later articles keep their keys.
					index++;
					if( a.contentType == Article.ContentType.Removed ){
						continue;
					}

					a.magazine = this;
					articles.Add(a);
				}
			}
			return articles;
		}
	}
	
	/// <summary>
	/// Returns null when the title text contains "#!#", the text this code treats as a missing
	/// entry. Callers can probe numbers upward until they get null.
	/// </summary>
	public static MagazineInfo ReadFromLocalisation(int index){
		string title = string.Format(titleFormat, index);
		string text     = Language.Get( title, "MagazineContent");
		if( text.Contains("#!#")){
			return null;
		}

		MagazineInfo m = new MagazineInfo();
		m.id            = index;

		string colorName = string.Format(colorFormat, index);
		// The colour name is wrapped in square brackets, so "ff0000" is stored as "[ff0000]".
		m.color          = string.Format("[{0}]", Language.GetFromCache(LanguageCode.AA, colorName, "MagazineContent", false));

		string coverImageName = string.Format(coverImageFormat, index);
		m.coverImage            = Language.GetFromCache(LanguageCode.AA, coverImageName, "MagazineContent", false);

		string adImage1Name = string.Format(adImage1Format, index);
		m.adImage1            = Language.GetFromCache(LanguageCode.AA, adImage1Name, "MagazineContent", false);

		string adImage2Name = string.Format(adImage2Format, index);
		m.adImage2            = Language.GetFromCache(LanguageCode.AA, adImage2Name, "MagazineContent", false);

		string adImage3Name = string.Format(adImage3Format, index);
		m.adImage3            = Language.GetFromCache(LanguageCode.AA, adImage3Name, "MagazineContent", false);

		return m;
	}

	public class Article{

		#region format
		/// <summary>
		/// Each format takes the magazine number as {0} and the article number as {1}. The content
		/// format also takes the content number as {2}.
		/// </summary>
		private const string idFormat               = "Mag{0}_Article{1}";
		private const string titleFormat            = "Mag{0}_Article{1}_Title";
		private const string contentTypeFormat      = "Mag{0}_Article{1}_ContentType";
		private const string contentFormat          = "Mag{0}_Article{1}_Content_{2}";
		private const string descriptionFormat      = "Mag{0}_Article{1}_Description";
		private const string priceFormat            = "Mag{0}_Article{1}_Price";
		private const string imageFormat            = "Mag{0}_Article{1}_Image";
		private const string unlockedTextFormat     = "Mag{0}_Article{1}_Unlocked";
		#endregion

		public string id;
		/// <summary>
		/// Set by MagazineInfo.Articles. Title, Description, Price_text and UnlockedText read
		/// magazine.id, so they need this field set first.
		/// </summary>
		public MagazineInfo magazine;
		public int index;
		public ContentType contentType;
		public List<string> content = new List<string>();
		public string image;
		public float price;

		public delegate void UnlockedDelegate(Article article);
		UnlockedDelegate unlockedHandlers;


		public string Title{ get{ return Language.Get( string.Format( titleFormat, magazine.id, index ), "MagazineContent"); } }
		public string Description{ get{ return Language.Get( string.Format( descriptionFormat, magazine.id, index ), "MagazineContent"); } }
		/// <summary>
		/// A missing per-article price text falls back to Default_PriceText. The "[price]"
		/// placeholder is then filled from the store item named by content[0] for Error articles,
		/// or from the price field for other articles.
		/// </summary>
		public string Price_text{get{
				string result = Language.Get( string.Format( priceFormat, magazine.id, index ), "MagazineContent"); 
				if( string.IsNullOrEmpty(result) || result.Contains("#!#") ){
					result = Language.Get( "Default_PriceText", "MagazineContent"); 
				}

				//THIS if is a cheap test for expansion007 which should overwrite this default stuff
				if( contentType == ContentType.Error && content != null && content[0] != "expansion007"){
					if( Unibiller.GetPurchasableItemById(content[0]) == null){
						// Fallback used when the store has no item with that id.
						return result.Replace("[price]", "EUR 1.99"); 
					}
					return result.Replace("[price]", Unibiller.GetPurchasableItemById(content[0]).localizedPriceString); 
				}
				return result.Replace("[price]", price.ToString()); 
			}
		}



		public string UnlockedText{
			get{ 
				string result = Language.Get( string.Format( unlockedTextFormat, magazine.id, index ), "MagazineContent"); 
				if( string.IsNullOrEmpty(result) || result.Contains("#!#") ){
					result = Language.Get( "Default_UnlockedText", "MagazineContent"); 
				}
				return result;
			}
		}

		public enum ContentType{
			Error,
			Recipes,
			CharacterClass,
			Text,
			Items,
			CanUseThisForWhateverLater,
			Character,
			Quest,
			Removed,
			DLC

		}
		
		/// <summary>
		/// Returns null when the article's title is missing. The content type text must name a
		/// ContentType member, or Enum.Parse throws.
		/// </summary>
		public static Article ReadFromLocalisation(int magIndex, int articleIndex ){
			string title = string.Format(titleFormat, magIndex, articleIndex);
			string text     = Language.Get( title, "MagazineContent");
			if( text.Contains("#!#")){
				return null;
			}
			Article a = new Article();
			a.id = string.Format(idFormat, magIndex, articleIndex);
			a.index = articleIndex;

			string contentType = string.Format( contentTypeFormat, magIndex, articleIndex );
			string contentTypeValue = Language.GetFromCache(LanguageCode.AA, contentType, "MagazineContent", false);
			a.contentType = (ContentType) Enum.Parse( typeof(ContentType), contentTypeValue );

			int contentIndex = 1;
			// Collects Content_1, Content_2 and so on, trying the cache first and then
			// Language.Get. It stops at the first number where neither lookup gives any text.
			while(true){
				string content = string.Format( contentFormat, magIndex, articleIndex, contentIndex );
				string value = Language.GetFromCache(LanguageCode.AA, content, "MagazineContent", true); 
				if( string.IsNullOrEmpty(value) || value.Contains("#!#") ){
					value = Language.Get( content, "MagazineContent"); 
					if( string.IsNullOrEmpty(value) || value.Contains("#!#") ){
						//no more content
						break;
					}else{
						a.content.Add(content);
					}
				}else{
					a.content.Add(value);
				}
				contentIndex++;
			}


			string image = string.Format( imageFormat, magIndex, articleIndex );
			a.image = Language.GetFromCache(LanguageCode.AA, image, "MagazineContent", false);

			string price = string.Format( priceFormat, magIndex, articleIndex );
			// If the price text doesn't parse, TryParse leaves price at 0.
			float.TryParse( Language.GetFromCache(LanguageCode.AA, price, "MagazineContent", false), out a.price );

			return a;
		}

		/// <summary>
		/// The id ("Mag{0}_Article{1}") is the key the unlock state is stored under.
		/// </summary>
		public bool IsUnlocked(){
			return GameManager.Instance.IsMagazineContentUnlocked(id);
		}

		/// <summary>
		/// Runs the subscribed handlers. Any exception from a handler is caught and dropped here,
		/// so it never reaches the caller.
		/// </summary>
		public void Unlocked(){
			if (unlockedHandlers != null) {
				try {
					unlockedHandlers.Invoke( this );
				} catch (Exception) {}
			}
		}

		#region events
		/// <summary>
		/// Custom accessors add and remove handlers on the private unlockedHandlers delegate that
		/// Unlocked invokes.
		/// </summary>
		public event UnlockedDelegate unlockedEvent{
			add{
				unlockedHandlers += value;
			}
			remove{
				unlockedHandlers -= value;
			}
		}
		#endregion
	}

}
