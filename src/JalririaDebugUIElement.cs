/*
 * Base for debug UI components. It routes Unity's Awake and Start through overridable OnAwake and
 * OnStart, so subclasses extend them rather than redeclaring the messages. It caches its Transform
 * and RectTransform on first use. It also provides orientation setup, which calls the landscape or
 * portrait hook either on itself or on every descendant element.
 */
using UnityEngine;

public class JalririaDebugUIElement : MonoBehaviour
{
	private bool initialized = false;
	public bool Initialized { get { return initialized; } }

	private RectTransform m_RectTransform;
	public RectTransform cachedRectTransform {
		get {
			if(m_RectTransform == null)
			{
				// This is null when the object has no RectTransform, and the lookup then repeats
				// on the next access.
				m_RectTransform = GetComponent<RectTransform>() as RectTransform;
			}
			return m_RectTransform;
		}
	}
	private Transform m_Transform;
	public Transform cachedTransform {
		get {
			if(m_Transform == null)
			{
				m_Transform = transform;
			}
			return m_Transform;
		}
	}

	public virtual void Initialize()
	{
		initialized = true;
	}

	void Awake()
	{
		OnAwake();
	}

	protected virtual void OnAwake()
	{
		
	}

	void Start()
	{
		OnStart();
	}
	
	protected virtual void OnStart()
	{
	}

	public virtual void SetupForCurrentOrientation(bool recursive = false)
	{
		Debug.LogError("Current rotation: " + Screen.orientation);
		// Orientations that match neither branch, such as automatic rotation or unknown, set
		// nothing up.
		if(Screen.orientation == ScreenOrientation.LandscapeLeft 
		   || Screen.orientation == ScreenOrientation.LandscapeLeft
		   || Screen.orientation == ScreenOrientation.LandscapeRight)
		{
			if(recursive)
			{
				SetupLandScapeRecursive(cachedTransform);
			}else{
				SetupLandscape();
			}
		}else if(Screen.orientation == ScreenOrientation.Portrait
		         || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			if(recursive)
			{
				SetupPortraitRecursive(cachedTransform);
			}else{
				SetupPortrait();
			}
		}
	}

	public virtual void SetupLandscape()
	{
		Debug.Log(string.Format("Set up for Landscape orientation: {0}", name));
	}

	public virtual void SetupLandScapeRecursive(Transform t)
	{
		// Walks the children depth first; the starting transform itself is not set up, only its
		// descendants.
		foreach(Transform trans in t)
		{
			var el = trans.GetComponent<JalririaDebugUIElement>();

			if(el != null)
			{
				el.SetupLandscape();
			}

			SetupLandScapeRecursive(trans);
		}
	}

	public virtual void SetupPortrait()
	{
		Debug.Log(string.Format("Set up for Portrait orientation: {0}", name));
	}

	public virtual void SetupPortraitRecursive(Transform t)
	{
		foreach(Transform trans in t)
		{
			var el = trans.GetComponent<JalririaDebugUIElement>();
			
			if(el != null)
			{
				el.SetupPortrait();
			}
			
			SetupPortraitRecursive(trans);
		}
	}
}
