/*
 * Builds a clipped drop-down panel of buttons from PlayerDropDownHelper entries. Create makes the
 * GameObject, its UIPanel and a large invisible blocker widget, all of which must exist before
 * Populate. Populate instantiates one button per helper and binds click and hover delegates by
 * name on the sender. UpdateList rebinds buttons in place, then trims surplus children or adds
 * missing ones, but only when the helper list really changed. A click on the blocker, meaning
 * anywhere off the buttons, runs the callback given to Create.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DropDownMenu : MonoBehaviour
{
	public List<JalririaSimpleButton> _buttons = new List<JalririaSimpleButton>();
	System.Action _callback;
	MonoBehaviour _buttonTarget;
	GameObject _dropDownButtonPrefab;
	UIWidget.Pivot _pivot = UIWidget.Pivot.Center;
	string _buttonDelegate = string.Empty;
	string _buttonHighlightDelegate = string.Empty;
	string _buttonRemoveHighlightDelegate = string.Empty;
	
	/// <summary>
	/// Child widget 10000 units square at depth -1 that sits behind the buttons and catches clicks
	/// that miss them. UpdateList's child counts treat it as the single non-button child.
	/// </summary>
	GameObject _inputBlocker;
	
	/// <summary>
	/// The helpers last shown, which NeedsUpdate compares against.
	/// </summary>
	List<PlayerDropDownHelper> _currentHelpers = new List<PlayerDropDownHelper>();
	
	Vector3 _globalPos;
	Vector2 _buttonOffset;
	#region MonoBehaviour
    /// <summary>
    /// pivot is passed to each button's UpdateButton; panelDepth orders this panel against other
    /// panels.
    /// </summary>
    public static DropDownMenu Create(string name, UIWidget.Pivot pivot, GameObject buttonPrefab, 
		Vector3 globalPos, Vector2 buttonOffset, int panelDepth, Action callback )
    {
		var go = new GameObject(name);
		DropDownMenu dropDown = go.AddComponent<DropDownMenu>();
		dropDown._pivot = pivot;
		dropDown._dropDownButtonPrefab = buttonPrefab;
		
		dropDown._buttonOffset = buttonOffset;
		dropDown._globalPos = globalPos;
		
		// Add a panel so we can clip it
		var panel = go.AddComponent<UIPanel>();
		panel.depth = panelDepth;
		
		dropDown._inputBlocker = new GameObject("blocker");
		dropDown._inputBlocker.transform.parent = go.transform;
		dropDown._inputBlocker.transform.localPosition = Vector3.zero;
		
		UIWidget wid = dropDown._inputBlocker.AddComponent<UIWidget>();
		// The collider follows the widget's size, so clicks anywhere in the 10000-unit area reach
		// the blocker.
		NGUITools.AddMissingComponent<BoxCollider>(wid.gameObject);
		wid.autoResizeBoxCollider = true;
		wid.width = 10000;
		wid.height = 10000;
		wid.depth = -1;
		
		dropDown._callback = callback;
		return dropDown;
    }
    #endregion



    /// <summary>
    /// Destroy is deferred, so the objects stay children until the end of the frame.
    /// </summary>
    public void Clear()
    {
		foreach(JalririaSimpleButton button in _buttons)
		{
			Destroy(button.gameObject);
		}
        _buttons.Clear();
    }

    public void Populate( List<PlayerDropDownHelper> helpers, string del, string highlightdel, 
		string removehighlightdel, MonoBehaviour sender )
    {
		_buttons = new List<JalririaSimpleButton>();
		_currentHelpers = helpers;
		_buttonDelegate = del;
        _buttonTarget = sender;
		_buttonHighlightDelegate = highlightdel;
		_buttonRemoveHighlightDelegate = removehighlightdel;
		
		// Any earlier listener is removed at once, dropping its handlers before a new one is
		// attached.
		UIEventListener listener = _inputBlocker.GetComponent<UIEventListener>();
		if( listener != null )
		{
			DestroyImmediate(listener);
		}
		for( int i = 0; i < helpers.Count; i++ )
		{
			AddNewButton( i, _currentHelpers[ i ], _buttonDelegate, _buttonHighlightDelegate, _buttonRemoveHighlightDelegate, _buttonTarget );
		}
		
		// Removing before adding keeps OnClick subscribed only once, even if a listener survived.
		UIEventListener.Get(_inputBlocker).onClick -= OnClick;
		UIEventListener.Get(_inputBlocker).onClick += OnClick;
    }
	
	GameObject AddNewButton( int i, PlayerDropDownHelper helper, string del, string highlightdel, string removehighlightdel, MonoBehaviour sender  )
    {
		GameObject button = NGUITools.AddChild(this.gameObject, _dropDownButtonPrefab);
        JalririaSimpleButton jalririaButton = button.GetComponent<JalririaSimpleButton>();
		NewPlayerDropdownButton newButton = button.GetComponent<NewPlayerDropdownButton>();
		if( jalririaButton != null )
        {
			_buttons.Add( jalririaButton );
			// Placed at the menu's world position, then shifted in local space. An offset of
			// (0,-30) puts button 0 at -30 and button 2 at -90.
			button.transform.position = _globalPos;
			button.transform.localPosition += (Vector3)_buttonOffset * (i + 1);
			// Depth rises with the index, so later buttons draw above earlier ones.
			NGUITools.AdjustDepth(button, i + 1);
			newButton.UpdateButton( _pivot, helper );
			// Click and enter pass the helper's text to the sender; leave passes nothing.
			jalririaButton.SetClickDelegate( del, sender, helper.text );
			jalririaButton.SetMouseOverEnterDelegate( highlightdel, sender, helper.text );
			jalririaButton.SetMouseOverLeftDelegate( removehighlightdel, sender );
        }
		return button;
    }
	
	void UpdateButton( int i, PlayerDropDownHelper helper, string del, string highlightdel, string removehighlightdel, MonoBehaviour sender )
	{
		JalririaSimpleButton jalririaButton = _buttons[ i ];
		jalririaButton.SetClickDelegate( del, sender, helper.text );
		jalririaButton.SetMouseOverEnterDelegate( highlightdel, sender, helper.text );
		jalririaButton.SetMouseOverLeftDelegate( removehighlightdel, sender );
		jalririaButton.GetComponent<NewPlayerDropdownButton>().UpdateButton( _pivot, helper );
	}
	
	public void UpdateList( List<PlayerDropDownHelper> newHelpers, Vector3 globalPos )
	{
		// Nothing is rebuilt when the list holds the same entries.
		if( !NeedsUpdate( newHelpers ) )
		{
			return;
		}
		_currentHelpers = newHelpers;
		
		for( int i = 0; i < _buttons.Count && i < _currentHelpers.Count; i++ )
		{
			// Only buttons that still have a matching entry are updated here.
			UpdateButton( i, _currentHelpers[ i ], _buttonDelegate, _buttonHighlightDelegate, _buttonRemoveHighlightDelegate, _buttonTarget );
		}
		
        // The +1 accounts for the blocker child. Surplus buttons are unparented first because
        // Destroy is deferred and childCount would not drop otherwise. They are taken out of _buttons.
        while( transform.childCount > _currentHelpers.Count + 1  ) {
			Transform lastChild = transform.GetChild(transform.childCount - 1);
			lastChild.transform.parent = null;
			_buttons.Remove(lastChild.GetComponent<JalririaSimpleButton>());
			Destroy(lastChild.gameObject);
		}
        
		// childCount already includes the blocker, so one is subtracted to start at the true button
		// count.
		for( int i = transform.childCount - 1; i < _currentHelpers.Count; i++ )
		{
			AddNewButton( i, _currentHelpers[ i ], _buttonDelegate, _buttonHighlightDelegate, _buttonRemoveHighlightDelegate, _buttonTarget );
		}
	}
	
	/// <summary>
	/// True when the counts differ or any new helper lacks a ContentEquals match. The same entries
	/// in another order count as unchanged.
	/// </summary>
	bool NeedsUpdate( List<PlayerDropDownHelper> newHelpers )
	{
		if( newHelpers.Count != _currentHelpers.Count ) {
			return true;
		}
		foreach( PlayerDropDownHelper helper in newHelpers )
		{
			if( _currentHelpers.Find( X => X.ContentEquals( helper ) ) == null ) {
				return true;
			}
		}
		return false;
	}
	#region Callback object for nguieventlistener
    public void OnClick(GameObject obj)
    {
        // Buttons react through their own delegates. Only a click on the blocker runs the
        // callback, followed by a tap sound.
        if (obj == _inputBlocker)
        {
            _callback();
            MediaLibrary.Instance.PlayTapSound();
        }
    }
    #endregion

}
