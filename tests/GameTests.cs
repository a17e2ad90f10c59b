using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The jobs of Game and its sections, run from the start through stubs/Host's scene against the gateway
/// stand-in (in this process, on a free port).
/// </summary>
public class GameTests : System.IDisposable {
	readonly GatewayServer gateway = new GatewayServer();
	Game game;

	public GameTests() {
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
		gateway.Start(0);
	}

	public void Dispose() {
		gateway.Stop();
		Directory.Delete(Application.persistentDataPath, true);
	}

	string Account() => gateway.AddAccount(System.Guid.NewGuid().ToString("N").Substring(0, 24), "Tester");

	/// <summary>
	/// Builds the scene, with the account stored when there is one, and runs it for a while, without an error.
	/// </summary>
	void Start(string account, string url = null, float seconds = 1) {
		if(account != null) Storage.Add("project_account", account);
		game = Scene.Build(url ?? gateway.Url);
		EngineLoop.RunSeconds(seconds);
		Assert.Empty(EngineLoop.Errors);
	}

	/// <summary>
	/// Environment.EpochTime is the wall clock, which a test cannot move: the time a Game field was taken
	/// at moves back instead.
	/// </summary>
	void Backdate(string field, int seconds) {
		FieldInfo f = typeof(Game).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
		f.SetValue(game, (int) f.GetValue(game) - seconds);
	}

	[Fact]
	public void NoAccountEndsOnRegistrationAndRegisteringEntersTheLobby() {
		Start(null);
		Assert.Equal(5, game.CurrentState);

		Scene.Tap("Button_Register");
		EngineLoop.RunSeconds(0.5f);
		Assert.Equal(5, game.CurrentState);
		Assert.Empty(gateway.Accounts);

		Scene.Type("Input_Name", "Tester");
		Scene.Tap("Button_Register");
		EngineLoop.RunSeconds(1);
		Assert.Equal(6, game.CurrentState);
		Assert.Equal(Assert.Single(gateway.Accounts).Key, Storage.Get("project_account"));
		Assert.Equal("Tester", game.Session["n"]);
	}

	[Fact]
	public void RegisteringOverAStaleAccountStoresTheNewOneAndEntersTheLobby() {
		// The gateway forgot this account: "unauthorized" opens the registration screen.
		Start("stale" + System.Guid.NewGuid().ToString("N"));
		Assert.Equal(5, game.CurrentState);

		Scene.Type("Input_Name", "Tester");
		Scene.Tap("Button_Register");
		EngineLoop.RunSeconds(1);
		Assert.Equal(6, game.CurrentState);
		Assert.Equal(Assert.Single(gateway.Accounts).Key, Storage.Get("project_account"));
	}

	[Fact]
	public void KnownAccountStartHandshakeEndsInTheLobby() {
		string account = Account();
		Start(account);
		Assert.Equal(6, game.CurrentState);
		Assert.Equal(account.Substring(0, 24), game.Session["userid"]);
		Assert.Equal(Locale.Get("standby_1"), Scene.Print("Text_Standby"));
	}

	[Fact]
	public void VersionAnswerOpensTheUpdateScreen() {
		gateway.MinClientVersion = 99999;
		Start(Account());
		Assert.Equal(2, game.CurrentState);
	}

	[Fact]
	public void FailedRequestOpensReconnectWhoseRetryStartsTheLobbyAgain() {
		Start(Account(), "https://127.0.0.1:1/client/gateway.php");
		Assert.Equal(1, game.CurrentState);

		Netcom.gateway_url = gateway.Url;
		Scene.Tap("Button_Retry");
		EngineLoop.RunSeconds(1);
		Assert.Equal(6, game.CurrentState);
	}

