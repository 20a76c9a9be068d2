/*
 * Attribute flags that choose which ID-field buttons appear: by default copy and generate; the
 * bool constructor shows paste and clear instead.
 */
using UnityEngine;

public class IdFieldAttribute : PropertyAttribute
{
	public bool showPaste;
	public bool showClear;
	public bool showCopy = true;
	public bool showGenerate = true;

	public IdFieldAttribute() {}

	public IdFieldAttribute(bool paste)
	{
		showPaste = true;
		showClear = true;
		showCopy = false;
		showGenerate = false;
	}
}
