// Stand-in for the game's UDP game server, the one that the gateway's "find" answer names: rounds of the solo
// mode (1) on level 1 for the players who join, on 127.0.0.1. Datagrams: the format at the top of
// src/GameStream.cs; the client's state body is GameController.WriteNetworkState's. It checks each hello's
// signature with the player key of the gateway's account (user id + agent), hands out ids, spawns a player on
// its class, shows every player to the others where they report themselves, relays shot batches and chat,
// acknowledges commands, answers name and stats requests, ends reloads and rounds. No damage, no bots, no
// objectives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

public class GameServer {
	/// <summary>
	/// A joined player: its link, its class, what it reported last, and the records for its next frame.
	/// </summary>
	class Player {
		public int Id;
		public GatewayServer.Account Account;
		public byte[] Key;
		public IPEndPoint Address;
		public bool ChatOn;
		public int Heard;
		/// <summary>
		/// Tag 9's class bytes c0, c1, c2 and team; null before the first.
		/// </summary>
		public byte[] Class;
		public bool Spawned;
		public int SpawnId;
		/// <summary>
		/// Tag 10: the state byte (throwing + 80 * (slot - 1)), the angle byte, the room and the position.
		/// </summary>
		public int State, Angle, Room, X, Y;
		public int Grenades;
		public int ReloadSlot, ReloadId = -1, ReloadStart;
		public bool WantsStats;
		public List<byte> Records = new List<byte>();
		/// <summary>
		/// When each command (kind * 256 + id) was first taken, to take a resent one once.
		/// </summary>
		public Dictionary<int, int> Taken = new Dictionary<int, int>();
	}

	const int Mode = 1, Level = 1, Tick = 100, Silence = 5000, Remembered = 5000;
	/// <summary>
	/// The length of a round, of the break after it (state 2), and of every reload, in ms.
	/// </summary>
	public int RoundTime = 180000, BreakTime = 10000, ReloadTime = 1500;
	public int Port { get; private set; }

	GatewayServer gateway;
	UdpClient socket;
	bool stopped;
	Stopwatch clock = Stopwatch.StartNew();
	List<Player> players = new List<Player>();
	int state = 3;
	/// <summary>
	/// When the round (state 3) or the break (state 2) ends, on the server clock.
	/// </summary>
	int endTime;

	/// <summary>
	/// The players' keys come from the gateway's accounts.
	/// </summary>
	public GameServer(GatewayServer gateway) {
		this.gateway = gateway;
	}

	/// <summary>
	/// The server clock, ms: GameStream's ServerTime and SetMode's end time.
	/// </summary>
	int Now => (int) clock.ElapsedMilliseconds;

	/// <summary>
	/// Serves on 127.0.0.1:port (0: any free port), starts the first round and returns the port.
	/// </summary>
	public int Start(int port) {
		socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
		Port = ((IPEndPoint) socket.Client.LocalEndPoint).Port;
		endTime = Now + RoundTime;
		_ = ReceiveAll();
		_ = TickAll();
		return Port;
	}

	public void Stop() {
		stopped = true;
		socket.Close();
	}

	async Task ReceiveAll() {
		while(!stopped) {
			try {
				UdpReceiveResult received = await socket.ReceiveAsync();
				lock(players) Receive(received.Buffer, received.RemoteEndPoint);
			}
			catch(Exception) {
				// A closed socket, or a datagram that is not of the format.
			}
		}
	}

	async Task TickAll() {
		while(!stopped) {
			await Task.Delay(Tick);
			lock(players) Frame();
		}
	}

