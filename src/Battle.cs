/*
 * Serializable container holding a list of Character objects; the constructor sets nothing.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Battle {

    public List<Character> battle;

   
    public Battle()
    {
    }
}
