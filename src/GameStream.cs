// The datagrams between GameStream and the game server (the game server stand-in follows this).
//
// Link: UDP to the "host:port" entry of GAME.ServerQueue. Every datagram, both ways, starts with an
// 8-byte signature: the first 8 bytes of SHA-1(payload + key), key = UTF-8 of GetPlayerKey()
// (Session["userid"] + PsAgent); UdpConnection adds and checks it. At most 1024 bytes with the
// signature. The payloads below are plain binary: u8 = one byte; u16, i16, i32 = big-endian
// (i16/i32 signed); pos = x u16 then y u16 (level units 0..65535); angle = one byte a * 0.7085
// (degrees = b / 0.7085); text8 = u8 length then that many UTF-8 bytes.
//
// Client -> server, one of:
//   hello  [1][chatOn u8 0/1][user name: the rest, UTF-8 = GetUserName()]. Sent every 100 ms until
//          the first datagram from the server arrives. The server finds the player's key by that
//          name, and answers to the address the hello came from.
//   state  [2] followed by GameController.WriteNetworkState's body (tags 10 unit, 11-22 shots,
//          23/26 grenades, 24/25 reload, 27 equipment, 9 class, 8 stats request, 7 name request,
//          5 chat), sent every 100 ms once the server has answered.
//
// Server -> client: [server time i32, ms] then records, each a tag byte and its fields, applied
// in order. A record with an unknown tag ends the datagram; a state record that makes the
// controller leave or re-join (TrySetGameState returns true) also ends it. Send state and mode
// records before a frame (4 ... 10): states 3 and 1 clear the units.
//    1 welcome      [id u8 (own player id 1..255)][game id text8]
//    2 mode         [end time i32 (server ms)][mode u8][level u8]        SetMode
//    3 state        [state i16]                                          TrySetGameState
//    4 frame begin                                                       ResetFrameState
//    5 chat         [player u8][channel u8][length u8][UTF-16LE text]    AddChatMessage
//    6 own unit     [team][character][slot][primary][primary mod][secondary][secondary mod]
//                   [equipment][grenades][weapon lock] (all u8) [health i16][room u8]
//                   [spawn id i16 (<0: not spawned)][pos]                UpdatePlayerUnit
//    7 name         [player u8][value i32][name text8]                   SetPlayerName
//    8 stats        [columns u8][rows1 u8][rows2 u8] then rows1 + rows2 rows of columns i32 each
//                                                                        UpdateStatLists(first, second)
//    9 remote unit  [unit u8][team][character][slot][weapon][weapon mod][weapon lock] (u8)
//                   [angle][pos][visibility u8]                          UpdateRemoteUnit
//   10 frame end                                                         UpdateRemoteUnits
//   11 kill         [victim u8][killer u8][character u8][team u8][pos]   HandleKill
//   12 explosion    [kind u8][pos]                                       SpawnExplosion
//   13 grenade      [unit u8][action id u8][landing pos]                 ShowGrenadeTrail
//   14 shots        [unit u8][action id u8][slot u8][count u8][count angles]   QueueAsoShots
//   15 reload done  [slot u8][reload id u8]                              FinishReload
//   16 pickup       [kind u8][pickup id u16][owner u8][pos][team u8]     SpawnPickup
//   17 collected    [kind u8][pickup id u16]                             CollectPickup
//   18 removed      [kind u8][pickup id u16]                             RemovePickup
//   19 result       [result u8]                                          SetMissionResult
//   20 objective    [state1 u8][state2 u8]                               UpdateObjective
//   21 carrier      [team u8][carrier u8]                                RemoveObjectiveCarrier
//   22 placed       [team u8][pos]                                       PlaceObjective
//   23 act          [act u8][percent u8]                                 ShowActProgress
//   24 solo score   [score i16][position i16][players i16]               SetSoloScore
//   25 team scores  [score1 i16][players1 i16][score2 i16][players2 i16] SetTeamScores
//   26 stars        [stars u8]                                           ShowEarnedStars
//   27 ack          [kind u8 (1 shot, 2 grenade, 3 chat)][id u8]         RemoveCachedEntry
//   28 status       [text8]                                              SetMissionStatus
// A link that fails, or that brings nothing for 5 s, gives TrySetGameState(-1) once, then every
// further 5 s -2, -3, ... (each moves the controller on to the next server or the lobby).
using System.Collections.Generic;
using UnityEngine;

