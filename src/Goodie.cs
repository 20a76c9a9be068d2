using UnityEngine;

public class Goodie : MonoBehaviour
{
	string cachedName;

	public string CachedName
	{
		get
		{
			// Caches on first read, so renaming the GameObject later does not change this value.
			if( string.IsNullOrEmpty( cachedName ) )
			{
				cachedName = gameObject.name;
			}
			return cachedName;
		}
	}

	/// <summary>
	/// The slot this goodie belongs to
	/// </summary>
	public GoodieSlot slot;

	public string spriteName;

	public string iconName;

	/// <summary>
	/// The stats object
	/// </summary>
	public ItemAttribute stats;

	/// <summary>
	/// What's the price for this item?
	/// </summary>
	public int price;

	public string TranslatedName
	{
		get
		{
			return Language.Get( name + "_Name", "Furniture" );
		}
	}

	public string TranslatedDescription
	{
		get
		{
			// Items whose stats type is Nothing share one generic description.
			if( stats.type != ItemAttributeType.Nothing )
			{
				return Language.Get( name + "_Description", "Furniture" );
			}
			else
			{
				return Language.Get( "GenericDefaultDescription", "Furniture" );
			}
		}
	}

	public CAMPAIGN availability;
}
