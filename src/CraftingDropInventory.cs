/*
 * Component with no members, adding no behaviour of its own.
 */
using UnityEngine;

public class CraftingDropInventory : MonoBehaviour
{
}