public class GameStream : MonoBehaviour
{
	public GameController Controller = null;
	public int PlayerId = 0;
	public string GameId = string.Empty;
	public int ServerTime = 0;
	private UdpConnection link = null;
	private byte[] hello = null;
	private bool answered = false;
	private int keyLength = 8;
	private float sendInterval = 0.1f;
	private float linkTimeout = 5f;
	private float lastReceiveTime = 0f;
	private float lastSendTime = 0f;
	private int lostState = 0;
	private Dictionary<string , int> lastIds = new Dictionary<string , int>();
	private byte[] data = null;
	private int at = 0;
	
	public virtual void Join (string server, int chatOn)
	{
		Leave();
		int split = server.LastIndexOf(":"[0]);
		ConnectionSettings target = new ConnectionSettings();
		target._1 = server.Substring(0, split);
		target._2 = Encode.AF2I(server.Substring(split + 1));
		byte[] key = System.Text.Encoding.UTF8.GetBytes(Controller.GetPlayerKey());
		List<byte> message = new List<byte>();
		message.Add(1);
		message.Add((byte) chatOn);
		message.AddRange(System.Text.Encoding.UTF8.GetBytes(Controller.GetUserName()));
		hello = message.ToArray();
		answered = false;
		lostState = 0;
		PlayerId = 0;
		GameId = string.Empty;
		lastReceiveTime = Time.unscaledTime;
		link = new UdpConnection();
		link.ChannelName = "game";
		link.Callback = OnLinkEvent;
		link.Target = target;
		link.SendKey = key;
		link.SendKeyLength = keyLength;
		link.ReceiveKey = key;
		link.ReceiveKeyLength = keyLength;
		link.Open();
	}
	
	public virtual void Leave ()
	{
		if (link != null)
		{
			link.Close();
			link = null;
		}
	}
	
	public virtual void Tick ()
	{
		UdpConnection current = link;
		int count = 0;
		// DispatchMessages hands over one message per call, so it is called a bounded number of
		// times. A callback that re-joins or leaves replaces or drops the link, which ends the loop.
		while (link != null && link == current && count < 50)
		{
			link.DispatchMessages();
			count++;
		}
		if (link == null || link != current)
		{
			return;
		}
		if (Time.unscaledTime - lastReceiveTime > linkTimeout)
		{
			// -1 once, then -2, -3 ... one step per timeout, so each differs from the state before.
			lastReceiveTime = Time.unscaledTime;
			lostState--;
			Controller.TrySetGameState(lostState);
			return;
		}
		if (Time.unscaledTime - lastSendTime >= sendInterval)
		{
			lastSendTime = Time.unscaledTime;
			if (! answered)
			{
				link.Send(hello);
			}
			else
			{
				List<byte> packet = new List<byte>();
				packet.Add(2);
				Controller.WriteNetworkState(packet);
				link.Send(packet.ToArray());
			}
		}
	}
	
	/// <summary>
	/// Ids cycle 1..255 per kind and skip ids of shot and grenade commands still pending.
	/// </summary>
	public virtual int NextId (string kind)
	{
		int id = 0;
		lastIds.TryGetValue(kind, out id);
		IASO player = Controller.LocalPlayer;
		do
		{
			id = id % 255 + 1;
		}
		while (player != null && ((kind == "shot" && player.PendingShots.ContainsKey(id)) || (kind == "grenade" && player.PendingGrenades.ContainsKey(id))));
		lastIds[kind] = id;
		return id;
	}
	
	private void OnLinkEvent (string channel, string eventName, byte[] payload)
	{
		if (eventName == "failed")
		{
			// A failed link counts as timed out at once.
			lastReceiveTime = Time.unscaledTime - linkTimeout - 1f;
		}
		else if (eventName == "receive")
		{
			lastReceiveTime = Time.unscaledTime;
			lostState = 0;
			answered = true;
			data = payload;
			at = 0;
			ServerTime = I32();
			ApplyRecords();
		}
	}
	
