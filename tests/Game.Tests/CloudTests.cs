using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Account and cloud save, and telemetry, against the servers' stand-in started in-process on a
/// free loopback port.
/// </summary>
public class CloudTests : IDisposable
{
	readonly GameServer server = new GameServer();

	public CloudTests()
	{
		server.Log = TextWriter.Null;
		server.Start(0);
		Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		server.Stop();
	}

	/// <summary>
	/// Runs frames until the condition holds; the HTTP stand-ins answer in real time, so frames
	/// are spaced out a little.
	/// </summary>
	static void WaitFor(Func<bool> condition, string what)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition()) {
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "timed out waiting for " + what);
			EngineHost.Step();
			System.Threading.Thread.Sleep(5);
		}
		EngineHost.Step();
	}

	static ParadoxLoginPopup Popup(string name)
	{
		GameObject go = HostConsole.Find(name + "(Clone)");
		return go == null ? null : go.GetComponent<ParadoxLoginPopup>();
	}

	static SaveData.ParadoxAccount Account {
		get { return SaveManager.Instance.SharedSave.ParadoxAccount; }
	}

	/// <summary>
	/// The game asks for a login when the cloud refuses it (no session yet); the player registers
	/// through the login popup's register view, which hands the e-mail and password back to it.
	/// </summary>
	static void Register(string email, string password)
	{
		WaitFor(() => Popup("ParadoxLoginPopup") != null, "the login popup");
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Button-Register");
		GameRun.Do("click ParadoxRegisterPopup(Clone)/Holder/Email", "type " + email);
		GameRun.Do("click ParadoxRegisterPopup(Clone)/Holder/Password", "type " + password);
		GameRun.Do("click ParadoxRegisterPopup(Clone)/Holder/Button-Register");
		WaitFor(() => Popup("ParadoxRegisterPopup") == null, "the registration");
		Assert.Equal(email, Popup("ParadoxLoginPopup").emailInput.value);
		Assert.Equal(password, Popup("ParadoxLoginPopup").passwordInput.value);
	}

	static void RegisterAndLogIn(string email, string password)
	{
		Register(email, password);
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Button-Login");
		WaitFor(() => Popup("ParadoxLoginPopup") == null, "the login");
	}

	[Fact]
	public void RegisterLogInUploadTheSavesAndDownloadThemOnAFreshDataFolder()
	{
		string dir = SaveTests.PlayNewGame();
		RegisterAndLogIn("hero@example.com", "secret1");
		Assert.True(Account.AccountSet);
		Assert.False(string.IsNullOrEmpty(Account.Token));

		// Leaving the game saves and syncs: the cloud was empty, so the saves go up.
		GameManager.Instance.ExitGame();
		WaitFor(() => !string.IsNullOrEmpty(SaveManager.Instance.SharedSave.CloudSaveHash), "the upload");

		// A fresh data folder: the game logs in again (popup), finds the cloud differs from the
		// empty local save and shows the conflict panel; download replaces the local saves.
		string fresh = GameRun.Start();
		WaitFor(() => Popup("ParadoxLoginPopup") != null, "the login popup");
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Email", "type hero@example.com");
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Password", "type secret1");
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Button-Login");
		WaitFor(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.CloudSave, "the conflict panel");
		CloudSaveScreen conflict = ScreenHelper.Instance.GetScreen("Panel-CloudConflict").GetComponent<CloudSaveScreen>();
		WaitFor(() => conflict.CurrentCloudSave != null, "the cloud save");
		Assert.Contains("Gold: 250", HostConsole.Show());
		GameRun.Do("click Panel-CloudConflict/Button-Download", "wait 1");

		Assert.Equal(250, SaveManager.Instance.SharedSave.Gold);
		Assert.True(File.Exists(Path.Combine(fresh, "slot-0.sav")));
		Assert.Equal("hero@example.com", Account.Email);
		GameRun.Start(fresh);
		Assert.Equal("Place_SpawnPointVillage", SaveManager.Instance.GetCampaignSave(0).Place);
		Assert.Equal(2, SaveManager.Instance.GetCampaignSave(0).TableCharacters.Count);
	}

	[Fact]
	public void AWrongPasswordIsRefusedAndAPasswordResetIsSentOnlyForAKnownEmail()
	{
		GameRun.Start();
		Register("rogue@example.com", "right");
		ParadoxLoginPopup login = Popup("ParadoxLoginPopup");
		login.passwordInput.value = string.Empty;
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Password", "type wrong");
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Button-Login");
		ParadoxLoginPopup popup = Popup("ParadoxLoginPopup");
		WaitFor(() => popup.popupText.text != string.Empty, "the login answer");
		Assert.Equal(Language.Get("Account_Login_Screen_Error", "Interface"), popup.popupText.text);
		Assert.False(Account.AccountSet);
		Assert.Null(Account.Token);

		GameRun.Do("click ParadoxLoginPopup(Clone)/Popup/Button-Ok");
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Button-ForgotPassword");
		WaitFor(() => popup.popupText.text != string.Empty, "the reset answer");
		Assert.Equal(Language.GetWithParams("Account_Login_Screen_Reset_Sent", "Interface", "rogue@example.com"), popup.popupText.text);
		Assert.Equal(1, server.PasswordResets);

		GameRun.Do("click ParadoxLoginPopup(Clone)/Popup/Button-Ok");
		popup.emailInput.value = "nobody@example.com";
		GameRun.Do("click ParadoxLoginPopup(Clone)/Holder/Button-ForgotPassword");
		WaitFor(() => popup.popupText.text != string.Empty, "the reset answer");
		Assert.Equal(Language.GetWithParams("Account_Login_Screen_Error_Reset", "Interface", "nobody@example.com"), popup.popupText.text);
		Assert.Equal(1, server.PasswordResets);
	}

	[Fact]
	public void WhenCloudAndLocalDifferTheConflictPanelShowsBothAndUploadKeepsTheLocalSaves()
	{
		SaveTests.PlayNewGame();
		RegisterAndLogIn("bard@example.com", "lute");
		GameManager.Instance.ExitGame();
		WaitFor(() => !string.IsNullOrEmpty(SaveManager.Instance.SharedSave.CloudSaveHash), "the upload");
		string uploaded = SaveManager.Instance.SharedSave.CloudSaveHash;

		// Another device uploads different saves: the local hash no longer matches the cloud's.
		GameManager.Instance.GainGold(100);
		SaveManager.Instance.SharedSave.CloudSaveHash = "from another device";
		ParadoxAccountManager.Instance.DoCloudSync();
		WaitFor(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.CloudSave, "the conflict panel");
		CloudSaveScreen conflict = ScreenHelper.Instance.GetScreen("Panel-CloudConflict").GetComponent<CloudSaveScreen>();
		WaitFor(() => conflict.CurrentCloudSave != null, "the cloud save");
		Assert.Equal("Gold: 250", conflict.cloudSave.gold.text);
		Assert.Equal("Gold: 350", conflict.localSave.gold.text);

		GameRun.Do("click Panel-CloudConflict/Button-Upload");
		WaitFor(() => SaveManager.Instance.SharedSave.CloudSaveHash != "from another device", "the upload");
		Assert.NotEqual(uploaded, SaveManager.Instance.SharedSave.CloudSaveHash);
		Assert.NotEqual(PanelStates.CloudSave, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void ACloudSaveFromANewerVersionIsNotOfferedForDownload()
	{
		SaveTests.PlayNewGame();
		RegisterAndLogIn("mage@example.com", "staff");
		GameManager.Instance.ExitGame();
		WaitFor(() => !string.IsNullOrEmpty(SaveManager.Instance.SharedSave.CloudSaveHash), "the upload");

		// The pack header carries the format number; a newer one is refused as "save-too-new".
		string dir = Application.persistentDataPath;
		using (MemoryStream pack = new MemoryStream()) {
			BinaryWriter writer = new BinaryWriter(pack);
			writer.Write("kopp2 save");
			writer.Write(17L);
			writer.Write(1L);
			byte[] shared = File.ReadAllBytes(Path.Combine(dir, "shared.sav"));
			writer.Write((long)shared.Length);
			writer.Write(shared);
			writer.Flush();
			var put = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Put, server.Url + "/storage/blob/specific/KoPP2/save_mobile");
			put.Headers.TryAddWithoutValidation("Authorization", "{\"session\":{\"token\":\"" + Account.Token + "\"}}");
			put.Content = new System.Net.Http.ByteArrayContent(pack.ToArray());
			using (var client = new System.Net.Http.HttpClient())
				Assert.True(client.Send(put).IsSuccessStatusCode);
		}

		ScreenHelper.Instance.Trigger(PanelStates.CloudSave);
		CloudSaveScreen conflict = ScreenHelper.Instance.GetScreen("Panel-CloudConflict").GetComponent<CloudSaveScreen>();
		string newer = Language.Get("CloudSave_Conflict_SaveIsNewer", "Interface");
		WaitFor(() => conflict.cloudSave.date.text == newer, "the cloud answer");
		Assert.Null(conflict.CurrentCloudSave);
		Assert.False(conflict.downloadButton.IsEnabled);
	}

	/// <summary>The telemetry events waiting to be sent.</summary>
	static PrilalioTelemetry.JsonTemplate Queue()
	{
		return (PrilalioTelemetry.JsonTemplate)typeof(PrilalioTelemetry)
			.GetField("queuedTelemetry", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
			.GetValue(GameObject.Find("Managers").GetComponent<PrilalioTelemetry>());
	}

	[Fact]
	public void TelemetryIsQueuedKeptInPlayerPrefsOnPauseAndUploadedInBatchesOfTwenty()
	{
		GameRun.Start();
		GameObject managers = GameObject.Find("Managers");
		var queue = Queue();
		// The start on a fresh data folder queued its first launch and session events; nothing is
		// sent while 20 or fewer wait.
		Assert.Contains(queue.data, e => (string)e["event"] == "first_launch");
		Assert.Contains(queue.data, e => (string)e["event"] == "start_game");
		Assert.Equal(0, server.TelemetryUploads);

		// A pause keeps the queue in PlayerPrefs.
		managers.SendMessage("OnApplicationPause", true);
		string kept = PlayerPrefs.GetString("TelemetryEvents", null);
		Assert.Contains("exit_game", kept);
		Assert.Equal(queue.data.Count, ParadoxAccountManager.StringToJsonTemplate(kept).data.Count);

		// Playing queues events (opening the magazine); past 20, the first 20 go up in one upload.
		int queued = queue.data.Count;
		for (int i = queued; i <= 25; i++)
			StatsCenter.MagazineAccessed();
		Assert.Equal(26, queue.data.Count);
		WaitFor(() => queue.data.Count == 6, "the telemetry upload");
		Assert.Equal(1, server.TelemetryUploads);
		Assert.Equal(20, server.TelemetryEvents);
		Assert.Equal(6, ParadoxAccountManager.StringToJsonTemplate(PlayerPrefs.GetString("TelemetryEvents", null)).data.Count);
	}
}
