/// <summary>
/// One entry of the magazine's news feed. MagazineScreen reads a JSON list of these (Newtonsoft,
/// field by name); created is the date as "ddd MMM dd HH:mm:ss zzz yyyy", then replaced by the
/// relative text shown. The retweeter and link fields are empty when the entry has none.
/// </summary>
public class TweetInfo
{
	public string tweetId;
	public string tweeterName;
	public string tweeterScreenName;
	public string tweeterImageUrl;
	public string tweetText;
	public string created;
	public string retweeterName;
	public string retweeterScreenName;
	public string linkURL;
}