	[Fact]
	public void ShopPurchaseEndsCancelledUnpaidAndAPaidOneIsQueuedAndSent() {
		Start(Account());
		Scene.Tap("Button_Stars");
		Scene.Tap("Buy_stars1");
		EngineLoop.RunSeconds(1);
		Assert.Equal(Locale.Get("shop_2"), Scene.Print("Shop_Stars_Status"));
		Assert.Equal("open False", Scene.Print("Shop_Stars"));
		Assert.False(Global.LOCK);
		Assert.Equal("", game.UserSettings["apc"]);

		Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.DeliverPaidPurchase("YOUR_PACKAGE_NAME.booster2", "T1", "R1"));
		string record = game.UserSettings["apc"];
		string purchase = "T1@YOUR_PACKAGE_NAME.booster2@R1";
		Assert.Equal(Encode.MD5(purchase + game.UserId).Substring(0, 16) + "@" + purchase, record);
		EngineLoop.RunSeconds(1);
		// The "purchase" request was answered; the store paid nothing, so the record stays queued.
		Assert.Equal(Locale.Get("shop_3"), Scene.Print("Shop_Booster_Status"));
		Assert.Equal(record, game.UserSettings["apc"]);
	}

	[Fact]
	public void LobbyShowsPlayersOnlineVersionAndStats() {
		Account();
		Start(Account());
		Assert.Equal("2", Scene.Print("Text_PlayersOnline"));
		Assert.Equal("10008", Scene.Print("Text_Version"));
		Assert.Contains("rank: 0", Scene.Print("Text_Stats"));
	}

	[Fact]
	public void SlotsAreSavedClampedAndKeptAcrossRuns() {
		Start(Account());
		game.SaveSlot(new ClassInfo { profile = 2, name = "A name longer than 15", primary_weapon = 7, primary_mode = 1, secondary_weapon = 3, secondary_mode = 5, equipment = 1 });
		ClassInfo slot = game.LoadSlot(2);
		Assert.Equal(("A name longer t", 0, 1, 3, 0, 1), (slot.name, slot.primary_weapon, slot.primary_mode, slot.secondary_weapon, slot.secondary_mode, slot.equipment));
		Assert.Equal("", game.GetSlotName(3));
		Assert.Equal("", game.LoadSlot(3).name);
		Assert.Null(game.LoadSlot(0));
		Assert.Null(game.LoadSlot(5));

		Start(null);
		Assert.Equal("A name longer t", game.GetSlotName(2));
	}

	[Fact]
	public void GetWeaponFindsTheCatalogEntryBySlot() {
		Start(null);
		Assert.Equal(("P2_1", "Famas"), (game.GetWeapon(2, 1, 0).p, game.GetWeapon(2, 1, 0).name));
		Assert.Equal("S4_5", game.GetWeapon(4, 2, 4).p);
		Assert.Null(game.GetWeapon(1, 3, 0));
		Assert.Throws<KeyNotFoundException>(() => game.GetWeapon(5, 1, 0));
	}

	[Fact]
	public void LevelFiguresFollowTheCostTable() {
		Start(null);
		Assert.Equal(5, game.GetLevelForTime(7999));
		Assert.Equal(0, game.FindLevelIndex(0));
		Assert.Equal(1, game.FindLevelIndex(1));
		Assert.Equal(18, game.FindLevelIndex(2000));
		Assert.Equal(10, game.GetLevelThreshold(6));
		Assert.Equal(0, game.GetLevelThreshold(0));
		Assert.Equal(0, game.GetLevelThreshold(19));
	}

	[Fact]
	public void AdTimerPreparesInterstitialsOnSchedule() {
		// The gateway sends mad_max 3, mad_init_delay 60 and mad_delay 300.
		Start(Account(), null, 2);
		List<string> messages = ((AdBridge) GameObject.Find("Game").GetComponent(typeof(AdBridge))).Messages;
		Assert.Contains("ADMOB_Init", messages);
		int[] backdates = {58, 3, 298, 3, 301, 301};
		int[] expected = {0, 1, 1, 2, 3, 3};
		for(int i = 0; i < backdates.Length; i ++) {
			Backdate("INTERSTITIAL_EPOCH", backdates[i]);
			EngineLoop.RunSeconds(1.1f);
			Assert.Equal(expected[i], messages.FindAll(m => m == "ADMOB_Prepare_Interstitial").Count);
		}
	}

	[Fact]
	public void EachMatchEntryTriesThreeFindsBeforeReturningToTheLobby() {
		using(System.Net.Sockets.UdpClient nobody = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
			gateway.GameServer = "127.0.0.1:" + ((System.Net.IPEndPoint) nobody.Client.LocalEndPoint).Port;
		Start(Account());
		// A mission left for the lobby, and a match entered before its teardown (1.5 s) has run: the
		// mission's status is hidden all the same.
		Scene.Tap("Mission_1");
		Scene.Tap("GameClassItem_1");
		EngineLoop.RunSeconds(2);
		Scene.Tap("Button_Quit");
		EngineLoop.RunSeconds(0.5f);
		// Each server that does not answer is given up after 10 s: the first, then one for each find.
		for(int entry = 0; entry < 2; entry ++) {
			Scene.Tap("Button_Play");
			EngineLoop.RunSeconds(1);
			Assert.Equal("hidden True", Scene.Print("GameStatus"));
			EngineLoop.RunSeconds(34);
			Assert.Equal(7, game.CurrentState);
			EngineLoop.RunSeconds(10);
			Assert.Equal(6, game.CurrentState);
		}
	}

	[Fact]
	public void PauseOfOver20SecondsInAMatchReturnsToTheLobby() {
		GameServer server = new GameServer(gateway);
		gateway.GameServer = "127.0.0.1:" + server.Start(0);
		Start(Account());
		Scene.Tap("Button_Play");
		EngineLoop.RunSeconds(0.5f);
		// 7 while it joins, 8 once the server has started the round.
		Assert.True(game.CurrentState > 6);
		Assert.True(((GameController) GameObject.Find("GameController").GetComponent(typeof(GameController))).IsOnlineGame);

		EngineLoop.Pause(true);
		EngineLoop.Pause(false);
		Assert.True(game.CurrentState > 6);

		EngineLoop.Pause(true);
		Backdate("pause_epoch", 21);
		EngineLoop.Pause(false);
		Assert.Equal(6, game.CurrentState);
		server.Stop();
	}
}
