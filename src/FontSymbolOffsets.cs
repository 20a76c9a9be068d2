/*
 * Asset holding integer left, right, top and bottom offsets for each font and sprite name, stored
 * as a serializable list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class FontSymbolOffsets : ScriptableObject
{
	[System.Serializable]
	public class Offsets
	{
		public string fontName;
		public string spriteName;
		public int left;
		public int right;
		public int top;
		public int bottom;
	}
	
	public List<Offsets> symbols = new List<Offsets>();
}
