// Stand-in for NGUI's UIInput: a text field.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text field: value is the text, shown on label. Typing (the static Type helper) goes to the
/// selected field and runs onChange; Submit runs onSubmit. current is the field whose list runs.
/// </summary>
public class UIInput : MonoBehaviour
{
	/// <summary>The field whose onChange or onSubmit is running.</summary>
	public static UIInput current;

	/// <summary>The field that has the focus.</summary>
	public static UIInput selection;

	public UILabel label;
	public int characterLimit = 0;
	public string defaultText;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";

	/// <summary>The text. Setting it shows it on the label and runs onChange if it changed.</summary>
	public string value
	{
		get { return mValue; }
		set {
			string text = value ?? "";
			if (characterLimit > 0 && text.Length > characterLimit) text = text.Substring(0, characterLimit);
			if (text == mValue) return;
			mValue = text;
			UpdateLabel();
			ExecuteList(onChange);
		}
	}

	/// <summary>Whether the field has the focus (it is UICamera's selected object).</summary>
	public bool isSelected
	{
		get { return selection == this; }
		set {
			if (value) UICamera.selectedObject = gameObject;
			else if (selection == this) UICamera.selectedObject = null;
		}
	}

	/// <summary>Runs onSubmit with current set to the field.</summary>
	public void Submit()
	{
		ExecuteList(onSubmit);
	}

	void ExecuteList(List<EventDelegate> list)
	{
		UIInput previous = current;
		current = this;
		try {
			EventDelegate.Execute(list);
		} finally {
			current = previous;
		}
	}

	protected void UpdateLabel()
	{
		if (label == null) return;
		if (string.IsNullOrEmpty(mValue) && !isSelected && defaultText != null) label.text = defaultText;
		else label.text = mValue;
	}

	/// <summary>
	/// Host and tests: appends the text to the selected field (or the field on UICamera's selected
	/// object) and runs its onChange. Does nothing if no field is selected.
	/// </summary>
	public static void Type(string text)
	{
		UIInput input = selection;
		if (input == null && UICamera.selectedObject != null) input = UICamera.selectedObject.GetComponent<UIInput>();
		if (input == null || string.IsNullOrEmpty(text)) return;
		input.value = input.mValue + text;
	}

	protected virtual void OnSelect(bool isSelected)
	{
		if (isSelected) selection = this;
		else if (selection == this) selection = null;
		UpdateLabel();
	}

	protected virtual void Start()
	{
		if (label != null && string.IsNullOrEmpty(defaultText)) defaultText = label.text;
		UpdateLabel();
	}

	protected virtual void OnDisable()
	{
		if (selection == this) selection = null;
	}
}
