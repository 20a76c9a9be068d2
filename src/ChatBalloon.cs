/*
 * Shows a speech balloon at a world target, sized to fit its text and optionally showing a speaker
 * sprite. Create instantiates the prefab under the screen helper and calls Init, which stores the
 * options that Start and UpdatePosition later read. Init subscribes UpdatePosition to orientation
 * changes, and OnDisable removes that subscription.
 */
using UnityEngine;
using System;
public class ChatBalloon : MonoBehaviour
{
	[SerializeField]
	private UILabel textLabel;

	[SerializeField]
	private UILabel sizeCalcLabel;

	[SerializeField]
	private UISprite balloonSprite;

	[SerializeField]
	private UISprite balloonTail;

	[SerializeField]
	private Transform background;

	[SerializeField]
	private UISprite npcSprite;

	private int maxWidth;

	private Options options;

	public UIAtlas npcsAtlas, monsterAtlas;

	public UISprite GetBalloon()
	{
		return balloonSprite;
	}

	public UISprite GetTail()
	{
		return balloonTail;
	}

	public UISprite NPCSprite
	{
		get
		{
			return npcSprite;
		}
	}
		
	public class Options
	{
		public string text = string.Empty;
		public Vector3 target;
		public bool showNextButton;
		public string npcSprite;
		public bool isEnemy;
		public bool initial;
	}

	/// <summary>
	/// Init runs here, before Unity calls Start, so the options Start reads are already set.
	/// </summary>
	public static ChatBalloon Create(Options options)
	{
		var ballonGo = (GameObject)Instantiate(MediaLibrary.Instance.panelChatBalloon);
		var balloon = ballonGo.GetComponent<ChatBalloon>();
		ballonGo.transform.parent = ScreenHelper.Instance.transform;
		ballonGo.transform.localPosition = Vector3.zero;
		ballonGo.transform.localScale = Vector3.one;
		balloon.Init(options);
		return balloon;
	}

	// Use this for initialization
	void Start()
	{
		//show the GoToNextChat button if showNextButton is set on the bubble to true, OR IF we are in SecretEncounter:
		bool showNextButton = options.showNextButton || (MasterManager.Instance.inSecretEncounter && ScreenHelper.Instance.CurrentPanelState == PanelStates.Background);
		ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").SetActive(showNextButton);
	}

	void UpdatePosition(ScreenOrientation orientation)
	{
		transform.position = options.target;

		var lp = transform.localPosition;
		// The body's x is set to minus two thirds of the balloon's local x, pulling it back toward
		// the parent's centre. For example, a local x of 90 gives -60. The tail is then moved back
		// over the target so it still points at it.
		var poss = new Vector3(-lp.x * 2f / 3f, balloonSprite.transform.localPosition.y);
		balloonSprite.SetPositionAndClampToScreen(poss, true, true, 5);
		balloonTail.transform.position = new Vector3(options.target.x,balloonTail.transform.position.y,balloonTail.transform.position.z);
		balloonTail.transform.SetLocalY(2f);
	}

	public void Init(Options options)
	{
		this.options = options;
		if(!String.IsNullOrEmpty(options.text))
		{
			transform.position = options.target;
			sizeCalcLabel.text = options.text;
			// The hidden sizing label measures the wrapped text. Its printed height plus 10 pixels
			// of padding becomes the balloon height, so a 42-pixel text block gives a height of
			// 52.
			balloonSprite.height = (int)sizeCalcLabel.printedSize.y + 10;
			textLabel.text = options.text;
			UpdatePosition(ScreenOrientation.Unknown);

			if (options.initial)
			{
				bool setNpcSprite = options.npcSprite != null;
				if (setNpcSprite)
				{
					if (options.isEnemy)
					{						
						npcSprite.atlas = monsterAtlas;
						// Enemy sprites switch to the monster atlas and use the lowercased name
						// plus "-idle-1". Other speakers keep the atlas the sprite already has.
						npcSprite.spriteName = options.npcSprite.ToLower()+"-idle-1";
					}
					else
					{
						npcSprite.spriteName = options.npcSprite;
					}
					npcSprite.MakePixelPerfect();
				}
				npcSprite.transform.position = ScreenHelper.Instance.GetScreen("Panel-Npc").GetComponent<NPCscreen>().left.transform.position;
				npcSprite.gameObject.SetActive(true);
			} else {
				npcSprite.gameObject.SetActive(false);
			}
		}
		else
		{
			// With null or empty text, every child is hidden, yet the orientation listener below
			// is still added.
			for(var i=0;i<transform.childCount;++i)
				transform.GetChild(i).gameObject.SetActive(false);
		}
		JalririaResolutionChange.ScreenOrientationChanged.Listen(UpdatePosition);
	}
	public void Destroy()
	{
		Destroy(gameObject);
	}
	void OnDisable() {
		JalririaResolutionChange.ScreenOrientationChanged.Unlisten(UpdatePosition);
	}
}
