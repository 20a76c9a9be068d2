/*
 * Holds the scrollable transform and two corner transforms, topLeft and bottomRight.
 */
using UnityEngine;


	public class MapScroll : MonoBehaviour
    {
        public Transform scrollable;
        public Transform topLeft;
        public Transform bottomRight;
    }
