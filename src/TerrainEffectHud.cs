/*
 * Shows terrain effects one at a time. Each queued effect gets an icon that fades in, stays for
 * 1.5 seconds, loses its background and then slides next to the status bar while older icons move
 * down. AddEffect queues effects and starts one coroutine. The queue, the stored coroutine and
 * _addingEffects are shared by that coroutine, ClearAndHide and OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerrainEffectHud : MonoBehaviour
{
	#region Fields

	[SerializeField] private GameObject _effectIconPrefab;
	[SerializeField] private GameObject _descriptionContainer;
	[SerializeField] private UILabel _effectNameLabel;
	[SerializeField] private UILabel _effectDescriptionLabel;

	[SerializeField] private GameObject _effectIconParent;

	private bool _addingEffects;
	/// <summary>
	/// Kept so that OnEnable can resume the same enumerator where it stopped; null means no run is
	/// pending.
	/// </summary>
	private IEnumerator _coroutine;
	private List<TerrainEffect> _effectQueue = new List<TerrainEffect>();
	private bool _collidersEnabled = true;
	
	#endregion

	#region Properties

	public bool isDescriptionOpen { get { return _descriptionContainer.activeSelf; } }

	public JalririaSimpleButton[] terrainEffectIcons { get { return _effectIconParent.GetComponentsInChildren<JalririaSimpleButton>(); } } 
	
	#endregion

	#region Methods

	private void OnEnable()
	{
		// THIS IS A HACK:
		// When re-enabling this after we have hidden it with ClearAndHide, that disables gameobject
		// and that stops the coroutine.
		if (_coroutine != null)
			StartCoroutine(_coroutine);
	}

	public void ToggleDescriptionContainer()
	{
		NGUITools.SetActive(_descriptionContainer, !_descriptionContainer.activeSelf);
	}

	public void ClearAndHide()
	{
		_effectQueue.Clear();
		_effectIconParent.transform.DestroyAllChildren();
		// Deactivating stops the coroutine, and nulling _coroutine below keeps OnEnable from
		// resuming it.
		gameObject.SetActive(false);
		_addingEffects = false;
		_coroutine = null;
	}

	public void AddEffect(TerrainEffect effect)
	{
		// The object must be active before StartCoroutine. If a run is already going, its loop
		// picks up the new entry.
		gameObject.SetActive(true);
		_effectQueue.Add(effect);
		if (_coroutine == null)
		{
			_coroutine = AddEffectsCoroutine();
			StartCoroutine(_coroutine);
		}
	}

	public void SetIconCollidersActive(bool active)
	{
		_collidersEnabled = active;
	}

	IEnumerator AddEffectsCoroutine()
	{
		if (_addingEffects)
			yield break;
		_addingEffects = true;
		// The current effect stays at index 0 until its animation finishes, so new effects wait
		// behind it.
		while (_effectQueue.Count > 0)
		{
			TerrainEffect effect = _effectQueue[0];
			var topBar =
				ScreenHelper.Instance.GetScreen("Panel-StatusBar")
							  .GetComponentInChildren<UISprite>();
			GameObject go = NGUITools.AddChild(_effectIconParent, _effectIconPrefab);
			var icon = go.GetComponent<TerrainEffectIcon>();
			icon.Icon.spriteName = effect.IconName;
			icon.NameLabelText = effect.EffectName;
			icon.Icon.MakePixelPerfect();
			icon.SetCallback(ShowDescription, effect.EffectName, effect.EffectDescription);
			// Collider state is read only when an icon is made; SetIconCollidersActive leaves
			// existing icons as they are.
			icon.collider.enabled = _collidersEnabled;
			yield return new WaitForEndOfFrame();
			// Half the root height less 40, e.g. a manualHeight of 640 gives y = 280.
			var y = topBar.root.manualHeight*0.5f - 40f;
			go.transform.localPosition = new Vector3(icon.CenterOffset, y);
			icon.FadeAll(1f, 0.5f);
			yield return new WaitForSeconds(1.5f); // Visible for 1.5 seconds
			icon.FadeBackground(0f, 0.5f);
			yield return new WaitForSeconds(0.5f); // Wait for the background to be gone
			var target = topBar.transform.localPosition;
			target.x += topBar.width*0.5f - 16;
			target.y = y;
			TweenPosition.Begin(go, 0.5f, target);
			MakeRoomForNewIcon(icon.transform);
			yield return new WaitForSeconds(0.5f);
			_effectQueue.RemoveAt(0);
			yield return null;
		}
		_addingEffects = false;
		_coroutine = null;
	}

	private void MakeRoomForNewIcon(Transform newIcon)
	{
		// Every other icon slides down 26 units over half a second.
		foreach (var child in _effectIconParent.transform)
		{
			if (child == newIcon)
				continue;
			TweenPosition.Begin(((Transform)child).gameObject, 0.5f,
			                    ((Transform)child).localPosition - Vector3.up*26f);
		}
	}

	public void ShowDescription(string title, string description)
	{
		// Ignored while the panel is open; ToggleDescriptionContainer closes it.
		if(_descriptionContainer.activeSelf) return;

		_effectNameLabel.text = title;
		_effectDescriptionLabel.text = description;
		_descriptionContainer.SetActive(true);
	}
	
	#endregion
}
