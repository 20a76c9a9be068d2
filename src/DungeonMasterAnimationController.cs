/*
 * Switches the dungeon master sprite between moods. A lazily found singleton caches the sprite and
 * its UISpriteAnimation and maps lowercase mood names to DmMood. ChangeMood either starts the
 * talking animation or shows a still frame named from _spritePrefix and the mood. ShowMood holds a
 * mood for _moodDuration seconds and then returns to Normal.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DungeonMasterAnimationController : MonoBehaviour
{
	public enum DmMood
	{
        Normal,
        Talking,
        Surprised,
        Angry,
        ClosedEyes,
        Puzzled,
    }
	
	/// <summary>
	/// While no instance is registered, the first controller found in the scene is initialised and
	/// becomes the instance.
	/// </summary>
	public static DungeonMasterAnimationController Instance {
        get
        {
            if( _instance == null )
            {
                DungeonMasterAnimationController dic = UnityEngine.Object.FindObjectOfType<DungeonMasterAnimationController>();
                dic.Init(dic);
            }
            return _instance;
        }
    }

    static DungeonMasterAnimationController _instance;
    Dictionary<string, DmMood> _moods;
    UISpriteAnimation           _animation;
    UISprite _sprite;

    public float MoodDuration {
		get {
			return _moodDuration;
		}
		set {
			_moodDuration = value;
		}
	}

    [SerializeField]
    string      _spritePrefix   = "tabletop_dm_";

    [SerializeField]
    float       _moodDuration   = 0.5f;

    void Awake()
    {
        if( _instance != null && _instance != this )
        {
            Destroy(this);
        }
        Init(this);
    }
    
    public void PixelPerfectDM()
    {
        ChangeMoodToDefault();
        _sprite.MakePixelPerfect();
    }
    
    void Init( DungeonMasterAnimationController instance )
    {
        _instance = instance;
        _animation = _instance.GetComponent<UISpriteAnimation>();
        _sprite = _instance.GetComponent<UISprite>();
        InitMoodDictionary();
    }

    void InitMoodDictionary()
    {
        string[] names   = Enum.GetNames(typeof(DmMood));
        DmMood[] values = (DmMood[])Enum.GetValues(typeof(DmMood));
        _moods = new Dictionary<string, DmMood>();
        for( int i = 0; i < names.Length; i++ )
        {
            // Keys are lowercased enum names, such as "closedeyes".
            _moods.Add(names[i].ToLower(), values[i]);
        }
    }

    /// <summary>
    /// Case-insensitive; an unknown name throws KeyNotFoundException.
    /// </summary>
    public DmMood StringToMood( string mood )
    {
        return _moods[mood.ToLower()];
    }

    /// <summary>
    /// Example: ("angry", false) gives "tabletop_dm_angry", and ("talking", true) gives
    /// "tabletop_dm_talking_", the animation frame prefix.
    /// </summary>
    string GetSpriteName( string mood, bool animated )
    {
        return string.Format("{0}{1}{2}", _spritePrefix, mood, animated ? "_" : string.Empty );
    }

    /// <summary>
    /// Runs as a coroutine. A mood changed during the wait is still replaced by Normal when the
    /// wait ends.
    /// </summary>
    public IEnumerator ShowMood( DmMood mood )
    {
        ChangeMood(mood);
        yield return new WaitForSeconds(_moodDuration);
        ChangeMood(DmMood.Normal);
    }

    public void ChangeMood( DmMood mood )
    {
        // Disabled first so a running talking animation does not overwrite the still frame set
        // below. Only Talking turns it back on.
        _animation.enabled = false;
        string moodName = mood.ToString().ToLower();
        switch( mood )
        {
            case DmMood.Normal:
                // Normal shows the first talking frame, "tabletop_dm_talking_00", as a still.
                _sprite.spriteName = GetSpriteName("talking",true) + "00";
                break;
            case DmMood.Talking:
                _animation.namePrefix = GetSpriteName(moodName, true);
                _animation.enabled      = true;
                break;
            case DmMood.Surprised:
            case DmMood.Angry:
            case DmMood.ClosedEyes:
            case DmMood.Puzzled:
                _sprite.spriteName = GetSpriteName(moodName, false);
                break;
            default:
                // Reached only for values outside the named moods, such as a cast integer.
                _sprite.spriteName = GetSpriteName(moodName, false);
                Debug.LogError("No handler for mood '" + moodName + "', using default mood");
                break;
        }
    }
	
	public void ChangeMoodToDefault()
	{
		ChangeMood(DmMood.Normal);
	}
	
	public void ChangeMoodToTalking()
	{
		ChangeMood(DmMood.Talking);
	}
}
