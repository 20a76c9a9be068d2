/// <summary>
/// Plain data for one dropdown choice: a text and three attribute values, compared field by field.
/// </summary>
public class PlayerDropDownHelper
{
	public bool ContentEquals(PlayerDropDownHelper other)
	{
		return this.text == other.text && this.body == other.body && this.senses == other.senses && this.mind == other.mind;
	}

	public string text = string.Empty;

	public int body;

	public int senses;

	public int mind;
}
