using UnityEngine;
using Xunit;

public class TravelTests
{
	[Fact]
	public void RoadTravelFromTheVillageToSteamFlatsCostsTheTravelPrice()
	{
		QuestParty.NewGame(gold: 100);
		GameRun.Do("click Panel-Master/mapBtn", "wait 1");
		Assert.Equal(PanelStates.Map, ScreenHelper.Instance.CurrentPanelState);
		string map = HostConsole.Show();
		Assert.Contains("Nest/Steam Flats/Button", map);
		Assert.Contains("Nest/Old Crypt/Button", map);

		GameRun.Do("click Nest/Steam Flats/Button", "wait 1");
		Assert.Contains("Steam Flats", HostConsole.Show());
		GameRun.Do("click Button-Travel", "wait 8");

		Assert.Equal("Place_SteamFlats", GameManager.Instance.Place);
		Assert.Equal(100 - GameManager.Instance.PlaceTravelCost, SaveManager.Instance.SharedSave.Gold);
		Assert.Equal("Place_SteamFlats", SaveManager.Instance.CampaignSave.Place);
		Assert.True(GameManager.Instance.IsPlaceVisited("Place_SteamFlats"));
	}

	[Fact]
	public void TravelIsRefusedWhenGoldIsShort()
	{
		QuestParty.NewGame(gold: 0);
		GameRun.Do("click Panel-Master/mapBtn", "wait 1", "click Nest/Steam Flats/Button", "wait 1", "click Button-Travel", "wait 5");

		Assert.Equal("Place_SpawnPointVillage", GameManager.Instance.Place);
		Assert.Equal(0, SaveManager.Instance.SharedSave.Gold);
		Assert.Equal(PanelStates.Popup, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void DuringTravelTheMapViewStaysOnTheMap()
	{
		QuestParty.NewGame(gold: 100);
		GameRun.Do("click Panel-Master/mapBtn", "wait 1", "click Nest/Steam Flats/Button", "wait 1");
		UIPanel panel = ScreenHelper.Instance.GetScreen<MapScreen>("Panel-Map").scrollView.panel;
		Bounds map = NGUIMath.CalculateRelativeWidgetBounds(panel.transform);
		GameRun.Do("click Button-Travel", "wait 3");

		Vector4 clip = panel.baseClipRegion;
		Vector2 view = new Vector2(clip.x, clip.y) + panel.clipOffset;
		Assert.InRange(view.x - clip.z / 2, map.min.x - 0.5f, map.max.x + 0.5f);
		Assert.InRange(view.x + clip.z / 2, map.min.x - 0.5f, map.max.x + 0.5f);
		Assert.InRange(view.y - clip.w / 2, map.min.y - 0.5f, map.max.y + 0.5f);
		Assert.InRange(view.y + clip.w / 2, map.min.y - 0.5f, map.max.y + 0.5f);
	}
}
