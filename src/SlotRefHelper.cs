/*
 * Holds references to one slot's sprites and label, its stash slot type (None unless set) and a
 * highlight flag hidden from the inspector, for other scripts to read and set.
 */
using UnityEngine;

public class SlotRefHelper : MonoBehaviour 
{
	public UISprite foreground;
	public UISprite background;
	public UISprite unique;
	public UILabel label;
	public PlayerStash.SlotType StashSlotType	=PlayerStash.SlotType.None;

	[HideInInspector]
	public bool Highlight;
}
