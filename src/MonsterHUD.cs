/*
 * Lays out condition icons in a row running left from the background's corner at index 3, instead
 * of hiding them.
 */
using UnityEngine;

internal class MonsterHUD : CharacterHUD {
	
	protected override void PositionConditionGraphics()
    {
		Vector3 tr = background.worldCorners[ 3 ];
        //position first on the far right side
		int i = 0;
        foreach( var kvp in _condDict )
        {
            UISprite sp = kvp.Value;
            sp.transform.position = tr;
            // Example: with icons 20 wide, x offsets are +1, -20 and -41, all with y -1.
            sp.transform.localPosition += new Vector3( -i * (sp.width+1) + 1, -1 );
			i++;
        }
		
    }
}
