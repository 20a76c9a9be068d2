/*
 * Plain data holders: a chapter groups sections, their buttons and a root object; each section
 * pairs text with two labels.
 */
using System.Collections.Generic;
using UnityEngine;

public class PHBChapter
{
	public string name;
	public List<PHBSection> sections;
	public List<GameObject> sectionButtons;
	public string panel;
	public GameObject chapterGameObject;
	public Vector3 size;
}

public class PHBSection
{
	public string name;
	public string content;
	public UILabel titleLabel;
	public UILabel contentLabel;
}
