/*
 * Builds a scrollable drop-down list by cloning selectItem once per name and writes the clicked
 * entry's name into labelToSet. While shown, it listens for controller input, driving
 * ControllerSelector in hover-on-select mode over the list's buttons and keeping the scroll view
 * centred on the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HackyDropDownScroll : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    public GameObject selectItem;
    public UIScrollView scrollView;
    public UILabel labelToSet;
    private bool firstView = true;
    /// <summary>
    /// Each clone is placed sprite.height - 2 units above the previous item and becomes the new
    /// selectItem, so entries stack upward from the template. Click handlers lag one step behind:
    /// each previous item gets SelectItem when the next is made, except one named "-------", and
    /// the last gets it after the loop. With no names, that final line attaches the handler to
    /// selectItem as it stands.
    /// </summary>
    public void Populate(IEnumerable<string> names)
    {
        foreach (var item in names)
        {
            
            var pos = selectItem.transform.localPosition;
            var button = selectItem.Instantiate<UIButton>(selectItem.transform.parent, Vector3.zero);
            UISprite sprite = button.GetComponent<UISprite>();
            button.gameObject.SetActive(true);
            pos += new Vector3(0, sprite.height - 2);

            var jalririaButton = NGUITools.AddMissingComponent<JalririaSimpleButton>(button.gameObject);
            // Hovering centres the scroll view on this entry's height.
            jalririaButton.SetMouseOverEnterDelegate("Highlight", this, pos.y);
            jalririaButton.SetMouseOverLeftDelegate("RemoveHighlight", this);


            button.isEnabled = true;
            button.transform.localPosition = pos;
            UILabel label = button.transform.GetChild(0).GetComponent<UILabel>();
            label.text = item;

            button.name = item;
            if(selectItem.name != "-------")
            UIEventListener.Get(selectItem).onClick += SelectItem;
            selectItem = button.gameObject;
        }
        UIEventListener.Get(selectItem).onClick += SelectItem;
    }

    /// <summary>
    /// Works like Populate but without hover delegates, yielding one frame after every 10 items to
    /// spread the work.
    /// </summary>
    public IEnumerator PopulateCoroutine(IEnumerable<string> names)
    {
        int count = 0;
        foreach (var item in names)
        {

            var pos = selectItem.transform.localPosition;
            var button = selectItem.Instantiate<UIButton>(selectItem.transform.parent, Vector3.zero);
            UISprite sprite = button.GetComponent<UISprite>();
            button.gameObject.SetActive(true);
            pos += new Vector3(0, sprite.height - 2);


            button.isEnabled = true;
            button.transform.localPosition = pos;
            UILabel label = button.transform.GetChild(0).GetComponent<UILabel>();
            label.text = item;

            button.name = item;
            if (selectItem.name != "-------")
                UIEventListener.Get(selectItem).onClick += SelectItem;
            selectItem = button.gameObject;
            count++;
            if(count == 10)
            {
                count = 0;
                yield return null;
            }
        }
        UIEventListener.Get(selectItem).onClick += SelectItem;
    }


    public void Highlight(float posy)
    {
        JalririaNGUITools.CenterScrollViewOnLocalPos(scrollView, new Vector3(0, posy));
    }
    public void RemoveHighlight()
    {

    }
    public void Show()
    {
        gameObject.SetActive(true);
        JalririaInputManager.RegisterListener(this);
        // Only the first Show centres the view, on selectItem, which after populating is the last
        // entry made.
        if(firstView)
        {
            JalririaNGUITools.CenterScrollViewOnLocalPos(scrollView, selectItem.transform.localPosition);
            firstView = false;
        }
    }
    public void Hide()
    {
        JalririaInputManager.UnregisterListener(this);
        ControllerSelector.Instance.Close();
        gameObject.SetActive(false);
    }

    public void SelectItem(GameObject sender)
    {
        labelToSet.text = sender.name;
        Hide();
    }

    /// <summary>
    /// Returns the active buttons under the scroll view in reverse hierarchy order, so index 0 is
    /// the last one found.
    /// </summary>
    List<JalririaSimpleButton> GetButtons()
    {
        List<JalririaSimpleButton> list = new List<JalririaSimpleButton>();
        list.AddRange(scrollView.transform.GetComponentsInChildren<JalririaSimpleButton>(false));
        list.Reverse();
        return list;
    } 
    public void OnAxisMovement(string evt, Vector2 movement)
    {
   
        List<JalririaSimpleButton> list;
        switch (evt)
        {
            case "leftstick":
                // The selector is opened lazily on the first stick input, starting at index 0 in
                // hover-on-select mode.
                if (!ControllerSelector.Instance.Initialized)
                {
                    list = GetButtons();
                    ControllerSelector.Instance.Init(false, true, 0, GetButtons().ToArray());
                    // Set after Init because Init resets these fields. The interval is spread so
                    // that a held stick crosses the list in about 2 seconds: 40 buttons give 0.05
                    // seconds.
                    ControllerSelector.Instance.moveInterval = 2f / list.Count;
                    ControllerSelector.Instance.playSound = false;
                }
                ControllerSelector.Instance.Move(movement);
                if(ControllerSelector.Instance.CurrentSelection != null)
                JalririaNGUITools.CenterScrollViewOnLocalPos(scrollView, ControllerSelector.Instance.CurrentSelection.transform.localPosition);
                break;
            default:
                break;
        }
    }

    public void OnControllerChange()
    {
    }

    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Cancel / Close":
                Hide();
                break;
            // Accept clicks the current entry, then closes the selector with WaitingReset raised.
            case "Accept / Confirm":
                ControllerSelector.Instance.Select(false);
                ControllerSelector.Instance.Close(false);
                break;
            default:
                return;
        }
        // The tap sound plays only for the two handled keys.
        MediaLibrary.Instance.PlayTapSound();
    }
}
