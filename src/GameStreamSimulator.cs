using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Offline missions in place of a server. Mission q = GAME.QueueState is row (q-1)/5+1 and
/// column (q-1)%5+1 of Game's mission table: the row is the level (Levels/Level_row, solo mode),
/// the column the number of bots, which carry weapon column-1 of their class. The player starts on
/// the first checkpoint of the level's Checkpoints, bot k on checkpoint k (cycled). Positions are
/// level units, as in GameController.
/// </summary>
public class GameStreamSimulator : MonoBehaviour
{
	private class Bot
	{
		public int id;
		public int character;
		public int weaponId;
		public WeaponData weapon;
		public Vector2 position;
		public float angle;
		public int health = 100;
		public CircleCollider2D node;
		public bool seesPlayer;
		public float nextShot;
	}
	
	public GameController Controller = null;
	public GameStream Stream = null;
	public float StartTime = 0f;
	public float EndTime = 0f;
	public bool Won = false;
	public int MissionRow = 0;
	public int MissionColumn = 0;
	public int Score = 0;
	private int phase = 0;
	private List<Bot> bots = new List<Bot>();
	private Checkpoints checkpoints = null;
	private Vector2 spawnPosition = Vector2.zero;
	// The class the player spawned with, kept until the next spawn.
	private int spawnClass = 0;
	private ClassInfo spawnClassInfo = null;
	private int health = 0;
	private int killer = 0;
	private int mines = 0;
	private int mineId = 0;
	private int reloadSlot = 0;
	private int reloadId = -1;
	private float reloadEnd = 0f;
	private int grenadeCount = 3;
	private int botSpeed = 500;
	private float botReaction = 0.6f;
	private float botAimError = 5f;
	private float hitRadius = 100f;
	private float resultDelay = 2f;
	
	/// <summary>
	/// first: a new mission from GAME.QueueState; otherwise the same one again (Replay). The round
	/// starts on the next tick, outside the ChangeState(7) that calls this.
	/// </summary>
	public virtual bool Join (bool first)
	{
		Game game = Global.GAME as Game;
		if (first)
		{
			MissionRow = (game.QueueState - 1) / game.MissionColumnCount + 1;
			MissionColumn = (game.QueueState - 1) % game.MissionColumnCount + 1;
		}
		Stream.PlayerId = 1;
		Leave();
		phase = 1;
		return MissionRow <= game.MissionRowCount;
	}
	
	public virtual void Leave ()
	{
		phase = 0;
		bots = new List<Bot>();
		reloadId = -1;
	}
	
	public virtual void Tick ()
	{
		GameController controller = Controller;
		if (phase == 1)
		{
			phase = 2;
			controller.TrySetGameState(3);
			controller.SetMode(0, 1, MissionRow);
		}
		if (phase == 2 && controller.SelectedClass > 0)
		{
			Spawn();
		}
		if (phase == 3)
		{
			Play();
		}
		else if (phase == 4 && Time.time - EndTime > resultDelay)
		{
			phase = 0;
			controller.TrySetGameState(1);
		}
	}
	
	private void Spawn ()
	{
		Game game = Global.GAME as Game;
		checkpoints = Controller.CurrentLevel.gameObject.GetComponentsInChildren(typeof(Checkpoints), true)[0] as Checkpoints;
		checkpoints.Build();
		List<CircleCollider2D> nodes = Stage.Get_CircleCollider2Ds(checkpoints.gameObject).FindAll(node => node.name.Split('#').Length == 2);
		spawnPosition = ToLevel(nodes[0].transform.position);
		spawnClass = Controller.SelectedClass;
		spawnClassInfo = Controller.SelectedClassInfo;
		for (int index = 0; index < MissionColumn; index++)
		{
			Bot bot = new Bot();
			bot.id = index + 2;
			bot.character = index % 4 + 1;
			bot.weaponId = MissionColumn - 1;
			bot.weapon = game.GetWeapon(bot.character, 1, bot.weaponId);
			bot.node = nodes[(index + 1) % nodes.Count];
			bot.position = ToLevel(bot.node.transform.position);
			bots.Add(bot);
		}
		health = 100;
		mines = 3;
		reloadId = -1;
		Score = 0;
		Won = false;
		StartTime = Time.time;
		phase = 3;
	}
	
