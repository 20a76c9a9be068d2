/*
 * Shows the active goodie of one slot and registers with the goodie shop screen while enabled;
 * clicking it in the shop blinks the sprite until the screen calls back to end the highlight.
 */
using UnityEngine;

public class GoodieSelector : MonoBehaviour {
	private const float colorTweenTime = 0.25f;

	public Color highlightColor = new Color(0.9019608f, 0.9019608f, 1f);

	public UISprite sprite;

	public GoodieSlot slot;

	private Coroutine highlightRoutine;

	private void OnEnable() {
		this.UpdateGoodieSprite();
		this.RegisterSelector(true);
	}

	private void OnDisable() {
		this.RegisterSelector(false);
	}

	/// <summary>
	/// Does nothing when the shop screen cannot be found.
	/// </summary>
	private void RegisterSelector(bool register) {
		GoodieShopScreen screen = ScreenHelper.Instance.GetScreen<GoodieShopScreen>("Panel-GoodieShop");
		if (screen == null) {
			return;
		}
		if (register) {
			screen.RegisterSelector(this);
		} else {
			screen.UnregisterSelector(this);
		}
	}

	public void UpdateGoodieSprite() {
		Goodie activeGoodieForSlot = GoodieManager.Instance.GetActiveGoodieForSlot(this.slot);
		if (activeGoodieForSlot != null) {
			// A goodie whose stats type is Nothing shows the empty sprite, except in slot 5; with
			// no active goodie the sprite is left unchanged.
			this.sprite.spriteName = (activeGoodieForSlot.stats.type == ItemAttributeType.Nothing && activeGoodieForSlot.slot != GoodieSlot.GoodieSlot5) ? Helper.EmptySprite : activeGoodieForSlot.spriteName;
			this.sprite.MakePixelPerfect();
		}
	}

	public void OnClick() {
		// A running highlight blocks repeat clicks until the screen invokes EndHighlight.
		if (ScreenHelper.Instance.CurrentPanelState == PanelStates.GoodieShop && this.highlightRoutine == null) {
			GoodieShopScreen screen = ScreenHelper.Instance.GetScreen<GoodieShopScreen>("Panel-GoodieShop");
			this.highlightRoutine = base.StartCoroutine(this.Highlight());
			screen.SelectSlot(this, new System.Action (EndHighlight));
		}
	}

	/// <summary>
	/// Alternates between the highlight colour and white every 0.25 seconds until it is stopped.
	/// </summary>
	private System.Collections.IEnumerator Highlight() {
		while (true) {
			this.sprite.color = this.highlightColor;
			yield return new WaitForSeconds(0.25f);
			this.sprite.color = Color.white;
			yield return new WaitForSeconds(0.25f);
		}
	}

	private void EndHighlight() {
		// this != null uses Unity's destroyed-object check, so a callback arriving after
		// destruction does nothing.
		if (this != null && this.highlightRoutine != null) {
			base.StopCoroutine(this.highlightRoutine);
			this.highlightRoutine = null;
			Destroy(this.sprite.GetComponent<TweenColor>());
			this.sprite.color = Color.white;
		}
	}
}