	/// <summary>
	/// A datagram from a player's address is checked with its key; from a new address, only a hello is taken,
	/// with the key of the account whose agent the hello names.
	/// </summary>
	void Receive(byte[] data, IPEndPoint from) {
		byte[] payload = data[8..];
		Player player = players.Find(p => p.Address.Equals(from));
		GatewayServer.Account account = player?.Account;
		if(account == null && payload[0] == 1) {
			string name = Encoding.UTF8.GetString(payload, 2, payload.Length - 2);
			lock(gateway.Accounts) foreach(GatewayServer.Account known in gateway.Accounts.Values) if(known.Agent == name) account = known;
		}
		if(account == null) return;
		byte[] key = Encoding.UTF8.GetBytes(account.UserId + account.Agent);
		if(!Signature(payload, key).AsSpan().SequenceEqual(data.AsSpan(0, 8))) return;
		if(player == null) {
			int id = 1;
			while(players.Exists(p => p.Id == id)) id ++;
			player = new Player { Id = id, Account = account, Key = key, Address = from };
			players.Add(player);
		}
		player.Heard = Now;
		if(payload[0] == 1) {
			// The welcome answers every hello: the client sends them until one arrives.
			player.ChatOn = payload[1] == 1;
			List<byte> welcome = new List<byte>();
			Put(welcome, Now, 4);
			welcome.Add(1);
			welcome.Add((byte) player.Id);
			Text(welcome, Encoding.UTF8.GetBytes("local"));
			welcome.Add(3);
			Put(welcome, state, 2);
			welcome.Add(2);
			Put(welcome, endTime, 4);
			welcome.Add(Mode);
			welcome.Add(Level);
			Send(player, welcome);
		}
		else if(payload[0] == 2) Read(player, payload);
	}

	/// <summary>
	/// The client's body (see GameController.WriteNetworkState): every item is a tag and its fields.
	/// </summary>
	void Read(Player player, byte[] body) {
		bool reloading = false;
		for(int at = 1; at < body.Length; ) {
			int tag = body[at ++];
			if(tag == 10) {
				player.State = body[at];
				player.Angle = body[at + 1];
				player.X = body[at + 2] * 256 + body[at + 3];
				player.Y = body[at + 4] * 256 + body[at + 5];
				player.Room = body[at + 6];
				at += 7;
			}
			else if(tag >= 11 && tag <= 22) {
				// A batch of 1..5 angles (11-15 slot 1, 16-20 slot 2), or one shot that hit [target] (21, 22).
				int count = tag <= 20 ? (tag - 11) % 5 + 1 : 1, slot = tag <= 15 || tag == 21 ? 1 : 2, id = body[at];
				Ack(player, 1, id);
				if(Take(player, 1, id))
					foreach(Player other in players)
						if(other != player) {
							other.Records.AddRange(new byte[] { 14, (byte) player.Id, (byte) id, (byte) slot, (byte) count });
							other.Records.AddRange(body[(at + 1)..(at + 1 + count)]);
						}
				at += 1 + count + (tag > 20 ? 1 : 0);
			}
			else if(tag == 23 || tag == 26) {
				// A grenade (23) or smoke (26) command: [id][landing pos].
				Ack(player, 2, body[at]);
				if(Take(player, 2, body[at]) && player.Grenades > 0) player.Grenades --;
				at += 5;
			}
			else if(tag == 24 || tag == 25) {
				// Repeated while the reload runs; it ends ReloadTime after the first.
				if(player.ReloadId != body[at] || player.ReloadSlot != tag - 23) {
					player.ReloadId = body[at];
					player.ReloadSlot = tag - 23;
					player.ReloadStart = Now;
				}
				reloading = true;
				at ++;
			}
			else if(tag == 27) {
				// Equipment 6 in use: nothing to do.
			}
			else if(tag == 9) {
				if(!player.Spawned && state == 3) {
					player.Class = body[at..(at + 4)];
					player.Spawned = true;
					player.SpawnId ++;
					// The spawn points lie in a row in an open part of the host's levels.
					player.X = 2048 + 512 * (player.Id % 16);
					player.Y = 6144;
					player.State = player.Angle = player.Room = 0;
					player.Grenades = 3;
				}
				at += 4;
			}
			else if(tag == 8) player.WantsStats = true;
			else if(tag == 7) {
				Player named = players.Find(p => p.Id == body[at]);
				if(named != null) {
					player.Records.Add(7);
					player.Records.Add((byte) named.Id);
					Put(player.Records, int.Parse(named.Account.Stats["rank"]), 4);
					Text(player.Records, Encoding.UTF8.GetBytes(named.Account.Name));
				}
				at ++;
			}
			else if(tag == 5) {
				// [length = text + 3][id][UTF-16LE text], relayed to everyone with chat on, the sender too.
				int length = body[at] - 3, id = body[at + 1];
				Ack(player, 3, id);
				if(Take(player, 3, id))
					foreach(Player other in players)
						if(other.ChatOn) {
							other.Records.AddRange(new byte[] { 5, (byte) player.Id, 0 });
							Text(other.Records, body[(at + 2)..(at + 2 + length)]);
						}
				at += 2 + length;
			}
			else return;
		}
		if(!reloading) player.ReloadId = -1;
	}

