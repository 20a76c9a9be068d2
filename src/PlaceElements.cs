/*
 * Serializable set of flags saying which actions and services a place offers, plus its shop seller
 * type.
 */
using System;
using UnityEngine;

[Serializable]
public class PlaceElements
{
    public bool canBattle = true;
    public bool canRest = true;
    public bool canTravel = true;
    public bool haveInn;
    public bool haveCrafting;
    public bool haveEnchanter;
    public bool haveTavern;
    public bool canSearch;
    public SoldAtShop sellerType;
}
