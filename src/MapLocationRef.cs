/*
 * Holds references to a map location's background, icon, notice and teleport sprites.
 */
using UnityEngine;


	public class MapLocationRef : MonoBehaviour
    {
        public UISprite background;
        public UISprite icon;
        public UISprite notice;
        public UISprite teleport;
    }