	/// <summary>
	/// One frame: the player, then each bot walking the checkpoint connections or, seeing the
	/// player within its weapon's range, turning and firing with its weapon's delay, spread and
	/// damage (plus an aim error), then mines under bots.
	/// </summary>
	private void Play ()
	{
		GameController controller = Controller;
		controller.ResetFrameState();
		if (reloadId >= 0 && Time.time >= reloadEnd)
		{
			controller.FinishReload(reloadSlot, reloadId);
			reloadId = -1;
		}
		IASO player = controller.LocalPlayer;
		Vector2 position = spawnPosition;
		if (player != null)
		{
			position = player.Position;
		}
		Collider2D roomTrigger = Physics2D.OverlapPoint(ToWorld(position), 1 << LayerMask.NameToLayer("RoomTrigger"));
		int room = 0;
		if (roomTrigger)
		{
			room = Encode.FirstNumber(roomTrigger.transform.parent.name);
		}
		ClassInfo info = spawnClassInfo;
		controller.UpdatePlayerUnit(0, spawnClass, 1, info.primary_weapon, info.primary_mode, info.secondary_weapon, info.secondary_mode, info.equipment, grenadeCount, 0, health, room, 1, position);
		foreach (Bot bot in bots)
		{
			Vector2 offset = position - bot.position;
			bool sees = player != null && offset.magnitude <= bot.weapon.range && ! IsWallBetween(bot.position, position);
			if (sees)
			{
				bot.angle = Mathf.Atan2(offset.x, offset.y) * Mathf.Rad2Deg;
				if (! bot.seesPlayer)
				{
					bot.nextShot = Time.time + botReaction;
				}
			}
			else
			{
				Vector2 step = ToLevel(bot.node.transform.position) - bot.position;
				if (step.magnitude <= botSpeed * Time.deltaTime)
				{
					bot.position += step;
					List<CircleCollider2D> next = checkpoints.GetCheckpoints(bot.node.name);
					if (next.Count > 0)
					{
						bot.node = next[Random.Range(0, next.Count)];
					}
				}
				else
				{
					bot.position += step.normalized * botSpeed * Time.deltaTime;
					bot.angle = Mathf.Atan2(step.x, step.y) * Mathf.Rad2Deg;
				}
			}
			bot.seesPlayer = sees;
			controller.UpdateRemoteUnit(bot.id, 0, bot.character, 1, bot.weaponId, 0, 0, bot.angle, bot.position, 0);
			if (sees && Time.time >= bot.nextShot)
			{
				bot.nextShot = Time.time + bot.weapon.fireDelay * 0.001f;
				controller.QueueAsoEvent(bot.id, 1, bot.angle);
				for (int pellet = 0; pellet < bot.weapon.pellets; pellet++)
				{
					// A pellet hits when it passes within hitRadius of the player.
					float miss = Random.Range(-1f, 1f) * (bot.weapon.spread + botAimError);
					if (Mathf.Abs(miss) * Mathf.Deg2Rad * offset.magnitude < hitRadius)
					{
						health -= bot.weapon.damage;
						killer = bot.id;
					}
				}
			}
		}
		// A mine blast may kill bots (DamageBot), so the list is copied.
		foreach (Bot bot in new List<Bot>(bots))
		{
			int mine = controller.FindMineInReach(bot.position);
			if (mine >= 0)
			{
				controller.CollectPickup(1, mine);
			}
		}
		if (health <= 0)
		{
			controller.HandleKill(Stream.PlayerId, killer, spawnClass, 0, position);
		}
		controller.UpdateRemoteUnits();
		if (health <= 0 || bots.Count == 0)
		{
			Won = health > 0;
			EndTime = Time.time;
			phase = 4;
			controller.TrySetGameState(2);
		}
	}
	
	private void DamageBot (int unitId, int damage)
	{
		Bot bot = bots.Find(item => item.id == unitId);
		if (bot == null)
		{
			return;
		}
		bot.health -= damage;
		if (bot.health > 0)
		{
			return;
		}
		bots.Remove(bot);
		Score += 100;
		Controller.HandleKill(unitId, Stream.PlayerId, bot.character, 0, bot.position);
	}
	
	/// <summary>
	/// The player's shot hit bot unitId: the current weapon's damage, whatever the distance (the
	/// ray already stopped at the weapon's range).
	/// </summary>
	public virtual void ShotHitBot (int unitId, float distance)
	{
		DamageBot(unitId, Controller.LocalPlayer.Weapon.damage);
	}
	
	public virtual void BlastHitBot (int unitId, int damage)
	{
		DamageBot(unitId, damage);
	}
	
	public virtual void StartReload (int weaponSlot, int id)
	{
		IASO player = Controller.LocalPlayer;
		WeaponData weapon = (weaponSlot == 2) ? player.Secondary : player.Primary;
		reloadSlot = weaponSlot;
		reloadId = id;
		reloadEnd = Time.time + weapon.reload * 0.001f;
	}
	
	public virtual void CancelReload ()
	{
		reloadId = -1;
	}
	
	/// <summary>
	/// Equipment 6 lays a landmine at the player; the player keeps it while mines remain (3).
	/// </summary>
	public virtual bool LayMine ()
	{
		mines--;
		mineId++;
		Controller.SpawnPickup(1, mineId, Stream.PlayerId, Controller.LocalPlayer.Position, 0);
		return mines > 0;
	}
	
	/// <summary>
	/// True when a wall (layer LevelObjects) lies between the level points a and b.
	/// </summary>
	public virtual bool IsWallBetween (Vector2 a, Vector2 b)
	{
		Vector2 from = ToWorld(a);
		Vector2 line = (Vector2) ToWorld(b) - from;
		return Physics2D.Raycast(from, line.normalized, line.magnitude, 1 << LayerMask.NameToLayer("LevelObjects")).collider != null;
	}
	
	private Vector3 ToWorld (Vector2 position)
	{
		SpriteZone zone = Controller.Zone;
		return zone.transform.TransformPoint(position + (Vector2) zone.ContentRoot.localPosition);
	}
	
	private Vector2 ToLevel (Vector3 world)
	{
		SpriteZone zone = Controller.Zone;
		return (Vector2) zone.transform.InverseTransformPoint(world) - (Vector2) zone.ContentRoot.localPosition;
	}
}