	/// <summary>
	/// Arguments are read left to right, in the field order of the format at the top.
	/// </summary>
	private void ApplyRecords ()
	{
		GameController controller = Controller;
		while (at < data.Length)
		{
			int tag = U8();
			if (tag == 1)
			{
				PlayerId = U8();
				GameId = Text(System.Text.Encoding.UTF8);
			}
			else if (tag == 2)
			{
				controller.SetMode(I32(), U8(), U8());
			}
			else if (tag == 3)
			{
				if (controller.TrySetGameState(I16()))
				{
					return;
				}
			}
			else if (tag == 4)
			{
				controller.ResetFrameState();
			}
			else if (tag == 5)
			{
				controller.AddChatMessage(U8(), U8(), Text(System.Text.Encoding.Unicode));
			}
			else if (tag == 6)
			{
				controller.UpdatePlayerUnit(U8(), U8(), U8(), U8(), U8(), U8(), U8(), U8(), U8(), U8(), I16(), U8(), I16(), Position());
			}
			else if (tag == 7)
			{
				controller.SetPlayerName(U8(), I32(), Text(System.Text.Encoding.UTF8));
			}
			else if (tag == 8)
			{
				int columns = U8();
				int firstCount = U8();
				int secondCount = U8();
				controller.UpdateStatLists(Rows(firstCount, columns), Rows(secondCount, columns));
			}
			else if (tag == 9)
			{
				controller.UpdateRemoteUnit(U8(), U8(), U8(), U8(), U8(), U8(), U8(), U8() / 0.7085f, Position(), U8());
			}
			else if (tag == 10)
			{
				controller.UpdateRemoteUnits();
			}
			else if (tag == 11)
			{
				controller.HandleKill(U8(), U8(), U8(), U8(), Position());
			}
			else if (tag == 12)
			{
				controller.SpawnExplosion(U8(), Position());
			}
			else if (tag == 13)
			{
				controller.ShowGrenadeTrail(U8(), U8(), Position());
			}
			else if (tag == 14)
			{
				int unitId = U8();
				int actionId = U8();
				int weaponSlot = U8();
				int count = U8();
				List<float> angles = new List<float>();
				while (angles.Count < count)
				{
					angles.Add(U8() / 0.7085f);
				}
				controller.QueueAsoShots(unitId, actionId, weaponSlot, angles);
			}
			else if (tag == 15)
			{
				controller.FinishReload(U8(), U8());
			}
			else if (tag == 16)
			{
				controller.SpawnPickup(U8(), U16(), U8(), Position(), U8());
			}
			else if (tag == 17)
			{
				controller.CollectPickup(U8(), U16());
			}
			else if (tag == 18)
			{
				controller.RemovePickup(U8(), U16());
			}
			else if (tag == 19)
			{
				controller.SetMissionResult(U8());
			}
			else if (tag == 20)
			{
				controller.UpdateObjective(U8(), U8());
			}
			else if (tag == 21)
			{
				controller.RemoveObjectiveCarrier(U8(), U8());
			}
			else if (tag == 22)
			{
				controller.PlaceObjective(U8(), Position());
			}
			else if (tag == 23)
			{
				controller.ShowActProgress(U8(), U8());
			}
			else if (tag == 24)
			{
				controller.SetSoloScore(I16(), I16(), I16());
			}
			else if (tag == 25)
			{
				controller.SetTeamScores(I16(), I16(), I16(), I16());
			}
			else if (tag == 26)
			{
				controller.ShowEarnedStars(U8());
			}
			else if (tag == 27)
			{
				controller.RemoveCachedEntry(U8(), U8());
			}
			else if (tag == 28)
			{
				controller.SetMissionStatus(Text(System.Text.Encoding.UTF8));
			}
			else
			{
				return;
			}
		}
	}
	
	private int U8 ()
	{
		return data[at++];
	}
	
	private int U16 ()
	{
		return U8() * 256 + U8();
	}
	
	private int I16 ()
	{
		return (short) U16();
	}
	
	private int I32 ()
	{
		return (U16() << 16) | U16();
	}
	
	private Vector2 Position ()
	{
		return new Vector2(U16(), U16());
	}
	
	private string Text (System.Text.Encoding encoding)
	{
		int length = U8();
		at += length;
		return encoding.GetString(data, at - length, length);
	}
	
	private List<int[]> Rows (int count, int columns)
	{
		List<int[]> rows = new List<int[]>();
		while (rows.Count < count)
		{
			int[] row = new int[columns];
			for (int index = 0; index < columns; index++)
			{
				row[index] = I32();
			}
			rows.Add(row);
		}
		return rows;
	}
}
