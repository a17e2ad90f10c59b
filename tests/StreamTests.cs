using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// GameStreamSimulator (offline missions) and GameStream (online, against a UDP peer that this test plays
/// as the game server) through GameController in stubs/Host's scene, from the lobby on.
/// </summary>
public class StreamTests : System.IDisposable {
	readonly GatewayServer gateway = new GatewayServer();
	Game game;
	GameController controller;
	GameStreamSimulator sim;
	string account;

	public StreamTests() {
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "stream-test-" + System.Guid.NewGuid().ToString("N"));
		gateway.Start(0);
		// The test thread and the runner's hold the pool's few threads, so without more the sockets' callbacks
		// would wait about half a second for a new one.
		System.Threading.ThreadPool.SetMinThreads(8, 8);
	}

	public void Dispose() {
		peer?.Close();
		gateway.Stop();
		Directory.Delete(Application.persistentDataPath, true);
	}

	void Lobby() {
		account = gateway.AddAccount(System.Guid.NewGuid().ToString("N").Substring(0, 24), "Tester");
		Storage.Add("project_account", account);
		game = Scene.Build(gateway.Url);
		EngineLoop.RunSeconds(1);
		Assert.Equal(6, game.CurrentState);
		controller = (GameController) GameObject.Find("GameController").GetComponent(typeof(GameController));
		sim = (GameStreamSimulator) controller.GetComponent(typeof(GameStreamSimulator));
	}

	/// <summary>
	/// Mission n (row 1: Level_1, n bots) on a level of the test's own in place of the host's: the player
	/// starts at (2000, 1000); bot 2 stands at (10700, 1000), out of range (6000 for both M4A1s), bot 3 at
	/// (2000, 3900) in the open above the start, bot 4 at (2600, 3480) behind a wall (x 2300..2400,
	/// y 3000..3900), bot 5 at (1300, 1036) left of the start behind a wall too thick to shoot through
	/// (x 1550..1900, y 600..1400). With no connections the bots stand.
	/// </summary>
	void Mission(int mission, string connections = "", int classItem = 1) {
		Lobby();
		GameObject level = Make("Level", typeof(Level), null, Vector2.zero);
		Wall("1_wall", level, new Vector2(2350, 3450), new Vector2(100, 900));
		Wall("2_wall", level, new Vector2(1725, 1000), new Vector2(350, 800));
		GameObject nodes = Make("Checkpoints", typeof(Checkpoints), level, Vector2.zero);
		Vector2[] points = { new Vector2(2000, 1000), new Vector2(10700, 1000), new Vector2(2000, 3900), new Vector2(2600, 3480), new Vector2(1300, 1036) };
		for(int index = 0; index < points.Length; index ++) Make("cp#" + index, typeof(CircleCollider2D), nodes, points[index]);
		Resources.Register("Levels/Level_1", level);
		Resources.Register("Levels/Connections/Level_1", new TextAsset(connections));
		Scene.Tap("Mission_" + mission);
		Assert.Equal(8, game.CurrentState);
		Assert.Equal(3, controller.GameState);
		Assert.Null(controller.LocalPlayer);
		Scene.Tap("GameClassItem_" + classItem);
		Assert.Equal(new Vector2(2000, 1000), controller.LocalPlayer.Position);
		Assert.Equal(mission, controller.RemoteUnits.Count);
	}

	static GameObject Make(string name, System.Type component, GameObject parent, Vector2 position) {
		GameObject made = new GameObject(name);
		made.AddComponent(component);
		if(parent) made.transform.SetParent(parent.transform);
		made.transform.localPosition = position;
		return made;
	}

	/// <summary>
	/// A wall of the given centre and size in level units, in a level prefab or in the level of a match.
	/// </summary>
	static void Wall(string name, GameObject level, Vector2 centre, Vector2 size) {
		GameObject wall = Make(name, typeof(BoxCollider2D), level, centre);
		wall.layer = LayerMask.NameToLayer("LevelObjects");
		wall.transform.localScale = new Vector3(1, 1, 1);
		((BoxCollider2D) wall.GetComponent(typeof(BoxCollider2D))).size = size;
	}

	static void RunUntil(System.Func<bool> done, float seconds) {
		for(int frame = 0; frame < seconds * 60 && !done(); frame ++) EngineLoop.Step();
		Assert.True(done());
	}

	[Fact]
	public void OfflineMissionIsWonByWalkingAndFiringAndTheBestTimeIsShownAndSaved() {
		Mission(1);
		// Right, firing: the bot comes in range of both after 2700 units (2 s).
		Scene.Stick(90, 1);
		Scene.Hold("ActFire");
		RunUntil(() => controller.GameState == 2, 4);
		Assert.InRange(controller.LocalPlayer.Position.x, 4700, 5500);
		Assert.Empty(controller.RemoteUnits);
		Assert.True(sim.Won);
		Assert.Equal(100, sim.Score);
		Scene.Release("ActFire");
		Scene.StickOff();
		EngineLoop.RunSeconds(2.1f);
		Assert.Equal(1, controller.GameState);
		int seconds = (int) Encode.Round(sim.EndTime - sim.StartTime);
		Assert.InRange(seconds, 2, 3);
		Assert.Equal("hidden False", Scene.Print("GameStats_MissionComplete"));
		Assert.Equal(Locale.Get("res_time").Replace("[A]", "00:0" + seconds) + "\n<color=#ffe157ff>" + Locale.Get("res_new_best_time") + "</color>", Scene.Print("MissionComplete_Time"));
		Assert.Equal(Locale.Get("res_score").Replace("[A]", "100"), Scene.Print("MissionComplete_Score"));
		Assert.Equal(seconds, game.GetMissionValue(1, 1));
		// Synced to the gateway, which confirmed it.
		Assert.StartsWith(seconds + ":0:0:0:0;", gateway.Accounts[account].Missions);
		Assert.Equal("", game.UserSettings["ams"]);
		Assert.Empty(EngineLoop.Errors);
	}

	[Fact]
	public void BotsKillAPlayerInSightAndReplayRestartsTheMissionWithTheClassChosenMeanwhile() {
		Mission(1);
		// A class chosen during the round waits for the next spawn.
		Scene.Tap("Button_Classes");
		Scene.Tap("GameClassItem_2");
		EngineLoop.RunSeconds(0.2f);
		Assert.Equal((1, game.GetWeapon(1, 1, 0).name), (controller.LocalPlayer.Character, controller.LocalPlayer.Primary.name));
		Scene.Stick(90, 1);
		RunUntil(() => controller.LocalPlayer.Position.x >= 5000, 3);
		Scene.StickOff();
		RunUntil(() => controller.GameState == 2, 15);
		Assert.Null(controller.LocalPlayer);
		Assert.False(sim.Won);
		EngineLoop.RunSeconds(2.1f);
		Assert.Equal(1, controller.GameState);
		Assert.Equal("hidden False", Scene.Print("GameStats_MissionFailed"));
		Assert.Equal("hidden True", Scene.Print("GameStats_MissionComplete"));
		Assert.Equal(0, game.GetMissionValue(1, 1));

		Scene.Tap("MissionFailed_Replay");
		Assert.Equal(8, game.CurrentState);
		Assert.Equal(3, controller.GameState);
		Assert.Equal(new Vector2(2000, 1000), controller.LocalPlayer.Position);
		Assert.Equal((2, "Famas"), (controller.LocalPlayer.Character, controller.LocalPlayer.Primary.name));
		Assert.Single(controller.RemoteUnits);
		Assert.Equal("hidden True", Scene.Print("GameStats_MissionFailed"));
		Assert.Empty(EngineLoop.Errors);
	}

	[Fact]
	public void BotsWalkTheCheckpointConnections() {
		Mission(1, "1,3;3,1");
		EngineLoop.RunSeconds(2);
		// 500 units a second from checkpoint 1 (10700, 1000) toward checkpoint 3 (2600, 3480).
		Vector2 walked = controller.RemoteUnits[2].Position - new Vector2(10700, 1000);
		Assert.InRange(walked.magnitude, 980, 1030);
		Assert.InRange(Vector2.Dot(walked.normalized, new Vector2(2600 - 10700, 3480 - 1000).normalized), 0.9999f, 1.0001f);
	}

	[Fact]
	public void ReloadRefillsTheMagazineAfterTheReloadTimeAndAWeaponSwitchCancelsIt() {
		Mission(1);
		IASO player = controller.LocalPlayer;
		Scene.Hold("ActFire");
		EngineLoop.RunSeconds(0.5f);
		Scene.Release("ActFire");
		int left = player.PrimaryAmmo;
		Assert.InRange(left, 20, 27);
		Scene.Tap("ActReload");
		Assert.Equal("", Scene.Print("AmmoText"));
		// M4A1: 2100 ms.
		EngineLoop.RunSeconds(1.9f);
		Assert.Equal(left, player.PrimaryAmmo);
		EngineLoop.RunSeconds(0.3f);
		Assert.Equal(30, player.PrimaryAmmo);
		Assert.Equal("30", Scene.Print("AmmoText"));

		Scene.Hold("ActFire");
		EngineLoop.RunSeconds(0.5f);
		Scene.Release("ActFire");
		left = player.PrimaryAmmo;
		Scene.Tap("ActReload");
		Scene.Tap("ActWeapon");
		Assert.Equal(-1, player.ReloadId);
		EngineLoop.RunSeconds(2.5f);
		Scene.Tap("ActWeapon");
		EngineLoop.RunSeconds(0.3f);
		Assert.Equal(1, player.WeaponSlot);
		Assert.Equal(left, player.PrimaryAmmo);
		Assert.Empty(EngineLoop.Errors);
	}

	[Fact]
	public void AutoAimEasesTheShortWayAcrossUpAndShotgunPelletsStopAtAThickWall() {
		Mission(4, "", 4);
		// A wall across the way up keeps bots 3 and 4 from seeing the player.
		Wall("3_wall", controller.CurrentLevel.gameObject, new Vector2(2200, 2000), new Vector2(1000, 100));
		IASO player = controller.LocalPlayer;
		// Bot 3 stands straight up: aimed 2 degrees left of it, then 2 right, the facing stays on it.
		Scene.Stick(358, 0.2f);
		EngineLoop.RunSeconds(0.1f);
		Scene.Stick(2, 0.2f);
		EngineLoop.RunSeconds(0.1f);
		Assert.InRange(player.Angle, 0, 360);
		Assert.InRange(Mathf.DeltaAngle(player.Angle, 0), -3, 3);

		// Class 4's secondary, the Beretta SO5: 4 pellets a shot, each from the muzzle, so none gets
		// past the thick wall to bot 5.
		Scene.Tap("ActWeapon");
		Scene.Stick(270, 0.2f);
		for(int shot = 0; shot < 6; shot ++) {
			Scene.Tap("ActFire");
			EngineLoop.RunSeconds(0.15f);
		}
		Assert.NotNull(controller.LocalPlayer);
		Assert.True(controller.RemoteUnits.ContainsKey(5));
		Assert.Equal(0, sim.Score);
		Assert.Empty(EngineLoop.Errors);
	}

	[Fact]
	public void AGrenadeBlastKillsABotInTheOpenAndSparesOneBehindAWall() {
		Mission(3);
		// Thrown up from the start: it lands at (2000, 3480), 420 from bot 3 and 600 from bot 4 behind the wall.
		Scene.Tap("ActGrenade");
		EngineLoop.RunSeconds(0.7f);
		Assert.NotNull(controller.LocalPlayer);
		Assert.Equal(new[] { 2, 4 }, new List<int>(controller.RemoteUnits.Keys).ToArray());
		Assert.Equal(100, sim.Score);
		Assert.Empty(EngineLoop.Errors);
	}

	// The peer: the server side of the datagram format at the top of src/GameStream.cs.
	UdpClient peer;
	IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
	byte[] key;

	static byte[] Sign(byte[] payload, byte[] key) {
		List<byte> signed = new List<byte>(payload);
		signed.AddRange(key);
		return System.Security.Cryptography.SHA1.HashData(signed.ToArray())[..8];
	}

	/// <summary>
	/// Runs frames until the client sends a datagram that wanted accepts; each one must carry its signature.
	/// </summary>
	byte[] Receive(System.Func<byte[], bool> wanted) {
		for(int frame = 0; frame < 120; frame ++) {
			EngineLoop.Step();
			System.Threading.Thread.Sleep(2);
			while(peer.Available > 0) {
				byte[] datagram = peer.Receive(ref client);
				byte[] payload = datagram[8..];
				Assert.Equal(Sign(payload, key), datagram[..8]);
				if(wanted(payload)) return payload;
			}
		}
		throw new Xunit.Sdk.XunitException("no such datagram");
	}

	void Send(params byte[] records) {
		byte[] payload = new byte[] { 0, 0, 3, 232 }.Concat(records);
		peer.Send(Sign(payload, key).Concat(payload), 8 + payload.Length, client);
		System.Threading.Thread.Sleep(50);
	}

	[Fact]
	public void GameStreamPlaysServerRecordsSendsClassUnitAndShotsUntilAcknowledgedAndLeavesASilentLink() {
		Lobby();
		peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		gateway.GameServer = "127.0.0.1:" + ((IPEndPoint) peer.Client.LocalEndPoint).Port;
		key = Encoding.UTF8.GetBytes(controller.GetPlayerKey());
		GameObject level = Resources.Load<GameObject>("Levels/Level_1");
		AudioSource ambient = (AudioSource) Make("Ambient", typeof(AudioSource), level, Vector2.zero).GetComponent(typeof(AudioSource));
		ambient.clip = new AudioClip();
		Resources.Register("Levels/Level_1", level);
		Scene.Tap("Button_Play");
		byte[] hello = Receive(p => true);
		Assert.Equal(new byte[] { 1, 0 }.Concat(Encoding.UTF8.GetBytes(game.PsAgent)), hello);

		// Welcome (id 7, game "g1"), mode 1 on level 1 ending at 61 s, state 3: entering the match keeps
		// the level's sounds playing.
		Send(1, 7, 2, (byte) 'g', (byte) '1', 2, 0, 0, 238, 96, 1, 1, 3, 0, 3);
		Scene.Tap("GameClassItem_1");
		GameStream stream = (GameStream) controller.GetComponent(typeof(GameStream));
		Assert.Equal((8, 3, 7, "g1"), (game.CurrentState, controller.GameState, stream.PlayerId, stream.GameId));
		Assert.True(((AudioSource) GameObject.Find("Ambient").GetComponent(typeof(AudioSource))).isPlaying);
		Assert.Equal(new byte[] { 2, 9, 1, 0, 0, 0 }, Receive(p => p.Length > 1 && p[1] == 9)[..6]);

		// A frame: the own unit spawned at (2000, 1000) with 100 health, unit 5 at (6000, 1000).
		Send(4, 6, 0, 1, 1, 0, 0, 0, 0, 0, 2, 0, 0, 100, 0, 0, 1, 7, 208, 3, 232, 9, 5, 0, 2, 1, 0, 0, 0, 0, 23, 112, 3, 232, 0, 10);
		EngineLoop.Step();
		Assert.Equal(new Vector2(2000, 1000), controller.LocalPlayer.Position);
		Assert.Equal(new Vector2(6000, 1000), controller.RemoteUnits[5].Position);
		Assert.Equal(new byte[] { 2, 10, 0, 0, 7, 208, 3, 232, 0 }, Receive(p => p.Length > 1 && p[1] == 10)[..9]);

		// A kill of unit 5 by the player.
		Send(11, 5, 7, 2, 0, 23, 112, 3, 232);
		EngineLoop.Step();
		Assert.False(controller.RemoteUnits.ContainsKey(5));

		// One shot up: a batch of one angle (tag 11); once acknowledged it is not sent again.
		Scene.Tap("ActFire");
		byte[] shot = Receive(p => p.Length > 11 && p[9] == 11);
		Send(27, 1, shot[10]);
		while(peer.Available > 0) peer.Receive(ref client);
		byte[] next = Receive(p => true);
		Assert.True(next.Length == 9 || next[9] < 11 || next[9] > 22);

		// Silence: the link is lost after 5 s (-1), and left after 5 s more (-2), to the lobby.
		EngineLoop.RunSeconds(6);
		Assert.Equal((8, -1), (game.CurrentState, controller.GameState));
		Assert.Equal("hidden False", Scene.Print("GameConnecting"));
		EngineLoop.RunSeconds(5);
		Assert.Equal(6, game.CurrentState);
		Assert.Empty(EngineLoop.Errors);
	}
}

static class Bytes {
	public static byte[] Concat(this byte[] first, byte[] second) {
		List<byte> all = new List<byte>(first);
		all.AddRange(second);
		return all.ToArray();
	}
}
