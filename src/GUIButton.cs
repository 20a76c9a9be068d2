/*
 * Sends a named message to a target object one frame after a click or press, as the onClick and
 * onPress flags allow. The target is looked up by name once in Start, or is the parent when
 * targetParent is set. valueString is sent when it is not empty, otherwise the float value.
 */
using UnityEngine;
using System.Collections;

public class GUIButton : MonoBehaviour
{
	public bool onClick = true;
    public bool onPress;
    public bool targetParent;

    public string target;

    public string callback;

    public float value;
    public string valueString;


    private GameObject targetGO;
    void Start()
    {
        targetGO = !targetParent ? GameObject.Find(target) : transform.parent.gameObject;
    }

    void OnClick()
    {
        if(onClick)
            StartCoroutine(Activate());
    }

    void OnPress(bool isDown)
    {
        if(onPress)
        {
            // Press down sends 0 and release sends 1.
            value = isDown ? 0 : 1;
            StartCoroutine(Activate());
        }
    }

    IEnumerator Activate()
    {
        // Yielding a non-null value waits one frame before the message is sent.
        yield return 1;
        if (targetGO)
        {
            if (!string.IsNullOrEmpty(valueString))
            {
                targetGO.SendMessage(callback, valueString);
            }
            else
            {
                targetGO.SendMessage(callback, value);
            }
        }
        else
        {
            Debug.LogError("Target not found: " + target, gameObject);
        }
    }
}
