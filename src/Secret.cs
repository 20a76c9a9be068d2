/*
 * Describes a searchable secret of a place: its serialized type, success rate, key, parameter and
 * amount. The localized name and description are looked up from the key. Whether the secret has
 * been found is asked of the game manager by that key.
 */
using System;
using UnityEngine;

[Serializable]
public class Secret
{
    public enum SecretType { ambush, rumor, treasure, hiddenPlace, specialItem, recipe, gold };
    [SerializeField]
    SecretType _secretType = SecretType.treasure;
    [SerializeField]
    int _successRate = 1;
    [SerializeField]
    string _secretName = string.Empty;
    [SerializeField]
    string _parameter = string.Empty;
    [SerializeField]
    int _amount = 1;

    public bool Found { get { return GameManager.Instance.IsSecretFound(SecretKey); } }
    public int SuccessRate { get { return _successRate; } }
    public string Icon { get { return GetIconName(); } }
    public SecretType Type { get { return _secretType; } }
    public string Parameter { get { return _parameter; } } //item name
    public int Amount { get { return _amount; } } //item amount

    public string SecretKey { get { return _secretName; } }
    public string SecretDescriptionKey { get { return "Secret_Description_"+_secretName; } }

    public string SecretName { get { return Language.Get("Secret_Name_" + _secretName, "Places"); } }
    public string SecretDescription { get { return Language.Get("Secret_Description_" + _secretName, "Places"); } }
    
    //Implementation
    private string GetIconName()
    {
        // The icon name ends with the enum value's name, for example search_icon_treasure.
        return "search_icon_" + _secretType;
    }

    public Item GetItem()
    {
        // Items are looked up by the parameter's name, and an empty parameter gives null.
        if (!string.IsNullOrEmpty(_parameter))
            return GameLibrary.Instance.GetItem(_parameter, false);
        else
            return null;
    }
}
