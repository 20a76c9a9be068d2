/*
 * Plays sound effects and music and loads effect prefabs from Resources for the rest of the game,
 * reached through the static Instance that Awake sets. A sound request goes through a public Play
 * method into the PlayAudio coroutine. The coroutine loads the clip, waits out any delay, checks
 * _clipsInPlay for a recent copy, and plays the clip on a temporary GameObject that it destroys
 * when the clip ends. Music lives on the single object in music: PlayPlaceMusic and
 * PlayBattleMusic pick a clip name, and PlayMusic replaces that object, crossfading through iTween
 * and the delayed StartMusic. Volumes are read from and written to SaveManager's shared save.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum PlaceMusic {
    Forest,
    Village,
    Plains,
    Dungeon,
	Gloomy,
    Desert,
    Oriental,
	BigTown,
    Tavern,
	Credits
}

public enum BattleMusic {
    Easy,
	Hard,
	Boss,
	Dragon
}

public class MediaLibrary : MonoBehaviour {

    public GameObject panelAlert;
    public GameObject panelAlertGetMoreGold;
    public GameObject panelAlertWithItem;
    public GameObject panelQuestion;
    public GameObject panelChatBalloon;
    public GameObject panelChatBalloonOption;
    public GameObject sceneGoodie;
    public GameObject sceneGoodieShine;
    public GameObject questUpdateAlert;

    /// <summary>
    /// Assigned in Awake, so it is null until a MediaLibrary has woken, and a later instance
    /// overwrites an earlier one.
    /// </summary>
    private static MediaLibrary instance;
    /// <summary>
    /// Holds the AudioSource of the current track; PlayMusic replaces it and FadeOutMusic destroys
    /// it.
    /// </summary>
    private GameObject music;

    /// <summary>
    /// Clip names under Resources/Audio used by the convenience methods near the end; being
    /// serialized, the inspector values replace these defaults.
    /// </summary>
    [SerializeField] string _tapSound = "button-press";
    [SerializeField] string _characterHitSound = "character-hit";
    [SerializeField] string _characterAttackSound = "character-attack";
    [SerializeField] string _levelUpSound = "level-up";
    [SerializeField] string _chickenSound = "effect-chicken";
    [SerializeField] string _useItemSound = "effect-powerup";
    [SerializeField] string _gainGoldSound = "gain-gold";
    [SerializeField] string _spendGoldSound = "spend-gold";
    [SerializeField] string _rollSuccessSound = "spend-gold";
    [SerializeField] string _rollFailSound = "spend-gold";
    [SerializeField] string _saveThrowSound = "spend-gold";
    [SerializeField] string _coverSound = "protection";
    [SerializeField] string _navigateSound = "navigate";
    /// <summary>
    /// Effects started by PlayAudio that have not yet finished; CanPlaySound reads it to throttle
    /// repeats.
    /// </summary>
    List<SfxData> _clipsInPlay = new List<SfxData>();

    /// <summary>
    /// StartTime is Time.time, which is scaled game time, so the overlap window in CanPlaySound
    /// slows down or pauses with Time.timeScale.
    /// </summary>
    class SfxData {

        public SfxData(AudioClip clip) {
            Id = clip.name + clip.GetHashCode();
            Clip = clip;
            StartTime = Time.time;
        }

        public string Id { get; private set; }

        public AudioClip Clip { get; private set; }

        public float StartTime { get; private set; }

    }

    void Awake() {
        instance = this;
    }

    public static MediaLibrary Instance {
        get {
            return instance;
        }
    }

    public AudioSource CurrentMusic {
        get {
            return music == null ? null : music.audio;
        }
    }

    /// <summary>
    /// Rejects a clip if the same clip started within the window. Example: outside battle a 2 s
    /// clip has a 1 s window, so a second request 0.4 s later is refused; in battle mode the window
    /// is 0.1 s whatever the clip length.
    /// </summary>
    bool CanPlaySound(AudioClip clip) {

        float len = MasterManager.Instance.IsInBattleMode ? 0.1f : clip.length * 0.5f;
        foreach (SfxData data in _clipsInPlay) {
            if (data.Clip == clip && Time.time - data.StartTime < len) {
                return false;
            }
        }
        return true;
    }


	//
	// Universal method to get Audio from anywhere
	//
	// Example: GetAudio( "ring-weak" ) will search for
	// an AudioClip at Resources/Audio/ring-weak
	//
	AudioClip GetAudio(string name)
	{
		AudioClip resource;
		try
		{
			// Resources.Load returns null when nothing is at the path, and the null is passed on
			// to the caller.
			resource = (AudioClip)Resources.Load("Audio/" + name, typeof(AudioClip));
		}
		catch (System.Exception ex)
		{
			Debug.LogError(ex.ToString());
			resource = null;
		}
		return resource;
	}


    public void SetMusicVolume(float value)
    {
        // The Unity bool conversion is also false once the music object is destroyed, so a
        // faded-out track is skipped.
        if (music)
        {
            music.audio.volume = value;
        }
        // Saved even with no track playing, so the next PlayMusic picks the value up.
        SaveManager.Instance.SharedSave.MusicVolume = value;
    }

    public void SetSoundVolume(float value)
    {
        // Only effects started after this call use the new volume; ones already playing keep
        // theirs.
        SaveManager.Instance.SharedSave.SoundVolume = value;
    }


	public void PlayAudioOnLoop( string name )
	{
        StartCoroutine(PlayAudio(name, 0, 1, true));
	}
    public void PlayAudioPitch(string name, float pitch)
    {
        StartCoroutine(PlayAudio(name, 0, pitch, false));
    }


    public void PlayAudio(string name, float duration = 0)
	{
        StartCoroutine(PlayAudio(name, 0, 1, false, duration));
	}


    /// <summary>
    /// Skips CanPlaySound, so quick repeats stack instead of being dropped.
    /// </summary>
    public void PlayAudioIgnoreOverlapCheck(string name, float duration = 0)
    {
        StartCoroutine(PlayAudio(true, name, 0, 1, false, new ActionWrapper(), duration));
    }


	public void PlayAudioWithDelay(string name, float delay)
	{
        StartCoroutine(PlayAudio(name, delay, 1, false));
	}

    /// <summary>
    /// StartCoroutine runs the coroutine up to its first yield, so wrapper.action is already the
    /// real stop action when this returns, unless the name is empty or the clip is missing. The
    /// duration of -1 makes the coroutine wait until the looping source is stopped through the
    /// wrapper.
    /// </summary>
    public ActionWrapper PlayAudioUntilStopped(string name, bool fadeMusic)
    {
        ActionWrapper wrapper = new ActionWrapper();
        StartCoroutine(PlayAudio(false, name, 0, 1, true, wrapper, -1, fadeMusic));
        return wrapper;
    }

    IEnumerator PlayAudio(string name, float delay, float pitch, bool loop, float duration = 0)
    {
        yield return StartCoroutine(PlayAudio(false, name, delay, pitch, loop, new ActionWrapper(), duration));
    }

    IEnumerator PlayAudio(bool ignoreOverlap, string name, float delay, float pitch, bool loop, ActionWrapper stop, float duration = 0, bool fadeMusic = false)
    {
        // Gives stop a harmless action, so a caller can invoke it even when the coroutine exits
        // early.
        stop.action = () => { };
        if (name.Length == 0) yield break;
        AudioClip audioClip = GetAudio(name);
        if (audioClip == null)
        {
            Debug.LogError("There is no audio called " + name);
            yield break;
        }
        if (delay > 0)
        {
            // The delay comes before the overlap check, so the check is measured at the moment of
            // play.
            yield return new WaitForSeconds(delay);
        }

        if (!ignoreOverlap && !CanPlaySound(audioClip))
        {
            Debug.LogWarning("Clip " + name + " is already playing!");
            yield break;
        }

        GameObject go = new GameObject(audioClip.name);
        SfxData clip = new SfxData(audioClip);
        _clipsInPlay.Add(clip);
        AudioSource audioSource = go.AddComponent<AudioSource>();
        audioSource.clip = audioClip;
        audioSource.volume = SaveManager.Instance.SharedSave.SoundVolume;
        // A duration longer than the clip forces looping. Example: a 3 s duration on a 1 s clip
        // repeats it until the wait below ends and stops it.
        audioSource.loop = loop || duration > audioClip.length;
        audioSource.pitch = pitch;
        audioSource.Play();
        // Captured before any ducking, so the stop action can restore the music to this level.
        float origVolume = 1;
        if (music != null)
        {
            origVolume = music.audio.volume;
            if (fadeMusic)
            {
                music.audio.volume *= 0.3f;
            }
        }
        stop.action = () =>
        {
            if (audioSource != null) audioSource.Stop();
            if (fadeMusic && music != null)
            {
                music.audio.volume = origVolume;
            }
        };
        // With a duration, the effect is cut off after that many real seconds; otherwise the loop
        // polls once per frame until the source stops, which for a looping source happens only
        // when stop.action is called.
        if (duration > 0)
        {
            yield return StartCoroutine(JalririaExtensions.WaitForRealSeconds(duration));
        }
        else
        {
            while (audioSource.isPlaying)
            {
                yield return null;
            }
        }
        // Runs the stop action even if the wrapper already ran it; then the entry is removed from
        // _clipsInPlay and the temporary object is destroyed.
        stop.action();
        _clipsInPlay.Remove(clip);
        clip = null;
        Destroy(go);
    }

    public void PlayMusicFromPlace(bool force = false)
    {
        PlayPlaceMusic(GameManager.Instance.placeGO.placeMusic, force);
    }

    public void PlayPlaceMusic(PlaceMusic placeMusic, bool forceStart = false) {
        // While a clip whose name starts with music-battle plays, place changes keep the battle
        // track unless forceStart is set.
        if (!forceStart && music != null && music.audio.clip.name.StartsWith("music-battle")) {
            return;
        }
		switch( placeMusic )
		{
            case PlaceMusic.Forest:
				PlayMusic("music-forest1");
                break;
            case PlaceMusic.Plains:
                PlayMusic("music-plains1");
                break;
            case PlaceMusic.Village:
                PlayMusic("music-village1");     
                break;
            case PlaceMusic.Dungeon:
                PlayMusic("music-dungeon1");
                break;
			case PlaceMusic.Gloomy:                
				PlayMusic("music-gloomy");
				break;
			case PlaceMusic.BigTown:
				PlayMusic("music-bigtown");
				break;
            case PlaceMusic.Desert:
                PlayMusic("music-desert");
                break;
            case PlaceMusic.Tavern:
                PlayMusic("music-tavern");
                break;
			case PlaceMusic.Oriental:
				PlayMusic("music-oriental");
				break;
			case PlaceMusic.Credits:
				PlayMusic(string.Empty, false);
				break;
		}
	}

    void PlayMusicWithIntro(string name, string introName)
    {
        StartCoroutine(PlayMusicWithIntroCoroutine(name, introName));
    }

    /// <summary>
    /// Plays the intro once without looping, then switches to the looping main track without a
    /// crossfade.
    /// </summary>
    IEnumerator PlayMusicWithIntroCoroutine(string name, string introName)
    {
        PlayMusic(introName, false);
        AudioClip aud = GetAudio(introName);
        if (aud == null)
        {
            yield break;
        }
        // Waits the intro length multiplied by Time.timeScale in real seconds; for example, a 4 s
        // intro at timeScale 1 waits 4 s.
        yield return StartCoroutine(JalririaExtensions.WaitForRealSeconds(aud.length * Time.timeScale));
        // Gives up if another track replaced the intro during the wait.
        if (music != null && music.audio.clip.name != introName)
        {
            yield break;
        }
        PlayMusic(name, true, false);
    }

    public void PlayBattleMusic(BattleMusic music)
    {
        switch (music)
        {
            case BattleMusic.Boss:
                PlayMusicWithIntro("music-battle-boss", "music-battle-boss-intro");
                break;
            case BattleMusic.Dragon:
                PlayMusicWithIntro("music-battle-dragon", "music-battle-dragon-intro");
                break;
            case BattleMusic.Easy:
                PlayMusic("music-battle-easy");
                break;
            case BattleMusic.Hard:
                PlayMusic("music-battle-hard");
                break;
        }
    }

    public void PlayMenuMusic() {
        PlayMusic("main-theme");
    }

    public void PlayMusic(string name) {
        PlayMusic(name, true);
    }

    public void PlayMusic(string name, bool loop, bool crossFade = true) {
        // this == null uses Unity's overloaded check, which is true once this component is
        // destroyed. Asking for the track already playing does nothing, so the music does not
        // restart.
        if (this == null || (music != null && music.audio.clip.name == name)) {
            return;
        }
        if (music) {
            if (crossFade) {
                // The old track fades to 0 over 0.25 s and is destroyed when the fade ends.
                iTween.AudioTo(music, iTween.Hash("volume", 0, "time", 0.25f));
                Destroy(music, 0.25f);
            } else {
                Destroy(music);
            }
        }

        AudioClip clip = GetAudio(name);
		if( clip != null )
		{
            AudioClip audioClip = clip;

			GameObject go = new GameObject(audioClip.name);
            AudioSource audioSource = go.AddComponent<AudioSource>();
            audioSource.clip = audioClip;
            audioSource.loop = loop;
            audioSource.playOnAwake = false;
            music = go;
            // When crossfading, the new track starts silent, and StartMusic plays it 0.25 s later
            // and fades it up to the saved volume.
            audioSource.volume = crossFade ? 0 : SaveManager.Instance.SharedSave.MusicVolume;
            if (crossFade) {
                Invoke("StartMusic", 0.25f);
            } else {
                audioSource.Play();
            }
		}
        else {
            Debug.LogError("Music " + name + " not found!");
        }
	}


	/// <summary>
	/// Called by name through Invoke from PlayMusic; it acts on whatever object music holds at that
	/// moment.
	/// </summary>
	void StartMusic()
    {
		music.audio.Play();
        iTween.AudioTo(music, iTween.Hash("volume", SaveManager.Instance.SharedSave.MusicVolume, "time", 0.25f));
	}

    /// <summary>
    /// The music field keeps the destroyed object; later Unity null checks treat it as absent.
    /// </summary>
    public void FadeOutMusic(float delay) {
        iTween.AudioTo(music, iTween.Hash("volume", 0, "time", delay));
        Destroy(music, delay);
    }


    /// <summary>
    /// An empty name returns null without logging; a missing prefab logs an error and returns null
    /// as well.
    /// </summary>
    public GameObject GetEffectByName(string name) {        
        if (name == string.Empty) {
            return null;
        }
        GameObject gameObject = (GameObject)Resources.Load( "Effects/" + name, typeof(GameObject) );
		
		if( gameObject == null )
		{
			Debug.LogError("Could not find Effect called " + name);
		}

		return gameObject;
    }




	//##################################
	//
	// SOUND SPECIFIC CONVENIENCE METHODS
	// Dynamically allow sound to be customized
	// 
	//##################################

	public void PlaySaveThrowSound()
	{
        // The save-throw, roll, gold, item, tap and navigate sounds bypass the overlap check so
        // that every trigger is heard.
        PlayAudioIgnoreOverlapCheck(_saveThrowSound, 0);
	}

	public void PlayRollFailSound()
	{
        PlayAudioIgnoreOverlapCheck(_rollFailSound, 0);
	}

	public void PlayRollSuccessSound()
	{
        PlayAudioIgnoreOverlapCheck(_rollSuccessSound, 0);
	}

	public void PlaySpendGoldSound()
	{
        PlayAudioIgnoreOverlapCheck(_spendGoldSound, 0);
	}
	
	public void PlayGainGoldSound()
	{
        PlayAudioIgnoreOverlapCheck(_gainGoldSound, 0);
	}

    public void PlayUseItemSound()
    {
        PlayAudioIgnoreOverlapCheck(_useItemSound, 0);
    }
	
	public void PlayTapSound()
	{
        PlayAudioIgnoreOverlapCheck(_tapSound, 0);
	}
	
	public void PlayCharacterHitSound()
	{
        // The hit, attack, level-up, chicken and cover sounds go through CanPlaySound, so close
        // repeats are dropped.
        PlayAudio(_characterHitSound, 0);
	}
	
	public void PlayCharacterAttackSound()
	{
        PlayAudio(_characterAttackSound, 0);
	}
	
	public void PlayLevelUpSound()
	{		
        PlayAudio(_levelUpSound, 0);
	}

	public void PlayChickenSound()
	{		
        PlayAudio(_chickenSound, 0);
	}

	public void PlayCoverSound()
	{		
        PlayAudio(_coverSound, 0);
	}

	public void PlayNavigateSound()
	{
        PlayAudioIgnoreOverlapCheck(_navigateSound, 0);
	}
	
	
	/// <summary>
	/// A mutable holder that lets a caller receive the stop action before the coroutine assigns it.
	/// </summary>
	public class ActionWrapper
	{
		public System.Action action;
	}
	
}
