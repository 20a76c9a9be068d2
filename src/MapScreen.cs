/*
 * Runs the world-map screen. On enable it either sends the party to another place and closes, or
 * rebuilds the place markers and dotted route lines under nest, selects the current place and
 * registers for input. Selecting a place calls FindOptimalPath, which runs unit-weight
 * shortest-path searches over three growing sets of travel methods, then highlights the chosen
 * route and prices the travel button. Starting travel runs the Travel coroutine leg by leg,
 * rolling a die on legs that call for it, charging gold and changing place as it goes. The fields
 * placeSelected, _currentPath, _paths, travelling, _stop and _secretEncounter connect the
 * selection, drawing and coroutine steps, and Close stops every coroutine before it switches
 * panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarbeRio;
using ProtoBuf;
using UnityEngine;

public class MapScreen : JalririaGames.JalririaBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
	/// <summary>
	/// Outcome of one travel leg. NULL stays in place when no die is rolled, so that leg falls
	/// through the result switch with no floater and is charged the full leg price.
	/// </summary>
	private enum TravelResult
	{
		NULL = -1,
		SpecialFail = 0,
		Ambush = 1,
		Success = 2,
		SpecialSuccess = 3
	}

	/// <summary>
	/// A route together with its gold cost. FindOptimalPath builds it, SelectPlace stores it in
	/// _currentPath, and Travel copies its legs before walking them.
	/// </summary>
	private class TravelPathHelper
	{
		public int Price;

		public List<TravelPath> Path = new List<TravelPath>();
	}

	/// <summary>
	/// One leg of a route between two adjacent places, with the method used to draw its icon, sound
	/// and die outcome.
	/// </summary>
	private class TravelPath
	{
		public Place from;

		public Place to;

		public TravelMethod travelMethod;
	}

	/// <summary>
	/// Static flag that other code can read without a reference to this screen. Travel sets it and
	/// Close clears it, so it can differ from the instance field travelling.
	/// </summary>
	public static bool Travelling;

	/// <summary>
	/// Internal name of the place currently selected on the map. It is empty after OnEnable resets
	/// it, and clicking this same place a second time starts travel.
	/// </summary>
	public string placeSelected;

	public GameObject markerPrefab;

	public UILabel placeNameLabel;

	public UILabel descriptionLabel;

	public GameObject closeBtn;

	public GameObject stopBtn;

	public GameObject lowerSide;

	public UIScrollView scrollView;

	public UISprite background;

	public Transform nest;

	public Transform selectedPlaceMarker;

	public GameObject dotPathRoadPrefab;

	public GameObject dotPathAirPrefab;

	public GameObject horsePrefab;

	public GameObject epicMountPrefab;

	public GameObject airshipPrefab;

	public GameObject teleporterPrefab;

	public GameObject randomBattleAlert;

	public CompletionIconsContainer completionIcons;

	/// <summary>
	/// True while the Travel coroutine is moving the party. SelectPlace ignores clicks while it is
	/// set, and input handlers turn Accept and Cancel into Stop.
	/// </summary>
	public bool travelling;

	[SerializeField]
	private JalririaSimpleButton _travelButton;

	[SerializeField]
	private GameObject controllerBG;

	[SerializeField]
	private UILabel _closeLabel;

	[SerializeField]
	private UILabel _stopLabel;

	[SerializeField]
	private UILabel _travelLabel;

	/// <summary>
	/// Every dotted route marker that DrawPathMarkers creates. SelectPlace searches it by origin
	/// and destination to mark the dots of the chosen route as filled.
	/// </summary>
	private List<GameObject> _paths = new List<GameObject>();

	/// <summary>
	/// Route to placeSelected. Price is the gold total checked by StartTravel, and Path is the list
	/// of legs Travel walks.
	/// </summary>
	private TravelPathHelper _currentPath = new TravelPathHelper();

	/// <summary>
	/// Marker of the party's current place. PopulateMap records it so the delayed action in
	/// OnEnable can give it controller focus.
	/// </summary>
	private MapLocationRef currentPlaceSlot;

	/// <summary>
	/// Set by Stop. Travel reads it only after a leg finishes, so the party always reaches the next
	/// place before the trip ends.
	/// </summary>
	private bool _stop;

	private static readonly float __labelEffectSize = 1.5f;

	/// <summary>
	/// Name of the secret encounter chosen during a leg. GetTravelResultFromDieNumber writes it
	/// from the die callback, and Travel passes it to CreateSecretEncounter.
	/// </summary>
	private string _secretEncounter = string.Empty;

	/// <summary>
	/// Sprite given to the current place's marker frame, and used by SetCurrentPlaceGraphics to
	/// find the previously marked place.
	/// </summary>
	private string _selectedIconName = "map_location_party";

	[SerializeField]
	private UISprite cloudright;

	[SerializeField]
	private UISprite cloudleft;

	private void UpdateTravelButton()
	{
		_travelButton.IsEnabled = true;
	}

	private void ChangePlace(string place, bool changeMusic = true)
	{
		GameManager.Instance.ChangePlace(place, changeMusic, false);
	}

	/// <summary>
	/// True when at least one place joined to the current place by road or air passes ShowOnMap.
	/// OnEnable uses this to decide whether the party can leave from here at all.
	/// </summary>
	private bool IsAnyNearbyPlaceActive()
	{
		foreach (string placename in GameManager.Instance.placeGO.ConnectedByRoad)
		{
			// Find returns null for a name missing from the library, and ShowOnMap treats null as
			// hidden.
			if (ShowOnMap(GameLibrary.Instance.places.Find((Place X) => X.name == placename)))
			{
				return true;
			}
		}
		foreach (string placename2 in GameManager.Instance.placeGO.ConnectedByAirTravel)
		{
			if (ShowOnMap(GameLibrary.Instance.places.Find((Place X) => X.name == placename2)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The first three branches move the party with ChangePlace and call Close without building the
	/// map. They apply when the current place is hidden, when no neighbour is visible away from the
	/// default place, or when the current quest must be entered directly.
	/// </summary>
	private void OnEnable()
	{
		if (!GameManager.Instance.placeGO.showOnMap)
		{
			// A hidden place sends the party to its first road neighbour, or to the campaign's
			// default place when it has no road links.
			if (GameManager.Instance.placeGO.ConnectedByRoad.Count > 0)
			{
				ChangePlace(GameManager.Instance.placeGO.ConnectedByRoad[0]);
			}
			else
			{
				ChangePlace(GameManager.Instance.currentCampaign.defaultPlace);
			}
			Close();
		}
		else if (!IsAnyNearbyPlaceActive() && GameManager.Instance.Place != GameManager.Instance.currentCampaign.defaultPlace)
		{
			ChangePlace(GameManager.Instance.currentCampaign.defaultPlace);
			Close();
		}
		else
		{
			lowerSide.SetActive(true);
			if (GameManager.Instance.Place == "Place_ThroneRoom" && GameManager.Instance.CurrentQuest != null)
			{
				ChangePlace(GameManager.Instance.CurrentQuest.wherePlaceName);
				Close();
				return;
			}
			// A current quest whose location is hidden from the map is entered directly, because
			// the map could never show it as a destination.
			if (GameManager.Instance.CurrentQuest != null && !GameManager.Instance.CurrentQuest.where.showOnMap)
			{
				ChangePlace(GameManager.Instance.CurrentQuest.wherePlaceName);
				Close();
				return;
			}
			// Clear the selection and route before SelectPlace runs. Otherwise the comparison with
			// placeSelected could treat opening the screen as a second click and start travel.
			placeSelected = string.Empty;
			_currentPath = new TravelPathHelper();
			travelling = false;
			stopBtn.SetActive(false);
			_stopLabel.gameObject.SetActive(false);
			OnControllerChange();
			if (GameManager.Instance.IsExpansion1Unlocked)
			{
				cloudright.gameObject.SetActive(false);
			}
			if (GameManager.Instance.IsExpansion2Unlocked)
			{
				cloudleft.gameObject.SetActive(false);
			}
			// PopulateMap must run before SelectPlace, because SelectPlace searches the new
			// buttons under nest and currentPlaceSlot is set during PopulateMap.
			PopulateMap();
			SelectPlace(GameManager.Instance.Place);
			JalririaResolutionChange.ResolutionChanged.Listen(ResizeMap);
			if (scrollView.panel != null)
			{
				FocusOn(GameManager.Instance.placeGO.position, false);
				// Focus and the party icon are applied one step later, presumably after the
				// markers built above are laid out. This code relies on currentPlaceSlot having
				// been set by PopulateMap.
				this.DelayedAction(delegate
				{
					UICamera.selectedObject = currentPlaceSlot.background.gameObject;
					Debug.Log("set currPlace uicamera " + currentPlaceSlot.background.gameObject);
					SetCurrentPlaceGraphics();
				});
			}
			JalririaInputManager.RegisterListener(this);
		}
	}

	/// <summary>
	/// Waits before clamping the scroll view after a resolution change, so the bounds are computed
	/// from the new layout.
	/// </summary>
	private void ResizeMap()
	{
		this.DelayedAction(delegate
		{
			scrollView.RestrictWithinBounds(true);
		});
	}

	private void Start()
	{
		FocusOn(GameManager.Instance.placeGO.position, false);
		this.DelayedAction(delegate
		{
			scrollView.RestrictWithinBounds(true);
		});
	}

	/// <summary>
	/// Visibility rules, checked in this order: the party's current place is always shown, even if
	/// flagged hidden; places flagged hidden are not shown; places that appear only after a visit
	/// are hidden until visited; visited places are shown. A place whose unlocking quest is not
	/// done appears only while that quest is current and either allows showing during it or takes
	/// place there. Everything else is shown.
	/// </summary>
	private bool ShowOnMap(Place p)
	{
		if (p == null)
		{
			return false;
		}
		if (GameManager.Instance.Place == p.name)
		{
			return true;
		}
		if (!p.showOnMap)
		{
			return false;
		}
		if (p.showOnlyAfterVisit && !GameManager.Instance.IsPlaceVisited(p.name))
		{
			return false;
		}
		if (GameManager.Instance.IsPlaceVisited(p.name))
		{
			return true;
		}
		if (p.showOnlyAfterQuestDone != null && !GameManager.Instance.IsQuestCompleted(p.showOnlyAfterQuestDone.name))
		{
			if (GameManager.Instance.CurrentQuest != null && p.showOnlyAfterQuestDone.name == GameManager.Instance.CurrentQuest.name && p.showDuringQuest)
			{
				return true;
			}
			if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.where == p)
			{
				return true;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the whole map. It destroys old markers and dots, then for each visible place
	/// creates a marker with its icon, click and hover delegates, quest notice and teleport badge,
	/// and draws road and air dots to its visible neighbours.
	/// </summary>
	private void PopulateMap()
	{
		// The result includes nest itself, so the check below keeps the container and destroys
		// only its descendants.
		Transform[] componentsInChildren = nest.GetComponentsInChildren<Transform>();
		foreach (Transform transform in componentsInChildren)
		{
			if (transform != nest)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
			}
		}
		if (_paths != null && _paths.Count > 0)
		{
			foreach (GameObject path in _paths)
			{
				UnityEngine.Object.Destroy(path);
			}
			_paths = new List<GameObject>();
		}
		Place placeGO = GameManager.Instance.placeGO;
		// Shared across every place so that each pair of neighbours gets one dotted line, not one
		// from each end.
		List<string> list = new List<string>();
		foreach (Place place2 in GameLibrary.Instance.places)
		{
			if (!ShowOnMap(place2))
			{
				continue;
			}
			Vector3 vector = place2.position;
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(markerPrefab, Vector3.zero, Quaternion.identity);
			gameObject.transform.parent = nest;
			gameObject.transform.localPosition = vector;
			gameObject.transform.localScale = Vector3.one;
			gameObject.name = place2.placeName;
			MapLocationRef componentInChildren = gameObject.GetComponentInChildren<MapLocationRef>();
			componentInChildren.icon.spriteName = place2.icon;
			componentInChildren.icon.MakePixelPerfect();
			// Each button carries the place's internal name as its string parameter. SelectPlace,
			// SetCurrentPlaceGraphics and the controller selector later find markers by that
			// value.
			gameObject.GetComponentInChildren<JalririaSimpleButton>().SetClickDelegate("SelectPlace", this, place2.name);
			gameObject.GetComponentInChildren<JalririaSimpleButton>().SetMouseOverEnterDelegate("HighlightPlace", this, place2.name);
			gameObject.GetComponentInChildren<JalririaSimpleButton>().SetMouseOverLeftDelegate("RemoveHighlight", this);
			UISprite notice = componentInChildren.notice;
			Quest currentQuest = GameManager.Instance.CurrentQuest;
			bool showNotice;
			// With no quest running, a place offering any campaign quest shows the notice. With a
			// quest running, the notice marks its location while it is started or failed, and its
			// delivery place once it is complete.
			if (currentQuest == null && place2.GetQuests().FirstOrDefault((Quest X) => X.isCampaignQuest) != null)
			{
				showNotice = true;
			}
			else
			{
				showNotice = (currentQuest != null && currentQuest.questState == QuestState.Started && currentQuest.where.placeName == place2.placeName) || (currentQuest != null && currentQuest.questState == QuestState.Failed && currentQuest.where.placeName == place2.placeName) || (currentQuest != null && currentQuest.questState == QuestState.Complete && currentQuest.deliveryPlace.placeName == place2.placeName);
			}
			notice.gameObject.SetActive(showNotice);
			notice.MakePixelPerfect();
			bool hasTeleport = place2.ConnectedByTeleport.Count != 0;
			// Passing the same place as both ends checks only that place's own teleport unlock
			// quest.
			bool canTeleport = hasTeleport && CanUseTravelMethod(TravelMethod.ByTeleport, place2, place2);
			componentInChildren.teleport.enabled = canTeleport;
			DrawPathMarkers(list, place2, TravelMethod.ByRoad, vector);
			DrawPathMarkers(list, place2, TravelMethod.ByAir, vector);
			if (place2.placeName == placeGO.placeName)
			{
				currentPlaceSlot = componentInChildren;
			}
		}
		SetCurrentPlaceGraphics();
	}

	/// <summary>
	/// Draws a dotted line from place to each visible neighbour reachable by travelType, one dot
	/// per 8 map units. Example: a distance of 40 gives floor(40/8) = 5 dots at t = 0.2, 0.4, 0.6,
	/// 0.8 and 1.0, so the last dot sits on the neighbour.
	/// </summary>
	private void DrawPathMarkers(List<string> pathsMarkers, Place place, TravelMethod travelType, Vector3 placePosition)
	{
		// Null places are acceptable here only because the road and air cases of
		// CanUseTravelMethod return without reading them.
		if (!CanUseTravelMethod(travelType, null, null))
		{
			return;
		}
		foreach (Place nearbyPlace in place.GetNearbyPlaces(travelType))
		{
			// The pair is recorded as neighbour+place, so both name orders are checked. A distance
			// under 8 gives zero dots and records nothing.
			if (!ShowOnMap(nearbyPlace) || pathsMarkers.Contains(nearbyPlace.name + place.name) || pathsMarkers.Contains(place.name + nearbyPlace.name))
			{
				continue;
			}
			Vector3 vector = nearbyPlace.position;
			float num = Vector2.Distance(vector, placePosition);
			int num2 = Mathf.FloorToInt(num / 8f);
			for (int i = 1; i <= num2; i++)
			{
				// Each dot stores its origin and destination, which SelectPlace uses to find the
				// dots of one route leg.
				GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(GetTravelLinePrefab(travelType), base.transform.position, Quaternion.identity);
				gameObject.transform.parent = nest;
				gameObject.transform.localPosition = Vector3.Lerp(placePosition, vector, (float)i / (float)num2);
				gameObject.transform.localScale = Vector3.one;
				pathsMarkers.Add(nearbyPlace.name + place.name);
				gameObject.GetComponent<DotPath>().origin = place;
				gameObject.GetComponent<DotPath>().destination = nearbyPlace;
				_paths.Add(gameObject);
			}
		}
	}

	private GameObject GetTravelLinePrefab(TravelMethod type)
	{
		switch (type)
		{
		case TravelMethod.ByRoad:
			return dotPathRoadPrefab;
		case TravelMethod.ByAir:
			return dotPathAirPrefab;
		default:
			return new GameObject();
		}
	}

	/// <summary>
	/// First puts back the place icon on the marker that currently shows the party sprite, then
	/// gives that sprite to the marker of the party's current place. Each loop stops at its first
	/// match.
	/// </summary>
	private void SetCurrentPlaceGraphics()
	{
		List<JalririaSimpleButton> list = new List<JalririaSimpleButton>(nest.GetComponentsInChildren<JalririaSimpleButton>());
		foreach (JalririaSimpleButton item in list)
		{
			if (item.transform.parent.GetComponent<UISprite>().spriteName == _selectedIconName)
			{
				item.transform.parent.GetComponent<MapLocationRef>().icon.spriteName = GameLibrary.Instance.places.Find((Place X) => X.name == item.GetDataholder().stringParamValue).icon;
				break;
			}
		}
		foreach (JalririaSimpleButton item2 in list)
		{
			if (item2.GetDataholder().stringParamValue == GameManager.Instance.placeGO.name)
			{
				item2.transform.parent.GetComponent<UISprite>().spriteName = _selectedIconName;
				break;
			}
		}
	}

	/// <summary>
	/// A click or controller press has three outcomes. Pressing the current place again while it is
	/// selected re-centres the view. Pressing the selected place again starts travel, unless the
	/// controller selector is on its first move. Any other place becomes the selection, and its
	/// route and price are recomputed.
	/// </summary>
	private void SelectPlace(string placeName)
	{
		if (travelling)
		{
			return;
		}
		List<JalririaSimpleButton> list = new List<JalririaSimpleButton>(nest.GetComponentsInChildren<JalririaSimpleButton>());
		if (GameManager.Instance.Place == placeName && placeName == placeSelected)
		{
			FocusOn(GameManager.Instance.placeGO.position, false);
		}
		else
		{
			if (placeSelected == placeName)
			{
				if (ControllerSelector.Instance.Initialized && ControllerSelector.Instance.firstMove)
				{
					return;
				}
				StartTravel();
				return;
			}
			// Stop the pulse animation on the previous selection, then start it on the new one.
			foreach (JalririaSimpleButton item in list)
			{
				if (item.GetDataholder().stringParamValue == placeSelected)
				{
					item.SpriteAnimation.enabled = false;
					item.SpriteAnimation.ResetToBeginning();
					break;
				}
			}
			foreach (JalririaSimpleButton item2 in list)
			{
				if (item2.GetDataholder().stringParamValue == placeName)
				{
					item2.SpriteAnimation.enabled = true;
					item2.SpriteAnimation.ResetToBeginning();
					break;
				}
			}
			placeSelected = placeName;
			Place place = GameLibrary.Instance.GetPlace(placeSelected, false);
			SetPlaceNameText(place);
			SetPlaceDescription(place);
			selectedPlaceMarker.localPosition = place.position;
			// Route from the party's place to the selection. When the selection is the current
			// place or cannot be reached, the path is empty and the travel button is disabled
			// below.
			_currentPath = FindOptimalPath(GameManager.Instance.Place, placeSelected);
			foreach (GameObject path in _paths)
			{
				UISprite component = path.GetComponent<UISprite>();
				// Strip the filled suffix from every dot first, so only dots on the new route keep
				// it after the loop below.
				component.spriteName = component.spriteName.Replace("_filled", string.Empty);
			}
			int i = 0;
			foreach (TravelPath node in _currentPath.Path)
			{
				List<GameObject> list2 = _paths.FindAll(delegate(GameObject obj)
				{
					DotPath component2 = obj.GetComponent<DotPath>();
					// Dots match a leg in either direction, since DrawPathMarkers draws only one
					// line per pair of places.
					return _currentPath.Path.Count > i && ((component2.origin.name == node.from.name && component2.destination.name == node.to.name) || (component2.origin.name == node.to.name && component2.destination.name == node.from.name));
				});
				foreach (GameObject item3 in list2)
				{
					UISprite component2 = item3.GetComponent<UISprite>();
					component2.spriteName += "_filled";
				}
				i++;
			}
			if (_currentPath.Path.Count == 0)
			{
				_travelButton.Text = Language.Get("Map_Travel_Button", "Interface");
				_travelButton.IsEnabled = false;
			}
			else
			{
				if (_currentPath.Price > 0)
				{
					// The gold amount is coloured with inline label markup, and a black colour tag
					// is added only when controller panels are off.
					_travelButton.Text = Language.Get("Map_Travel_Button", "Interface") + " [F0D209][icon_gold]" + ((!MasterManager.Instance.controllerPanels) ? "[000000]" : string.Empty) + Helper.NumberToHuman(_currentPath.Price);
				}
				else
				{
					_travelButton.Text = Language.Get("Map_Travel_Button", "Interface");
				}
				_travelButton.IsEnabled = true;
			}
			_travelLabel.text = "[icon_gamepad_a]" + _travelButton.Text;
			if (scrollView.panel != null && ControllerSelector.Instance.Initialized)
			{
				FocusOn(place.position, true);
			}
		}
	}

	private void SetPlaceDescription(Place p)
	{
		descriptionLabel.text = p.description;
	}

	/// <summary>
	/// Fills the name, level and completion counters for a place. The investigation counter shows
	/// secrets not yet found, for example 5 secrets with 2 found gives 3. Each icon is faded when
	/// its count is zero.
	/// </summary>
	private void SetPlaceNameText(Place p)
	{
		placeNameLabel.text = "[000000]" + p.placeName;
		// Parentheses are removed from the localized level text before it is shown.
		completionIcons.levelText.text = Language.GetWithParams("Map_PlaceLevel", "Interface", p.Level).Replace("(", string.Empty).Replace(")", string.Empty);
		int num = p.GetMainQuests().Count();
		int num2 = p.GetSideQuests().Count();
		int num3 = p.secrets.Count;
		int foundinvestigations = 0;
		p.secrets.ForEach(delegate(Secret obj)
		{
			if (obj.Found)
			{
				foundinvestigations++;
			}
		});
		completionIcons.mainquestText.text = num.ToString();
		completionIcons.sidequestText.text = num2.ToString();
		completionIcons.investigationText.text = (num3 - foundinvestigations).ToString();
		if (num == 0)
		{
			completionIcons.mainquest.spriteName = "map_info_main_faded";
		}
		else
		{
			completionIcons.mainquest.spriteName = "map_info_main_normal";
		}
		if (num2 == 0)
		{
			completionIcons.sidequest.spriteName = "map_info_side_faded";
		}
		else
		{
			completionIcons.sidequest.spriteName = "map_info_side_normal";
		}
		if (num3 - foundinvestigations == 0)
		{
			completionIcons.investigations.spriteName = "map_info_investigation_faded";
		}
		else
		{
			completionIcons.investigations.spriteName = "map_info_investigation_normal";
		}
	}

	/// <summary>
	/// Hover shows a place's details without changing the selection. RemoveHighlight puts back the
	/// details of placeSelected.
	/// </summary>
	private void HighlightPlace(string placename)
	{
		SetPlaceNameText(GameLibrary.Instance.GetPlace(placename, false));
		SetPlaceDescription(GameLibrary.Instance.GetPlace(placename, false));
	}

	private void RemoveHighlight()
	{
		SetPlaceNameText(GameLibrary.Instance.GetPlace(placeSelected, false));
		SetPlaceDescription(GameLibrary.Instance.GetPlace(placeSelected, false));
	}

	private Color GetColorFromTravelType(TravelMethod travelType)
	{
		switch (travelType)
		{
		case TravelMethod.ByRoad:
			return new Color(0f, 1f, 1f);
		case TravelMethod.ByAir:
			return new Color(1f, 0f, 1f);
		default:
			return new Color(1f, 1f, 1f);
		}
	}

	/// <summary>
	/// One PlaceTravelCost per leg, for example 3 legs at 10 gold each gives 30. Travel charges
	/// this amount leg by leg, and some die results make a leg free.
	/// </summary>
	private int GetTravelPrice(List<TravelPath> path)
	{
		if (path.Count == 0)
		{
			return 0;
		}
		List<TravelPath> list = new List<TravelPath>(path);
		return list.Count * GameManager.Instance.PlaceTravelCost;
	}

	/// <summary>
	/// Affordability is checked against the full route price. Gold is only spent inside Travel as
	/// each leg completes.
	/// </summary>
	public void StartTravel()
	{
		if (GameManager.Instance.CanAfford(_currentPath.Price))
		{
			StartCoroutine(Travel());
		}
		else
		{
			Helper.ShowGetMoreGoldQuestion(Language.Get("Map_OutOfGold", "Interface"));
		}
	}

	/// <summary>
	/// A leg is rolled for only when its destination has monsters and is not a dungeon. A quest
	/// also suppresses the roll when it opts out of rolls, is a started escort or delivery, or is a
	/// started rescue taking place at this destination.
	/// </summary>
	private bool ShouldRoll(Quest quest, Place place)
	{
		bool hasMonsters = place.monsters.Count > 0;
		bool isDungeon = place is Dungeon;
		if (quest == null)
		{
			return hasMonsters && !isDungeon;
		}
		bool doNotMakeTravelRolls = quest.doNotMakeTravelRolls;
		bool questStarted = quest.questState == QuestState.Started;
		bool isEscort = questStarted && quest.questType == QuestType.Escort;
		bool isDeliver = questStarted && quest.questType == QuestType.Deliver;
		bool isRescueHere = questStarted && quest.questType == QuestType.Rescue && quest.wherePlaceName == place.name;
		return hasMonsters && !isDungeon && !doNotMakeTravelRolls && !isEscort && !isDeliver && !isRescueHere;
	}

	/// <summary>
	/// A started escort or delivery quest forces every leg's result to Ambush. Travel then skips
	/// the random battle for that leg and keeps going.
	/// </summary>
	private bool ShowAmbush()
	{
		if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.questState == QuestState.Started)
		{
			bool isEscort = GameManager.Instance.CurrentQuest.questType == QuestType.Escort;
			bool isDeliver = GameManager.Instance.CurrentQuest.questType == QuestType.Deliver;
			if (isEscort || isDeliver)
			{
				return true;
			}
		}
		return false;
	}

	private void ShowFloater(string message, Vector3 position, Color color)
	{
		Helper.LabelEffect(message, position, __labelEffectSize, new Vector3(0f, 0.2f, 0f), color, true, nest);
	}

	/// <summary>
	/// Walks the route one leg at a time. Each leg animates the travel icon toward the next place,
	/// optionally rolls a die, applies the result, spends the leg price, changes place and waits
	/// out the remaining leg time. The coroutine ends early for a got-lost or secret encounter, a
	/// random ambush, quest arrival, a quest battle on the way, or a stop request.
	/// </summary>
	private IEnumerator Travel()
	{
		if (_currentPath.Path.Count == 0)
		{
			yield break;
		}
		Travelling = true;
		ScreenHelper.Instance.Trigger(PanelStates.TravelMode);
		bool isNewPlace = false;
		Popup treasurePopup = null;
		travelling = true;
		_stop = false;
		_travelButton.gameObject.SetActive(false);
		_travelLabel.gameObject.SetActive(false);
		closeBtn.SetActive(false);
		_closeLabel.gameObject.SetActive(false);
		// Copy the legs so that a new selection cannot change the route while the coroutine is
		// running.
		List<TravelPath> travelPath = new List<TravelPath>(_currentPath.Path);
		if (travelPath.Count > 1)
		{
			// The stop control is shown only for routes of more than one leg, and it is hidden
			// again when the final leg starts.
			stopBtn.SetActive(!MasterManager.Instance.controllerPanels);
			NGUITools.SetActive(_stopLabel.gameObject, MasterManager.Instance.controllerPanels);
		}
		int placeIndex = 0;
		foreach (TravelPath node in travelPath)
		{
			// Leg duration in seconds: 4 normally, 3.1 with the epic mount. The icon's tween, the
			// roll time and the waits below are all measured against it.
			float travelTime = ((!GameManager.Instance.IsEpicMountUnlocked) ? 4f : 3.1f);
			float travelTimePast = 0f;
			Vector3 middlePosition = Vector2.Lerp(node.to.position, node.from.position, 0.5f);
			SetPlaceNameText(node.to);
			SetPlaceDescription(node.to);
			Quest currQuest = GameManager.Instance.CurrentQuest;
			if (placeIndex == travelPath.Count - 1)
			{
				stopBtn.SetActive(false);
				NGUITools.SetActive(_stopLabel.gameObject, false);
			}
			selectedPlaceMarker.localPosition = node.to.position;
			SetCurrentPlaceGraphics();
			FocusOn(middlePosition, true);
			TravelMethod travelType2 = node.travelMethod;
			GameObject travelGraphics = UnityEngine.Object.Instantiate(GetTravelIconPrefab(travelType2)) as GameObject;
			travelGraphics.transform.parent = nest;
			travelGraphics.transform.localPosition = GameManager.Instance.placeGO.position;
			travelGraphics.GetComponent<UISprite>().MakePixelPerfect();
			// The icon is turned 180 degrees around the Y axis unless it is moving toward larger
			// X.
			travelGraphics.transform.localRotation = Quaternion.Euler(0f, (!(node.from.position.x < node.to.position.x)) ? 180 : 0, 0f);
			TweenPosition.Begin(travelGraphics, travelTime, selectedPlaceMarker.transform.localPosition);
			MediaLibrary.ActionWrapper stopTravelAudio = MediaLibrary.Instance.PlayAudioUntilStopped(GetTravelAudioEffectName(travelType2), true);
			TravelResult travelResult = TravelResult.NULL;
			if (ShouldRoll(currQuest, node.to))
			{
				lowerSide.SetActive(false);
				RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
				// Encounter threshold: destination level minus average party level plus 7, clamped
				// to 2..10. Example: level 5 with average 5 gives 7. Level 1 with average 10 gives
				// -2, which is clamped to 2.
				int probBattleEncounter = Mathf.Clamp(node.to.Level - GameManager.Instance.levelAvg + 7, 2, 10);
				// The roll screen reports the die value through this callback, which turns it into
				// travelResult before the roll coroutine finishes.
				rollScreen.SetNumber(delegate(int X)
				{
					travelResult = GetTravelResultFromDieNumber(X, probBattleEncounter, node.travelMethod);
				}, AttributeRollType.GenericOneDie, probBattleEncounter + 1);
				int rollBonus = GameManager.Instance.GetBonusToTravelRoll();
				yield return StartCoroutine(rollScreen.RollSingleDie(false, rollBonus, 0.9f, 1.9f));
				// Counts the 0.9 passed to the roll as part of the leg, so the first wait below is
				// shorter by that much.
				travelTimePast += 0.9f;
				lowerSide.SetActive(true);
			}
			// Full leg price by default. The free-travel results below set it to zero.
			int travelPartPrice = GameManager.Instance.PlaceTravelCost;
			bool startSecretEncounter = false;
			bool questAmbush = ShowAmbush();
			if (questAmbush)
			{
				travelResult = TravelResult.Ambush;
			}
			switch (travelResult)
			{
			case TravelResult.SpecialFail:
				Debug.Log("Special travel fail");
				ShowFloater(Language.Get("TravelResult_GotLost"), middlePosition, Color.red);
				break;
			case TravelResult.Ambush:
			{
				GameObject go = (GameObject)UnityEngine.Object.Instantiate(randomBattleAlert, scrollView.transform.position, Quaternion.identity);
				go.transform.parent = scrollView.transform;
				go.transform.localPosition = middlePosition + Vector3.back + Vector3.down * 35f;
				go.GetComponent<UISprite>().MakePixelPerfect();
				UnityEngine.Object.Destroy(go, travelTime / 2f);
				MediaLibrary.Instance.PlayAudio("ambush", 0f);
				Debug.Log("Travel Ambush");
				break;
			}
			case TravelResult.Success:
				ShowFloater(Language.Get("TravelResult_SafeTravel"), middlePosition, Color.cyan);
				Debug.Log("Safe Travel");
				break;
			case TravelResult.SpecialSuccess:
			{
				Debug.Log("Travel special success");
				int maxRand = 5 + GameManager.Instance.GetIncreasedSecretEncounterChance();
				// The integer overload of Random.Range excludes its upper bound, so with no bonus
				// the draw is 2, 3 or 4. A 2 means free travel, a 3 means an item, and 4 or more
				// means a secret encounter, or free travel when none is available. Each point of
				// bonus widens only that last band.
				int rand = UnityEngine.Random.Range(2, maxRand);
				switch (rand)
				{
				case 2:
					ShowFloater(Language.Get("TravelResult_FreeTravel"), middlePosition, Color.yellow);
					Debug.Log("Free Travel");
					travelPartPrice = 0;
					break;
				case 3:
				{
					Debug.Log("Random monster drop");
					ShowFloater(Language.Get("TravelResult_FoundItem"), middlePosition, Color.magenta);
					Item randomRewardItem = GameManager.Instance.GetRandomRewardItem(DropType.All, GameManager.Instance.levelAvg, false);
					if (randomRewardItem != null)
					{
						string title = Language.Get("TravelResult_FoundItem_DialogTitle");
						string msg = Language.Get("TravelResult_FoundItem_DialogMsg") + "\n[22AA22]" + randomRewardItem.ItemName(1);
						treasurePopup = PopupAlert.Show(new Popup.AlertOptions().Title(title).Message(msg).ItemSpriteName(randomRewardItem.SpriteName));
						// Waits for the item popup to close before the item is added and any
						// inventory-full popup is waited on.
						yield return StartCoroutine(ShowPopup(treasurePopup));
						yield return null;
						GameManager.Instance.AddItemToInventory(randomRewardItem, 1);
						StatsCenter.PartyGainedNewItem(randomRewardItem, 1);
						yield return null;
						if (GameManager.Instance.InventoryFullPopup != null)
						{
							yield return StartCoroutine(GameManager.Instance.InventoryFullPopup.Result.Wait);
						}
					}
					break;
				}
				default:
				{
					_secretEncounter = GameManager.Instance.GetRandomSecretEncounter(SecretEncounterTriggerType.TriggerFromRoll20);
					if (!string.IsNullOrEmpty(_secretEncounter))
					{
						Debug.Log("Secret Encounter");
						ShowFloater(Language.Get("TravelResult_Secret"), middlePosition, Color.magenta);
						startSecretEncounter = true;
					}
					else
					{
						ShowFloater(Language.Get("TravelResult_FreeTravel"), middlePosition, Color.yellow);
						Debug.Log("Free Travel");
						travelPartPrice = 0;
					}
					break;
				}
				}
				break;
			}
			}
			// Gold is spent for every leg, including got-lost legs. On a got-lost leg the party
			// does not change place.
			GameManager.Instance.SpendGold(travelPartPrice);
			isNewPlace = !GameManager.Instance.IsPlaceVisited(node.to.name);
			if (travelResult != TravelResult.SpecialFail)
			{
				// Ambushes keep the current music, and other results let ChangePlace switch it.
				bool playMusic = travelResult != TravelResult.Ambush;
				ChangePlace(node.to.name, playMusic);
			}
			// Wait until halfway through the leg. Example: a 4 second leg after a roll waits 4/2 -
			// 0.9 = 1.1 seconds.
			float num4 = travelTime / 2f - travelTimePast;
			yield return new WaitForSeconds(num4);
			travelTimePast += num4;
			float musicVolume = 1f;
			// The current volume is read here and written back after the loop sound stops. On
			// ambush or got-lost legs it is lowered to 30 percent.
			if (MediaLibrary.Instance.CurrentMusic != null)
			{
				musicVolume = MediaLibrary.Instance.CurrentMusic.volume;
			}
			if (travelResult == TravelResult.Ambush || travelResult == TravelResult.SpecialFail)
			{
				musicVolume *= 0.3f;
				UnityEngine.Object.Destroy(travelGraphics);
			}
			else
			{
				// On a clean leg the icon then moves to the destination in a quarter of the
				// remaining time. Example: (4 - 2) / 4 = 0.5 seconds.
				float timeToSprint = (travelTime - travelTimePast) / 4f;
				TweenPosition.Begin(travelGraphics, timeToSprint, selectedPlaceMarker.transform.localPosition);
				yield return new WaitForSeconds(timeToSprint);
				travelTimePast += timeToSprint;
				UnityEngine.Object.Destroy(travelGraphics);
			}
			stopTravelAudio.action();
			if (MediaLibrary.Instance.CurrentMusic != null)
			{
				MediaLibrary.Instance.CurrentMusic.volume = musicVolume;
			}
			StatsCenter.TravelledRoute();
			// A got-lost result always has _secretEncounter set, because
			// GetTravelResultFromDieNumber returns SpecialFail only when it chose one. That
			// encounter replaces the rest of the trip.
			if (travelResult == TravelResult.SpecialFail)
			{
				GameManager.Instance.CreateSecretEncounter(_secretEncounter);
				ScreenHelper.Instance.Trigger(PanelStates.SecretEncounter);
				_secretEncounter = string.Empty;
				yield break;
			}
			if (startSecretEncounter)
			{
				GameManager.Instance.CreateSecretEncounter(_secretEncounter);
				ScreenHelper.Instance.Trigger(PanelStates.SecretEncounter);
				yield break;
			}
			// Campaign time advances only for legs that do not turn into an encounter.
			GameManager.Instance.IncreaseCampaignDuration(1);
			if (travelResult == TravelResult.Ambush && !questAmbush)
			{
				Ambush(node.to, middlePosition);
				yield break;
			}
			if (GameManager.Instance.CurrentQuest != null)
			{
				// On the final leg the quest handles arrival. The coroutine waits for any popup to
				// close, then closes the map unless the quest is a delivery or escort. An
				// intermediate place with a quest battle ends the trip there.
				if (placeIndex == travelPath.Count - 1)
				{
					if (GameManager.Instance.CurrentQuest.ArrivingAt(node.to.name))
					{
						while (ScreenHelper.Instance.CurrentPanelState == PanelStates.Popup)
						{
							yield return null;
						}
						if (GameManager.Instance.CurrentQuest.questType != QuestType.Deliver && GameManager.Instance.CurrentQuest.questType != QuestType.Escort)
						{
							Close();
						}
						yield break;
					}
				}
				else if (GameManager.Instance.CurrentQuest.PlaceHasBattle(node.to.name))
				{
					yield break;
				}
			}
			if (_stop)
			{
				Close();
				break;
			}
			while (treasurePopup != null)
			{
				yield return null;
			}
			placeIndex++;
		}
		// isNewPlace holds the value from the last completed leg, so the chat reacts only to the
		// final destination.
		if (isNewPlace)
		{
			ChatManager.Instance.RandomChat(ChatCategory.NewPlace, 1f);
		}
		else
		{
			ChatManager.Instance.RandomChat(ChatCategory.OldPlace, 0.3f);
		}
		travelling = false;
		Close();
	}

	private IEnumerator ShowPopup(Popup popup)
	{
		yield return StartCoroutine(popup.Result.Wait);
		popup = null;
	}

	/// <summary>
	/// Maps a die value to a leg outcome. A value of 1 or less is getting lost if the matching
	/// got-lost encounter is still available, otherwise an ambush. Values up to probBattleEncounter
	/// are ambushes, values below 20 are safe, and 20 or more is a special success. Example: with a
	/// threshold of 7, a 5 is an ambush and a 12 is safe.
	/// </summary>
	private TravelResult GetTravelResultFromDieNumber(int dieRoll, int probBattleEncounter, TravelMethod travelMethod)
	{
		if (dieRoll <= 1)
		{
			switch (travelMethod)
			{
			case TravelMethod.ByRoad:
				// The got-lost encounter is offered only if it is not already completed and the
				// game allows it now.
				if (!SaveManager.Instance.CampaignSave.SecretEncountersCompleted.Contains("SE01_GotLost_Horse") && GameManager.Instance.CanSecretEncounterBeCompleted("SE01_GotLost_Horse"))
				{
					_secretEncounter = "SE01_GotLost_Horse";
				}
				else
				{
					_secretEncounter = null;
				}
				break;
			case TravelMethod.ByAir:
				if (!SaveManager.Instance.CampaignSave.SecretEncountersCompleted.Contains("SE02_GotLost_Flying") && GameManager.Instance.CanSecretEncounterBeCompleted("SE02_GotLost_Flying"))
				{
					_secretEncounter = "SE02_GotLost_Flying";
				}
				else
				{
					_secretEncounter = null;
				}
				break;
			default:
				_secretEncounter = null;
				break;
			}
			// _secretEncounter is set here as a side effect, and Travel reads it later when the
			// result is SpecialFail.
			return (!string.IsNullOrEmpty(_secretEncounter)) ? TravelResult.SpecialFail : TravelResult.Ambush;
		}
		if (dieRoll <= probBattleEncounter)
		{
			return TravelResult.Ambush;
		}
		if (dieRoll < 20)
		{
			return TravelResult.Success;
		}
		return TravelResult.SpecialSuccess;
	}

	private string GetTravelAudioEffectName(TravelMethod travelType)
	{
		switch (travelType)
		{
		case TravelMethod.ByRoad:
			return "travel-horse-loop";
		case TravelMethod.ByAir:
			return "travel-flying-loop";
		case TravelMethod.ByTeleport:
			return "travel-teleport-loop";
		default:
			return "travel-horse-loop";
		}
	}

	private GameObject GetTravelIconPrefab(TravelMethod travelType)
	{
		switch (travelType)
		{
		case TravelMethod.ByRoad:
			return (!GameManager.Instance.IsEpicMountUnlocked) ? horsePrefab : epicMountPrefab;
		case TravelMethod.ByAir:
			return airshipPrefab;
		case TravelMethod.ByTeleport:
			return teleporterPrefab;
		default:
			return new GameObject();
		}
	}

	/// <summary>
	/// Starts a random battle at the destination. Random.Range(1, 6) gives 1 to 5, so the value
	/// passed is 0.1 to 0.5.
	/// </summary>
	private void Ambush(Place place, Vector3 labelPos)
	{
		int dieRoll = UnityEngine.Random.Range(1, 6);
		lowerSide.SetActive(false);
		Helper.LabelEffect(Language.Get("TravelResult_Ambush"), labelPos, __labelEffectSize, new Vector3(0f, 0.2f, 0f), Color.green, true, nest);
		float num = (float)dieRoll / 10f;
		BattleManager.Instance.StartRandomEncounter(place.name, num);
	}

	/// <summary>
	/// Draws 1 to 20 and charges gold from the leg cost after the passive travel-cost discount. A 2
	/// adds a 25 to 50 percent surcharge, and any other value charges the discounted cost. Example:
	/// a cost of 10 with a 0.2 discount gives 8. The draw is returned to the caller.
	/// </summary>
	public int GetRandomTravelFail(float travelTime, Place placeSelected)
	{
		float num = GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.TravelCost, false);
		float num2 = (float)GameManager.Instance.PlaceTravelCost * (1f - num);
		int num3 = UnityEngine.Random.Range(1, 21);
		if (num3 == 1)
		{
			GameManager.Instance.SpendGold(Mathf.RoundToInt(num2));
		}
		else if (num3 == 2)
		{
			GameManager.Instance.SpendGold(Mathf.RoundToInt(num2 * (1f + UnityEngine.Random.Range(0.25f, 0.5f))));
		}
		else if (num3 > 2)
		{
			GameManager.Instance.SpendGold(Mathf.RoundToInt(num2));
		}
		return num3;
	}

	/// <summary>
	/// Stops every coroutine on this screen, including an unfinished Travel. It then opens the
	/// dungeon panel when a quest battle is waiting at the destination, and the dungeon master menu
	/// otherwise.
	/// </summary>
	public void Close()
	{
		Travelling = false;
		StopAllCoroutines();
		ScreenHelper.Instance.Trigger((!BattleOnArrival) ? PanelStates.DungeonMasterMenu : PanelStates.Dungeon);
	}

	private void OnDisable()
	{
		JalririaResolutionChange.ResolutionChanged.Unlisten(ResizeMap);
		ControllerSelector.Instance.Close(false);
		JalririaInputManager.UnregisterListener(this);
	}

	/// <summary>
	/// True only for a started battle or waves quest whose party is already at the quest location.
	/// </summary>
	private bool BattleOnArrival
	{
		get
		{
			Quest currentQuest = GameManager.Instance.CurrentQuest;
			if (currentQuest == null)
			{
				return false;
			}
			if (currentQuest.IsAtDestination && currentQuest.questState == QuestState.Started)
			{
				return currentQuest.questType == QuestType.Battle || currentQuest.questType == QuestType.Waves;
			}
			return false;
		}
	}

	/// <summary>
	/// Only requests a stop. Travel checks _stop after the current leg and then closes the screen.
	/// </summary>
	public void Stop()
	{
		stopBtn.SetActive(false);
		NGUITools.SetActive(_stopLabel.gameObject, false);
		_stop = true;
	}

	/// <summary>
	/// Centres the scroll view on a map-local position, either with an animation at speed 6 or
	/// immediately.
	/// </summary>
	private void FocusOn(Vector2 position, bool animate)
	{
		if (animate)
		{
			scrollView.CenterScrollViewOnLocalPosAnimated(position, 6f);
		}
		else
		{
			scrollView.CenterScrollViewOnLocalPos(position);
		}
	}

	public void Update()
	{
	}

	/// <summary>
	/// Swaps mouse buttons and gamepad labels when the input mode changes. While travelling, the
	/// stop control stays visible in the new mode only if it was visible in the old one.
	/// </summary>
	public void OnControllerChange()
	{
		if (travelling)
		{
			if (MasterManager.Instance.controllerPanels)
			{
				_stopLabel.gameObject.SetActive(_stopLabel.gameObject.activeSelf || stopBtn.activeSelf);
				stopBtn.SetActive(false);
			}
			else
			{
				stopBtn.SetActive(_stopLabel.gameObject.activeSelf || stopBtn.activeSelf);
				_stopLabel.gameObject.SetActive(false);
			}
		}
		else
		{
			_travelButton.gameObject.SetActive(!MasterManager.Instance.controllerPanels);
			closeBtn.SetActive(!MasterManager.Instance.controllerPanels);
			_travelLabel.gameObject.SetActive(MasterManager.Instance.controllerPanels);
			_closeLabel.gameObject.SetActive(MasterManager.Instance.controllerPanels);
		}
		controllerBG.SetActive(MasterManager.Instance.controllerPanels);
	}

	/// <summary>
	/// The tap sound plays only for the three handled keys, because the default case returns before
	/// it.
	/// </summary>
	public void OnKeyPress(string evt, bool isPressed)
	{
		switch (evt)
		{
		case "Accept / Confirm":
			if (travelling)
			{
				Stop();
			}
			else
			{
				StartTravel();
			}
			break;
		case "Cancel / Close":
			if (travelling)
			{
				Stop();
			}
			else
			{
				Close();
			}
			break;
		case "Action2":
			if (travelling)
			{
				Stop();
			}
			break;
		default:
			return;
		}
		MediaLibrary.Instance.PlayTapSound();
	}

	public void OnAxisMovement(string evt, Vector2 movement)
	{
		switch (evt)
		{
		case "rightstick":
			if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Map)
			{
				Helper.ControllerScroll(scrollView, movement.x, movement.y);
			}
			break;
		case "leftstick":
		{
			// The controller selector is created on the first left-stick move, over every place
			// button in the scroll view, starting from the selected place. FindIndex returns -1
			// when none matches.
			if (!ControllerSelector.Instance.Initialized)
			{
				List<JalririaSimpleButton> btnlist = new List<JalririaSimpleButton>(scrollView.GetComponentsInChildren<JalririaSimpleButton>());
				ControllerSelector.Instance.Init(false, false, btnlist.FindIndex((JalririaSimpleButton x) => x.GetDataholder().stringParamValue == placeSelected), btnlist.ToArray());
				ControllerSelector.Instance.acquistionStrength = 2f;
			}
			ControllerSelector.Instance.Move(movement);
			break;
		}
		}
	}

	/// <summary>
	/// Unit-weight Dijkstra over every library place using the given methods. Each step scans for
	/// the unvisited place with the smallest distance and relaxes its allowed, usable and visible
	/// connections by 1. The search ends when the destination is picked or only unreachable places
	/// remain. The route is then rebuilt backward from the destination's previous links.
	/// </summary>
	private List<TravelPath> FindPath(string originName, string destinationName, params TravelMethod[] allowedMethods)
	{
		Dictionary<string, Place> dictionary = new Dictionary<string, Place>();
		List<TravelMethod> list = new List<TravelMethod>(allowedMethods);
		foreach (Place place3 in GameLibrary.Instance.places)
		{
			// Distances and links live on the shared place objects, so every search resets them
			// first. Dictionary.Add throws if two places share a name.
			place3.dijkstraHelper.distance = int.MaxValue;
			place3.dijkstraHelper.previous = null;
			dictionary.Add(place3.name, place3);
		}
		Place place = GameLibrary.Instance.GetPlace(originName, false);
		place.dijkstraHelper.distance = 0;
		while (dictionary.Count > 0)
		{
			Place place2 = null;
			int num = int.MaxValue;
			foreach (string key in dictionary.Keys)
			{
				Place place4 = dictionary[key];
				if (place4.dijkstraHelper.distance < num)
				{
					place2 = place4;
					num = place4.dijkstraHelper.distance;
				}
			}
			// place2 is null when every remaining place has distance int.MaxValue, meaning the
			// rest of the map is unreachable.
			if (!(place2 == null) && !(place2.name == destinationName))
			{
				dictionary.Remove(place2.name);
				foreach (Place.Connection item in place2.ConnectedTo)
				{
					if (!dictionary.ContainsKey(item.placeName))
					{
						continue;
					}
					Place place5 = dictionary[item.placeName];
					if (!list.Contains(item.travelMethod) || !CanUseTravelMethod(item.travelMethod, place2, place5) || !ShowOnMap(place5))
					{
						continue;
					}
					int num2 = place2.dijkstraHelper.distance + 1;
					if (num2 < place5.dijkstraHelper.distance)
					{
						place5.dijkstraHelper.distance = num2;
						place5.dijkstraHelper.previous = place2.name;
					}
				}
				continue;
			}
			break;
		}
		List<TravelPath> list2 = new List<TravelPath>();
		Place place6 = GameLibrary.Instance.GetPlace(destinationName, false);
		for (string text2 = place6.dijkstraHelper.previous; text2 != null; text2 = GameLibrary.Instance.GetPlace(text2, false).dijkstraHelper.previous)
		{
			Place place7 = GameLibrary.Instance.GetPlace(text2, false);
			TravelPath item2 = new TravelPath
			{
				from = place7,
				to = place6,
				travelMethod = ((!place7.ConnectedByRoad.Contains(place6.name)) ? (place7.ConnectedByAirTravel.Contains(place6.name) ? TravelMethod.ByAir : TravelMethod.ByTeleport) : TravelMethod.ByRoad)
			};
			list2.Insert(0, item2);
			place6 = place7;
		}
		// An unreachable destination, or a destination equal to the origin, has no previous link
		// and yields an empty route.
		if (list2.Count == 0 || list2[0].from.name != originName)
		{
			return new List<TravelPath>();
		}
		return list2;
	}

	/// <summary>
	/// Compares road-only, road plus air, and all-method routes, and keeps the one with the fewest
	/// legs. The strict comparison keeps the earlier, narrower search on ties. Example: lengths of
	/// 4, 2 and 2 choose the road-plus-air route. With no route found, Path stays empty and Price
	/// is 0.
	/// </summary>
	private TravelPathHelper FindOptimalPath(string originName, string destinationName)
	{
		TravelPathHelper travelPathHelper = new TravelPathHelper();
		List<TravelPath> list = FindPath(originName, destinationName, TravelMethod.ByRoad);
		List<TravelPath> item = FindPath(originName, destinationName, TravelMethod.ByRoad, TravelMethod.ByAir);
		List<TravelPath> item2 = FindPath(originName, destinationName, TravelMethod.ByRoad, TravelMethod.ByAir, TravelMethod.ByTeleport);
		List<List<TravelPath>> list2 = new List<List<TravelPath>>();
		list2.Add(list);
		list2.Add(item);
		list2.Add(item2);
		int num = int.MaxValue;
		foreach (List<TravelPath> item3 in list2)
		{
			if (item3.Count != 0 && item3.Count < num)
			{
				num = item3.Count;
				travelPathHelper.Path = new List<TravelPath>(item3);
			}
		}
		travelPathHelper.Price = GetTravelPrice(travelPathHelper.Path);
		return travelPathHelper;
	}

	/// <summary>
	/// Road and air are always allowed. Teleport needs both ends to have no unlock quest or a
	/// completed one, and it reads from and to, so it must not be given null places.
	/// </summary>
	private bool CanUseTravelMethod(TravelMethod method, Place from, Place to)
	{
		switch (method)
		{
		case TravelMethod.ByRoad:
			return true;
		case TravelMethod.ByAir:
			return true;
		case TravelMethod.ByTeleport:
			return (from.teleportUnlockQuest == null || GameManager.Instance.IsQuestCompleted(from.teleportUnlockQuest.name)) && (to.teleportUnlockQuest == null || GameManager.Instance.IsQuestCompleted(to.teleportUnlockQuest.name));
		default:
			return false;
		}
	}
}
