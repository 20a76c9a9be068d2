/*
 * Fixed limits for party size, monsters and equipped trinkets.
 */
using UnityEngine;

public class Constants
{
    public const int MaxPlayerCharacters = 5;
    public const int MaxMonsters = 7;
    public const int MaxEquippedTrinkets = 3;
}
