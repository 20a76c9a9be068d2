/*
 * Sets the label on the same object to the localized text for key from sheet, with beforeAddition
 * and afterAddition around it. It runs at Start and again whenever OnLanguageChange is called.
 */
using UnityEngine;


	public class LabelLocalization : MonoBehaviour , OnLanguageChange
    {
	    public string key;
        public string keyPC;
        public string sheet = "Interface";
        public string beforeAddition = string.Empty;
        public string afterAddition = string.Empty;

        void Start()
        {
            OnLanguageChange();
        }

        public void OnLanguageChange()
        {
            GetComponent<UILabel>().text = beforeAddition + Language.Get(key, sheet) + afterAddition;
        }
    }
