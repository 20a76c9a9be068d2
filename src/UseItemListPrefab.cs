/*
 * List row showing one item's name, icon, owned count and description; DisableSprite dims the row.
 */
using UnityEngine;

public class UseItemListPrefab : MonoBehaviour
{
	public Item item;
	
	[SerializeField] private UILabel _itemName;
	[SerializeField] private UISprite _itemSprite;
	[SerializeField] private UILabel _itemCount;
	[SerializeField] private UILabel _itemDesc;

	[SerializeField] private UISprite _bg;
	[SerializeField] private UISprite _iconBg;
	
	public UISprite bg { get { return _bg; } set { _bg = value; } }
	public UISprite itemSprite { get { return _itemSprite; } set { _itemSprite = value; } }
	public UISprite iconBg { get { return _iconBg; } set { _iconBg = value; } }
	public UILabel itemName { get { return _itemName; } set { _itemName = value; } }
	public UILabel itemDesc { get { return _itemDesc; } set { _itemDesc = value; } }

	public void SetItem(Item item)
	{
		this.item = item;
		int cnt;
		// An item missing from the inventory leaves cnt at 0, so the row shows "x0".
		GameManager.Instance.itemInventory.TryGetValue(item, out cnt);
		var iname = item.ItemName(1);
		var desc = item.Description;
		// If there is a description, it is joined to the name and the description label is
		// emptied. Without one, the label shows the item's use description.
		if (desc != null)
		{
			iname = iname + ", " + desc;
			_itemDesc.text = string.Empty;
		}
		else
		{
			_itemDesc.text = item.UseDescription;
		}
		_itemName.text = iname;
		_itemSprite.spriteName = item.SpriteName;
		_itemCount.text = "x" + cnt;
	}

	public void DisableSprite()
	{
		// The count label and the background are not dimmed.
		itemSprite.alpha = 0.5f;
		itemName.alpha = 0.5f;
		iconBg.alpha = 0.5f;
		itemDesc.alpha = 0.5f;
	}
}
