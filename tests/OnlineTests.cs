using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Online matches: the game's client (stubs/Host's scene) and a second player that the test plays through the
/// datagram format of src/GameStream.cs join the game server stand-in, which the gateway stand-in names.
/// </summary>
public class OnlineTests : IDisposable {
	/// <summary>
	/// The second player: it sends its class until it is spawned, then its position (and Body) every pump.
	/// </summary>
	class Peer : IDisposable {
		readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		readonly byte[] key;
		public int X = 4000, Y = 6144;
		public List<byte> Body = new List<byte>();
		/// <summary>
		/// Every record received: its tag and its fields.
		/// </summary>
		public List<(int tag, byte[] fields)> Records = new List<(int, byte[])>();

		public Peer(int port, GatewayServer.Account account, string keyText = null) {
			key = Encoding.UTF8.GetBytes(keyText ?? account.UserId + account.Agent);
			socket.Connect(IPAddress.Loopback, port);
			List<byte> hello = new List<byte> { 1, 1 };
			hello.AddRange(Encoding.UTF8.GetBytes(account.Agent));
			Send(hello);
		}

		public void Dispose() => socket.Dispose();

		void Send(List<byte> payload) {
			byte[] signed = payload.ToArray();
			byte[] data = new byte[8 + signed.Length];
			SHA1.HashData([.. signed, .. key]).AsSpan(0, 8).CopyTo(data);
			signed.CopyTo(data, 8);
			socket.Send(data, data.Length);
		}

		public List<byte[]> All(int tag) => Records.FindAll(r => r.tag == tag).ConvertAll(r => r.fields);

		public void Pump() {
			List<byte> state = new List<byte> { 2 };
			if(All(6).Count == 0) state.AddRange(new byte[] { 9, 2, 0, 0, 0 });
			else state.AddRange(new byte[] { 10, 0, 0, (byte) (X / 256), (byte) (X % 256), (byte) (Y / 256), (byte) (Y % 256), 0 });
			state.AddRange(Body);
			Body.Clear();
			Send(state);
			while(socket.Available > 0) {
				IPEndPoint from = null;
				byte[] d = socket.Receive(ref from);
				for(int at = 12; at < d.Length; ) {
					int tag = d[at ++];
					int length = tag switch {
						1 => 2 + d[at + 1], 2 => 6, 3 => 2, 5 => 3 + d[at + 2], 6 => 19, 7 => 6 + d[at + 5],
						8 => 3 + 4 * d[at] * (d[at + 1] + d[at + 2]), 9 => 13, 14 => 4 + d[at + 3], 15 => 2, 27 => 2, _ => 0
					};
					Records.Add((tag, d[at..(at + length)]));
					at += length;
				}
			}
		}
	}

	readonly GatewayServer gateway = new GatewayServer();
	readonly GameServer server;
	Game game;
	GameController controller;
	Peer peer;

