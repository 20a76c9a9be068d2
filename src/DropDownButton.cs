/*
 * Holds the label and index of one drop-down entry.
 */
using UnityEngine;

public class DropDownButton : MonoBehaviour{
    public  UILabel     label       = null;
    public  int         index;
}
