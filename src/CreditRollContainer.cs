using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The text of the end credits: EndingScreen adds the credit blocks (a title and its names) and the
/// closing "thanks for playing" line one under the other, then rolls the whole column up the
/// screen. Entries are copies of hidden templates that are children of this object.
/// </summary>
public class CreditRollContainer : MonoBehaviour
{
	#region Templates
	public UILabel titleTemplate;
	public UILabel nameTemplate;
	/// <summary>
	/// Carries its own text, so it needs none set here.
	/// </summary>
	public GameObject thanksForPlayingTemplate;
	#endregion

	#region Layout
	/// <summary>
	/// Height taken by a title line, a name line and the gap after a block.
	/// </summary>
	public float titleHeight = 40f;
	public float nameHeight = 25f;
	public float blockGap = 40f;
	/// <summary>
	/// Height of the visible area: the roll ends when the last line has passed it.
	/// </summary>
	public float viewHeight = 360f;
	#endregion

	private List<GameObject> _entries = new List<GameObject>();
	// Distance from this object's origin down to the next free line.
	private float _height = 0f;

	void Awake()
	{
		HideTemplates();
	}

	/// <summary>
	/// Adds one credit block below what is already there.
	/// </summary>
	public void AddStuff(EndingScreen.CreditRollData data)
	{
		AddLine(titleTemplate == null ? null : titleTemplate.gameObject, data.Title, titleHeight);
		foreach (string name in data.Names)
		{
			AddLine(nameTemplate == null ? null : nameTemplate.gameObject, name, nameHeight);
		}
		_height += blockGap;
	}

	public void AddThanksForPlayingLabel()
	{
		AddLine(thanksForPlayingTemplate, null, titleHeight);
	}

	/// <summary>
	/// Moves the column up at an even speed for <paramref name="time"/> seconds, by its whole
	/// height plus the visible height, so that every line passes the screen.
	/// </summary>
	public IEnumerator RollCredits(float time)
	{
		Vector3 start = transform.localPosition;
		Vector3 end = start + new Vector3(0f, _height + viewHeight, 0f);
		float elapsed = 0f;
		while (elapsed < time)
		{
			elapsed += Time.deltaTime;
			transform.localPosition = Vector3.Lerp(start, end, Mathf.Clamp01(elapsed / time));
			yield return null;
		}
		transform.localPosition = end;
	}

	/// <summary>
	/// Removes every entry; the next one starts at the top again.
	/// </summary>
	public void Clear()
	{
		foreach (GameObject entry in _entries)
		{
			if (entry != null)
				Destroy(entry);
		}
		_entries.Clear();
		_height = 0f;
	}

	/// <summary>
	/// A copy of the template at the next free line; a null text keeps the template's own text.
	/// </summary>
	private void AddLine(GameObject template, string text, float lineHeight)
	{
		// Called before Awake when the screen is enabled for the first time.
		HideTemplates();
		if (template == null)
		{
			Debug.LogWarning("CreditRollContainer: a line template is missing");
			return;
		}

		GameObject line = Instantiate(template);
		line.transform.parent = transform;
		line.transform.localScale = template.transform.localScale;
		line.transform.localPosition = new Vector3(template.transform.localPosition.x, -_height, 0f);
		if (text != null)
		{
			UILabel label = line.GetComponent<UILabel>();
			if (label != null)
				label.text = text;
		}
		line.SetActive(true);

		_entries.Add(line);
		_height += lineHeight;
	}

	private void HideTemplates()
	{
		if (titleTemplate != null)
			titleTemplate.gameObject.SetActive(false);
		if (nameTemplate != null)
			nameTemplate.gameObject.SetActive(false);
		if (thanksForPlayingTemplate != null)
			thanksForPlayingTemplate.SetActive(false);
	}
}
