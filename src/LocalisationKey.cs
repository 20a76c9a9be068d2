/*
 * Stores a localisation key, a title key and a sheet name, which defaults to "Interface".
 */
using UnityEngine;


	public class LocalisationKey : MonoBehaviour
    {
        public string key;
	    public string keyTitle;
        public string sheet = "Interface";
    }
