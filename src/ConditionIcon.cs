/*
 * Shows a condition's icon, taking the condition type from the GameObject's name.
 */
using UnityEngine;

public class ConditionIcon : MonoBehaviour
{
    Condition.ConditionType _type = Condition.ConditionType.Burn;
    
    public Condition.ConditionType Type
    {
        get
        {
            return _type; 
        }
    }

    void Awake()
    {
        // Enum.Parse is case-sensitive here, so the name must match a member such as "Burn"
        // exactly or it throws.
        _type = (Condition.ConditionType)System.Enum.Parse(typeof(Condition.ConditionType), name);
        GetComponent<UISprite>().spriteName = "condition_" + _type.ToString().ToLower();
    }
}
