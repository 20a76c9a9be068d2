using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Save and load: the shared save and the campaign saves on the data folder, the load game screen,
/// overwrite and delete, and saves from a newer version.
/// </summary>
public class SaveTests
{
	static LoadGameScreen LoadScreen {
		get { return ScreenHelper.Instance.GetScreen("Panel-LoadGame").GetComponent<LoadGameScreen>(); }
	}

	/// <summary>
	/// A new game on the slot as the load game screen starts it, the intro skipped (the status
	/// bar's skip button), two characters made as the new player screen makes them, some gold, the
	/// tutorial done and a trip to the village. Returns the data folder.
	/// </summary>
	internal static string PlayNewGame(int slot = 0)
	{
		string dir = GameRun.Start();
		GameRun.Do("click Panel-Menu/Button-LoadGame", "wait 1");
		LoadScreen.ChooseButton(slot);
		GameRun.Do("wait 2");
		StatusBar.Instance.SkipIntro();
		GameRun.Do("wait 1");
		GameLibrary lib = GameLibrary.Instance;
		GameManager.Instance.CreateNewPlayer(lib.playersTypes[0], lib.playersClass[0], lib.playersRaces[0], 0);
		GameManager.Instance.CreateNewPlayer(lib.playersTypes[1], lib.playersClass[1], lib.playersRaces[1], 1);
		GameManager.Instance.GainGold(250);
		SaveManager.Instance.TutorialShown = true;
		GameManager.Instance.ChangePlace("Place_SpawnPointVillage");
		GameRun.Do("wait 1");
		PartyAt.SettleBackground();
		return dir;
	}

	/// <summary>The labels of the load game screen's slot buttons, in slot order.</summary>
	static string[] SlotLabels()
	{
		Transform nest = LoadScreen.transform.Find("Buttons");
		return Enumerable.Range(0, nest.childCount)
			.Select(i => nest.GetChild(i).Find("Button/Place").GetComponent<UILabel>().text).ToArray();
	}

	[Fact]
	public void ANewGameSavesAsItGoesAndLoadsBackWithPartyGoldAndPlace()
	{
		string dir = PlayNewGame();
		Assert.True(File.Exists(Path.Combine(dir, "slot-0.sav")));

		// Start again on the same data folder: the load game screen lists the campaign.
		GameRun.Start(dir);
		GameRun.Do("click Panel-Menu/Button-LoadGame", "wait 1");
		string[] labels = SlotLabels();
		Assert.Equal(3, labels.Length);
		Assert.Equal(Language.Get("Place_SpawnPointVillage", "Places"), labels[0]);
		Assert.Equal(Language.Get("LoadGame_Empty", "Interface"), labels[1]);

		LoadScreen.ChooseButton(0);
		GameRun.Do("wait 2");

		GameLibrary lib = GameLibrary.Instance;
		Assert.Equal(250, SaveManager.Instance.SharedSave.Gold);
		Assert.Equal("Place_SpawnPointVillage", GameManager.Instance.Place);
		Assert.Equal(2, GameManager.Instance.players.Count);
		Character first = GameManager.Instance.players[0];
		Assert.Equal(lib.playersTypes[0].name, first.name);
		Assert.Equal(lib.playersClass[0].name, first.characterClass.name);
		Assert.Equal(lib.playersRaces[0].name, first.characterRace.name);
		Assert.Equal(lib.playersTypes[1].name, GameManager.Instance.players[1].name);
		Assert.Equal(0, SaveManager.Instance.SharedSave.LastPlayedSaveGameIndex);
	}

	[Fact]
	public void TheSharedAndCampaignSavesAreReadBackEqualByANewSaveManager()
	{
		string dir = PlayNewGame();
		SaveData.General shared = SaveManager.Instance.SharedSave;
		shared.AllTimeCompletedQuests.Add("Quest01");
		shared.MagazineContentUnlocked.Add("Article1");
		GameManager.Instance.AddItemToInventory(GameLibrary.Instance.GetItem("Sword"), 2);
		SaveManager.Instance.SaveCharacters();
		SaveManager.Instance.SaveCampaignToDisk(true);
		SaveManager.Instance.SaveSharedToDisk(true);
		JObject sharedBefore = Comparable(shared);
		JObject campaignBefore = Comparable(SaveManager.Instance.CampaignSave);

		GameRun.Start(dir);

		Assert.Equal(sharedBefore.ToString(), Comparable(SaveManager.Instance.SharedSave).ToString());
		Assert.Equal(campaignBefore.ToString(), Comparable(SaveManager.Instance.GetCampaignSave(0)).ToString());
		Assert.Contains("Sword", campaignBefore.ToString());
	}

