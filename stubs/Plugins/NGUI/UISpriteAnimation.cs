// Stand-in for NGUI's UISpriteAnimation: flips a sprite through the atlas's sprites sharing a name prefix.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows, one after another, framesPerSecond times a second, the sprites of the UISprite's atlas
/// whose names start with namePrefix (in name order). Without loop it stops on the last frame
/// (destroying the object with destroyWhenDone); ResetAndReverse plays back to the first frame.
/// An atlas with no such sprites gives an animation of no frames, which ends at once unless it loops.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] protected int mFPS = 30;
	[SerializeField] protected string mPrefix = "";
	[SerializeField] protected bool mLoop = true;

	/// <summary>Destroy the object when a non-looping animation ends.</summary>
	public bool destroyWhenDone = false;

	protected UISprite mSprite;
	protected float mDelta = 0f;
	protected int mIndex = 0;
	protected bool mActive = true;
	protected bool mReverse = false;
	protected List<string> mSpriteNames = new List<string>();

	/// <summary>Number of frames.</summary>
	public int frames { get { return mSpriteNames.Count; } }

	public int framesPerSecond
	{
		get { return mFPS; }
		set { mFPS = value; }
	}

	/// <summary>The sprite name prefix; setting it rebuilds the frame list.</summary>
	public string namePrefix
	{
		get { return mPrefix; }
		set {
			if (mPrefix != value) {
				mPrefix = value;
				RebuildSpriteList();
			}
		}
	}

	public bool loop
	{
		get { return mLoop; }
		set { mLoop = value; }
	}

	public bool isPlaying { get { return mActive; } }

	/// <summary>The name of the first frame's sprite (the prefix itself if there are no frames).</summary>
	public string backToFirst
	{
		get {
			if (mSpriteNames.Count == 0) RebuildSpriteList();
			return mSpriteNames.Count > 0 ? mSpriteNames[0] : mPrefix;
		}
	}

	/// <summary>The frame shown (0 = first). Setting it shows that frame.</summary>
	public int CurrentFrame
	{
		get { return mIndex; }
		set {
			mIndex = mSpriteNames.Count > 0 ? Mathf.Clamp(value, 0, mSpriteNames.Count - 1) : 0;
			mDelta = 0f;
			ShowFrame();
		}
	}

	/// <summary>Collects the frames again from the sprite's atlas.</summary>
	public void RebuildSpriteList()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		mSpriteNames.Clear();
		if (mSprite != null && mSprite.atlas != null && mSprite.atlas.spriteList != null) {
			foreach (UISpriteData sd in mSprite.atlas.spriteList) {
				if (sd == null || sd.name == null) continue;
				if (string.IsNullOrEmpty(mPrefix) || sd.name.StartsWith(mPrefix)) mSpriteNames.Add(sd.name);
			}
			mSpriteNames.Sort(string.CompareOrdinal);
		}
		if (mIndex >= mSpriteNames.Count) mIndex = 0;
	}

	public void Play() { mActive = true; }

	public void Pause() { mActive = false; }

	/// <summary>Plays from the first frame.</summary>
	public void ResetToBeginning()
	{
		mActive = true;
		mReverse = false;
		mIndex = 0;
		mDelta = 0f;
		ShowFrame();
	}

	/// <summary>Plays backwards from the last frame to the first.</summary>
	public void ResetAndReverse()
	{
		mActive = true;
		mReverse = true;
		mIndex = Mathf.Max(0, mSpriteNames.Count - 1);
		mDelta = 0f;
		ShowFrame();
	}

	void ShowFrame()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		if (mSprite != null && mIndex >= 0 && mIndex < mSpriteNames.Count) mSprite.spriteName = mSpriteNames[mIndex];
	}

	protected virtual void Start()
	{
		RebuildSpriteList();
	}

	protected virtual void Update()
	{
		if (!mActive) return;
		if (mSpriteNames.Count == 0) {
			if (!mLoop) Finish();
			return;
		}
		if (mFPS <= 0) return;

		mDelta += Time.deltaTime;
		float rate = 1f / mFPS;
		while (mActive && mDelta >= rate) {
			mDelta -= rate;
			int next = mReverse ? mIndex - 1 : mIndex + 1;
			if (next >= mSpriteNames.Count || next < 0) {
				if (mLoop) next = mReverse ? mSpriteNames.Count - 1 : 0;
				else {
					Finish();
					return;
				}
			}
			mIndex = next;
			ShowFrame();
		}
	}

	void Finish()
	{
		mActive = false;
		mReverse = false;
		if (destroyWhenDone) Object.Destroy(gameObject);
	}
}
