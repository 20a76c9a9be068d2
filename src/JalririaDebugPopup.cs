/*
 * Modal debug popup that keeps one active instance in static state; a Create call made while a
 * popup is open is queued instead. Choosing an option passes that option's index and data to the
 * callback, then Close disables the buttons and pops out. Popping out removes and destroys the
 * popup, then either opens the next queued popup through a coroutine or hides the debug screen.
 * Pop and PopOut are guarded by the transitioning flag, but they finish at once through Popped and
 * PoppedOut.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class JalririaDebugPopup : JalririaDebugUIElement
{
	public struct DelayedPopup
	{
		public string title;
		public string text;
		public string[] options;
		public PopupClosed popupClosed;
	}
	private const float popTime = 1.0f;
	private static JalririaDebugPopup currentPopup;
	private static List<DelayedPopup> delayedPopups;
	/// <summary>
	/// Set while a coroutine is waiting to open the next queued popup, so that Remove does not
	/// start a second one.
	/// </summary>
	private static bool openingNextPopup;

	private GameObject popupOptionPrefab;

	[SerializeField]
	private Image backgroundDarkener;
	[SerializeField]
	private Image popupBackground;
	[SerializeField]
	private Text titleLabel;
	[SerializeField]
	private Text textLabel;
	[SerializeField]
	private Image optionsContainer;

	private PopupClosed del;

	private List<JalririaDebugPopupOption> popupOptions;
	private bool transitioning;

	
	public delegate void PopupClosed(int selected, object data);

	public bool Transitioning { get { return transitioning; } }
	public static bool IsThereOpenPopup { get { return currentPopup != null; } }

	public static JalririaDebugPopup Create(string title, string text, PopupClosed popupClosed, params string[] options)
	{
		if (IsThereOpenPopup)
		{
			AddDelayedPopup(title, text, options, popupClosed);
			return null;
		}

		var popup = (GameObject.Instantiate(Resources.Load("JalririaDebug/Prefabs/Popup/Popup")) as GameObject).GetComponent<JalririaDebugPopup>();
		popup.transform.SetParent(KyyDebugCanvas.Instance.transform, false);
		popup.Setup(title, text, options, popupClosed);
		// Set before Pop, so IsThereOpenPopup is true for any Create issued from here on.
		currentPopup = popup;

		popup.Pop();

		return popup;
	}

	public virtual bool Close()
	{
		if (popupOptions != null)
		foreach (var option in popupOptions)
		{
			var b = option.GetComponent<Button>();
			if (b != null)
			{
				b.enabled = false;
			}
		}

		PopOut();

		// This is evaluated after PopOut has removed this popup and may have taken the next queued
		// item. It is true when the queue is now empty.
		return delayedPopups == null || delayedPopups.Count == 0;
	}

	public virtual bool PopupOptionPressed(GameObject option)
	{
		if (del != null)
		{
			var ps = option.GetComponent<JalririaDebugPopupOption>();
			// The index is the option's position in popupOptions. del is then cleared, so the
			// callback fires at most once.
			del(popupOptions.IndexOf(ps), ps.GetData());
			del = null;
		}

		return Close();
	}

	static private void AddDelayedPopup(string title, string text, string[] options, PopupClosed popupClosed)
	{
		if (delayedPopups == null)
			delayedPopups = new List<DelayedPopup>();

		var delayed = new DelayedPopup();
		delayed.title = title;
		delayed.text = text;
		delayed.popupClosed = popupClosed;
		delayed.options = options;

		delayedPopups.Add(delayed);
	}

	protected static void RemoveCurrentPopup()
	{
		currentPopup.Remove();
	}

	protected virtual void Remove()
	{
		// Cleared before OpenNextPopup, so the coroutine's wait loop ends at once and the next
		// popup is created before this one is destroyed.
		currentPopup = null;

		if (delayedPopups != null && delayedPopups.Count > 0)
		{
			OpenNextPopup();
		}
		else
		{
			KyyDebugCanvas.Instance.DebugScreenActive(false);
		}

		Destroy(this.gameObject);
	}

	protected virtual JalririaDebugPopupOption AddPopupOption(string text, object data)
	{
		if (popupOptions == null)
			popupOptions = new List<JalririaDebugPopupOption>();

		var option = (GameObject.Instantiate(popupOptionPrefab) as GameObject).GetComponent<JalririaDebugPopupOption>();
		option.transform.SetParent(optionsContainer.transform, false);
		option.Setup(this, text, data);
		popupOptions.Add(option);

		return option;
	}

	protected virtual void Setup(string title, string text, string[] options, PopupClosed popupClosed)
	{
		titleLabel.text = title;
		textLabel.text = text;
		del = popupClosed;

		// An empty options array adds no buttons and leaves popupOptions as it was.
		if (options.Length > 0)
		{
			popupOptions = new List<JalririaDebugPopupOption>();
			for (int i = 0; i < options.Length; i++)
			{
				AddPopupOption(options[i], null);
			}
		}

		Pop();
	}

	protected virtual void OpenNextPopup()
	{
		if (openingNextPopup)
			return;

		// Takes the oldest queued popup, so deferred popups open in the order they were requested.
		var next = delayedPopups[0];

		StartCoroutine(DelayedOpenNextPopup(next));
		// The struct was passed by value, so removing it from the queue here does not affect the
		// coroutine.
		delayedPopups.RemoveAt(0);
	}

	protected IEnumerator DelayedOpenNextPopup(DelayedPopup delayedPopup)
	{
		openingNextPopup = true;
		while (IsThereOpenPopup) { yield return null; }
		Create(delayedPopup.title, delayedPopup.text, delayedPopup.popupClosed, delayedPopup.options);
		openingNextPopup = false;
	}

	public virtual void Pop()
	{
		if (transitioning)
			return;

		transitioning = true;
		KyyDebugCanvas.Instance.DebugScreenActive(true);
		Popped();
	}

	public virtual void Popped()
	{
		transitioning = false;
	}

	public virtual void PopOut()
	{
		if (transitioning)
			return;

		transitioning = true;

		PoppedOut();
	}

	public virtual void PoppedOut()
	{
		transitioning = false;
		Remove();
	}

	protected override void OnAwake()
	{
		// The option prefab is loaded here in OnAwake, before Setup instantiates options from it.
		popupOptionPrefab = Resources.Load<GameObject>("JalririaDebug/Prefabs/Popup/PopupOption");
		base.OnAwake();
	}

	protected override void OnStart()
	{
		base.OnStart();
	}
}
