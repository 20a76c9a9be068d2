/*
 * Forwards drag start, movement and end to the tavern screen, passing only the horizontal
 * movement.
 */
using UnityEngine;

public class TavernSlotDrag : UIDragObject
{
	public TavernScreen tavern;
	
    void OnDragDropStart()
    {
		tavern.StartDragCharacters();
    }
	
    void OnDrag(Vector2 delta)
    {
        tavern.DragCharacters(delta.x);
    }
	
    void OnDragEnd()
    {
        tavern.FinishDragCharacters();
    }
}