	void Ack(Player player, int kind, int id) {
		player.Records.AddRange(new byte[] { 27, (byte) kind, (byte) id });
	}

	bool Take(Player player, int kind, int id) {
		int taken;
		if(player.Taken.TryGetValue(kind * 256 + id, out taken) && Now - taken < Remembered) return false;
		player.Taken[kind * 256 + id] = Now;
		return true;
	}

	/// <summary>
	/// Every tick: silent players leave, the round or the break ends when its time is up, and each player gets
	/// a frame with its own unit, the others' units and the records gathered for it.
	/// </summary>
	void Frame() {
		int now = Now;
		players.RemoveAll(p => now - p.Heard > Silence);
		List<byte> head = new List<byte>();
		if(now >= endTime) {
			// 3 (the round) and 2 (the break) take turns.
			state = 5 - state;
			endTime = now + (state == 3 ? RoundTime : BreakTime);
			head.Add(3);
			Put(head, state, 2);
			if(state == 3) {
				// State 3 clears the units: every player spawns again when its class comes.
				foreach(Player player in players) player.Spawned = false;
				head.Add(2);
				Put(head, endTime, 4);
				head.Add(Mode);
				head.Add(Level);
			}
		}
		foreach(Player player in players) {
			List<byte> frame = new List<byte>();
			Put(frame, now, 4);
			frame.AddRange(head);
			frame.Add(4);
			if(player.Spawned) {
				byte[] c = player.Class;
				frame.AddRange(new byte[] { 6, 0, (byte) (c[0] % 12), (byte) (player.State / 80 + 1), (byte) (c[1] % 15), (byte) (c[1] / 15), (byte) (c[2] % 15), (byte) (c[2] / 15), (byte) (c[0] / 12), (byte) player.Grenades, 0 });
				Put(frame, 100, 2);
				frame.Add((byte) player.Room);
				Put(frame, player.SpawnId, 2);
				Put(frame, player.X, 2);
				Put(frame, player.Y, 2);
			}
			foreach(Player other in players)
				if(other != player && other.Spawned) {
					byte[] c = other.Class;
					byte weapon = other.State / 80 == 1 ? c[2] : c[1];
					frame.AddRange(new byte[] { 9, (byte) other.Id, 0, (byte) (c[0] % 12), (byte) (other.State / 80 + 1), (byte) (weapon % 15), (byte) (weapon / 15), (byte) (other.State % 80), (byte) other.Angle });
					Put(frame, other.X, 2);
					Put(frame, other.Y, 2);
					frame.Add((byte) (other.Room > 0 ? 1 : 0));
				}
			if(player.ReloadId >= 0 && now - player.ReloadStart >= ReloadTime) frame.AddRange(new byte[] { 15, (byte) player.ReloadSlot, (byte) player.ReloadId });
			if(player.WantsStats) {
				// Solo: everyone in the first list; a row is { player id, score, kills, deaths }.
				player.WantsStats = false;
				frame.AddRange(new byte[] { 8, 4, (byte) players.Count, 0 });
				foreach(Player row in players) {
					Put(frame, row.Id, 4);
					Put(frame, 0, 12);
				}
			}
			frame.AddRange(player.Records);
			player.Records.Clear();
			frame.Add(10);
			Send(player, frame);
		}
	}

	/// <summary>
	/// The datagram: the first 8 bytes of SHA-1(payload + key), then the payload (UdpConnection's signing).
	/// </summary>
	void Send(Player player, List<byte> payload) {
		byte[] data = new byte[8 + payload.Count];
		Signature(payload.ToArray(), player.Key).AsSpan(0, 8).CopyTo(data);
		payload.CopyTo(data, 8);
		socket.Send(data, data.Length, player.Address);
	}

	static byte[] Signature(byte[] payload, byte[] key) {
		byte[] signed = new byte[payload.Length + key.Length];
		payload.CopyTo(signed, 0);
		key.CopyTo(signed, payload.Length);
		return SHA1.HashData(signed)[..8];
	}

	/// <summary>
	/// value, big-endian, in the given number of bytes (more than 4: zeros first).
	/// </summary>
	static void Put(List<byte> data, int value, int bytes) {
		for(int index = bytes - 1; index >= 0; index --) data.Add((byte) (index < 4 ? value >> (8 * index) : 0));
	}

	static void Text(List<byte> data, byte[] text) {
		data.Add((byte) text.Length);
		data.AddRange(text);
	}
}
