/*
 * An Item that also carries a condition and offensive and defensive attribute lists; Prefix gives
 * the condition's name from the Interface language table.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharmStone : Item
{
	#region fields

	public Condition charmConditionAttribute;
	public List<ItemAttribute> offensiveAttributes;
	public List<ItemAttribute> defensiveAttributes;

	#endregion fields

	public string Prefix
	{
		get { return Language.Get(charmConditionAttribute.ConditionNameKey, "Interface"); }
	}

}