	public OnlineTests() {
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "online-test-" + Guid.NewGuid().ToString("N"));
		gateway.Start(0);
		server = new GameServer(gateway);
	}

	public void Dispose() {
		peer?.Dispose();
		server.Stop();
		gateway.Stop();
	}

	GatewayServer.Account Account(string name, out string key) {
		key = gateway.AddAccount(Guid.NewGuid().ToString("N").Substring(0, 24), name);
		return gateway.Accounts[key];
	}

	/// <summary>
	/// Runs the scene and the peer about in real time, so that the server's ticks keep pace, for the given
	/// seconds or until done holds (which it then must).
	/// </summary>
	void Run(float seconds, Func<bool> done = null) {
		for(float run = 0; run < seconds && !(done?.Invoke() ?? false); run += 0.1f) {
			EngineLoop.RunSeconds(0.1f);
			peer?.Pump();
			Thread.Sleep(100);
		}
		Assert.Empty(EngineLoop.Errors);
		if(done != null) Assert.True(done());
	}

	/// <summary>
	/// The client starts from its account with chat on, plays from the lobby and takes class 1.
	/// </summary>
	void Join(int roundTime) {
		server.RoundTime = roundTime;
		server.BreakTime = 4000;
		server.ReloadTime = 1000;
		gateway.GameServer = "127.0.0.1:" + server.Start(0);
		Account("Tester", out string key);
		Storage.Add("project_account", key);
		game = Scene.Build(gateway.Url);
		Run(3, () => game.CurrentState == 6);
		controller = (GameController) GameObject.Find("GameController").GetComponent(typeof(GameController));
		game.UserSettings["c_on"] = "1";
		Scene.Tap("Button_Play");
		Run(3, () => game.CurrentState == 8 && controller.GameState == 3);
		Scene.Tap("GameClassItem_1");
		Run(3, () => controller.LocalPlayer != null);
	}

	int ClientId => ((GameStream) controller.GetComponent(typeof(GameStream))).PlayerId;

	static List<string> Texts(string under, string name = null) {
		List<string> texts = new List<string>();
		foreach(Component text in GameObject.Find(under).GetComponentsInChildren(typeof(Text), true))
			if(name == null || text.gameObject.name == name) texts.Add(((Text) text).text);
		return texts;
	}

	[Fact]
	public void TwoPlayersSeeEachOtherAndTradeShotsChatNamesAndStats() {
		Join(60000);
		peer = new Peer(server.Port, Account("Peer", out _));
		using(Peer stranger = new Peer(server.Port, Account("Stranger", out _), "wrong key")) {
			Run(3, () => peer.All(6).Count > 0);
			stranger.Pump();
			Assert.Empty(stranger.Records);
		}
		int peerId = peer.All(1)[0][0];
		Assert.NotEqual(ClientId, peerId);
		Assert.Contains(peer.All(3), f => f[1] == 3);
		Assert.Equal(new byte[] { 1, 1 }, peer.All(2)[0][4..]);

		// Each sees the other where it walks.
		Run(3, () => controller.RemoteUnits.ContainsKey(peerId) && controller.RemoteUnits[peerId].Position.Equals(new Vector2(4000, 6144)));
		peer.X = 5000;
		Scene.Stick(90, 1);
		Run(1);
		Scene.StickOff();
		Run(3, () => controller.RemoteUnits[peerId].Position.Equals(new Vector2(5000, 6144)));
		Vector2 walked = controller.LocalPlayer.Position;
		Assert.True(walked.x > 2048 + 512 * ClientId + 100);
		Run(3, () => peer.All(9).FindLast(f => f[0] == ClientId) is byte[] seen && (seen[8] * 256 + seen[9], seen[10] * 256 + seen[11]) == ((int) walked.x, (int) walked.y));

		// A shot batch from the peer plays on the client and is acknowledged; the client's reach the peer.
		peer.Body.AddRange(new byte[] { 12, 7, 63, 63 });
		ZoneElement shooter = controller.RemoteUnits[peerId].Element;
		Run(3, () => peer.All(27).Exists(f => f[0] == 1 && f[1] == 7) && shooter.Timer > 0 && shooter.ShotQueue.Count == 0);
		Scene.Hold("ActFire");
		Run(0.5f);
		Scene.Release("ActFire");
		Run(3, () => peer.All(14).Exists(f => f[0] == ClientId && f[2] == 1 && f[3] >= 1));

		// A reload ends ReloadTime after it starts.
		IASO player = controller.LocalPlayer;
		Assert.True(player.PrimaryAmmo < player.PrimaryCapacity);
		Scene.Tap("ActReload");
		Run(0.5f);
		Assert.True(player.PrimaryAmmo < player.PrimaryCapacity);
		Run(3, () => player.PrimaryAmmo == player.PrimaryCapacity);

		// Chat both ways, with the names that the server gives.
		Scene.Type("Input_Chat", "hello");
		byte[] text = Encoding.Unicode.GetBytes("hi");
		peer.Body.AddRange(new byte[] { 5, (byte) (text.Length + 3), 4 });
		peer.Body.AddRange(text);
		Run(3, () => Texts("ChatBuffer").Exists(t => t.EndsWith("Peer</color>: hi")) && Texts("ChatBuffer").Exists(t => t.EndsWith("Tester</color>: hello")));
		Assert.Contains(peer.All(27), f => f[0] == 3 && f[1] == 4);
		// The client sends only its first queued message until the server acknowledges it.
		Scene.Type("Input_Chat", "again");
		Run(3, () => peer.All(5).Exists(f => f[0] == ClientId && Encoding.Unicode.GetString(f, 3, f[2]) == "again"));

		// The stats panel fills from the server's rows.
		Scene.Tap("ActStats");
		Run(3, () => Texts("StatList_1Team", "Name").Contains("Peer"));
		Assert.Equal("hidden False", Scene.Print("GameStats_1Team"));
		Assert.Equal("2", Scene.Print("Text_TotalPlayers"));
		Assert.Contains("Tester", Texts("StatList_1Team", "Name"));
	}

	[Fact]
	public void RoundEndShowsTheStatsThenANewRoundStartsOnTheClassChosenMeanwhileAndQuitReturnsToTheLobby() {
		Join(8000);
		Assert.Equal(3, controller.GameState);
		Scene.Tap("Button_Classes");
		Scene.Tap("GameClassItem_2");
		Run(1);
		Assert.Equal((1, game.GetWeapon(1, 1, 0).name), (controller.LocalPlayer.Character, controller.LocalPlayer.Primary.name));
		Run(8, () => controller.GameState == 2);
		Run(3, () => Scene.Print("GameStats_1Team") == "hidden False" && Texts("StatList_1Team", "Name").Contains("Tester"));
		Run(5, () => controller.GameState == 3 && controller.LocalPlayer != null);
		Assert.Equal((2, "Famas"), (controller.LocalPlayer.Character, controller.LocalPlayer.Primary.name));

		Scene.Tap("Button_Quit");
		Run(3, () => game.CurrentState == 6);
	}
}
