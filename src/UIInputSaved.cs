/*
 * Subclasses NGUI's UIInput without adding or overriding any member.
 */
using UnityEngine;

public class UIInputSaved : UIInput
{
}
