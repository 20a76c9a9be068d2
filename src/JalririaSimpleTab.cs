/*
 * A button whose sprite name is the prefix plus "selected" or "unselected"; a click marks it
 * selected before the normal click handling runs.
 */
using UnityEngine;

public class JalririaSimpleTab : JalririaSimpleButton {
	// Properties
	[SerializeField]
		private string _spritePrefix = "shop_title_center_";
	public string SpritePrefix {
		get {
			return _spritePrefix;
		}
		set {
			_spritePrefix = value;
		}
	}
	
	private bool _selected = false;
	public bool IsSelected
{
    get
    {
        return _selected;
    }

    set
    {
        // While disabled, writes are ignored and the sprite keeps its state.
        if(this._enabled)
        {
            _selected = value;
            ButtonSprite.spriteName = _spritePrefix + (!_selected ? "unselected" : "selected");
        }
    }
}
	
	protected override void HandleOnClick() {
		IsSelected = true;
		base.HandleOnClick();
	}
}
