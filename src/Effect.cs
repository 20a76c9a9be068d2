/*
 * Sets up self-destruction of its GameObject on Awake, through an added DestroyOnTime timer or the
 * sprite animation's destroyWhenDone flag, and can shake several screen layers. The shake
 * coroutine adds a temporary child under the combat effects screen and shakes it with iTween.
 * Every frame it copies that child's position onto each layer. Afterwards it resets the layers and
 * destroys the child. If the effect is destroyed mid-shake, OnDestroy does the same cleanup. The
 * static ScreenShakeActive flag is shared by all instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Effect : MonoBehaviour
{
	public Vector3 offset;
	public bool canNotInvert;
	public bool MirrorWhenUsedOnPlayers;

	[SerializeField]
	private bool _destroyAutomatically;

	[SerializeField]
	private float _lifetime;

	public bool DestroyViaAnimation;
	public bool DestroyViaLifetime;
	public bool MarkedAsCanDestroy;
	public bool tweenCharacterColor;
	public Color tweenColor;
	public float tweenDuration;
	public bool ShakeScreen;
	public float ShakeDuration;
	public float ShakeDelay;
	public float AudioDelay;
	public DestroyOnTime destroyOnTime;
	public UISprite sprite;

	private GameObject shakeGo;

	public Vector3 ShakeStrength = Vector3.zero;
	public List<string> ShakeLayers = new List<string> { "Panel-Scene", "Panel-Background" };
	public List<Vector3> points = new List<Vector3>();
	public List<Vector3> targets = new List<Vector3>();
	public List<float> times = new List<float>();
	public List<iTween.EaseType> easings = new List<iTween.EaseType>();

	private List<Transform> shakeScreens = new List<Transform>();

	public static bool ScreenShakeActive
	{
		get;
		private set;
	}

	public bool DestroyAutomatically
	{
		get
		{
			return DestroyViaLifetime || DestroyViaAnimation;
		}
	}

	public float Lifetime
	{
		get
		{
			return _lifetime;
		}
		set
		{
			_lifetime = value;
			// Keeps an existing timer in sync; before Awake adds one, only the field changes.
			if (destroyOnTime != null)
			{
				destroyOnTime.time = value;
			}
		}
	}

	public bool HasPath
	{
		get
		{
			return points.Count > 0;
		}
	}

	public void Awake()
	{
		// A lifetime of zero or less adds no timer, so DestroyViaLifetime alone then destroys
		// nothing.
		if (DestroyViaLifetime && Lifetime > 0f)
		{
			destroyOnTime = gameObject.AddComponent<DestroyOnTime>();
			destroyOnTime.time = Lifetime;
		}

		UISpriteAnimation spriteAnimation = GetComponent<UISpriteAnimation>();
		if (spriteAnimation != null)
		{
			spriteAnimation.destroyWhenDone = DestroyViaAnimation;
		}

		sprite = GetComponent<UISprite>();

		if (ShakeScreen)
		{
			StartCoroutine(ScreenShakeCoroutine(this));
		}
	}

	private IEnumerator ScreenShakeCoroutine(Effect effect)
	{
		ScreenShakeActive = true;
		List<string> layers = effect.ShakeLayers;
		Vector3 strength = effect.ShakeStrength;
		float duration = effect.ShakeDuration;
		float delay = effect.ShakeDelay;

		// Clearing stops layers from piling up if the list was filled before.
		shakeScreens.Clear();
		shakeGo = NGUITools.AddChild(ScreenHelper.Instance.GetScreen("Panel-CombatEffects"));
		shakeGo.transform.position = Vector3.zero;

		foreach (string layer in layers)
		{
			GameObject screen = ScreenHelper.Instance.GetScreen(layer);
			if (screen != null)
			{
				shakeScreens.Add(screen.transform);
			}
		}

		// Layers are gathered before the delay and stay still until it ends.
		yield return new WaitForSeconds(delay);

		iTween.ShakePosition(shakeGo, strength, duration);

		float runtime = 0f;
		// The loop times itself rather than iTween; for example, a duration of 0.5 runs about 30
		// frames at 60 fps.
		while (runtime < duration)
		{
			runtime += Time.deltaTime;
			foreach (Transform screen in shakeScreens)
			{
				screen.transform.position = shakeGo.transform.position;
			}
			yield return null;
		}

		// Layers go back to their local origin, not to where they were before.
		foreach (Transform screen in shakeScreens)
		{
			screen.transform.localPosition = Vector3.zero;
		}

		Destroy(shakeGo);
		ScreenShakeActive = false;
	}

	private void OnDestroy()
	{
		// Because the flag is static, another effect's shake can set it; the shakeGo check limits
		// cleanup to this instance's own shake.
		if (ScreenShakeActive && shakeGo != null)
		{
			foreach (Transform screen in shakeScreens)
			{
				screen.transform.localPosition = Vector3.zero;
			}
			Destroy(shakeGo);
			ScreenShakeActive = false;
		}
	}
}
