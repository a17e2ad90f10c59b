// Stand-in for the game's Unity scene and prefabs: the objects that Game, GameController and the sections look
// up by name, with the components they ask for (no art), and blank prefabs with the named children that the
// scripts look up. The typed input below works the named objects as a player's finger would.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene {
	/// <summary>
	/// The levels "Levels/Level_1".."Levels/Level_&lt;LevelCount&gt;" (all alike).
	/// </summary>
	public const int LevelCount = 4;

	static List<(string, GameObject)> prefabs;

	/// <summary>
	/// A fresh engine and the whole scene; the Game object carries AdBridge, Game (GATEWAY_URL = gatewayUrl)
	/// and Startup. EngineLoop.Step runs it from there.
	/// </summary>
	public static Game Build(string gatewayUrl) {
		EngineLoop.Reset();
		Resourcer.UnloadAll();
		// A new scene stands for a new process: the store that Pay keeps is made again by Game.Init.
		Pay.StoreInitialized(null, null);
		RegisterPrefabs();
		GameObject canvas = new GameObject("CanvasDPI");
		BuildSections(canvas);
		BuildHud(canvas);
		GameObject controller = new GameObject("GameController");
		controller.AddComponent<GameController>();
		// The zone counts 100 of its units to one world unit; "Content" is its content root.
		GameObject zone = Child(controller, "SpriteZone", typeof(SpriteZone));
		zone.transform.localScale = new Vector3(0.01f, 0.01f, 1);
		Child(zone, "Content");
		Child(zone, "SpriteZoneEffects", typeof(ParticleSystemGenerator));
		new GameObject("GameOverlay");
		GameObject root = new GameObject("Game");
		root.AddComponent<AdBridge>();
		Game game = root.AddComponent<Game>();
		game.GATEWAY_URL = gatewayUrl;
		root.AddComponent<Startup>();
		return game;
	}

	static void BuildSections(GameObject canvas) {
		Texts(Child(canvas, "Panel_Standby", typeof(UIPanel)), "Text_Standby");
		Buttons(Child(canvas, "Panel_Reconnect", typeof(UIPanel)), "Button_Retry");
		Buttons(Child(canvas, "Panel_Update", typeof(UIPanel)), "Button_Update");
		GameObject registration = Child(canvas, "Panel_Registration", typeof(UIPanel));
		Child(registration, "Input_Name", typeof(InputField));
		Buttons(registration, "Button_Register");
		GameObject home = Child(canvas, "Home", typeof(UIPanel));
		Texts(home, "Text_PlayersOnline", "Text_Version", "Text_DataTransfer", "Text_Stats");
		Buttons(home, "Button_Stars", "Button_Booster", "Button_Play");
		for(int mission = 1; mission <= 20; mission ++) Buttons(home, "Mission_" + mission);
		GameObject stars = Child(home, "Shop_Stars", typeof(UIPanel));
		GameObject booster = Child(home, "Shop_Booster", typeof(UIPanel));
		Texts(stars, "Shop_Stars_Status");
		Texts(booster, "Shop_Booster_Status");
		for(int product = 1; product <= 4; product ++) {
			Buttons(stars, "Buy_stars" + product);
			Buttons(booster, "Buy_booster" + product);
		}
	}

	static void BuildHud(GameObject canvas) {
		GameObject status = Child(canvas, "GameStatus", typeof(UISwitch));
		Texts(status, "Chat_Alert", "GameHP", "GameTime", "MissionStatus");
		Images(status, "BombStatus");
		Child(status, "Input_Chat", typeof(InputField));
		Child(status, "ChatBuffer");
		Child(Child(status, "GameHP_Block", typeof(Image)), "GameHP_Level", typeof(RectTransform), typeof(Image));
		Buttons(status, "Button_Share", "Button_Classes", "Button_Quit", "Button_Chat");
		GameObject group = Child(status, "Group_1Team");
		Images(group, "ModeIcon");
		Texts(group, "Team_Position_Text", "Team_Score_Text", "Team_Players_Text");
		group = Child(status, "Group_2Teams");
		Images(group, "ModeIcon", "Team1_Score", "Team1_Players", "Team2_Score", "Team2_Players");
		Texts(group, "Team1_Score_Text", "Team1_Players_Text", "Team2_Score_Text", "Team2_Players_Text");

		GameObject controls = Child(canvas, "GameControls", typeof(UISwitch));
		Texts(controls, "Act_Title", "AmmoText");
		Child(Child(controls, "Act_Progress"), "Act_ProgressBar");
		Child(controls, "AmmoReloading");
		Images(controls, "AmmoLine");
		Buttons(controls, "ActGrenade", "ActEquipment", "ActFire", "ActWeapon", "ActReload", "ActStats");
		Child(controls, "Joystick", typeof(Joystick));

		GameObject stats = Child(canvas, "GameStats_1Team", typeof(UISwitch), typeof(Image), typeof(UIButton));
		Images(stats, "ModeIcon", "WinnerIcon");
		Texts(stats, "Text_Score", "Text_TotalPlayers");
		StatList(stats, "StatList_1Team");
		stats = Child(canvas, "GameStats_2Teams", typeof(UISwitch), typeof(Image), typeof(UIButton));
		Images(stats, "ModeIcon", "WinnerIcon1", "WinnerIcon2");
		Texts(stats, "Text_Score1", "Text_Score2", "Text_Players1", "Text_Players2");
		StatList(stats, "StatList_2Teams");

		GameObject classes = Child(canvas, "GameClasses", typeof(UIFitter));
		Buttons(classes, "ButtonClose", "SelectTeam_0", "SelectTeam_1", "SelectTeam_2");
		Texts(classes, "InfoTitle", "GameID");
		Images(classes, "TeamCheck_0", "TeamCheck_1", "TeamCheck_2");
		for(int slot = 1; slot <= 4; slot ++) {
			Buttons(classes, "GameClassItem_" + slot);
			Texts(classes, "GameClassName_" + slot);
			Images(classes, "GameClassWeapon_" + slot, "GameClassBg_" + slot);
		}
		Child(Child(classes, "InfoBar"), "GameID_Input", typeof(InputField));
		Child(classes, "TeamSelect", typeof(UISwitch));
		Child(classes, "SubBar", typeof(UISwitch));
		Child(canvas, "GameConnecting", typeof(UISwitch));
		Buttons(Child(canvas, "GameStats_MissionFailed", typeof(UIFitter)), "MissionFailed_Replay");
		GameObject complete = Child(canvas, "GameStats_MissionComplete", typeof(UIFitter));
		Texts(complete, "MissionComplete_Time", "MissionComplete_Score");
		Buttons(complete, "MissionComplete_Replay");
		Texts(Child(Child(canvas, "EarnedStars", typeof(UIPanel)), "EarnedStarsButton", typeof(Image), typeof(UIButton)), "EarnedStarsValue");
	}

	/// <summary>
	/// A UIList reads its group "group" from a child of that name.
	/// </summary>
	static void StatList(GameObject parent, string name) {
		Child(Child(parent, name, typeof(UIList)), "group");
	}

	static void RegisterPrefabs() {
		prefabs = new List<(string, GameObject)>();
		// Element prefabs are in world units (the zone keeps their world scale): a unit's radius is 60 zone units.
		GameObject character = Prefab("Character", typeof(SpriteRenderer), typeof(SpriteAnimator), typeof(CircleCollider2D));
		((CircleCollider2D) character.GetComponent(typeof(CircleCollider2D))).radius = 0.6f;
		Child(character, "weapon", typeof(SpriteRenderer));
		Child(character, "icon", typeof(SpriteRenderer));
		Child(Child(character, "rotor", typeof(SpriteRenderer)), "muzzle", typeof(SpriteRenderer));
		Prefab("KilledCharacter", typeof(SpriteRenderer), typeof(SpriteAnimator));
		foreach(string name in new string[] {"Library/BASE1", "Library/BASE2"}) {
			GameObject bas = Prefab(name, typeof(SpriteRenderer));
			foreach(string part in new string[] {"flag", "bomb", "cross"}) Child(bas, part, typeof(SpriteRenderer));
		}
		foreach(string name in new string[] {"Library/GPO_BOMB", "Library/GPO_FLAG"}) Child(Prefab(name, typeof(SpriteRenderer)), "object", typeof(SpriteRenderer));
		foreach(string name in new string[] {"Library/PO_Health1", "Library/PO_Health2", "Library/PO_Landmine1", "Library/PO_Landmine2", "FX/ThrowGrenade"}) Prefab(name, typeof(SpriteRenderer));
		Prefab("UI/ChatMessage", typeof(Text));
		Texts(Prefab("UI/StatItem_T1", typeof(Image)), StatTexts);
		GameObject item = Prefab("UI/StatItem_T2");
		Texts(Child(item, "Team1", typeof(Image)), StatTexts);
		Texts(Child(item, "Team2", typeof(Image)), StatTexts);
		for(int id = 1; id <= LevelCount; id ++) Level(id);
		// Registered last: a registered object leaves the scene with the children it has then.
		foreach((string path, GameObject prefab) in prefabs) Resources.Register(path, prefab);
	}

	static readonly string[] StatTexts = {"Name", "Rank", "Score", "Kills", "Deaths"};

	/// <summary>
	/// A 12 x 4 block level (24576 x 8192 zone units): two walls on LevelObjects, the bases, and the
	/// checkpoints "cp#1".."cp#4" around the middle wall, each joined to its neighbours.
	/// </summary>
	static void Level(int id) {
		GameObject level = Prefab("Levels/Level_" + id, typeof(Level));
		Wall(level, "1_wall_1", new Vector2(12288, 4096), new Vector2(1024, 3072));
		Wall(level, "1_wall_2", new Vector2(6144, 2048), new Vector2(2048, 512));
		Child(level, "BASE1").transform.localPosition = new Vector3(2048, 4096, 0);
		Child(level, "BASE2").transform.localPosition = new Vector3(22528, 4096, 0);
		GameObject checkpoints = Child(level, "Checkpoints", typeof(Checkpoints));
		Vector2[] points = {new Vector2(8192, 1024), new Vector2(16384, 1024), new Vector2(16384, 7168), new Vector2(8192, 7168)};
		for(int point = 0; point < points.Length; point ++) {
			GameObject checkpoint = Child(checkpoints, "cp#" + (point + 1), typeof(CircleCollider2D));
			checkpoint.transform.localPosition = points[point];
			((CircleCollider2D) checkpoint.GetComponent(typeof(CircleCollider2D))).radius = 300;
		}
		Resources.Register("Levels/Connections/Level_" + id, new TextAsset("1,2,4;2,1,3;3,2,4;4,3,1"));
	}

	static void Wall(GameObject level, string name, Vector2 position, Vector2 size) {
		GameObject wall = Child(level, name, typeof(BoxCollider2D));
		wall.layer = LayerMask.NameToLayer("LevelObjects");
		wall.transform.localPosition = position;
		((BoxCollider2D) wall.GetComponent(typeof(BoxCollider2D))).size = size;
	}

	static GameObject Prefab(string path, params Type[] components) {
		GameObject prefab = Child(null, path.Substring(path.LastIndexOf('/') + 1), components);
		prefabs.Add((path, prefab));
		return prefab;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components) {
		GameObject child = new GameObject(name);
		if(parent) child.transform.SetParent(parent.transform, false);
		foreach(Type type in components) child.AddComponent(type);
		return child;
	}

	static void Texts(GameObject parent, params string[] names) { foreach(string name in names) Child(parent, name, typeof(Text)); }
	static void Images(GameObject parent, params string[] names) { foreach(string name in names) Child(parent, name, typeof(Image)); }
	static void Buttons(GameObject parent, params string[] names) { foreach(string name in names) Child(parent, name, typeof(Image), typeof(UIButton)); }

	// Typed input.

	static GameObject Find(string name) {
		GameObject found = GameObject.Find(name);
		if(!found) throw new ArgumentException("no object " + name);
		return found;
	}

	static void Pointer<T>(string name, Action<T, PointerEventData> action, Vector2 position) {
		PointerEventData data = new PointerEventData { position = position, pressPosition = Vector2.zero };
		foreach(Component component in Find(name).GetComponents(typeof(T))) action((T) (object) component, data);
	}

	/// <summary>
	/// A press and, a frame later, the release; then one more frame.
	/// </summary>
	public static void Tap(string button) {
		Hold(button);
		EngineLoop.Step();
		Release(button);
		EngineLoop.Step();
	}

	public static void Hold(string button) => Pointer<IPointerDownHandler>(button, (h, d) => h.OnPointerDown(d), Vector2.zero);
	public static void Release(string button) => Pointer<IPointerUpHandler>(button, (h, d) => h.OnPointerUp(d), Vector2.zero);

	/// <summary>
	/// Holds the stick pushed toward angle (degrees, 0 up, clockwise) by amount (0..1 of its reach).
	/// </summary>
	public static void Stick(float angle, float amount) {
		float radians = angle * Mathf.Deg2Rad;
		Vector2 position = new Vector2(Mathf.Sin(radians), Mathf.Cos(radians)) * amount * ((Joystick) Find("Joystick").GetComponent(typeof(Joystick))).Radius;
		Pointer<IPointerDownHandler>("Joystick", (h, d) => h.OnPointerDown(d), Vector2.zero);
		Pointer<IDragHandler>("Joystick", (h, d) => h.OnDrag(d), position);
	}

	public static void StickOff() => Release("Joystick");

	/// <summary>
	/// Sets the field's text and ends the edit (its onEndEdit listeners run).
	/// </summary>
	public static void Type(string field, string text) {
		InputField input = (InputField) Find(field).GetComponent(typeof(InputField));
		input.text = text;
		input.onEndEdit.Invoke(text);
	}

	/// <summary>
	/// A Text's or an InputField's text, else whether a UISwitch / UIFitter is hidden or a UIPanel open.
	/// </summary>
	public static string Print(string name) {
		GameObject found = Find(name);
		if(found.GetComponent(typeof(Text)) is Text text) return text.text;
		if(found.GetComponent(typeof(InputField)) is InputField input) return input.text;
		if(found.GetComponent(typeof(UIPanel)) is UIPanel panel) return "open " + panel.open;
		if(found.GetComponent(typeof(UISwitch)) is UISwitch swi) return "hidden " + swi.Hidden;
		return "active " + found.activeInHierarchy;
	}

	public static string State(Game game) {
		GameController controller = (GameController) Find("GameController").GetComponent(typeof(GameController));
		return "CurrentState " + game.CurrentState + ", GameState " + controller.GameState + ", QueueState " + game.QueueState + ", online " + controller.IsOnlineGame;
	}
}
