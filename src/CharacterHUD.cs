/*
 * Drives one character's battle HUD: initiative badge, health bar with a damage highlight, and
 * clickable condition icons with tooltips. UpdateHealth stores the character, wires player chair
 * buttons and starts a coroutine that follows hp toward hpTarget, shows the lost segment and runs
 * the death sequence at zero. SetConditions keeps _condDict in step with a condition list, one
 * sprite per type, then calls the overridable PositionConditionGraphics. Tooltip methods read the
 * character stored by the last UpdateHealth, so it must run before they fire.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterHUD : MonoBehaviour {
	
	public                          UISprite        background              = null;
    public                          UISprite        initiative              = null;
    public                          UISprite        initiativeHighlight     = null;
    public                          UISlider        health                  = null;
    public                          UISlider        healthHighlight         = null;
	public							UISprite		turnHighlight			= null;
	
	protected                       UISpriteAnimation   _initiativeAnimation = null;
	protected                       UISpriteAnimation   _healthHighlightAnimation = null;
	
	/// <summary>
	/// One icon per condition type. SortedDictionary enumerates in key order, and subclass layouts
	/// follow that order.
	/// </summary>
	protected                       SortedDictionary<Condition.ConditionType, UISprite>  _condDict = new SortedDictionary<Condition.ConditionType, UISprite>();
	
	#region MonoBehaviour
	protected virtual void Awake()
	{
		// Awake requires initiativeHighlight and healthHighlight's foreground widget to carry
		// UISpriteAnimation components.
		_initiativeAnimation = initiativeHighlight.GetComponent<UISpriteAnimation>();
		_healthHighlightAnimation = healthHighlight.foregroundWidget.GetComponent<UISpriteAnimation>();
	}
	#endregion
	
	#region Initiative
	public void UpdateInitiativeNumber( int number, bool isPlayer, bool enableHighlight = false )
    {
		
        if( isPlayer ) {
			// For player HUDs the badge's local y becomes 700 for -1 or lower and 6 otherwise,
			// with x and z zeroed. Enemy badges keep their position.
			float xpos = number <= -1 ? 700 : 6;
			initiative.transform.localPosition = new Vector3(0f, xpos, 0f);
		}
        SetActive( initiative.gameObject, true );
        // D2 pads to two digits, so 3 gives "battle_initiative_03".
        initiative.spriteName = "battle_initiative_" + number.ToString("D2");
		
        EnableInitiativeHighlight( enableHighlight );
    }
	
	public virtual void EnableInitiativeHighlight( bool enabled )
    {
        SetActive( initiativeHighlight.gameObject, enabled );
		SetActive( turnHighlight.gameObject, enabled );
        // The animation restarts from its first frame each time the highlight is turned on.
        _initiativeAnimation.enabled = enabled;
        if( enabled ) {
            _initiativeAnimation.ResetToBeginning();
        }
    }
	
	protected void SetActive( GameObject target, bool enabled )
    {
        target.SetActive( enabled );
    }
	#endregion
	
	/// <summary>
	/// Highlights the chair at index for the current scheme: hover messages for mouse, controller
	/// highlight messages for controller. Any other scheme does nothing.
	/// </summary>
	public void ShowHighlight(int index)
	{
		if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
		{
			GameManager.Instance.Chairs[index].BroadcastMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		}
		else if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
		{
			GameManager.Instance.Chairs[index].BroadcastMessage("ControllerHighlight", true, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void RemoveHighlight(int index)
	{
		if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
		{
			GameManager.Instance.Chairs[index].BroadcastMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
		}
		else if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
		{
			GameManager.Instance.Chairs[index].BroadcastMessage("ControllerHighlight", false, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	#region Health
	public void UpdateHealth( Character c, int width = -1 )
    {
		// Stored before the early returns so tooltips refer to this character even when it is dead
		// or the HUD is hidden.
		characterRef = c;
		
        if( c.isPlayer ) {
			// For players the delegates are set on every call. A click calls "Chair" on
			// MasterManager with the seat position, and hovering calls ShowHighlight and
			// RemoveHighlight here.
			background.gameObject.GetComponent<JalririaSimpleButton>().SetClickDelegate("Chair", MasterManager.Instance, c.Position);
			
			background.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate("ShowHighlight", this, c.Position);
			background.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate("RemoveHighlight", this, c.Position);
        }
        // Unity cannot start a coroutine on an inactive object, and a dead character keeps its
        // last bar.
        if(!gameObject.activeSelf || c.isDead){
            return;
        }
        if( width > -1 ){
            // A width of 101 gives a 100-pixel bar. The highlight copies it so both bars share a
            // scale.
            health.foregroundWidget.width = width - 1;
            healthHighlight.foregroundWidget.width = health.foregroundWidget.width;
        }
        StartCoroutine(UpdateHealthCoroutine(c));
    }
	
	Character characterRef = null;
	public void ShowToolTip()
	{
		ToolTip.ShowToolTip(string.Empty, "[icon_health]Health " + characterRef.hp + "/" + characterRef.maxHP);
	}
	
	public void ShowToolTipCondition(string conditionname)
	{
		// Matches by the type name passed from AddCondition's hover delegate. A name with no match
		// leaves condition null, and the next line throws.
		Condition condition = characterRef.conditions.Find(X => X.condition.ToString() == conditionname);
		string title = Language.Get(condition.ConditionNameKey);
		if(condition.IsDamagingType)
		{
			// Damaging conditions show their damage amount after the localized name.
			title += " " + characterRef.ConditionDamages[condition];
		}
		ToolTip.ShowToolTip(title, Language.Get(condition.ConditionDescriptionKey));
	}
	
	public void ShowToolTipInitiative()
	{
		ToolTip.ShowToolTip(Language.Get("Sheet_Initiative"), Language.Get("Battle_ToolTip_TurnOrder"));
	}
	
	public void RemoveToolTip()
	{
		ToolTip.HideToolTip();
	}
	
	protected IEnumerator UpdateHealthCoroutine( Character c )
    {
		if( c.hpTarget < c.hp )
        {
            SetActive(healthHighlight.gameObject, true);
			_healthHighlightAnimation.ResetToBeginning();
			// Example: hp 80, hpTarget 50 and maxHP 100 give damage 30 and a highlight value of
			// 0.3. The highlight is placed at half the bar width, so it covers 50% to 80%.
			int damage = c.hp - c.hpTarget;
			float width = (float)c.hpTarget / (float)c.maxHP;
			healthHighlight.value = (float)damage / (float)c.maxHP;
			healthHighlight.ForceUpdate();
			healthHighlight.transform.SetLocalX( health.transform.localPosition.x + ( width * health.foregroundWidget.width ) );
        }
		
		// Polls each frame while hp and hpTarget differ; hp is changed elsewhere.
		while( c.hp != c.hpTarget ) {
            health.value = (float)c.hp / (float)c.maxHP;
			health.ForceUpdate();
			yield return null;
		}
		// Repeated after the loop because the loop exits without drawing the frame where hp
		// reached hpTarget.
		health.value = (float)c.hp / (float)c.maxHP;
		health.ForceUpdate();
		
		if(  c.hp == 0  ) {
            // Waits for the death sequence to finish before refreshing that player's indicators on
            // the HUD panel.
            yield return StartCoroutine( c.Die() );
			
			ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateSpecificPlayerIndicators(c);
        }
    }
	#endregion
	
	#region Conditions
	public void SetConditions( List<Condition> conditions )
    {
		// Stale types are collected first because removing from _condDict while enumerating it
		// would throw. Types already shown keep their sprite, and null entries are skipped.
		List<Condition.ConditionType> unused = new List<Condition.ConditionType>();
		foreach( KeyValuePair<Condition.ConditionType, UISprite> kvp in _condDict ){
            if( conditions.Find((Condition X) => { return X.condition == kvp.Key; }) == null ) {
                unused.Add(kvp.Key);
            }
        }
		unused.ForEach( delegate(Condition.ConditionType X) { RemoveCondition(X); } );
		foreach( Condition c in conditions ) {
            if( c != null && !_condDict.ContainsKey(c.condition) ) {
                AddCondition(c);
            } else if( c != null && _condDict.ContainsKey(c.condition) ) {
            }
        }
		PositionConditionGraphics();
    }
	
	public void ClearConditions()
    {
        foreach( KeyValuePair<Condition.ConditionType, UISprite> kvp in _condDict ){
            Destroy( kvp.Value.gameObject );
        }
        _condDict.Clear();
    }
    
    void AddCondition( Condition condition )
    {
        // The icon uses the background's atlas. Hovering passes the condition type name back to
        // ShowToolTipCondition.
        UISprite sprite = NGUITools.AddSprite(gameObject, background.atlas, condition.Sprite);
        JalririaSimpleButton button = NGUITools.AddMissingComponent<JalririaSimpleButton>(sprite.gameObject);
        sprite.autoResizeBoxCollider = true;
        
        button.SetMouseOverEnterDelegate("ShowToolTipCondition", this, condition.condition.ToString());
        button.SetMouseOverLeftDelegate("RemoveToolTip", this);
		button.hoverAsToolTip = true;
        
        sprite.gameObject.name = condition.ToString();
        sprite.pivot = UIWidget.Pivot.TopRight;
        sprite.MakePixelPerfect();
		
		// The ConditionHighlight prefab is loaded from Resources, parented at the icon's origin
		// and drawn one depth above it.
		GameObject particle = (GameObject)GameObject.Instantiate(Resources.Load("ConditionHighlight"));
		particle.transform.parent = sprite.transform;
		particle.transform.localPosition = Vector3.zero;
		particle.GetComponent<UISprite>().depth = sprite.depth + 1;
		
        // Add throws on a duplicate type, so callers check ContainsKey first.
        _condDict.Add(condition.condition, sprite);
    }
    
    void RemoveCondition( Condition.ConditionType condition )
    {
        if( _condDict.ContainsKey(condition) )
        {
            UISprite condSprite = _condDict[condition];
            _condDict.Remove(condition);
            Destroy( condSprite.gameObject );
        }
    }
    
    /// <summary>
    /// The base layout hides every icon; MonsterHUD overrides it to lay them out.
    /// </summary>
    protected virtual void PositionConditionGraphics()
    {
        foreach( UISprite sp in _condDict.Values ) {
            sp.gameObject.SetActive(false);
        }
    }
    
    public Vector3 GetConditionPosition( Condition.ConditionType type )
    {
        if( _condDict.ContainsKey(type) ) {
            return _condDict[type].transform.position;
        }
        // Types without an icon fall back to GetConditionPositionSample, which in the base class
        // is the background's corner at index 3.
        return GetConditionPositionSample( type );
    }
    
    protected virtual Vector3 GetConditionPositionSample( Condition.ConditionType type )
    {
        return background.worldCorners[ 3 ];
    }
    
    public GameObject GetConditionHudRef( Condition.ConditionType type )
    {
        // Unlike GetConditionPosition, this throws KeyNotFoundException when the type has no icon.
        return _condDict[ type ].gameObject;
    }
	#endregion
}