	/// <summary>
	/// The save as JSON, without the play-time and daily-check times that a running game moves on by
	/// itself.
	/// </summary>
	static JObject Comparable(SaveFile save)
	{
		// A DateTime comes back from the file with the same ticks but no kind.
		JObject json = JObject.FromObject(save, JsonSerializer.Create(new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified }));
		json.Remove("LastPlayedTime");
		json.Remove("LifeTimePlayed");
		json.Remove("LastDailyChallengeCheck");
		return json;
	}

	[Fact]
	public void ChoosingASlotThatHoldsASaveContinuesItInsteadOfOverwritingIt()
	{
		string dir = PlayNewGame();
		GameManager.Instance.ExitGame();
		GameRun.Do("wait 1");

		// A new game on a slot that holds a readable campaign is refused; the slot keeps its party.
		Assert.False(SaveManager.Instance.CreateNewSave(0));
		Assert.Equal(2, SaveManager.Instance.GetCampaignSave(0).TableCharacters.Count);

		// The game writes over the same slot file as it goes: a later place replaces the old one.
		LoadScreen.ChooseButton(0);
		GameRun.Do("wait 2");
		GameManager.Instance.ChangePlace("Place_OrientingVillage");
		GameRun.Do("wait 1");
		GameRun.Start(dir);
		Assert.Equal("Place_OrientingVillage", SaveManager.Instance.GetCampaignSave(0).Place);
		Assert.Equal(new[] { 0 }, SaveManager.Instance.SharedSave.SaveGameNames.Keys.ToArray());
	}

	[Fact]
	public void SaveAndQuitLeavesTheMenuLogos()
	{
		PlayNewGame();
		// The wait lets the village's background change, still tiling the nest, run out.
		GameRun.Do("click Panel-StatusBar/settingsBtn", "wait 1", "click Panel-System/exitButton", "wait 1",
			"click Panel-Question(Clone)/Button-Yes", "wait 20");
		Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
		string menu = HostConsole.Show();
		Assert.Contains("sprite logo", menu);
		Assert.Contains("sprite expansionlogo", menu);
	}

	[Fact]
	public void DeletingASaveAsksFirstAndOnlyYesDeletesIt()
	{
		string dir = PlayNewGame();
		GameManager.Instance.ExitGame();
		PartyAt.SettleBackground();
		GameRun.Do("wait 1", "click Panel-Menu/Button-LoadGame", "wait 1");

		// No keeps the save.
		GameRun.Do("click Panel-LoadGame/Buttons/LoadGameButton(Clone)/DeleteButton", "wait 1");
		Assert.Contains(Language.Get("GameManager_Override", "Interface"), HostConsole.Show());
		GameRun.Do("click Panel-Question(Clone)/Button-No", "wait 1");
		Assert.True(SaveManager.Instance.HasSaveWithIndex(0));
		Assert.True(File.Exists(Path.Combine(dir, "slot-0.sav")));

		// Yes deletes the file and the slot shows empty again.
		GameRun.Do("click Panel-LoadGame/Buttons/LoadGameButton(Clone)/DeleteButton", "wait 1");
		GameRun.Do("click Panel-Question(Clone)/Button-Yes", "wait 1");
		Assert.False(SaveManager.Instance.HasSaveWithIndex(0));
		Assert.False(File.Exists(Path.Combine(dir, "slot-0.sav")));
		Assert.Equal(Language.Get("LoadGame_Empty", "Interface"), SlotLabels()[0]);

		// The slot takes a new game again.
		LoadScreen.ChooseButton(0);
		GameRun.Do("wait 2");
		Assert.True(GameManager.Instance.IsCampaignLoaded);
		Assert.Equal(0, SaveManager.Instance.CampaignSave.TableCharacters.Count(c => c.CharacterName != "Player-PaperKnight"));
	}

	/// <summary>
	/// A shared save from a newer version (CompabilityVersion 17) brings up, at start, the alert
	/// with the newer-save title and text.
	/// </summary>
	[Fact]
	public void ASharedSaveFromANewerVersionIsRefusedUnderItsAlert()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		WriteSave(Path.Combine(dir, "shared.sav"), new SaveData.General { fileName = "shared.sav", CompabilityVersion = 17, Gold = 99 });

		GameRun.Start(dir);

		string screen = HostConsole.Show();
		Assert.Contains(Language.Get("Error_SaveVersionNewer_Title", "Interface"), screen);
		Assert.Contains(Language.Get("Error_SaveVersionNewer", "Interface"), screen);
	}

	/// <summary>
	/// Shared saves that neither the normal file nor the temp file can read start the game on a
	/// fresh shared save, which is written back to shared.sav.
	/// </summary>
	[Fact]
	public void UnreadableSharedSavesStartAFreshOneThatIsKept()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		File.WriteAllBytes(Path.Combine(dir, "shared.sav"), new byte[] { 1, 2, 3 });
		File.WriteAllBytes(Path.Combine(dir, "temp.bin"), new byte[] { 1, 2, 3 });

		GameRun.Start(dir);
		SaveManager.Instance.SharedSave.Gold = 77;
		SaveManager.Instance.SaveSharedToDisk(true);

		GameRun.Start(dir);
		Assert.Equal(77, SaveManager.Instance.SharedSave.Gold);
	}

	/// <summary>
	/// Writes a save the way FileFunctions does (protobuf, AES with the zero key and vector that
	/// SaveManager gives), but keeps its CompabilityVersion, which FileFunctions would stamp.
	/// </summary>
	internal static void WriteSave(string path, SaveFile save)
	{
		var model = ProtoBuf.Meta.RuntimeTypeModel.Create();
		model.UseImplicitZeroDefaults = false;
		using (Aes aes = Aes.Create())
		using (FileStream fs = File.Create(path))
		using (CryptoStream cs = new CryptoStream(fs, aes.CreateEncryptor(new byte[16], new byte[16]), CryptoStreamMode.Write)) {
			model.Serialize(cs, save);
		}
	}
}
