using UnityEngine;

/// <summary>
/// General management script for translesswitch screens.
/// 
/// Was to manage tweens on left and right decorations. 
/// </summary>
public class BackgroundDecorations : MonoBehaviour {
	public UITexture bgLeft;
	public UITexture bgRight;
	public UISprite bgTop;
	public UISprite bgDarken;
	
	private Settings settings;
	
	public void Init(Settings settings) {
		this.settings = settings;

		bgLeft.mainTexture = settings.texLeft;
		bgLeft.MakePixelPerfect();

		bgRight.mainTexture = settings.texRight;
		bgRight.MakePixelPerfect();

		// get the string or default
		string texName = string.IsNullOrEmpty(settings.texNameTop) ? Helper.EmptySprite : settings.texNameTop;
		bgTop.spriteName = texName;
		bgTop.MakePixelPerfect();
		
		// Positions are placed at start without touching tweens; Reveal is what cancels running
		// tweens.
		Reset(false);
	}
	
	/// <summary>
	/// Resets background assets to their original locations.
	/// </summary>
	internal void Reset(bool cancelTween) {
		bgLeft.transform.localPosition = settings.leftStartPos;
		bgRight.transform.localPosition = settings.rightStartPos;
		bgTop.transform.localPosition = settings.topStartPos;
		
		// Tweens are disabled after positions are set, so a running tween cannot move an object
		// again after the reset.
		if (cancelTween) {
			TweenPosition tween = bgLeft.GetComponent<TweenPosition>();
			if (tween != null) tween.enabled = false;
			tween = bgRight.GetComponent<TweenPosition>();
			if (tween != null) tween.enabled = false;
			tween = bgTop.GetComponent<TweenPosition>();
			if (tween != null) tween.enabled = false;			
		}
	}
	
	/// <summary>
	/// Gradually reveals the background assets and sets the order of this object in UI.
	/// </summary>
	internal void Reveal(bool landscape, bool dontChangeDarkening) {
		
		// always reset and prepare for the oncoming reveal
		Reset(true);
		
		// The darkening fades from 0 to 1 over half a second; passing true leaves its current
		// alpha alone.
		if (!dontChangeDarkening) {
			bgDarken.alpha = 0f;
			TweenAlpha.Begin(bgDarken.gameObject, 0.5f, 1f);
		}
		
		if (landscape) {
			// A side with no texture is left at its start position.
			if (bgLeft.mainTexture != null) {
				TweenPosition tween = TweenPosition.Begin(bgLeft.gameObject, 0.5f, settings.leftEndPos);
				tween.method = UITweener.Method.EaseOut;
			}
			
			if (bgRight.mainTexture != null) {
				TweenPosition tween = TweenPosition.Begin(bgRight.gameObject, 0.5f, settings.rightEndPos);
				tween.method = UITweener.Method.EaseOut;
			}
		} else {
			// The top sprite only slides in when Init was given a name; an empty name became
			// Helper.EmptySprite there.
			string texName = bgTop.spriteName ?? Helper.EmptySprite;
			if (texName != Helper.EmptySprite) {
				TweenPosition tween = TweenPosition.Begin(bgTop.gameObject, 0.5f, settings.topEndPos);
				tween.method = UITweener.Method.EaseOut;
			}
		}
	}
	
	[System.Serializable]
	public class Settings {
		public Texture texLeft;
		public Vector3 leftStartPos;
		public Vector3 leftEndPos;
		
		public Texture texRight;
		public Vector3 rightStartPos;
		public Vector3 rightEndPos;
	
		public string texNameTop;
		public Vector3 topStartPos;
		public Vector3 topEndPos;
		
		/// <summary>
		/// A shallow copy: textures and other references are shared with the source, while vectors
		/// are copied.
		/// </summary>
		public Settings Clone() {
			return MemberwiseClone() as Settings;
		}
	}
}
