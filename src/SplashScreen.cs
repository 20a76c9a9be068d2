/*
 * Plays a logo fade at startup while the main scene loads in the background, and holds its
 * activation until the fade ends or the player skips. The fade coroutine starts the loading
 * coroutine. Both share the dontChangeScene flag, and clearing it through LoadMain is the only way
 * the scene switch is let through.
 */
using System.Collections;
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
	public UITexture logoJalriria;
	public UITexture logoParadox;
	
	public bool dontChangeScene;
	public float fadeInTime;
	public float fadeOutTime;
	public float waitTimeAfterFadeIn;
	public float waitTimeBetweenLogos;
	
	private IEnumerator loadingRoutine;
	private IEnumerator loadingLevelRoutine;
	private AsyncOperation loadLevel;
	
	private void Start()
	{
		// It is forced true so that the scene can't switch before the fade ends, whatever was set
		// in the inspector.
		dontChangeScene = true;
		logoJalriria.alpha = 0;
		logoParadox.alpha = 0;
		
		loadingRoutine = OneBrand();
		StartCoroutine(loadingRoutine);
	}
	
	private IEnumerator LoadingCoroutine()
	{
		// Wait until a test resource can be loaded
		bool testResourceLoaded = false;
		// Polls every half second until a known background loads, and only then starts the scene
		// load.
		while (!testResourceLoaded)
		{
			yield return new WaitForSeconds(0.5F);
			if(Resources.Load("Backgrounds/Background_ThroneRoom") != null)
			{
				testResourceLoaded = true;
			}
		}

		loadLevel = Application.LoadLevelAsync("Main");
		// Activation is held so the loaded scene waits for the flag below.
		loadLevel.allowSceneActivation = false;
		
		while (dontChangeScene == true)
		{
			yield return null;
		}
		
		loadLevel.allowSceneActivation = true;
		yield return loadLevel;
	}
	
	private IEnumerator TwoBrands()
	{
		yield return new WaitForSeconds(0.5F);
		
		// Paradox logo
		TweenAlpha.Begin(logoParadox.gameObject, fadeInTime, 1);
		yield return new WaitForSeconds(fadeInTime);
		
		yield return new WaitForSeconds(waitTimeAfterFadeIn);
		
		TweenAlpha.Begin(logoParadox.gameObject, fadeOutTime, 0);
		yield return new WaitForSeconds(fadeOutTime);
		
		yield return new WaitForSeconds(waitTimeBetweenLogos);
		
		// JalririaBoard logo
		TweenAlpha.Begin(logoJalriria.gameObject, fadeInTime, 1);
		yield return new WaitForSeconds(fadeInTime);
		
		yield return new WaitForSeconds(waitTimeAfterFadeIn);
		
		TweenAlpha.Begin(logoJalriria.gameObject, fadeOutTime, 0);
		yield return new WaitForSeconds(fadeOutTime);
		
		LoadMain();
	}
	
	private IEnumerator OneBrand()
	{
		yield return null;
		
		// This guard keeps a second loading coroutine from starting.
		if(loadingLevelRoutine == null)
		{
			loadingLevelRoutine = LoadingCoroutine();
			StartCoroutine(loadingLevelRoutine);
		}
		
		yield return new WaitForSeconds(0.5F);
		
		// JalririaBoard logo
		TweenAlpha.Begin(logoJalriria.gameObject, fadeInTime, 1);
		yield return new WaitForSeconds(fadeInTime);
		
		yield return new WaitForSeconds(waitTimeAfterFadeIn);
		
		TweenAlpha.Begin(logoJalriria.gameObject, fadeOutTime, 0);
		yield return new WaitForSeconds(fadeOutTime);
		
		LoadMain();
	}
	
	public void Skip()
	{
		// Only the fade stops. Loading keeps running and activates the scene once the flag clears.
		StopCoroutine(loadingRoutine);
		LoadMain();
	}
	
	private void LoadMain()
	{
		dontChangeScene = false;
	}
}
