/*
 * Runs one match on the client. RunStartup caches UI references and physics layer masks once.
 * StartController resets per-match state and joins a game. Frame then runs every tick: it moves
 * and animates units and ticks either GameStream (online) or GameStreamSimulator (offline). Public
 * methods such as TrySetGameState, SetMode, ResetFrameState, UpdatePlayerUnit, UpdateRemoteUnit
 * and UpdateRemoteUnits take match state in, and WriteNetworkState writes the local player's state
 * and pending commands out as bytes. Sprites live in a SpriteZone whose sorting orders come from y
 * through depthScale. GameState and gameMode gate most behaviour: input acts only in state 3, mode
 * 1 is solo, and modes 3 and 4 add bomb and flag objectives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public partial class GameController : MonoBehaviour
{
	/// <summary>
	/// Set from Global.GAME in RunStartup. Every UI root, user setting, session value and state
	/// change is reached through it, so no other method works before RunStartup has run.
	/// </summary>
	private Game GAME;
	private GameStream gameStream = null;
	private GameStreamSimulator streamSimulator = null;
	public SpriteZone Zone = null;
	private ParticleSystemGenerator particles = null;
	private GameOverlay overlay = null;
	private Joystick joystick = null;
	private UIButton fireButton = null;
	public bool IsOnlineGame = false;
	/// <summary>
	/// Degrees of aim turn per unit of the fire button's sideways drag, applied in
	/// UpdateLocalPlayer while the button is pressed.
	/// </summary>
	private float dragTurnSpeed = 10f;
	/// <summary>
	/// How many WriteNetworkState calls a pending shot or grenade command is written in. command[0]
	/// counts the writes, and the command is dropped once that count reaches this limit.
	/// </summary>
	private int commandResendLimit = 5;
	/// <summary>
	/// While this many shot commands are pending, QueueShot and QueueHitShot return false, and
	/// TryFire then retries 50 ms later instead of after the weapon's fire delay.
	/// </summary>
	private int maxPendingCommands = 4;
	/// <summary>
	/// The local player may only step to targets closer than this to serverPosition, which
	/// UpdatePlayerUnit refreshes. A step beyond it is simply not applied.
	/// </summary>
	private float maxMoveDistance = 1530f;
	/// <summary>
	/// Radius, in world units, of the circle cast in UpdateLocalPlayer that stops or deflects
	/// movement at LevelObjects colliders.
	/// </summary>
	private float moveCastRadius = 0.5f;
	private float walkFrameRate = 23f;
	private float actionFrameRate = 18f;
	private float spareInterval = 60f;
	private float spareDistance = 300f;
	private float moveSpeed = 1350f;
	/// <summary>
	/// AnimateUnit smooths drawn unit positions. A gap over teleportDistance is closed at once, a
	/// gap under snapDistance is also closed at once, and anything between moves by Lerp with
	/// smoothDeltaTime times positionLerpSpeed.
	/// </summary>
	private float positionLerpSpeed = 9f;
	private float teleportDistance = 2000f;
	private float snapDistance = 30f;
	/// <summary>
	/// GetSoundVolume plays at full volume below fullVolumeDistance and falls along a square-root
	/// curve to zero at hearingDistance.
	/// </summary>
	private float fullVolumeDistance = 1000f;
	private float hearingDistance = 3400f;
	private float footstepInterval = 0.24f;
	private int footstepSoundCount = 12;
	/// <summary>
	/// Auto-aim only considers remote units within this distance of the local player, in zone
	/// units.
	/// </summary>
	private float autoAimRange = 3000f;
	/// <summary>
	/// Longest distance any shot ray counts, in zone units. GetShotVolume also fades shot sounds to
	/// zero at this distance.
	/// </summary>
	private float maxShotDistance = 8000f;
	/// <summary>
	/// Longest grenade throw in zone units. SpawnGrenadeTrail also refuses trails longer than this
	/// plus 2000.
	/// </summary>
	private float grenadeRange = 2500f;
	/// <summary>
	/// Depth, in zone units, of the probe used by TryFire and ThrowGrenade to test whether a wall
	/// is thin enough to pass through.
	/// </summary>
	private float wallProbeDistance = 200f;
	/// <summary>
	/// LoadLevel sets both. levelSize is the level's block counts times 2048. depthScale maps a y
	/// in 0..levelSize.y onto a 64000-wide range of sorting orders, from about 32000 at the bottom
	/// edge down to about -32000 at the top.
	/// </summary>
	private Vector2 levelSize = Vector2.zero;
	private float depthScale = 0f;
	public Level CurrentLevel = null;
	/// <summary>
	/// The objective elements and base elements are created by SetMode only in modes 3 and 4. The
	/// objective and base methods dereference them without null checks, so they must only run in
	/// those modes.
	/// </summary>
	private ZoneElement objective1 = null;
	private ZoneElement objective2 = null;
	private ZoneElement base1 = null;
	/// <summary>
	/// Base positions come from the level's BASE1 and BASE2 children when online, and are zero
	/// offline.
	/// </summary>
	private Vector2 base1Position = Vector2.zero;
	private ZoneElement base2 = null;
	private Vector2 base2Position = Vector2.zero;
	/// <summary>
	/// Number of server find requests JoinNextGame may send before it gives up and leaves.
	/// StartController resets findAttempts.
	/// </summary>
	private int maxFindAttempts = 3;
	private int findAttempts = 0;
	/// <summary>
	/// Last state accepted by TrySetGameState. The value -999, set on start and stop, means no
	/// state yet; ShowStatsDelayed only acts above -10, and BlastDamageRoutine stops below -10.
	/// </summary>
	public int GameState = -999;
	/// <summary>
	/// Environment.EpochTime at the last ResetFrameState. TrySetGameState(-1) leaves the match when
	/// this is more than 60 behind, and 0 means no frame has arrived yet.
	/// </summary>
	private int lastFrameEpoch = 0;
	/// <summary>
	/// Local position as of the last UpdatePlayerUnit. It anchors the maxMoveDistance check in
	/// UpdateLocalPlayer.
	/// </summary>
	private Vector2 serverPosition = Vector2.zero;
	public bool MusicStarted = false;
	public IASO LocalPlayer = null;
	/// <summary>
	/// Keyed by unit id. Each entry's element is named "ASO" plus that id, and auto-aim, TryFire
	/// and ThrowGrenade parse the id back out of collider names that start with "ASO".
	/// </summary>
	public Dictionary<int , RASO> RemoteUnits = new Dictionary<int , RASO>();
	private bool autoAimEnabled = false;
	public int SelectedClass = 0;
	/// <summary>
	/// Three bytes sent with command 9 by WriteNetworkState while no local unit exists. SelectClass
	/// packs them from the loaded ClassInfo.
	/// </summary>
	public int[] ClassStats = new int[ 3 ];
	public ClassInfo SelectedClassInfo = null;
	public int SelectedTeam = 0;
	/// <summary>
	/// Player id to { value as text, name }. SetupStatRow shows index 1 as the name and index 0 as
	/// the rank; chat and labels use index 1.
	/// </summary>
	private Dictionary<int , string[]> playerNames = new Dictionary<int , string[]>();
	/// <summary>
	/// Stat rows of int[] as passed to UpdateStatLists. They stay null until the first list
	/// arrives.
	/// </summary>
	private List<int[]> team1Stats = null;
	private List<int[]> team2Stats = null;
	private int missionResult = 0;
	/// <summary>
	/// Room number to roof renderer. SetRoofHidden fills it lazily, and it is reset whenever a
	/// level is loaded or the controller stops.
	/// </summary>
	private Dictionary<int , SpriteRenderer> roofRenderers = null;
	private AudioSource countdownSound = null;
	/// <summary>
	/// Row tints in SetupStatRow: A marks the local player's row, and B and C alternate on the
	/// other rows.
	/// </summary>
	private Color32 statColorA = new Color32( 100, 69, 161, 255 );
	private Color32 statColorB = new Color32( 85, 66, 172, 255 );
	private Color32 statColorC = new Color32( 74, 55, 165, 255 );
	private Image bombStatusImage = null;
	private Text healthText = null;
	private RectTransform healthLevel = null;
	private Image healthBlockImage = null;
	private Image healthLevelImage = null;
	private Text gameTimeText = null;
	private Text missionStatusText = null;
	private Dictionary<string , UIButton> classButtons = null;
	private Dictionary<string , Text> classTexts = null;
	private Dictionary<string , Image> classImages = null;
	private InputField gameIdInput = null;
	private UISwitch teamSelectSwitch = null;
	private UISwitch subBarSwitch = null;
	private GameObject oneTeamGroup = null;
	private Image oneTeamModeIcon = null;
	private Text oneTeamPositionText = null;
	private Text oneTeamScoreText = null;
	private Text oneTeamPlayersText = null;
	private GameObject twoTeamsGroup = null;
	private Image twoTeamsModeIcon = null;
	private Text team1ScoreText = null;
	private Text team1PlayersText = null;
	private Text team2ScoreText = null;
	private Text team2PlayersText = null;
	private Image team1ScoreImage = null;
	private Image team1PlayersImage = null;
	private Image team2ScoreImage = null;
	private Image team2PlayersImage = null;
	private Text actTitleText = null;
	private GameObject actProgress = null;
	private Transform actProgressBar = null;
	private GameObject ammoReloading = null;
	private Image ammoLine = null;
	/// <summary>
	/// Capacity the ammo line sprite was drawn for: 0 before the first draw, then 32 or 64. Caching
	/// it means the sprite is swapped only when the capacity class changes.
	/// </summary>
	private float ammoLineCapacity = 0f;
	private Text ammoText = null;
	private Image grenadeButtonImage = null;
	private Image equipmentButtonImage = null;
	private UIFitter missionFailedFitter = null;
	private UIFitter missionCompleteFitter = null;
	private Text missionTimeText = null;
	private Text missionScoreText = null;
	private Image stats1TeamImage = null;
	private Image stats2TeamsImage = null;
	private UIList oneTeamStatList = null;
	private UIListManager oneTeamStatManager = null;
	private UIList twoTeamsStatList = null;
	private UIListManager twoTeamsStatManager = null;
	private Image statsModeIcon1 = null;
	private Image winnerIcon = null;
	private Text statsScoreText = null;
	private Text statsTotalPlayersText = null;
	private Image statsModeIcon2 = null;
	private Image winnerIcon1 = null;
	private Image winnerIcon2 = null;
	private Text statsScore1Text = null;
	private Text statsScore2Text = null;
	private Text statsPlayers1Text = null;
	private Text statsPlayers2Text = null;
	private UIPanel earnedStarsPanel = null;
	private int earnedStars = 0;
	private Text earnedStarsText = null;
	private Image statsButtonImage = null;
	private Image chatButtonImage = null;
	private UIButton chatButton = null;
	private Text chatAlertText = null;
	private GameObject chatInputObject = null;
	private InputField chatInput = null;
	private Transform chatBuffer = null;
	/// <summary>
	/// Chat messages not yet confirmed, keyed by an id from gameStream.NextId, as UTF-16 bytes.
	/// SendChatMessage refuses a third one, and WriteNetworkState writes only the first key each
	/// call.
	/// </summary>
	private Dictionary<int , byte[]> outgoingMessages = new Dictionary<int , byte[]>();
	/// <summary>
	/// Id of one player seen without a name. WriteNetworkState sends it once with byte 7 and clears
	/// it, and SetPlayerName clears it when that name arrives.
	/// </summary>
	private int unknownPlayerId = 0;
	/// <summary>
	/// True while stats are wanted. WriteNetworkState appends byte 8 on every call until
	/// UpdateStatLists clears the flag.
	/// </summary>
	private bool statsRequested = false;
	private float statsReceivedTime = 0f;
	private int playerTeam = 0;
	private int playerHealth = 0;
	public float LastFireTime = 0f;
	/// <summary>
	/// -1 means no score is known yet. RefreshHud hides the score groups until the needed values
	/// are 0 or more.
	/// </summary>
	private int team1Score = -1;
	private int team1Players = -1;
	private int team2Score = -1;
	private int team2Players = -1;
	private int soloScore = -1;
	private int soloPosition = -1;
	private int soloPlayers = -1;
	private int gameMode = 0;
	private int levelId = 0;
	private int gameEndTime = 0;
	private int lastSecond = 0;
	public int CurrentRoom = 0;
	public int PreviousRoom = 0;
	/// <summary>
	/// Set by ResetFrameState and cleared by the next Frame. It tells Frame that UpdateRemoteUnit
	/// has already animated the updated remote units.
	/// </summary>
	private bool frameStateReset = false;
	private bool playerUpdated = false;
	/// <summary>
	/// Incremented by each ResetFrameState and wrapping from 9999999 back to 1. UpdateRemoteUnit
	/// stamps units with it, and UpdateRemoteUnits removes units whose stamp is stale.
	/// </summary>
	private int frameCounter = 0;
	private Sprite[] muzzleSprites = null;
	private Material neutralMaterial = null;
	private Material team1Material = null;
	private Material team2Material = null;
	/// <summary>
	/// Layer numbers and bit masks stay -1 until RunStartup resolves them by layer name.
	/// </summary>
	private int playerLayer = -1;
	private int remoteLayer = -1;
	private int roomTriggerLayer = -1;
	private int unitsAndLevelMask = -1;
	private int shotMask = -1;
	private int remoteMask = -1;
	private int levelMask = -1;
	private int roomTriggerMask = -1;
	/// <summary>
	/// Unit id to Time.unscaledTime of its last kill body. SpawnKillBody ignores a second body for
	/// the same unit within 0.5 s.
	/// </summary>
	private Dictionary<int , float> killTimes = new Dictionary<int , float>();
	/// <summary>
	/// Time.time of each accepted smoke explosion. SpawnExplosion allows at most two in any 60 s.
	/// </summary>
	private List<float> smokeTimes = new List<float>();
	/// <summary>
	/// AnimateUnit may raycast at most this many remote shots between resets of remoteRaycasts in
	/// Frame. Remote shots beyond the budget still show tracers but no impact.
	/// </summary>
	private int maxRemoteRaycastsPerFrame = 5;
	private int warmupFrames = 0;
	private int remoteRaycasts = 0;
	/// <summary>
	/// Objective state from UpdateObjective and the carrier calls. bombPlantedBy is the planting
	/// team (0 for none), flag states are compared to the last value to detect changes, and
	/// carriers are unit ids (0 for none).
	/// </summary>
	private int bombPlantedBy = 0;
	private int flag1State = 0;
	private int flag2State = 0;
	private int objective1Carrier = 0;
	private int objective2Carrier = 0;
	/// <summary>
	/// actProgressShown is set by every ShowActProgress and cleared by ResetFrameState.
	/// actProgressVisible records what is on screen, so HideActProgress only hides a bar that was
	/// not refreshed since the last frame reset.
	/// </summary>
	private bool actProgressShown = false;
	private bool actProgressVisible = false;
	/// <summary>
	/// Pickup kind (0 or 1) to pickup id to its scene object. Objects are returned to Resourcer's
	/// cache instead of destroyed.
	/// </summary>
	private Dictionary<int , Dictionary<int , GameObject>> pickups = new Dictionary<int , Dictionary<int , GameObject>>();
	/// <summary>
	/// Kill bodies are named KILL0 to KILL19 in a ring driven by killBodyIndex, so at most twenty
	/// names are ever used. ExpireKillBodies removes bodies older than killBodyLifetime seconds.
	/// </summary>
	private Dictionary<string , ZoneElement> killBodies = new Dictionary<string , ZoneElement>();
	private float killBodyLifetime = 20f;
	private int maxKillBodies = 20;
	private int killBodyIndex = 0;
	/// <summary>
	/// Grenade trail elements are named TWG0 to TWG19 in a ring. Timer grows by smoothDeltaTime
	/// times grenadeTrailSpeed, so a trail flies for about a third of a second.
	/// </summary>
	private Dictionary<string , ZoneElement> grenadeTrails = new Dictionary<string , ZoneElement>();
	private float grenadeTrailSpeed = 3f;
	private int maxGrenadeTrails = 20;
	private int grenadeTrailIndex = 0;
	/// <summary>
	/// Equipment value the extra button was last drawn for. UseExtraButton acts only when it still
	/// matches LocalPlayer.Equipment.
	/// </summary>
	private int shownEquipment = -1;
	private int maxChatMessages = 5;
	private float chatMessageLifetime = 6f;
	private float chatAlertLifetime = 10f;
	private string chatNameColor = "AEE1FFFF";
	/// <summary>
	/// Newest message first. AddChatMessage trims the list to maxChatMessages, and
	/// ExpireChatMessages removes at most the oldest one per second once it is older than
	/// chatMessageLifetime.
	/// </summary>
	private List<ChatMessage> chatMessages = new List<ChatMessage>();
	private float lastChatCleanup = 0f;
	private float chatAlertTime = 0f;
	/// <summary>
	/// Audio sources of the loaded level, kept so StopLevelSounds can silence them. The list is
	/// null when no level sounds are playing.
	/// </summary>
	private List<AudioSource> levelSounds = null;
	/// <summary>
	/// Index of the last footstep clip played. AnimateUnit redraws up to twice to avoid playing the
	/// same step twice in a row.
	/// </summary>
	private int lastFootstep = 0;
	/// <summary>
	/// Rate limits: at most maxImpactSounds impact clips and maxDamageSounds damage clips start
	/// within any 0.5 s window that begins with a played clip. The counts are the numbers of
	/// numbered clips to choose from.
	/// </summary>
	private int maxImpactSounds = 5;
	private int impactSoundCount = 18;
	private int ricochetSoundCount = 6;
	private int maxDamageSounds = 2;
	private int damageSoundCount = 17;
	private int bodyfallSoundCount = 3;
	private float impactSoundTime = 0f;
	private int impactSoundsPlayed = 0;
	private int lastImpactSound = 0;
	private float damageSoundTime = 0f;
	private int damageSoundsPlayed = 0;
	private int lastDamageSound = 0;
	
	/// <summary>
	/// Coroutine that resolves and wires every cached UI, audio, physics and zone reference once.
	/// The lifecycle methods below use these fields without null checks.
	/// </summary>
	public virtual IEnumerator RunStartup ()
	{
		GAME = (Global.GAME as Game);
		countdownSound = AudioSystem.Add("countdown");
		countdownSound.priority = 0;
		countdownSound.loop = true;
		countdownSound.volume = 1f;
		// Looping clip that UpdateObjective starts when a bomb is planted; RemoveObjectiveCarrier,
		// PlaceObjective, ResetObjectives and every reset path stop it.
		countdownSound.clip = Resourcer.GetAudioClip("Audio/Events/countdown", 1u);
		countdownSound.Stop();
		playerLayer = LayerMask.NameToLayer("IASO");
		remoteLayer = LayerMask.NameToLayer("RASO");
		roomTriggerLayer = LayerMask.NameToLayer("RoomTrigger");
		// shotMask leaves out the IASO layer, so the local player's own shot ray never hits
		// itself. remoteMask limits auto-aim to remote units, levelMask limits movement casts to
		// level geometry, and roomTriggerMask is used for room detection.
		unitsAndLevelMask = (1 << LayerMask.NameToLayer("IASO")) | (1 << LayerMask.NameToLayer("RASO")) | (1 << LayerMask.NameToLayer("LevelObjects"));
		shotMask = (1 << LayerMask.NameToLayer("RASO")) | (1 << LayerMask.NameToLayer("LevelObjects"));
		remoteMask = 1 << LayerMask.NameToLayer("RASO");
		levelMask = 1 << LayerMask.NameToLayer("LevelObjects");
		roomTriggerMask = 1 << LayerMask.NameToLayer("RoomTrigger");
		// Both stream components are always created and linked to this controller. Frame ticks
		// only the one matching IsOnlineGame.
		gameStream = gameObject.AddComponent(typeof(GameStream)) as GameStream;
		gameStream.Controller = this;
		streamSimulator = gameObject.AddComponent(typeof(GameStreamSimulator)) as GameStreamSimulator;
		streamSimulator.Controller = this;
		streamSimulator.Stream = gameStream;
		particles = ParticleSystemGeneratorComponent.Get("SpriteZoneEffects");
		joystick = JoystickComponent.Get("Joystick");
		GameObject zoneObject = Stage.FindChild(gameObject, "SpriteZone");
		Zone = zoneObject.GetComponent(typeof(SpriteZone)) as SpriteZone;
		Zone.enabled = false;
		// SetupZoneElement is registered as the zone's setup callback. It is what fills the
		// renderer, rotor, muzzle and rigidbody references that the rest of this class reads from
		// ZoneElement.
		Zone.SetSetupCallback(SetupZoneElement);
		muzzleSprites = Resourcer.GetAllSprites("FX/MuzzleSprite");
		neutralMaterial = Resourcer.GetMaterial("Materials/CharacterTeam_0", false);
		team1Material = Resourcer.GetMaterial("Materials/CharacterTeam_1", false);
		team2Material = Resourcer.GetMaterial("Materials/CharacterTeam_2", false);
		chatButton = UIButtonComponent.Get("Button_Chat");
		chatButton.AssignClickCallback(ToggleChatAlert, string.Empty);
		chatButtonImage = chatButton.gameObject.GetComponent(typeof(Image)) as Image;
		chatAlertText = Stage.Find_TextObject(GAME.GameStatusObject, "Chat_Alert", string.Empty);
		chatAlertText.enabled = false;
		chatInputObject = Stage.FindChildRecursively(GAME.GameStatusObject, "Input_Chat");
		chatInput = chatInputObject.GetComponent(typeof(InputField)) as InputField;
		// Ending an edit in the chat field sends its text. SendChatMessage empties the field and
		// ignores an empty message.
		chatInput.onEndEdit.AddListener(delegate
		{
			SendChatMessage();
		}
		);
		chatBuffer = Stage.FindChildRecursively(GAME.GameStatusObject, "ChatBuffer").transform;
		bombStatusImage = Stage.Find_ImageObject(GAME.GameStatusObject, "BombStatus", string.Empty);
		bombStatusImage.enabled = false;
		healthText = Stage.Find_TextObject(GAME.GameStatusObject, "GameHP", string.Empty);
		healthText.text = string.Empty;
		GameObject healthObject = Stage.FindChildRecursively(GAME.GameStatusObject, "GameHP_Block");
		healthBlockImage = healthObject.GetComponent(typeof(Image)) as Image;
		healthObject = Stage.FindChildRecursively(healthObject, "GameHP_Level");
		healthLevel = healthObject.GetComponent(typeof(RectTransform)) as RectTransform;
		// The health bar starts empty; SetTeamAndHealth later scales its x by health / 100.
		Vector3 levelScale = healthLevel.localScale;
		levelScale.x = 0;
		healthLevel.localScale = levelScale;
		healthLevelImage = healthObject.GetComponent(typeof(Image)) as Image;
		gameTimeText = Stage.Find_TextObject(GAME.GameStatusObject, "GameTime", string.Empty);
		gameTimeText.text = string.Empty;
		missionStatusText = Stage.Find_TextObject(GAME.GameStatusObject, "MissionStatus", string.Empty);
		missionStatusText.text = string.Empty;
		UIButtonComponent.AssignClickCallback(Stage.FindChildRecursively(GAME.GameStatusObject, "Button_Share"), HandleButton, "share");
		UIButtonComponent.AssignClickCallback(Stage.FindChildRecursively(GAME.GameStatusObject, "Button_Classes"), HandleButton, "open_classes");
		UIButtonComponent.AssignClickCallback(Stage.FindChildRecursively(GAME.GameStatusObject, "Button_Quit"), HandleButton, "quit");
		oneTeamGroup = Stage.FindChildRecursively(GAME.GameStatusObject, "Group_1Team");
		oneTeamModeIcon = Stage.Find_ImageObject(oneTeamGroup, "ModeIcon", string.Empty);
		oneTeamPositionText = Stage.Find_TextObject(oneTeamGroup, "Team_Position_Text", string.Empty);
		oneTeamScoreText = Stage.Find_TextObject(oneTeamGroup, "Team_Score_Text", string.Empty);
		oneTeamPlayersText = Stage.Find_TextObject(oneTeamGroup, "Team_Players_Text", string.Empty);
		oneTeamGroup.SetActive(false);
		twoTeamsGroup = Stage.FindChildRecursively(GAME.GameStatusObject, "Group_2Teams");
		twoTeamsModeIcon = Stage.Find_ImageObject(twoTeamsGroup, "ModeIcon", string.Empty);
		team1ScoreText = Stage.Find_TextObject(twoTeamsGroup, "Team1_Score_Text", string.Empty);
		team1PlayersText = Stage.Find_TextObject(twoTeamsGroup, "Team1_Players_Text", string.Empty);
		team2ScoreText = Stage.Find_TextObject(twoTeamsGroup, "Team2_Score_Text", string.Empty);
		team2PlayersText = Stage.Find_TextObject(twoTeamsGroup, "Team2_Players_Text", string.Empty);
		team1ScoreImage = Stage.Find_ImageObject(twoTeamsGroup, "Team1_Score", string.Empty);
		team1PlayersImage = Stage.Find_ImageObject(twoTeamsGroup, "Team1_Players", string.Empty);
		team2ScoreImage = Stage.Find_ImageObject(twoTeamsGroup, "Team2_Score", string.Empty);
		team2PlayersImage = Stage.Find_ImageObject(twoTeamsGroup, "Team2_Players", string.Empty);
		twoTeamsGroup.SetActive(false);
		actTitleText = Stage.Find_TextObject(GAME.GameControlsObject, "Act_Title", string.Empty);
		actTitleText.enabled = false;
		actProgress = Stage.FindChildRecursively(GAME.GameControlsObject, "Act_Progress");
		actProgress.SetActive(false);
		actProgressBar = Stage.FindChildRecursively(GAME.GameControlsObject, "Act_ProgressBar").transform;
		Vector3 barScale = actProgressBar.localScale;
		barScale.x = 0;
		actProgressBar.localScale = barScale;
		ammoReloading = Stage.FindChildRecursively(GAME.GameControlsObject, "AmmoReloading");
		ammoReloading.SetActive(false);
		ammoLine = Stage.Find_ImageObject(GAME.GameControlsObject, "AmmoLine", string.Empty);
		ammoText = Stage.Find_TextObject(GAME.GameControlsObject, "AmmoText", string.Empty);
		ammoText.text = string.Empty;
		classButtons = UIButtonComponent.GetAll(GAME.ClassesObject);
		classButtons["ButtonClose"].AssignClickCallback(HandleButton, "close_classes");
		classButtons["SelectTeam_0"].AssignClickCallback(SelectTeam, "0");
		classButtons["SelectTeam_1"].AssignClickCallback(SelectTeam, "1");
		classButtons["SelectTeam_2"].AssignClickCallback(SelectTeam, "2");
		classTexts = Stage.GetAll_TextObjects(GAME.ClassesObject);
		classImages = Stage.GetAll_ImageObjects(GAME.ClassesObject);
		classTexts["InfoTitle"].text = string.Empty;
		classTexts["GameID"].text = string.Empty;
		GameObject classObject = Stage.FindChildRecursively(GAME.ClassesObject, "InfoBar");
		classObject = Stage.FindChildRecursively(classObject, "GameID_Input");
		gameIdInput = classObject.GetComponent(typeof(InputField)) as InputField;
		gameIdInput.text = string.Empty;
		classObject = Stage.FindChildRecursively(GAME.ClassesObject, "TeamSelect");
		teamSelectSwitch = classObject.GetComponent(typeof(UISwitch)) as UISwitch;
		classObject = Stage.FindChildRecursively(GAME.ClassesObject, "SubBar");
		subBarSwitch = classObject.GetComponent(typeof(UISwitch)) as UISwitch;
		int slotCount = GAME.SlotCount;
		int slot = 1;
		// Every slot from 1 to GAME.SlotCount gets a click handler that passes its number as text.
		// RefreshClassItems later hides the slots beyond the unlocked count.
		while (slot <= slotCount)
		{
			classButtons["GameClassItem_" + slot].gameObject.SetActive(true);
			classButtons["GameClassItem_" + slot].AssignClickCallback(SelectClass, "" + slot);
			classTexts["GameClassName_" + slot].text = string.Empty;
			slot++;
		}
		missionFailedFitter = UIFitterComponent.Get("GameStats_MissionFailed");
		// The results fitters are unhidden here and hidden again after the three yielded frames
		// below.
		missionFailedFitter.SetHidden(false);
		UIButtonComponent.AssignClickCallback("MissionFailed_Replay", ReplayMission, string.Empty);
		missionCompleteFitter = UIFitterComponent.Get("GameStats_MissionComplete");
		missionCompleteFitter.SetHidden(false);
		UIButtonComponent.AssignClickCallback("MissionComplete_Replay", ReplayMission, string.Empty);
		missionTimeText = Stage.Find_TextObject(missionCompleteFitter.gameObject, "MissionComplete_Time", string.Empty);
		missionTimeText.text = string.Empty;
		missionScoreText = Stage.Find_TextObject(missionCompleteFitter.gameObject, "MissionComplete_Score", string.Empty);
		missionScoreText.text = string.Empty;
		oneTeamStatList = UIListComponent.Get("StatList_1Team");
		oneTeamStatManager = oneTeamStatList.Managers["group"];
		oneTeamStatManager.SetItemResource("UI/StatItem_T1");
		oneTeamStatManager.SetItemSetupCallback(SetupOneTeamStatItem);
		oneTeamStatManager.Optimized = false;
		oneTeamStatManager.FastClick = false;
		// Twelve placeholder items are added and synced. Their ids do not parse as row indices, so
		// SetupStatRow draws them blank.
		oneTeamStatManager.AddItems(new string[] {"X1", "X2", "X3", "X4", "X5", "X6", "X7", "X8", "X9", "X10", "X11", "X12"});
		oneTeamStatManager.SyncList();
		oneTeamStatList.Sync(true);
		twoTeamsStatList = UIListComponent.Get("StatList_2Teams");
		twoTeamsStatManager = twoTeamsStatList.Managers["group"];
		twoTeamsStatManager.SetItemResource("UI/StatItem_T2");
		twoTeamsStatManager.SetItemSetupCallback(SetupTwoTeamsStatItem);
		twoTeamsStatManager.Optimized = false;
		twoTeamsStatManager.FastClick = false;
		twoTeamsStatManager.AddItems(new string[] {"X1", "X2", "X3", "X4", "X5", "X6", "X7", "X8", "X9", "X10", "X11", "X12"});
		twoTeamsStatManager.SyncList();
		twoTeamsStatList.Sync(true);
		statsModeIcon1 = Stage.Find_ImageObject(GAME.Stats1TeamObject, "ModeIcon", string.Empty);
		winnerIcon = Stage.Find_ImageObject(GAME.Stats1TeamObject, "WinnerIcon", string.Empty);
		statsScoreText = Stage.Find_TextObject(GAME.Stats1TeamObject, "Text_Score", string.Empty);
		statsScoreText.text = string.Empty;
		statsTotalPlayersText = Stage.Find_TextObject(GAME.Stats1TeamObject, "Text_TotalPlayers", string.Empty);
		statsTotalPlayersText.text = string.Empty;
		statsModeIcon2 = Stage.Find_ImageObject(GAME.Stats2TeamsObject, "ModeIcon", string.Empty);
		winnerIcon1 = Stage.Find_ImageObject(GAME.Stats2TeamsObject, "WinnerIcon1", string.Empty);
		winnerIcon2 = Stage.Find_ImageObject(GAME.Stats2TeamsObject, "WinnerIcon2", string.Empty);
		statsScore1Text = Stage.Find_TextObject(GAME.Stats2TeamsObject, "Text_Score1", string.Empty);
		statsScore1Text.text = string.Empty;
		statsScore2Text = Stage.Find_TextObject(GAME.Stats2TeamsObject, "Text_Score2", string.Empty);
		statsScore2Text.text = string.Empty;
		statsPlayers1Text = Stage.Find_TextObject(GAME.Stats2TeamsObject, "Text_Players1", string.Empty);
		statsPlayers1Text.text = string.Empty;
		statsPlayers2Text = Stage.Find_TextObject(GAME.Stats2TeamsObject, "Text_Players2", string.Empty);
		statsPlayers2Text.text = string.Empty;
		earnedStarsPanel = UIPanelComponent.Get("EarnedStars");
		earnedStarsPanel.SetClosed(0f);
		GameObject starsButton = Stage.FindChild(earnedStarsPanel.gameObject, "EarnedStarsButton");
		UIButtonComponent.AssignClickCallback(starsButton, HideEarnedStars, string.Empty);
		earnedStarsText = Stage.Find_TextObject(starsButton, "EarnedStarsValue", string.Empty);
		fireButton = UIButtonComponent.Get("ActFire");
		grenadeButtonImage = Stage.Find_ImageObject(GAME.GameControlsObject, "ActGrenade", string.Empty);
		grenadeButtonImage.enabled = false;
		UIButtonComponent.AssignClickCallback(grenadeButtonImage.gameObject, ThrowGrenade, string.Empty);
		equipmentButtonImage = Stage.Find_ImageObject(GAME.GameControlsObject, "ActEquipment", string.Empty);
		equipmentButtonImage.enabled = false;
		UIButtonComponent.AssignClickCallback(equipmentButtonImage.gameObject, UseExtraButton, string.Empty);
		UIButtonComponent.AssignClickCallback("ActWeapon", ToggleWeapon, string.Empty);
		UIButtonComponent.AssignClickCallback("ActReload", StartReload, string.Empty);
		statsButtonImage = UIButtonComponent.AssignClickCallback("ActStats", ToggleStats, string.Empty).gameObject.GetComponent(typeof(Image)) as Image;
		UIButtonComponent.AssignClickCallback("GameStats_1Team", ToggleStats, string.Empty);
		UIButtonComponent.AssignClickCallback("GameStats_2Teams", ToggleStats, string.Empty);
		stats1TeamImage = GameObject.Find("GameStats_1Team").GetComponent(typeof(Image)) as Image;
		stats2TeamsImage = GameObject.Find("GameStats_2Teams").GetComponent(typeof(Image)) as Image;
		GameObject overlayObject = GameObject.Find("GameOverlay");
		overlay = overlayObject.AddComponent(typeof(GameOverlay)) as GameOverlay;
		overlay.SetZone(Zone);
		// For three frames the stat lists keep their placeholder rows and the results fitters stay
		// unhidden. After that both are emptied or hidden, which is the same state StopController
		// restores.
		yield return null;
		yield return null;
		yield return null;
		missionFailedFitter.SetHidden(true);
		missionCompleteFitter.SetHidden(true);
		oneTeamStatManager.RemoveAllItems();
		oneTeamStatManager.SyncList();
		oneTeamStatList.Sync(true);
		twoTeamsStatManager.RemoveAllItems();
		twoTeamsStatManager.SyncList();
		twoTeamsStatList.Sync(true);
	}
	
	/// <summary>
	/// Returns every per-match field to its initial value and clears the zone, units, bodies,
	/// trails, chat and unsent messages. It then calls JoinNextGame, which starts the simulator,
	/// joins a queued server, requests servers, or leaves to state 6.
	/// </summary>
	public virtual void StartController ()
	{
		lastFrameEpoch = 0;
		findAttempts = 0;
		// Auto-aim is on unless the user setting a_off is exactly "1".
		autoAimEnabled = (GAME.UserSettings["a_off"] != "1");
		SelectedClass = 0;
		SelectedTeam = 0;
		SetHudVisible(false);
		SetStatsVisible(false);
		ShowResults(false);
		missionResult = 0;
		playerNames = new Dictionary<int , string[]>();
		team1Stats = null;
		team2Stats = null;
		countdownSound.Stop();
		bombStatusImage.enabled = false;
		missionStatusText.text = string.Empty;
		missionStatusText.enabled = false;
		// Asks Environment to refresh its screen size over the next two frames.
		Environment.UpdateScreenSizeInFrames = 2;
		roofRenderers = null;
		CurrentLevel = null;
		Zone.ClearElements();
		Zone.ResetFocus();
		Zone.enabled = false;
		overlay.ClearLabels();
		MusicStarted = false;
		frameStateReset = false;
		playerUpdated = false;
		actTitleText.text = string.Empty;
		actTitleText.enabled = false;
		actProgress.SetActive(false);
		Vector3 barScale = actProgressBar.localScale;
		barScale.x = 0;
		actProgressBar.localScale = barScale;
		unknownPlayerId = 0;
		statsRequested = false;
		statsReceivedTime = 0f;
		ammoLineCapacity = 0f;
		playerTeam = 0;
		playerHealth = 0;
		team1Score = -1;
		team1Players = -1;
		team2Score = -1;
		team2Players = -1;
		soloScore = -1;
		soloPosition = -1;
		soloPlayers = -1;
		gameMode = 0;
		levelId = 0;
		levelSize = Vector2.zero;
		depthScale = 0f;
		CurrentRoom = 0;
		PreviousRoom = 0;
		GameState = -999;
		LocalPlayer = null;
		RemoteUnits = new Dictionary<int , RASO>();
		ClearKillBodies();
		ClearGrenadeTrails();
		outgoingMessages = new Dictionary<int , byte[]>();
		RefreshChatControls();
		ClearChatMessages();
		JoinNextGame();
	}
	
	/// <summary>
	/// Lighter than StopController: it silences the countdown and level sounds and drops unsent
	/// chat and labels, but keeps units, the zone and both stream connections.
	/// </summary>
	public virtual void CloseController ()
	{
		countdownSound.Stop();
		outgoingMessages = new Dictionary<int , byte[]>();
		StopLevelSounds();
		overlay.ClearLabels();
	}
	
	/// <summary>
	/// Full teardown. Effects, pickups, units, zone, bodies, trails, stat lists and panels are
	/// cleared, GameState goes back to -999, and then both streams are told to leave.
	/// </summary>
	public virtual void StopController ()
	{
		particles.ClearEffects();
		ClearPickups();
		bombStatusImage.enabled = false;
		countdownSound.Stop();
		StopLevelSounds();
		SetHudVisible(false);
		SetStatsVisible(false);
		ShowResults(false);
		playerNames = new Dictionary<int , string[]>();
		team1Stats = null;
		team2Stats = null;
		ClearChatMessages();
		GameState = -999;
		LocalPlayer = null;
		RemoteUnits = new Dictionary<int , RASO>();
		roofRenderers = null;
		CurrentLevel = null;
		Zone.ClearElements();
		Zone.ResetFocus();
		Zone.enabled = false;
		ClearKillBodies();
		ClearGrenadeTrails();
		smokeTimes = new List<float>();
		missionFailedFitter.SetHidden(true);
		missionCompleteFitter.SetHidden(true);
		oneTeamStatManager.RemoveAllItems();
		oneTeamStatManager.SyncList();
		oneTeamStatList.Sync(true);
		twoTeamsStatManager.RemoveAllItems();
		twoTeamsStatManager.SyncList();
		twoTeamsStatList.Sync(true);
		earnedStars = 0;
		earnedStarsPanel.SetClosed(0f);
		gameStream.Leave();
		streamSimulator.Leave();
		overlay.ClearLabels();
	}
	
	/// <summary>
	/// Per-tick driver. The order matters: remote units are animated first, then the local player
	/// moves and fires, roofs follow the room it is in, and only then does the active stream tick,
	/// which may deliver a new frame of state. Expiry of bodies, trails and chat follows.
	/// </summary>
	public virtual void Frame ()
	{
		// During the first ten calls remoteRaycasts is not reset, so the budget of five remote
		// raycasts covers those frames together. From then on the budget is refilled every frame.
		warmupFrames++;
		if (warmupFrames > 10)
		{
			warmupFrames = 10;
			remoteRaycasts = 0;
		}
		// When ResetFrameState ran since the previous Frame, UpdateRemoteUnit has already animated
		// each updated unit, so they are not animated a second time in this tick.
		if (! frameStateReset)
		{
			AnimateRemoteUnits();
		}
		frameStateReset = false;
		UpdateLocalPlayer();
		UpdateRoofs();
		if (IsOnlineGame)
		{
			gameStream.Tick();
		}
		else
		{
			streamSimulator.Tick();
		}
		// Kill bodies are checked once per change of the rounded Time.time, which is about once a
		// second.
		int second = (int) Mathf.Round(Time.time);
		if (lastSecond != second)
		{
			lastSecond = second;
			ExpireKillBodies();
		}
		UpdateGrenadeTrails();
		ExpireChatMessages();
	}
	
	/// <summary>
	/// An empty status only hides the text and leaves the old content in place. Any other status
	/// enables the text and replaces it.
	/// </summary>
	public virtual void SetMissionStatus (string status)
	{
		if (status == string.Empty)
		{
			missionStatusText.enabled = false;
		}
		else
		{
			if (! missionStatusText.enabled)
			{
				missionStatusText.enabled = true;
			}
			missionStatusText.text = status;
		}
	}
	
	/// <summary>
	/// Offline, or before a mode is known, both score groups are hidden. Solo mode shows the
	/// one-team group once soloScore is known; team modes show the two-team group once both team
	/// scores are known.
	/// </summary>
	public virtual void RefreshHud ()
	{
		if (gameMode < 1 || ! IsOnlineGame)
		{
			oneTeamGroup.SetActive(false);
			twoTeamsGroup.SetActive(false);
		}
		else if (IsSoloMode())
		{
			if (soloScore < 0)
			{
				oneTeamGroup.SetActive(false);
				twoTeamsGroup.SetActive(false);
			}
			else
			{
				oneTeamGroup.SetActive(true);
				twoTeamsGroup.SetActive(false);
				UIETCAlphaComponent.SetSprite(oneTeamModeIcon, Resourcer.GetSprite("#FullRect/UI/Game_ModeIcons.png", (uint) (gameMode - 1)));
				UIETCAlphaComponent.SetSprite(statsModeIcon1, Resourcer.GetSprite("#FullRect/UI/Game_ModeIcons.png", (uint) (gameMode - 1)));
				oneTeamScoreText.text = "" + soloScore;
				oneTeamPositionText.text = "" + soloPosition;
				oneTeamPlayersText.text = "" + soloPlayers;
			}
		}
		else if (team1Score < 0 || team2Score < 0)
		{
			oneTeamGroup.SetActive(false);
			twoTeamsGroup.SetActive(false);
		}
		else
		{
			oneTeamGroup.SetActive(false);
			twoTeamsGroup.SetActive(true);
			UIETCAlphaComponent.SetSprite(twoTeamsModeIcon, Resourcer.GetSprite("#FullRect/UI/Game_ModeIcons.png", (uint) (gameMode - 1)));
			UIETCAlphaComponent.SetSprite(statsModeIcon2, Resourcer.GetSprite("#FullRect/UI/Game_ModeIcons.png", (uint) (gameMode - 1)));
			// The left slots always show the local player's team. Example: with playerTeam 2, team
			// 1 at 10 and team 2 at 7, the left slots show 7 with colour sprites 2 and 3, and the
			// right slots show 10 with sprites 4 and 5.
			if (playerTeam == 1)
			{
				UIETCAlphaComponent.SetSprite(team1ScoreImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 0));
				UIETCAlphaComponent.SetSprite(team1PlayersImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 1));
				UIETCAlphaComponent.SetSprite(team2ScoreImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 4));
				UIETCAlphaComponent.SetSprite(team2PlayersImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 5));
				team1ScoreText.text = "" + team1Score;
				team1PlayersText.text = "" + team1Players;
				team2ScoreText.text = "" + team2Score;
				team2PlayersText.text = "" + team2Players;
			}
			else if (playerTeam == 2)
			{
				UIETCAlphaComponent.SetSprite(team1ScoreImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 2));
				UIETCAlphaComponent.SetSprite(team1PlayersImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 3));
				UIETCAlphaComponent.SetSprite(team2ScoreImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 4));
				UIETCAlphaComponent.SetSprite(team2PlayersImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 5));
				team1ScoreText.text = "" + team2Score;
				team1PlayersText.text = "" + team2Players;
				team2ScoreText.text = "" + team1Score;
				team2PlayersText.text = "" + team1Players;
			}
			else
			{
				UIETCAlphaComponent.SetSprite(team1ScoreImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 0));
				UIETCAlphaComponent.SetSprite(team1PlayersImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 1));
				UIETCAlphaComponent.SetSprite(team2ScoreImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 2));
				UIETCAlphaComponent.SetSprite(team2PlayersImage, Resourcer.GetSprite("#FullRect/UI/Game_Colors.png", 3));
				team1ScoreText.text = "" + team1Score;
				team1PlayersText.text = "" + team1Players;
				team2ScoreText.text = "" + team2Score;
				team2PlayersText.text = "" + team2Players;
			}
		}
	}
	
	/// <summary>
	/// A team change redraws the HUD colours. A health change redraws the text and bar with health
	/// clamped to 0..100 for display only: 130 shows 100 and a full bar, -5 shows 0. playerHealth
	/// keeps the raw value, so a repeated value does not redraw.
	/// </summary>
	private void SetTeamAndHealth (int team, int health)
	{
		if (playerTeam != team)
		{
			playerTeam = team;
			RefreshHud();
		}
		if (playerHealth != health)
		{
			playerHealth = health;
			if (health < 1)
			{
				health = 0;
			}
			else if (health > 100)
			{
				health = 100;
			}
			healthText.text = "" + health;
			Vector3 levelScale = healthLevel.localScale;
			levelScale.x = health * 0.01f;
			healthLevel.localScale = levelScale;
		}
	}
	
	/// <summary>
	/// While a reload is running (ReloadId 0 or more), the reloading indicator replaces the line
	/// and number. Otherwise the active slot's ammo is drawn against a 32-wide or 64-wide line
	/// sprite.
	/// </summary>
	private void RefreshAmmo ()
	{
		if (LocalPlayer == null)
		{
			return;
		}
		if (LocalPlayer.ReloadId >= 0)
		{
			ammoReloading.SetActive(true);
			ammoLine.enabled = false;
			ammoText.text = string.Empty;
		}
		else
		{
			if (ammoReloading.activeSelf)
			{
				ammoReloading.SetActive(false);
			}
			int ammo = 0;
			int capacity = 0;
			if (LocalPlayer.WeaponSlot == 1)
			{
				ammo = LocalPlayer.PrimaryAmmo;
				capacity = LocalPlayer.PrimaryCapacity;
			}
			else
			{
				ammo = LocalPlayer.SecondaryAmmo;
				capacity = LocalPlayer.SecondaryCapacity;
			}
			if (! ammoLine.enabled)
			{
				ammoLine.enabled = true;
			}
			// Capacities above 30 use the 64 sprite, and all others the 32 sprite. Example: 20
			// rounds of a 30 magazine fill 20 / 32 = 0.625, while 20 of a 40 magazine fill 20 / 64
			// = 0.3125.
			if (capacity > 30)
			{
				if (ammoLineCapacity != 64f)
				{
					ammoLineCapacity = 64f;
					ammoLine.sprite = Resourcer.GetSprite("UI/Sprites/Controls_AmmoLine64", 0);
				}
			}
			else if (ammoLineCapacity != 32f)
			{
				ammoLineCapacity = 32f;
				ammoLine.sprite = Resourcer.GetSprite("UI/Sprites/Controls_AmmoLine32", 0);
			}
			ammoLine.fillAmount = ammo / ammoLineCapacity;
			ammoText.text = "" + ammo;
		}
	}
	
	/// <summary>
	/// Showing the HUD also releases the joystick and redraws ammo. Hiding it touches only the
	/// controls switch and the health widgets.
	/// </summary>
	public virtual void SetHudVisible (bool visible)
	{
		if (visible)
		{
			GAME.GameControlsSwitch.SetHidden(false);
			healthText.enabled = true;
			healthBlockImage.enabled = true;
			healthLevelImage.enabled = true;
			joystick.Release();
			RefreshAmmo();
		}
		else
		{
			GAME.GameControlsSwitch.SetHidden(true);
			healthText.enabled = false;
			healthBlockImage.enabled = false;
			healthLevelImage.enabled = false;
		}
	}
	
	/// <summary>
	/// Online, the clock counts down the time left until gameEndTime, and shows it only in state 3.
	/// Offline, it counts up from the simulator's StartTime in state 3, and in state 2 it shows the
	/// final duration. A value of 0 clears the text.
	/// </summary>
	public virtual void RefreshGameTimer ()
	{
		int seconds = 0;
		if (IsOnlineGame)
		{
			seconds = gameEndTime - gameStream.ServerTime;
			if (seconds < 0 || GameState != 3)
			{
				seconds = 0;
			}
			else
			{
				// The difference is scaled by 0.001 and floored. Example: 125400 gives 125
				// seconds, which becomes 2 minutes and 5 seconds, shown as "02:05".
				seconds = (int) Mathf.Round(Mathf.Floor(seconds * 0.001f));
			}
		}
		else if (GameState == 3)
		{
			seconds = (int) Encode.Round(Time.time - streamSimulator.StartTime);
		}
		else if (GameState == 2)
		{
			seconds = (int) Encode.Round(streamSimulator.EndTime - streamSimulator.StartTime);
		}
		if (seconds == 0)
		{
			if (gameTimeText.text != string.Empty)
			{
				gameTimeText.text = string.Empty;
			}
		}
		else
		{
			int secondPart = seconds % 60;
			seconds = (seconds - secondPart) / 60;
			// Both parts are padded to two digits; minutes above 99 keep all their digits.
			string minutesText = ("" + seconds).PadLeft(2, "0"[0]);
			string secondsText = ("" + secondPart).PadLeft(2, "0"[0]);
			gameTimeText.text = minutesText + ":" + secondsText;
		}
	}
	
	public virtual void HandleButton (string action)
	{
		// Leaving always follows the same order: both streams leave, Global.LOCK is released, and
		// the game changes to state 6. JoinNextGame, ReplayMission and TrySetGameState repeat this
		// sequence.
		if (action == "quit")
		{
			gameStream.Leave();
			streamSimulator.Leave();
			Global.LOCK = false;
			GAME.ChangeState(6);
		}
		else if (action == "open_classes")
		{
			OpenClasses(false);
		}
		else if (action == "close_classes")
		{
			CloseClasses();
		}
		else if (action == "share")
		{
			StartCoroutine(Share.@native("http://www.game-site.example", string.Empty, 2));
		}
	}
	
	public virtual void CloseClasses ()
	{
		GAME.ClassesFitter.SetHidden(true);
	}
	
	/// <summary>
	/// With atStart, a player who has no class yet and fewer than two unlocked slots (session value
	/// c) gets slot 1 picked directly and never sees the panel. Otherwise the panel opens only if
	/// it is hidden.
	/// </summary>
	public virtual void OpenClasses (bool atStart)
	{
		if (atStart && SelectedClass == 0 && Encode.FirstNumber(GAME.Session["c"]) < 2)
		{
			SelectClass("1");
		}
		else if (GAME.ClassesFitter.Hidden)
		{
			GAME.ClassesFitter.SetHidden(false);
			// When opened at the start the close button is hidden, so the panel can only be left
			// by picking a class.
			if (atStart)
			{
				classTexts["InfoTitle"].text = Locale.Get("classes_title_start");
				classButtons["ButtonClose"].gameObject.SetActive(false);
			}
			else
			{
				classTexts["InfoTitle"].text = Locale.Get("classes_title");
				classButtons["ButtonClose"].gameObject.SetActive(true);
			}
			RefreshClassItems();
			// Solo mode hides team selection and shows the sub bar instead. Team modes show team
			// selection with the current check mark.
			if (IsSoloMode())
			{
				teamSelectSwitch.SetHidden(true);
				subBarSwitch.SetHidden(false);
			}
			else
			{
				teamSelectSwitch.SetHidden(false);
				subBarSwitch.SetHidden(true);
				RefreshTeamChecks();
			}
			if (IsOnlineGame)
			{
				string gameId = string.Empty + gameStream.GameId;
				gameIdInput.text = gameId;
				// The full id goes into the input field. The label shows ids longer than 18
				// characters as their first 15 characters plus "...".
				if (gameId.Length > 18)
				{
					gameId = gameId.Substring(0, 15) + "...";
				}
				classTexts["GameID"].text = Locale.Get("game_id") + "\n" + gameId;
			}
			else
			{
				classTexts["GameID"].text = Locale.Get("mission_" + GAME.QueueState);
			}
		}
	}
	
	/// <summary>
	/// The slot text is parsed to a number, and slot 0 or an unparsed value leaves SelectedClass at
	/// 0. A loaded class packs its choices into ClassStats, for example profile 3 with equipment 2
	/// gives 3 + 12 * 2 = 27. If LoadSlot returns null the selection is reset to 0, so SetMode and
	/// TrySetGameState reopen the panel.
	/// </summary>
	private void SelectClass (string slot)
	{
		SelectedClass = Encode.FirstNumber(slot);
		if (SelectedClass > 0)
		{
			SelectedClassInfo = GAME.LoadSlot(SelectedClass);
			if (SelectedClassInfo != null)
			{
				ClassStats[0] = SelectedClassInfo.profile + 12 * SelectedClassInfo.equipment;
				ClassStats[1] = SelectedClassInfo.primary_weapon + 15 * SelectedClassInfo.primary_mode;
				ClassStats[2] = SelectedClassInfo.secondary_weapon + 15 * SelectedClassInfo.secondary_mode;
				CloseClasses();
				AudioSystem.PlayEffect("Audio/weapon", 1f, 0.1f);
			}
			else
			{
				SelectedClass = 0;
			}
		}
	}
	
	/// <summary>
	/// Only records the team and moves the check mark. The choice reaches the game as the fifth
	/// byte of command 9 in WriteNetworkState.
	/// </summary>
	private void SelectTeam (string team)
	{
		SelectedTeam = Encode.FirstNumber(team);
		RefreshTeamChecks();
	}
	
	private void RefreshTeamChecks ()
	{
		classImages["TeamCheck_0"].enabled = false;
		classImages["TeamCheck_1"].enabled = false;
		classImages["TeamCheck_2"].enabled = false;
		classImages["TeamCheck_" + SelectedTeam].enabled = true;
	}
	
	/// <summary>
	/// Slots up to the unlocked count (session value c) are shown with their saved name and
	/// primary-weapon icon, and the rest are hidden. An unnamed or unloadable slot falls back to
	/// the localized default_class text with [A] replaced by the slot number.
	/// </summary>
	private void RefreshClassItems ()
	{
		int unlocked = Encode.FirstNumber(GAME.Session["c"]);
		int slotCount = GAME.SlotCount;
		int slot = 1;
		while (slot <= slotCount)
		{
			GameObject item = classButtons[("GameClassItem_" + slot)].gameObject;
			if (slot <= unlocked)
			{
				item.SetActive(true);
				classTexts["GameClassName_" + slot].text = string.Empty;
				ClassInfo info = GAME.LoadSlot(slot);
				string className = string.Empty;
				if (info != null)
				{
					className = info.name;
					UIETCAlphaComponent.SetSprite(classImages["GameClassWeapon_" + slot], Resourcer.GetSprite(("#FullRect/Classes/ClassWeapon_" + slot) + "W" + (info.primary_weapon + 1) + ".png", 0));
				}
				if (className.Length < 1)
				{
					className = Locale.Get("default_class").Replace("[A]", string.Empty + slot);
				}
				classTexts["GameClassName_" + slot].text = className;
				if (slot == SelectedClass)
				{
					classImages["GameClassBg_" + slot].enabled = true;
				}
				else
				{
					classImages["GameClassBg_" + slot].enabled = false;
				}
			}
			else
			{
				item.SetActive(false);
			}
			slot++;
		}
	}
	
	/// <summary>
	/// Results panels are used only offline. Showing them does nothing if either panel is already
	/// open, and hiding them does nothing if both are already hidden.
	/// </summary>
	public virtual void ShowResults (bool visible)
	{
		if (IsOnlineGame)
		{
			return;
		}
		if (visible)
		{
			if (! missionFailedFitter.Hidden || ! missionCompleteFitter.Hidden)
			{
				return;
			}
			if (streamSimulator.Won)
			{
				missionFailedFitter.SetHidden(true);
				missionCompleteFitter.SetHidden(false);
				// Duration from simulator start to end in seconds. Example: 95 becomes 1 minute
				// and 35 seconds, shown as "01:35".
				int totalSeconds = (int) Encode.Round(streamSimulator.EndTime - streamSimulator.StartTime);
				int secondPart = totalSeconds % 60;
				int minutePart = (totalSeconds - secondPart) / 60;
				string minutesText = ("" + minutePart).PadLeft(2, "0"[0]);
				string secondsText = ("" + secondPart).PadLeft(2, "0"[0]);
				string timeText = Locale.Get("res_time").Replace("[A]", minutesText + ":" + secondsText);
				int bestTime = GAME.GetMissionValue(streamSimulator.MissionRow, streamSimulator.MissionColumn);
				// A stored best time below 1 counts as none, so a first win always records its
				// time. A tie with the stored best keeps the old value and shows it as the best
				// time.
				if (totalSeconds < bestTime || bestTime < 1)
				{
					timeText = timeText + "\n" + "<color=#ffe157ff>" + Locale.Get("res_new_best_time") + "</color>";
					GAME.SetMissionValue(streamSimulator.MissionRow, streamSimulator.MissionColumn, totalSeconds);
				}
				else
				{
					secondPart = bestTime % 60;
					minutePart = (bestTime - secondPart) / 60;
					minutesText = ("" + minutePart).PadLeft(2, "0"[0]);
					secondsText = ("" + secondPart).PadLeft(2, "0"[0]);
					timeText = timeText + "\n" + "<color=#a59affff>" + Locale.Get("res_best_time").Replace("[A]", minutesText + ":" + secondsText) + "</color>";
				}
				missionTimeText.text = timeText;
				missionScoreText.text = Locale.Get("res_score").Replace("[A]", string.Empty + streamSimulator.Score);
				if (GAME.UserSettings["m_off"] != "1")
				{
					AudioSystem.PlayEffect("Audio/music_winner", 1f, 0);
				}
			}
			else
			{
				missionFailedFitter.SetHidden(false);
				missionCompleteFitter.SetHidden(true);
				if (GAME.UserSettings["m_off"] != "1")
				{
					AudioSystem.PlayEffect("Audio/music_game_over", 1f, 0);
				}
			}
		}
		else
		{
			if (missionFailedFitter.Hidden && missionCompleteFitter.Hidden)
			{
				return;
			}
			missionFailedFitter.SetHidden(true);
			missionCompleteFitter.SetHidden(true);
		}
	}
	
	/// <summary>
	/// If the simulator accepts a replay the panels stay as they are; otherwise the controller
	/// leaves to state 6 in the usual order.
	/// </summary>
	public virtual void ReplayMission (string value)
	{
		if (streamSimulator.Join(false))
		{
			return;
		}
		gameStream.Leave();
		streamSimulator.Leave();
		Global.LOCK = false;
		GAME.ChangeState(6);
	}
	
	/// <summary>
	/// Opens the stats if both stats panels are hidden. Otherwise it closes them, except in state
	/// 2, where the stats stay on screen until the state changes.
	/// </summary>
	public virtual void ToggleStats (string value)
	{
		if (GAME.Stats1TeamSwitch.Hidden && GAME.Stats2TeamsSwitch.Hidden)
		{
			SetStatsVisible(true);
		}
		else if (GameState != 2)
		{
			SetStatsVisible(false);
		}
	}
	
	/// <summary>
	/// delay is in whole seconds, and 0 or less does nothing. StopController and StartController
	/// set GameState to -999, so a call still waiting after either is skipped.
	/// </summary>
	private IEnumerator ShowStatsDelayed (bool visible, int delay)
	{
		if (delay <= 0)
		{
			yield break;
		}
		yield return new WaitForSeconds(delay);
		if (GameState > -10)
		{
			SetStatsVisible(visible);
		}
	}
	
	/// <summary>
	/// The stats can be shown only in states 2 and 3; any other request falls through to hiding
	/// both panels and closing the earned-stars panel. In state 2 the panel background images are
	/// disabled.
	/// </summary>
	private void SetStatsVisible (bool visible)
	{
		missionFailedFitter.SetHidden(true);
		missionCompleteFitter.SetHidden(true);
		if (visible)
		{
			if (GameState == 2 || GameState == 3)
			{
				winnerIcon.enabled = false;
				winnerIcon1.enabled = false;
				winnerIcon2.enabled = false;
				if (GameState == 2)
				{
					stats1TeamImage.enabled = false;
					stats2TeamsImage.enabled = false;
				}
				else
				{
					stats1TeamImage.enabled = true;
					stats2TeamsImage.enabled = true;
				}
				// Stats received within the last two seconds are kept on screen. Older ones are
				// cleared, and statsRequested makes WriteNetworkState ask for fresh stats until
				// UpdateStatLists arrives.
				if (Time.unscaledTime - statsReceivedTime > 2f)
				{
					statsRequested = true;
				}
				if (IsSoloMode())
				{
					GAME.Stats1TeamSwitch.SetHidden(false);
					GAME.Stats2TeamsSwitch.SetHidden(true);
					if (statsRequested)
					{
						oneTeamStatManager.RemoveAllItems();
						oneTeamStatManager.SyncList();
						oneTeamStatList.Sync(true);
						statsScoreText.text = string.Empty;
						statsTotalPlayersText.text = string.Empty;
					}
				}
				else
				{
					GAME.Stats1TeamSwitch.SetHidden(true);
					GAME.Stats2TeamsSwitch.SetHidden(false);
					if (statsRequested)
					{
						twoTeamsStatManager.RemoveAllItems();
						twoTeamsStatManager.SyncList();
						twoTeamsStatList.Sync(true);
						statsScore1Text.text = string.Empty;
						statsScore2Text.text = string.Empty;
						statsPlayers1Text.text = string.Empty;
						statsPlayers2Text.text = string.Empty;
					}
				}
				return;
			}
		}
		GAME.Stats1TeamSwitch.SetHidden(true);
		GAME.Stats2TeamsSwitch.SetHidden(true);
		statsRequested = false;
		earnedStars = 0;
		earnedStarsPanel.SetClosed(0f);
	}
	
	public virtual void HideEarnedStars (string value)
	{
		earnedStars = 0;
		earnedStarsPanel.Close();
	}
	
	/// <summary>
	/// Stars are shown only in state 2, while a stats panel is open, for a positive count that
	/// differs from the one already shown. Hiding them or closing the stats resets the count to 0.
	/// </summary>
	public virtual void ShowEarnedStars (int stars)
	{
		if (GameState != 2)
		{
			return;
		}
		if (GAME.Stats1TeamSwitch.Hidden && GAME.Stats2TeamsSwitch.Hidden)
		{
			return;
		}
		if (earnedStars == stars || stars < 1)
		{
			return;
		}
		earnedStars = stars;
		earnedStarsText.text = "" + stars;
		earnedStarsPanel.Open();
	}
	
	/// <summary>
	/// Stores the value as text next to the name. If this is the id waiting to be asked for, the
	/// pending request is dropped.
	/// </summary>
	public virtual void SetPlayerName (int playerId, int value, string playerName)
	{
		if (unknownPlayerId == playerId)
		{
			unknownPlayerId = 0;
		}
		playerNames[playerId] = new string[] {"" + value, playerName};
	}
	
	public virtual void SetMissionResult (int result)
	{
		missionResult = result;
	}
	
	/// <summary>
	/// Both lists must be non-null. The rows are numbered "0" to "n-1", where n is the longer list,
	/// and the score and player-count texts are filled for the current layout.
	/// </summary>
	public virtual void UpdateStatLists (List<int[]> firstTeam, List<int[]> secondTeam)
	{
		statsRequested = false;
		statsReceivedTime = Time.unscaledTime;
		team1Stats = firstTeam;
		team2Stats = secondTeam;
		// Example: 5 players in the first team and 3 in the second give rows 0 to 4. SetupStatRow
		// leaves the second column of rows 3 and 4 blank.
		int rowCount = Mathf.Max(team1Stats.Count, team2Stats.Count);
		UIList list = null;
		UIListManager manager = null;
		if (IsSoloMode())
		{
			list = oneTeamStatList;
			manager = oneTeamStatManager;
			if (soloScore < 0)
			{
				statsScoreText.text = string.Empty;
			}
			else
			{
				statsScoreText.text = string.Empty + soloScore;
			}
			statsTotalPlayersText.text = string.Empty + team1Stats.Count;
		}
		else
		{
			list = twoTeamsStatList;
			manager = twoTeamsStatManager;
			if (team1Score < 0 || team2Score < 0)
			{
				statsScore1Text.text = string.Empty;
				statsScore2Text.text = string.Empty;
			}
			else
			{
				statsScore1Text.text = string.Empty + team1Score;
				statsScore2Text.text = string.Empty + team2Score;
			}
			statsPlayers1Text.text = string.Empty + team1Stats.Count;
			statsPlayers2Text.text = string.Empty + team2Stats.Count;
		}
		manager.RemoveAllItems();
		if (rowCount > 0)
		{
			List<string> rows = new List<string>();
			int row = 0;
			while (row < rowCount)
			{
				rows.Add(string.Empty + row);
				row++;
			}
			manager.AddItems(rows);
		}
		manager.SyncList();
		list.Sync(true);
		winnerIcon.enabled = false;
		winnerIcon1.enabled = false;
		winnerIcon2.enabled = false;
		// In state 2 the result counts as lost unless missionResult names a win: result 1 in solo
		// mode, or the local player's team in team modes. A loss plays the game-over music, and a
		// win plays the winner music, unless the setting m_off is "1".
		bool lost = GameState == 2;
		if (missionResult > 0)
		{
			if (IsSoloMode())
			{
				if (missionResult == 1)
				{
					winnerIcon.enabled = true;
					lost = false;
					if (GAME.UserSettings["m_off"] != "1")
					{
						AudioSystem.PlayEffect("Audio/music_winner", 1f, 3f);
					}
				}
			}
			else
			{
				if (missionResult == 1)
				{
					winnerIcon1.enabled = true;
				}
				else if (missionResult == 2)
				{
					winnerIcon2.enabled = true;
				}
				if (playerTeam == missionResult && missionResult > 0)
				{
					lost = false;
					if (GAME.UserSettings["m_off"] != "1")
					{
						AudioSystem.PlayEffect("Audio/music_winner", 1f, 3f);
					}
				}
			}
		}
		if (lost && GAME.UserSettings["m_off"] != "1")
		{
			AudioSystem.PlayEffect("Audio/music_game_over", 1f, 3f);
		}
	}
	
	/// <summary>
	/// A stat row, as GameStream and the game server send it (tag 8), is int[] { playerId, score,
	/// kills, deaths }. The item id is the row index "0".."n-1"; any other id ("X1".."X12" of the
	/// layout pass in RunStartup) gives a blank row.
	/// </summary>
	private void SetupOneTeamStatItem (string itemId, GameObject item)
	{
		SetupStatRow(item, team1Stats, itemId);
	}
	
	/// <summary>
	/// The item's child "Team1" shows the row of team1Stats, "Team2" that of team2Stats.
	/// </summary>
	private void SetupTwoTeamsStatItem (string itemId, GameObject item)
	{
		SetupStatRow(Stage.FindChild(item, "Team1"), team1Stats, itemId);
		SetupStatRow(Stage.FindChild(item, "Team2"), team2Stats, itemId);
	}
	
	/// <summary>
	/// Texts "Name" and "Rank" (playerNames[playerId][1] and [0], else "Player" and ""), "Score",
	/// "Kills" and "Deaths"; the own row is coloured statColorA, the others alternate statColorB and
	/// statColorC.
	/// </summary>
	private void SetupStatRow (GameObject rowObject, List<int[]> rows, string itemId)
	{
		int index;
		string[] texts = {string.Empty, string.Empty, string.Empty, string.Empty, string.Empty};
		Color32 color = statColorB;
		// A row is filled only when itemId parses to an index inside rows. The placeholder ids,
		// and the extra rows of the shorter team, stay blank with statColorB.
		if (rows != null && int.TryParse(itemId, out index) && index < rows.Count)
		{
			int[] row = rows[index];
			string[] names = playerNames.ContainsKey(row[0]) ? playerNames[row[0]] : new string[] {string.Empty, "Player"};
			texts = new string[] {names[1], names[0], string.Empty + row[1], string.Empty + row[2], string.Empty + row[3]};
			// Example: the local player's row uses statColorA wherever it is; for other players,
			// index 2 uses statColorB and index 3 uses statColorC.
			color = (row[0] == gameStream.PlayerId) ? statColorA : ((index % 2 == 0) ? statColorB : statColorC);
		}
		string[] fields = {"Name", "Rank", "Score", "Kills", "Deaths"};
		for (int field = 0; field < fields.Length; field++)
		{
			Stage.Find_TextObject(rowObject, fields[field], string.Empty).text = texts[field];
		}
		(rowObject.GetComponent(typeof(Image)) as Image).color = color;
	}
	
	/// <summary>
	/// Bomb mode (3): state1 is the planting team, and a change starts the countdown, shows the
	/// status icon (sprite 0 for the own team, 1 otherwise) and puts the bomb on that team's base.
	/// Flag mode (4): state1 and state2 are the two flags' states, and state 1 shows the flag at
	/// its base.
	/// </summary>
	public virtual void UpdateObjective (int state1, int state2)
	{
		if (gameMode == 3)
		{
			if (bombPlantedBy != state1)
			{
				bombPlantedBy = state1;
				AudioSystem.PlayEffect("Audio/Events/place_bomb", 1f, 0.01f);
				// The countdown is skipped when the setting s_off is "1"; the place_bomb effect
				// still plays.
				if (GAME.UserSettings["s_off"] != "1")
				{
					countdownSound.Play();
				}
				if (playerTeam == state1)
				{
					UIETCAlphaComponent.SetSprite(bombStatusImage, Resourcer.GetSprite("#FullRect/UI/BombStatus.png", 0));
				}
				else
				{
					UIETCAlphaComponent.SetSprite(bombStatusImage, Resourcer.GetSprite("#FullRect/UI/BombStatus.png", 1));
				}
				bombStatusImage.enabled = true;
				if (state1 == 1)
				{
					base1.FlagRenderer.enabled = false;
					base1.BombRenderer.enabled = true;
					base2.FlagRenderer.enabled = false;
					base2.BombRenderer.enabled = false;
				}
				else if (state1 == 2)
				{
					base1.FlagRenderer.enabled = false;
					base1.BombRenderer.enabled = false;
					base2.FlagRenderer.enabled = false;
					base2.BombRenderer.enabled = true;
				}
			}
			// Every bomb-mode update clears the carrier and hides the dropped bomb, even when the
			// planting team has not changed.
			objective1Carrier = 0;
			objective1.FlagRenderer.enabled = false;
		}
		else if (gameMode == 4)
		{
			bool flagAtBase = false;
			if (flag1State != state1)
			{
				// flag1State is checked before it is overwritten, so the steal sound plays for
				// team 1 when its flag leaves state 1.
				if (playerTeam == 1 && flag1State == 1)
				{
					AudioSystem.PlayEffect("Audio/Events/steal", 1f, 0.01f);
				}
				flag1State = state1;
				flagAtBase = (state1 == 1);
				base1.FlagRenderer.enabled = flagAtBase;
				base1.BombRenderer.enabled = false;
				if (flagAtBase)
				{
					objective1.FlagRenderer.enabled = false;
					objective1Carrier = 0;
				}
			}
			if (flag2State != state2)
			{
				if (playerTeam == 2 && flag2State == 1)
				{
					AudioSystem.PlayEffect("Audio/Events/steal", 1f, 0.01f);
				}
				flag2State = state2;
				flagAtBase = (state2 == 1);
				base2.FlagRenderer.enabled = flagAtBase;
				base2.BombRenderer.enabled = false;
				if (flagAtBase)
				{
					objective2.FlagRenderer.enabled = false;
					objective2Carrier = 0;
				}
			}
		}
	}
	
	/// <summary>
	/// Bomb mode: a new carrier defuses any planted bomb (remove sound, countdown and status icon
	/// off) and hides the bomb on the ground and at the bases. Flag mode: the given team's flag is
	/// hidden at its base and on the ground while the carrier holds it.
	/// </summary>
	public virtual void RemoveObjectiveCarrier (int team, int carrier)
	{
		if (gameMode == 3)
		{
			if (bombPlantedBy > 0)
			{
				bombPlantedBy = 0;
				AudioSystem.PlayEffect("Audio/Events/remove_bomb", 1f, 0.01f);
				countdownSound.Stop();
				bombStatusImage.enabled = false;
			}
			objective1Carrier = carrier;
			if (objective1.FlagRenderer.enabled)
			{
				objective1.FlagRenderer.enabled = false;
			}
			if (base1.BombRenderer.enabled)
			{
				base1.BombRenderer.enabled = false;
			}
			if (base2.BombRenderer.enabled)
			{
				base2.BombRenderer.enabled = false;
			}
		}
		else if (gameMode == 4)
		{
			if (team == 1)
			{
				objective1Carrier = carrier;
				if (objective1.FlagRenderer.enabled)
				{
					objective1.FlagRenderer.enabled = false;
				}
				if (base1.FlagRenderer.enabled)
				{
					base1.FlagRenderer.enabled = false;
				}
			}
			else
			{
				objective2Carrier = carrier;
				if (objective2.FlagRenderer.enabled)
				{
					objective2.FlagRenderer.enabled = false;
				}
				if (base2.FlagRenderer.enabled)
				{
					base2.FlagRenderer.enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Shows the dropped objective at position and sorts it by y. Example: with a level 4 blocks
	/// high, depthScale is 8192 / 64000 = 0.128. A bomb at y 1000 gets 32000 - 1200 / 0.128 =
	/// 22625, and a flag at y 1000 gets 32000 - 900 / 0.128, about 24968, so flags draw above a
	/// bomb at the same height.
	/// </summary>
	public virtual void PlaceObjective (int team, Vector2 position)
	{
		int sortOrder = 0;
		if (gameMode == 3)
		{
			if (bombPlantedBy > 0)
			{
				countdownSound.Stop();
				bombStatusImage.enabled = false;
			}
			bombPlantedBy = 0;
			objective1Carrier = 0;
			if (! objective1.FlagRenderer.enabled)
			{
				objective1.FlagRenderer.enabled = true;
			}
			objective1.Root.localPosition = position;
			sortOrder = (int) (- ((position.y + 200f) / depthScale - 32000));
			objective1.FlagRenderer.sortingOrder = sortOrder;
			if (base1.BombRenderer.enabled)
			{
				base1.BombRenderer.enabled = false;
			}
			if (base2.BombRenderer.enabled)
			{
				base2.BombRenderer.enabled = false;
			}
		}
		else if (gameMode == 4)
		{
			if (team == 1)
			{
				objective1Carrier = 0;
				if (! objective1.FlagRenderer.enabled)
				{
					objective1.FlagRenderer.enabled = true;
				}
				objective1.Root.localPosition = position;
				sortOrder = (int) (- ((position.y - 100f) / depthScale - 32000));
				objective1.FlagRenderer.sortingOrder = sortOrder;
				if (base1.FlagRenderer.enabled)
				{
					base1.FlagRenderer.enabled = false;
				}
			}
			else
			{
				objective2Carrier = 0;
				if (! objective2.FlagRenderer.enabled)
				{
					objective2.FlagRenderer.enabled = true;
				}
				objective2.Root.localPosition = position;
				sortOrder = (int) (- ((position.y - 100f) / depthScale - 32000));
				objective2.FlagRenderer.sortingOrder = sortOrder;
				if (base2.FlagRenderer.enabled)
				{
					base2.FlagRenderer.enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Each call marks the bar as refreshed in this frame. The act number picks the localized
	/// title, and percent 0..100 sets the bar's x scale.
	/// </summary>
	public virtual void ShowActProgress (int act, int percent)
	{
		actProgressShown = true;
		actProgressVisible = true;
		if (! actTitleText.enabled)
		{
			actTitleText.enabled = true;
		}
		actTitleText.text = Locale.Get("act_title_" + act);
		if (! actProgress.activeSelf)
		{
			actProgress.SetActive(true);
		}
		Vector3 barScale = actProgressBar.localScale;
		barScale.x = percent * 0.01f;
		actProgressBar.localScale = barScale;
	}
	
	/// <summary>
	/// Called from UpdateRemoteUnits. The bar is hidden only when no ShowActProgress came in since
	/// the last ResetFrameState and it is still on screen.
	/// </summary>
	public virtual void HideActProgress ()
	{
		if (actProgressShown)
		{
			return;
		}
		if (! actProgressVisible)
		{
			return;
		}
		actProgressVisible = false;
		actTitleText.enabled = false;
		actProgress.SetActive(false);
		Vector3 barScale = actProgressBar.localScale;
		barScale.x = 0;
		actProgressBar.localScale = barScale;
	}
	
	/// <summary>
	/// Clears every base marker. A planted bomb then gets explosion kind 100 at the planting team's
	/// base; with no bomb planted, the method stops after the clearing.
	/// </summary>
	public virtual void ResetObjectives ()
	{
		countdownSound.Stop();
		bombStatusImage.enabled = false;
		base1.FlagRenderer.enabled = false;
		base1.BombRenderer.enabled = false;
		base1.CrossRenderer.enabled = false;
		base2.FlagRenderer.enabled = false;
		base2.BombRenderer.enabled = false;
		base2.CrossRenderer.enabled = false;
		Vector2 bombPosition = default(Vector2);
		if (bombPlantedBy == 1)
		{
			bombPosition = base1Position;
		}
		else if (bombPlantedBy == 2)
		{
			bombPosition = base2Position;
		}
		else
		{
			return;
		}
		SpawnExplosion(100, bombPosition);
	}
	
	/// <summary>
	/// Fills each new ZoneElement from its prefab children according to Kind. Units and kill bodies
	/// get an animator at the walk frame rate, and units also get weapon, icon, rotor and muzzle
	/// renderers, all off at first. BASE and GPO elements get their marker renderers.
	/// </summary>
	public virtual void SetupZoneElement (ZoneElement element)
	{
		GameObject elementObject = element.Root.gameObject;
		string kind = element.Kind;
		if (kind == "IASO" || kind == "RASO" || kind == "KILL")
		{
			SpriteAnimator animator = elementObject.GetComponent(typeof(SpriteAnimator)) as SpriteAnimator;
			element.Animator = animator;
			animator.FrameRate = walkFrameRate;
			if (kind == "IASO" || kind == "RASO")
			{
				element.WeaponRenderer = Stage.FindChild(elementObject, "weapon").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
				element.WeaponRenderer.enabled = false;
				animator.SetAttached(element.WeaponRenderer);
				element.IconRenderer = Stage.FindChild(elementObject, "icon").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
				element.IconRenderer.enabled = false;
				GameObject rotorObject = Stage.FindChild(elementObject, "rotor");
				element.Rotor = rotorObject.transform;
				(rotorObject.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).enabled = (kind == "IASO");
				GameObject muzzleObject = Stage.FindChild(element.Rotor.gameObject, "muzzle");
				element.Muzzle = muzzleObject.transform;
				element.MuzzleRenderer = muzzleObject.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
				element.MuzzleRenderer.enabled = false;
				element.MuzzleShown = false;
				animator.SetVisible(true);
			}
			if (kind == "IASO")
			{
				// Both unit kinds get a kinematic Rigidbody2D on their own layer. The local player
				// uses continuous collision detection, and remote units discrete.
				elementObject.layer = playerLayer;
				if (! element.Rigidbody)
				{
					element.Rigidbody = elementObject.AddComponent(typeof(Rigidbody2D)) as Rigidbody2D;
				}
				element.Rigidbody.isKinematic = true;
				element.Rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
			}
			else if (kind == "RASO")
			{
				elementObject.layer = remoteLayer;
				if (! element.Rigidbody)
				{
					element.Rigidbody = elementObject.AddComponent(typeof(Rigidbody2D)) as Rigidbody2D;
				}
				element.Rigidbody.isKinematic = true;
				element.Rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
			}
		}
		else if (kind == "BASE")
		{
			element.FlagRenderer = Stage.FindChild(elementObject, "flag").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
			element.BombRenderer = Stage.FindChild(elementObject, "bomb").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
			element.CrossRenderer = Stage.FindChild(elementObject, "cross").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
		}
		else if (kind == "GPO")
		{
			element.FlagRenderer = Stage.FindChild(elementObject, "object").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
		}
		else
		{
			// Any other kind written as a number, an underscore and more gets a fixed sorting
			// order of 32000 minus the number Encode.FirstNumber reads from the first part. If
			// that number is 500, the order is 31500.
			string[] parts = kind.Split(new char[] {"_"[0]});
			if (parts.Length > 1)
			{
				int sortOrder = (- (Encode.FirstNumber(parts[0]) - 32000));
				if (element.Renderer)
				{
					element.Renderer.sortingOrder = sortOrder;
				}
			}
		}
	}
	
	/// <summary>
	/// Acts only in game state 7. A positive QueueState starts the offline simulator. Otherwise the
	/// first queued server is joined and removed from the queue; an empty queue sends a find
	/// request, up to maxFindAttempts times. Every path that does not return leaves to state 6 in
	/// the usual order.
	/// </summary>
	private void JoinNextGame ()
	{
		if (GAME.CurrentState == 7)
		{
			if (GAME.QueueState > 0)
			{
				IsOnlineGame = false;
				RefreshChatControls();
				if (streamSimulator.Join(true))
				{
					return;
				}
			}
			else if (GAME.ServerQueue != null)
			{
				IsOnlineGame = true;
				RefreshChatControls();
				if (GAME.ServerQueue.Count > 0)
				{
					string server = GAME.ServerQueue[0];
					GAME.ServerQueue.RemoveAt(0);
					int chatOn = 0;
					// The chat flag passed to the join is 1 only when the setting c_on is "1".
					if (GAME.UserSettings["c_on"] == "1")
					{
						chatOn = 1;
					}
					gameStream.Join(server, chatOn);
					return;
				}
				else if (findAttempts < maxFindAttempts)
				{
					findAttempts++;
					Dictionary<string , string> request = new Dictionary<string , string>();
					request["c"] = "find";
					request["mode"] = string.Empty + GAME.CoinBalance;
					request["geo"] = string.Empty + GAME.RankPoints;
					// A result of 0 or less means the request was not sent, and the controller
					// leaves. OnJoinResponse calls back into this method.
					if (GAME.SendRequest(request, OnJoinResponse) > 0)
					{
						return;
					}
				}
			}
		}
		gameStream.Leave();
		streamSimulator.Leave();
		Global.LOCK = false;
		GAME.ChangeState(6);
	}
	
	/// <summary>
	/// A go value longer than five characters is split on ';' into a new server queue, and
	/// JoinNextGame then joins its first entry. Any other reply sets the queue to null, so
	/// JoinNextGame falls through to leaving.
	/// </summary>
	virtual public void OnJoinResponse (int status, Dictionary<string , string> response)
	{
		if (response != null && response.ContainsKey("go") && response["go"].Length > 5)
		{
			GAME.ServerQueue = new List<string>();
			string[] servers = response["go"].Split(new char[] {";"[0]});
			int serverCount = servers.Length;
			int index = 0;
			while (index < serverCount)
			{
				GAME.ServerQueue.Add(servers[index]);
				index++;
			}
			JoinNextGame();
		}
		else
		{
			GAME.ServerQueue = null;
			JoinNextGame();
		}
	}
	
	/// <summary>
	/// The session userid followed by PsAgent.
	/// </summary>
	virtual public string GetPlayerKey ()
	{
		return GAME.Session["userid"] + GAME.PsAgent;
	}
	
	virtual public string GetUserName ()
	{
		return GAME.PsAgent;
	}
	
	/// <summary>
	/// A new mode or level reloads the level, re-centres the zone, clears objective state and
	/// rebuilds the objective elements. Bases exist in modes 3 and 4, one bomb in mode 3, and two
	/// flags with their own sprites in mode 4. The end time and timer are refreshed on every call.
	/// </summary>
	virtual public void SetMode (int endTime, int mode, int level)
	{
		if (gameMode != mode || levelId != level)
		{
			gameMode = mode;
			levelId = level;
			LoadLevel();
			ActivateZone();
			countdownSound.Stop();
			bombStatusImage.enabled = false;
			bombPlantedBy = 0;
			flag1State = 0;
			flag2State = 0;
			objective1Carrier = 0;
			objective2Carrier = 0;
			Zone.RemoveElement("BASE1");
			Zone.RemoveElement("BASE2");
			if (gameMode == 3 || gameMode == 4)
			{
				base1 = Zone.AddElement("BASE1", "Library/BASE1", "BASE");
				base1.Root.localPosition = base1Position;
				base1.FlagRenderer.enabled = false;
				base1.BombRenderer.enabled = false;
				base1.CrossRenderer.enabled = false;
				base2 = Zone.AddElement("BASE2", "Library/BASE2", "BASE");
				base2.Root.localPosition = base2Position;
				base2.FlagRenderer.enabled = false;
				base2.BombRenderer.enabled = false;
				base2.CrossRenderer.enabled = false;
			}
			Zone.RemoveElement("GPO1");
			Zone.RemoveElement("GPO2");
			if (gameMode == 3)
			{
				objective1 = Zone.AddElement("GPO1", "Library/GPO_BOMB", "GPO");
				objective1.FlagRenderer.enabled = false;
			}
			else if (gameMode == 4)
			{
				objective1 = Zone.AddElement("GPO1", "Library/GPO_FLAG", "GPO");
				objective1.FlagRenderer.sprite = Resourcer.GetSprite("#Game/Flag_Blue.png", 0);
				objective1.FlagRenderer.enabled = false;
				objective2 = Zone.AddElement("GPO2", "Library/GPO_FLAG", "GPO");
				objective2.FlagRenderer.sprite = Resourcer.GetSprite("#Game/Flag_Green.png", 0);
				objective2.FlagRenderer.enabled = false;
			}
		}
		gameEndTime = endTime;
		RefreshGameTimer();
		if (SelectedClass == 0)
		{
			OpenClasses(true);
		}
	}
	
	/// <summary>
	/// States above 250 are stored as GAME.ControllerTick and trigger a rejoin. A repeated state
	/// returns false and changes nothing. Otherwise the state is applied, and the method returns
	/// true only when it has left or rejoined.
	/// </summary>
	virtual public bool TrySetGameState (int state)
	{
		float statsDelay = 2f;
		if (state > 250)
		{
			GAME.ControllerTick = state;
			JoinNextGame();
			return true;
		}
		else if (state == GameState)
		{
			return false;
		}
		else
		{
			int previousState = GameState;
			GameState = state;
			missionResult = 0;
			// Any positive state ends matchmaking: the server queue is dropped, state 7 moves to
			// 8, and the game status view replaces the connecting view.
			if (state > 0)
			{
				GAME.ServerQueue = null;
				if (GAME.CurrentState == 7)
				{
					GAME.ChangeState(8);
				}
				GAME.ConnectingSwitch.SetHidden(true);
				GAME.GameStatusSwitch.SetHidden(false);
			}
			else
			{
				// State -1 after more than 60 by Environment.EpochTime without a frame leaves the
				// match instead of showing the connecting view.
				if (state == -1 && lastFrameEpoch > 0 && Environment.EpochTime() - lastFrameEpoch > 60)
				{
					gameStream.Leave();
					streamSimulator.Leave();
					Global.LOCK = false;
					GAME.ChangeState(6);
					return true;
				}
				GAME.ConnectingSwitch.SetHidden(false);
				GAME.GameStatusSwitch.SetHidden(true);
				CloseClasses();
			}
			SetStatsVisible(false);
			ShowResults(false);
			missionStatusText.enabled = false;
			missionStatusText.text = string.Empty;
			// State 3 starts a fresh round: effects, smoke and kill records and all units are
			// cleared, the zone is re-centred, and scores go back to unknown.
			if (state == 3)
			{
				particles.ClearEffects();
				smokeTimes = new List<float>();
				killTimes = new Dictionary<int , float>();
				ClearUnits();
				ActivateZone();
				playerTeam = 0;
				playerHealth = 0;
				team1Score = -1;
				team1Players = -1;
				team2Score = -1;
				team2Players = -1;
				soloScore = -1;
				soloPosition = -1;
				soloPlayers = -1;
				RefreshHud();
			}
			else if (state == 2)
			{
				if (gameMode == 3)
				{
					ResetObjectives();
				}
				ResetRound();
				outgoingMessages = new Dictionary<int , byte[]>();
				SetHudVisible(false);
				statsReceivedTime = 0;
				if (previousState == 3 && IsOnlineGame)
				{
					StartCoroutine(ShowStatsDelayed(true, (int) statsDelay));
				}
			}
			else if (state == 1)
			{
				ClearUnits();
				ActivateZone();
				ClearChatMessages();
				playerTeam = 0;
				playerHealth = 0;
				team1Score = -1;
				team1Players = -1;
				team2Score = -1;
				team2Players = -1;
				soloScore = -1;
				soloPosition = -1;
				soloPlayers = -1;
				RefreshHud();
				// Offline, state 1 is where the win or loss panel appears.
				if (! IsOnlineGame)
				{
					ShowResults(true);
				}
			}
			else if (state == 0 || state == -1)
			{
				ResetRound();
			}
			else if (state <= -2)
			{
				JoinNextGame();
				return true;
			}
			// Once a mode is known, a player without a class is shown the class panel again after
			// every state change.
			if (gameMode > 0 && SelectedClass == 0)
			{
				OpenClasses(true);
			}
			return false;
		}
	}
	
	/// <summary>
	/// The HUD is redrawn only when one of the three values changes.
	/// </summary>
	virtual public void SetSoloScore (int score, int position, int players)
	{
		bool changed = false;
		if (soloScore != score)
		{
			soloScore = score;
			changed = true;
		}
		if (soloPosition != position)
		{
			soloPosition = position;
			changed = true;
		}
		if (soloPlayers != players)
		{
			soloPlayers = players;
			changed = true;
		}
		if (changed)
		{
			RefreshHud();
		}
	}
	
	/// <summary>
	/// The HUD is redrawn only when one of the four values changes.
	/// </summary>
	virtual public void SetTeamScores (int score1, int players1, int score2, int players2)
	{
		bool changed = false;
		if (team1Score != score1)
		{
			team1Score = score1;
			changed = true;
		}
		if (team1Players != players1)
		{
			team1Players = players1;
			changed = true;
		}
		if (team2Score != score2)
		{
			team2Score = score2;
			changed = true;
		}
		if (team2Players != players2)
		{
			team2Players = players2;
			changed = true;
		}
		if (changed)
		{
			RefreshHud();
		}
	}
	
	/// <summary>
	/// Filters repeated remote actions per unit and per kind (1 shots, 2 grenades). An action id
	/// seen within the last 5 s is rejected; an older one is accepted again with a new time.
	/// </summary>
	private bool AcceptRemoteAction (int unitId, int kind, int actionId)
	{
		if (! RemoteUnits.ContainsKey(unitId))
		{
			return false;
		}
		if (! RemoteUnits[unitId].ActionTimes.ContainsKey(kind))
		{
			RemoteUnits[unitId].ActionTimes[kind] = new Dictionary<int , float>();
		}
		Dictionary<int , float> actionTimes = RemoteUnits[unitId].ActionTimes[kind];
		if (actionTimes.ContainsKey(actionId))
		{
			if (Time.unscaledTime - actionTimes[actionId] <= 5f)
			{
				return false;
			}
			actionTimes.Remove(actionId);
		}
		actionTimes[actionId] = Time.unscaledTime;
		// Ids are treated as wrapping in 1..255, and the entry 20 ids behind is dropped if it is
		// older than 5 s, which keeps each map small. Example: id 10 checks 10 - 20 + 255 = 245.
		actionId -= 20;
		if (actionId < 1)
		{
			actionId += 255;
		}
		if (actionTimes.ContainsKey(actionId) && Time.unscaledTime - actionTimes[actionId] > 5f)
		{
			actionTimes.Remove(actionId);
		}
		return true;
	}
	
	/// <summary>
	/// Marks the start of a new frame of state. Each unit update that follows is stamped with the
	/// new frameCounter, and ShowActProgress must refresh the act bar again or it is hidden.
	/// </summary>
	virtual public void ResetFrameState ()
	{
		actProgressShown = false;
		frameStateReset = true;
		playerUpdated = false;
		frameCounter++;
		if (frameCounter > 9999999)
		{
			frameCounter = 1;
		}
		lastFrameEpoch = Environment.EpochTime();
		// Offline there is no stream to resend to, so pending shots, grenades and chat are dropped
		// every frame.
		if (! IsOnlineGame)
		{
			if (LocalPlayer != null)
			{
				if (LocalPlayer.PendingShots.Count > 0)
				{
					LocalPlayer.PendingShots.Clear();
				}
				if (LocalPlayer.PendingGrenades.Count > 0)
				{
					LocalPlayer.PendingGrenades.Clear();
				}
			}
			if (outgoingMessages.Count > 0)
			{
				outgoingMessages.Clear();
			}
		}
	}
	
	/// <summary>
	/// Called after the frame's unit updates. Remote units not stamped with the current
	/// frameCounter are removed and leave a kill body, drawn neutral in solo mode. A local player
	/// not updated in this frame is removed too.
	/// </summary>
	virtual public void UpdateRemoteUnits ()
	{
		RefreshGameTimer();
		List<int> unitIds = new List<int>(RemoteUnits.Keys);
		int unitCount = unitIds.Count;
		int index = 0;
		while (index < unitCount)
		{
			int unitId = unitIds[index];
			if (RemoteUnits[unitId].LastUpdateFrame != frameCounter)
			{
				RASO unit = RemoteUnits[unitId];
				int character = unit.Character;
				Vector2 position = unit.Position;
				float angle = unit.Angle;
				int team = unit.Team;
				if (IsSoloMode())
				{
					team = 0;
				}
				RemoveRemoteUnit(unitId);
				SpawnKillBody(unitId, character, team, angle, position, false);
			}
			index++;
		}
		if (! playerUpdated && LocalPlayer != null)
		{
			RemovePlayerUnit();
		}
		HideActProgress();
	}
	
	/// <summary>
	/// Kind 1 drops a pending shot command, kind 2 a pending grenade, and kind 3 an outgoing chat
	/// message, so WriteNetworkState stops writing it. Unknown ids are ignored.
	/// </summary>
	virtual public void RemoveCachedEntry (int kind, int id)
	{
		if (kind == 1)
		{
			if (LocalPlayer != null)
			{
				if (LocalPlayer.PendingShots.ContainsKey(id))
				{
					LocalPlayer.PendingShots.Remove(id);
				}
			}
		}
		else if (kind == 2)
		{
			if (LocalPlayer != null)
			{
				if (LocalPlayer.PendingGrenades.ContainsKey(id))
				{
					LocalPlayer.PendingGrenades.Remove(id);
				}
			}
		}
		else if (kind == 3)
		{
			if (outgoingMessages.ContainsKey(id))
			{
				outgoingMessages.Remove(id);
			}
		}
	}
	
	/// <summary>
	/// Kind 2 (smoke) is tracked even when it cannot be heard, and is ignored once two smokes fall
	/// within 60 s. Other kinds need a shot volume above 0 and spawn the matching FX and sound,
	/// with 101 using effect 101 and sound 100.
	/// </summary>
	virtual public void SpawnExplosion (int kind, Vector2 position)
	{
		float volume = GetShotVolume(position);
		if (volume > 0 || kind == 2)
		{
			if (kind == 2)
			{
				int maxRecent = 2;
				int recent = 0;
				float since = Time.time - 60f;
				int timeCount = smokeTimes.Count;
				int index = 0;
				while (index < timeCount)
				{
					if (smokeTimes[index] > since)
					{
						recent++;
						if (recent >= maxRecent)
						{
							return;
						}
					}
					index++;
				}
				// When no stored time is recent, the list is replaced before adding, which keeps
				// it from growing. Example: entries at 10 s and 50 s with now at 55 s are both
				// newer than -5, so the smoke is refused.
				if (timeCount > 0 && recent == 0)
				{
					smokeTimes = new List<float>();
				}
				smokeTimes.Add(Time.time);
			}
			else if (kind == 101)
			{
				particles.SpawnEffect("FX/Explosion_101", position, Vector3.zero, 1f);
				AudioSystem.PlayEffect("Audio/Explosions/Explosion_100", volume, 0.01f);
			}
			else
			{
				particles.SpawnEffect("FX/Explosion_" + kind, position, Vector3.zero, 1f);
				AudioSystem.PlayEffect("Audio/Explosions/Explosion_" + kind, volume, 0.01f);
			}
		}
	}
	
	/// <summary>
	/// A known victim's own position and facing replace the passed values and its unit is removed;
	/// otherwise the body lands at position with a random facing. The kill sound plays only when
	/// the local player killed someone else.
	/// </summary>
	virtual public void HandleKill (int victim, int killer, int character, int team, Vector2 position)
	{
		float angle = UnityEngine.Random.Range(0, 360f);
		bool isLocal = false;
		if (LocalPlayer != null && LocalPlayer.UnitId == victim)
		{
			isLocal = true;
			position = LocalPlayer.Position;
			angle = LocalPlayer.Angle;
			RemovePlayerUnit();
		}
		if (RemoteUnits.ContainsKey(victim))
		{
			position = RemoteUnits[victim].Position;
			angle = RemoteUnits[victim].Angle;
			RemoveRemoteUnit(victim);
		}
		if (killer == gameStream.PlayerId && victim != gameStream.PlayerId)
		{
			AudioSystem.PlayEffect("Audio/Events/kill_event", 1f, 0.01f);
		}
		if (IsSoloMode())
		{
			team = 0;
		}
		SpawnKillBody(victim, character, team, angle, position, isLocal);
	}
	
	/// <summary>
	/// A change of team or character removes the unit so a fresh element is built. New units start
	/// hidden by SetUnitVisibility(0) and play a footstep if audible. The weapon is looked up again
	/// only when slot, id or mod changes. The method always returns false.
	/// </summary>
	virtual public bool UpdateRemoteUnit (int unitId, int team, int character, int weaponSlot, int weaponId, int weaponMod, int weaponLock, float angle, Vector2 position, int visibility)
	{
		// The first unnamed player seen is queued for a name request.
		if (! playerNames.ContainsKey(unitId) && unknownPlayerId == 0)
		{
			unknownPlayerId = unitId;
		}
		RASO unit = null;
		if (RemoteUnits.ContainsKey(unitId))
		{
			unit = RemoteUnits[unitId];
			if (unit.Team != team || unit.Character != character)
			{
				RemoveRemoteUnit(unitId);
			}
		}
		if (! RemoteUnits.ContainsKey(unitId))
		{
			unit = new RASO();
			unit.UnitId = unitId;
			unit.Element = Zone.AddElement("ASO" + unitId, "Character", "RASO");
			if (unit.Element == null)
			{
				return false;
			}
			unit.Element.Root.localPosition = position;
			RemoteUnits[unitId] = unit;
			SetUnitVisibility(unit.Element, 0);
			float volume = GetSoundVolume(position, 1f);
			if (volume > 0)
			{
				lastFootstep = UnityEngine.Random.Range(0, footstepSoundCount);
				AudioSystem.PlayEffect("Audio/ASO/Footsteps_Outside/step_" + lastFootstep, volume, 0.01f);
			}
		}
		unit.LastUpdateFrame = frameCounter;
		unit.Team = team;
		unit.Character = character;
		unit.WeaponLock = weaponLock;
		unit.Angle = angle;
		unit.Position = position;
		if (unit.WeaponSlot != weaponSlot || unit.WeaponId != weaponId || unit.WeaponMod != weaponMod)
		{
			unit.WeaponSlot = weaponSlot;
			unit.WeaponId = weaponId;
			unit.WeaponMod = weaponMod;
			unit.Weapon = GAME.GetWeapon(character, weaponSlot, weaponId);
			if (unit.WeaponMod == 1)
			{
				unit.ModType = unit.Weapon.mod1Type;
				unit.ModValue = unit.Weapon.mod1Value;
			}
			else if (unit.WeaponMod == 2)
			{
				unit.ModType = unit.Weapon.mod2Type;
				unit.ModValue = unit.Weapon.mod2Value;
			}
			else
			{
				unit.ModType = 0;
				unit.ModValue = 0;
			}
			if (weaponSlot == 1)
			{
				if (unit.PrimaryId != weaponId || unit.PrimaryMod != weaponMod || unit.Primary == null)
				{
					unit.PrimaryId = weaponId;
					unit.PrimaryMod = weaponMod;
					unit.Primary = GAME.GetWeapon(character, weaponSlot, weaponId);
				}
			}
			else if (weaponSlot == 2)
			{
				if (unit.SecondaryId != weaponId || unit.SecondaryMod != weaponMod || unit.Secondary == null)
				{
					unit.SecondaryId = weaponId;
					unit.SecondaryMod = weaponMod;
					unit.Secondary = GAME.GetWeapon(character, weaponSlot, weaponId);
				}
			}
		}
		if (unit.Visibility != visibility)
		{
			unit.Visibility = visibility;
			SetUnitVisibility(unit.Element, visibility);
		}
		AnimateRemoteUnit(unitId);
		return false;
	}
	
	/// <summary>
	/// Ignored for unknown units and for grenade actions already accepted within 5 s. The trail
	/// starts at the thrower's last known position and appears after 0.2 s.
	/// </summary>
	virtual public void ShowGrenadeTrail (int unitId, int actionId, Vector2 target)
	{
		if (! RemoteUnits.ContainsKey(unitId))
		{
			return;
		}
		if (! AcceptRemoteAction(unitId, 2, actionId))
		{
			return;
		}
		RASO unit = RemoteUnits[unitId];
		SpawnGrenadeTrail(unit.Position, target, 0.2f);
	}
	
	/// <summary>
	/// Each angle becomes one shot with distance and hit point 0. That makes AnimateUnit cast the
	/// ray itself, within the per-frame budget, to find the impact.
	/// </summary>
	virtual public void QueueAsoShots (int unitId, int actionId, int weaponSlot, List<float> angles)
	{
		if (! RemoteUnits.ContainsKey(unitId))
		{
			return;
		}
		if (! AcceptRemoteAction(unitId, 1, actionId))
		{
			return;
		}
		RASO unit = RemoteUnits[unitId];
		ZoneElement element = unit.Element;
		int angleCount = angles.Count;
		int index = 0;
		while (index < angleCount)
		{
			element.ShotQueue.Add(new float[] {weaponSlot, angles[index], 0f, 0f, 0f});
			index++;
		}
	}
	
	/// <summary>
	/// Unlike QueueAsoShots, this is not filtered by AcceptRemoteAction, so every call queues one
	/// shot.
	/// </summary>
	virtual public void QueueAsoEvent (int unitId, int weaponSlot, float angle)
	{
		if (! RemoteUnits.ContainsKey(unitId))
		{
			return;
		}
		RASO unit = RemoteUnits[unitId];
		unit.Element.ShotQueue.Add(new float[] {weaponSlot, angle, 0f, 0f, 0f});
	}
	
	/// <summary>
	/// Creates the local unit on the first update whose spawnId is 0 or more, and fills its
	/// weapons, capacities, ammo, grenades and health. Later updates take team, health and room,
	/// and swap weapons only when ids or mods change. A new positive spawnId teleports the player
	/// to the given position.
	/// </summary>
	virtual public void UpdatePlayerUnit (int team, int character, int weaponSlot, int primaryId, int primaryMod, int secondaryId, int secondaryMod, int equipment, int grenades, int weaponLock, int health, int room, int spawnId, Vector2 position)
	{
		if (! playerNames.ContainsKey(gameStream.PlayerId) && unknownPlayerId == 0)
		{
			unknownPlayerId = gameStream.PlayerId;
		}
		playerUpdated = true;
		if (LocalPlayer == null)
		{
			if (spawnId < 0)
			{
				return;
			}
			LocalPlayer = new IASO();
			// A player without a chosen class adopts the character number as its slot.
			if (SelectedClass == 0)
			{
				SelectClass(string.Empty + character);
			}
			LocalPlayer.Element = Zone.AddElement("IASO", "Character", "IASO");
			if (LocalPlayer.Element == null)
			{
				LocalPlayer = null;
				return;
			}
			LocalPlayer.UnitId = gameStream.PlayerId;
			LocalPlayer.SpawnId = spawnId;
			LocalPlayer.Position = position;
			LocalPlayer.Element.Root.localPosition = LocalPlayer.Position;
			Zone.SetFocus(LocalPlayer.Position, true);
			LocalPlayer.Angle = 0;
			SetUnitVisibility(LocalPlayer.Element, 0);
			lastFootstep = UnityEngine.Random.Range(0, footstepSoundCount);
			AudioSystem.PlayEffect("Audio/ASO/Footsteps_Outside/step_" + lastFootstep, 1f, 0.01f);
			// A weapon slot outside 1..2 starts on the primary.
			if (weaponSlot < 1 || weaponSlot > 2)
			{
				weaponSlot = 1;
			}
			LocalPlayer.PrimaryId = primaryId;
			LocalPlayer.PrimaryMod = primaryMod;
			LocalPlayer.SecondaryId = secondaryId;
			LocalPlayer.SecondaryMod = secondaryMod;
			LocalPlayer.Equipment = equipment;
			LocalPlayer.Primary = GAME.GetWeapon(character, 1, primaryId);
			LocalPlayer.Secondary = GAME.GetWeapon(character, 2, secondaryId);
			if (weaponSlot == 1)
			{
				LocalPlayer.WeaponSlot = 1;
				LocalPlayer.Weapon = LocalPlayer.Primary;
				LocalPlayer.WeaponId = LocalPlayer.PrimaryId;
				LocalPlayer.WeaponMod = LocalPlayer.PrimaryMod;
			}
			else
			{
				LocalPlayer.WeaponSlot = 2;
				LocalPlayer.Weapon = LocalPlayer.Secondary;
				LocalPlayer.WeaponId = LocalPlayer.SecondaryId;
				LocalPlayer.WeaponMod = LocalPlayer.SecondaryMod;
			}
			if (LocalPlayer.WeaponMod == 1)
			{
				LocalPlayer.ModType = LocalPlayer.Weapon.mod1Type;
				LocalPlayer.ModValue = LocalPlayer.Weapon.mod1Value;
			}
			else if (LocalPlayer.WeaponMod == 2)
			{
				LocalPlayer.ModType = LocalPlayer.Weapon.mod2Type;
				LocalPlayer.ModValue = LocalPlayer.Weapon.mod2Value;
			}
			else
			{
				LocalPlayer.ModType = 0;
				LocalPlayer.ModValue = 0;
			}
			// Capacity is the magazine plus the active mod's value when that mod's type is 1.
			// Example: magazine 30 with mod 1 of type 1 and value 10 gives 40, which RefreshAmmo
			// then draws on the 64 line.
			LocalPlayer.PrimaryCapacity = LocalPlayer.Primary.magazine;
			if (LocalPlayer.PrimaryMod == 1)
			{
				if (LocalPlayer.Primary.mod1Type == 1)
				{
					LocalPlayer.PrimaryCapacity = LocalPlayer.PrimaryCapacity + LocalPlayer.Primary.mod1Value;
				}
			}
			else if (LocalPlayer.PrimaryMod == 2)
			{
				if (LocalPlayer.Primary.mod2Type == 1)
				{
					LocalPlayer.PrimaryCapacity = LocalPlayer.PrimaryCapacity + LocalPlayer.Primary.mod2Value;
				}
			}
			LocalPlayer.SecondaryCapacity = LocalPlayer.Secondary.magazine;
			if (LocalPlayer.SecondaryMod == 1)
			{
				if (LocalPlayer.Secondary.mod1Type == 1)
				{
					LocalPlayer.SecondaryCapacity = LocalPlayer.SecondaryCapacity + LocalPlayer.Secondary.mod1Value;
				}
			}
			else if (LocalPlayer.SecondaryMod == 2)
			{
				if (LocalPlayer.Secondary.mod2Type == 1)
				{
					LocalPlayer.SecondaryCapacity = LocalPlayer.SecondaryCapacity + LocalPlayer.Secondary.mod2Value;
				}
			}
			LocalPlayer.PrimaryAmmo = LocalPlayer.PrimaryCapacity;
			LocalPlayer.SecondaryAmmo = LocalPlayer.SecondaryCapacity;
			LocalPlayer.GrenadeCount = grenades;
			LocalPlayer.Health = health;
			if (GameState != 2)
			{
				SetHudVisible(true);
			}
			if (! MusicStarted)
			{
				MusicStarted = true;
				if (GAME.UserSettings["m_off"] != "1")
				{
					AudioSystem.PlayClip("GM", "Audio/music_enter", 1u, 0.1f);
				}
			}
			// In bomb mode the cross marker is shown on the base of the team other than the
			// player's.
			if (gameMode == 3)
			{
				if (team == 1)
				{
					base1.CrossRenderer.enabled = false;
					base2.CrossRenderer.enabled = true;
				}
				else
				{
					base1.CrossRenderer.enabled = true;
					base2.CrossRenderer.enabled = false;
				}
			}
			RefreshEquipmentButton();
		}
		LocalPlayer.Team = team;
		LocalPlayer.Character = character;
		LocalPlayer.WeaponLock = weaponLock;
		// Online, a rise in health plays the health_increase sound.
		if (IsOnlineGame && health > LocalPlayer.Health)
		{
			AudioSystem.PlayEffect("Audio/Events/health_increase", 1f, 1f);
		}
		LocalPlayer.Health = health;
		SetTeamAndHealth(team, health);
		CurrentRoom = room;
		bool changed = false;
		if (LocalPlayer.PrimaryId != primaryId || LocalPlayer.PrimaryMod != primaryMod)
		{
			LocalPlayer.PrimaryId = primaryId;
			LocalPlayer.PrimaryMod = primaryMod;
			LocalPlayer.Primary = GAME.GetWeapon(character, 1, primaryId);
			changed = true;
		}
		if (LocalPlayer.SecondaryId != secondaryId || LocalPlayer.SecondaryMod != secondaryMod)
		{
			LocalPlayer.SecondaryId = secondaryId;
			LocalPlayer.SecondaryMod = secondaryMod;
			LocalPlayer.Secondary = GAME.GetWeapon(character, 2, secondaryId);
			changed = true;
		}
		// Equipment is only ever cleared from these updates, never granted after creation.
		if (equipment < 1)
		{
			if (LocalPlayer.Equipment > 0)
			{
				LocalPlayer.Equipment = equipment;
				changed = true;
			}
		}
		// The grenade count can only go down here, so a throw counted locally is not undone by an
		// older, higher value.
		if (grenades < LocalPlayer.GrenadeCount)
		{
			LocalPlayer.GrenadeCount = grenades;
		}
		if (LocalPlayer.GrenadeCount > 0)
		{
			if (! grenadeButtonImage.enabled)
			{
				grenadeButtonImage.enabled = true;
			}
		}
		else if (grenadeButtonImage.enabled)
		{
			grenadeButtonImage.enabled = false;
		}
		if (changed)
		{
			if (LocalPlayer.WeaponSlot == 2)
			{
				LocalPlayer.Weapon = LocalPlayer.Secondary;
				LocalPlayer.WeaponId = LocalPlayer.SecondaryId;
				LocalPlayer.WeaponMod = LocalPlayer.SecondaryMod;
			}
			else
			{
				LocalPlayer.Weapon = LocalPlayer.Primary;
				LocalPlayer.WeaponId = LocalPlayer.PrimaryId;
				LocalPlayer.WeaponMod = LocalPlayer.PrimaryMod;
			}
			if (LocalPlayer.WeaponMod == 1)
			{
				LocalPlayer.ModType = LocalPlayer.Weapon.mod1Type;
				LocalPlayer.ModValue = LocalPlayer.Weapon.mod1Value;
			}
			else if (LocalPlayer.WeaponMod == 2)
			{
				LocalPlayer.ModType = LocalPlayer.Weapon.mod2Type;
				LocalPlayer.ModValue = LocalPlayer.Weapon.mod2Value;
			}
			else
			{
				LocalPlayer.ModType = 0;
				LocalPlayer.ModValue = 0;
			}
			RefreshEquipmentButton();
		}
		// A pending equipment activation ends once the update reports no equipment left.
		if (LocalPlayer.EquipmentActivationTime > 0)
		{
			if (equipment < 1)
			{
				LocalPlayer.EquipmentActivationTime = 0;
			}
		}
		if (spawnId > 0)
		{
			if (LocalPlayer.SpawnId != spawnId)
			{
				LocalPlayer.SpawnId = spawnId;
				LocalPlayer.Position = position;
				LocalPlayer.Element.Root.localPosition = LocalPlayer.Position;
				Zone.SetFocus(LocalPlayer.Position, true);
			}
		}
		// Records the local position, not the position argument, as the anchor for the next
		// movement limit.
		serverPosition = LocalPlayer.Position;
	}
	
	/// <summary>
	/// Only the reload with the current ReloadId completes; others are ignored. The reloaded slot
	/// is refilled to its capacity.
	/// </summary>
	virtual public void FinishReload (int weaponSlot, int reloadId)
	{
		if (LocalPlayer == null)
		{
			return;
		}
		if (LocalPlayer.ReloadId != reloadId)
		{
			return;
		}
		if (weaponSlot == 1)
		{
			if (LocalPlayer.Primary != null)
			{
				LocalPlayer.PrimaryAmmo = LocalPlayer.PrimaryCapacity;
			}
		}
		else if (weaponSlot == 2)
		{
			if (LocalPlayer.Secondary != null)
			{
				LocalPlayer.SecondaryAmmo = LocalPlayer.SecondaryCapacity;
			}
		}
		AudioSystem.PlayEffect("Audio/ASO/reload_end", 1f, 0.01f);
		LocalPlayer.ReloadId = -1;
		RefreshAmmo();
	}
	
	/// <summary>
	/// A pickup id already present in its kind is ignored, and kinds other than 0 and 1 spawn
	/// nothing. Variant 2 is used for the player's own pickups and, outside solo mode, for
	/// teammates'; variant 1 for everyone else. Pickups sort by y + 200 so they draw beneath units
	/// at the same height.
	/// </summary>
	virtual public void SpawnPickup (int kind, int pickupId, int owner, Vector2 position, int team)
	{
		if (! pickups.ContainsKey(kind))
		{
			pickups[kind] = new Dictionary<int , GameObject>();
		}
		if (pickups[kind].ContainsKey(pickupId))
		{
			return;
		}
		string resource = string.Empty;
		if (kind == 0)
		{
			if (gameStream.PlayerId == owner)
			{
				resource = "PO_Health2";
			}
			else if (! IsSoloMode() && playerTeam == team)
			{
				resource = "PO_Health2";
			}
			else
			{
				resource = "PO_Health1";
			}
		}
		else if (kind == 1)
		{
			if (gameStream.PlayerId == owner)
			{
				resource = "PO_Landmine2";
			}
			else if (! IsSoloMode() && playerTeam == team)
			{
				resource = "PO_Landmine2";
			}
			else
			{
				resource = "PO_Landmine1";
			}
			float volume = GetSoundVolume(position, 0.5f);
			if (volume > 0)
			{
				AudioSystem.PlayEffect("Audio/Events/place_mine", volume, 0.01f);
			}
		}
		else
		{
			return;
		}
		GameObject pickup = Resourcer.GetGameObject("Library/" + resource, true);
		pickups[kind][pickupId] = pickup;
		Transform pickupTransform = pickup.transform;
		pickupTransform.parent = Zone.ContentRoot;
		pickupTransform.localScale = new Vector3(100, 100, 100);
		pickupTransform.localPosition = position;
		SpriteRenderer pickupRenderer = (pickup.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer);
		if (pickupRenderer)
		{
			int sortOrder = (int) (- ((position.y + 200f) / depthScale - 32000));
			pickupRenderer.sortingOrder = sortOrder;
		}
	}
	
	/// <summary>
	/// Collecting kind 0 plays a pick-up sound. Kind 1 explodes: online only the effect is spawned,
	/// while offline BlastDamageRoutine also damages the bots. The object is then returned to the
	/// cache.
	/// </summary>
	virtual public void CollectPickup (int kind, int pickupId)
	{
		if (! pickups.ContainsKey(kind))
		{
			return;
		}
		if (! pickups[kind].ContainsKey(pickupId))
		{
			return;
		}
		GameObject pickup = pickups[kind][pickupId];
		if (kind == 0)
		{
			float volume = GetSoundVolume(pickup.transform.localPosition, 0.5f);
			if (volume > 0)
			{
				AudioSystem.PlayEffect("Audio/Events/pick_up_box", volume, 0.01f);
			}
		}
		else if (kind == 1)
		{
			if (IsOnlineGame)
			{
				SpawnExplosion(3, pickup.transform.localPosition);
			}
			else
			{
				StartCoroutine(BlastDamageRoutine(true, 3, pickup.transform.localPosition, 0f));
			}
		}
		RemovePickup(kind, pickupId);
	}
	
	virtual public void RemovePickup (int kind, int pickupId)
	{
		if (! pickups.ContainsKey(kind))
		{
			return;
		}
		if (! pickups[kind].ContainsKey(pickupId))
		{
			return;
		}
		Resourcer.CacheGameObject(pickups[kind][pickupId]);
		pickups[kind].Remove(pickupId);
	}
	
	virtual public void ClearPickups ()
	{
		foreach (KeyValuePair<int , Dictionary<int , GameObject>> group in pickups)
		{
			foreach (KeyValuePair<int , GameObject> pickup in group.Value)
			{
				Resourcer.CacheGameObject(pickup.Value);
			}
		}
		pickups = new Dictionary<int , Dictionary<int , GameObject>>();
	}
	
	/// <summary>
	/// Returns the first mine, in dictionary order, closer than 700 with no wall between, or -1
	/// when there is none.
	/// </summary>
	virtual public int FindMineInReach (Vector2 position)
	{
		if (! pickups.ContainsKey(1))
		{
			return -1;
		}
		float maxDistance = 700f;
		Dictionary<int , GameObject> mines = pickups[1];
		foreach (KeyValuePair<int , GameObject> mine in mines)
		{
			Vector2 minePosition = mine.Value.transform.localPosition;
			if (Vector2.Distance(position, minePosition) < maxDistance && ! streamSimulator.IsWallBetween(position, minePosition))
			{
				return mine.Key;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Writes one outgoing packet of byte groups. With a local unit it writes byte 10 and its
	/// state, then every pending shot and grenade command, then the reload and equipment markers.
	/// With no local unit but a chosen class it writes byte 9 and the class. After either it adds
	/// the stats request, name request and first chat message as needed.
	/// </summary>
	virtual public void WriteNetworkState (List<byte> data)
	{
		List<int> keys = null;
		List<int> command = null;
		int key = 0;
		int index = 0;
		int high = 0;
		int low = 0;
		if (LocalPlayer != null)
		{
			data.Add(10);
			int value = 0;
			// Value is 1 while throwing, plus 80 for slot 2, or plus 160 for any other slot. A
			// throw with the secondary gives 81.
			if (LocalPlayer.Throwing)
			{
				value = 1;
			}
			if (LocalPlayer.WeaponSlot == 1)
			{
			}
			else if (LocalPlayer.WeaponSlot == 2)
			{
				value += 80;
			}
			else
			{
				value += 160;
			}
			data.Add(((byte) value));
			// Angles in 0..360 are packed into 0..255 by the factor 0.7085 and capped at 255.
			// Example: 180 becomes 127.
			value = (int) (LocalPlayer.Angle * 0.7085f);
			if (value < 0)
			{
				value += 360;
			}
			if (value > 255)
			{
				value = 255;
			}
			data.Add(((byte) value));
			// Coordinates go as a high byte then a low byte. Example: x 3000 gives low 3000 % 256
			// = 184 and high 11.
			high = (int) LocalPlayer.Position.x;
			low = high % 256;
			high = (high - low) / 256;
			data.Add(((byte) high));
			data.Add(((byte) low));
			high = (int) LocalPlayer.Position.y;
			low = high % 256;
			high = (high - low) / 256;
			data.Add(((byte) high));
			data.Add(((byte) low));
			high = 0;
			// The room byte is the number after "ROOM_" in the parent name of the room trigger
			// under the player, or 0 outside.
			Collider2D roomTrigger = Physics2D.OverlapPoint(Zone.transform.TransformPoint(LocalPlayer.Position + (Vector2) Zone.ContentRoot.localPosition), roomTriggerMask);
			if (roomTrigger)
			{
				string roomName = roomTrigger.transform.parent.name;
				if (roomName.StartsWith("ROOM_"))
				{
					high = Encode.FirstNumber(roomName.Substring(5));
				}
			}
			data.Add(((byte) high));
			// Any shots still batched become one command before the pending commands are written.
			FlushShots();
			keys = new List<int>(LocalPlayer.PendingShots.Keys);
			high = keys.Count;
			index = 0;
			while (index < high)
			{
				key = keys[index];
				command = LocalPlayer.PendingShots[key];
				// command[0] counts writes. Each other element is written as one byte; a command
				// is dropped instead after commandResendLimit writes, or earlier through
				// RemoveCachedEntry.
				if (command[0] >= commandResendLimit)
				{
					LocalPlayer.PendingShots.Remove(key);
				}
				else
				{
					command[0] = command[0] + 1;
					low = command.Count;
					value = 1;
					while (value < low)
					{
						data.Add(((byte) command[value]));
						value++;
					}
				}
				index++;
			}
			keys = new List<int>(LocalPlayer.PendingGrenades.Keys);
			high = keys.Count;
			index = 0;
			while (index < high)
			{
				key = keys[index];
				command = LocalPlayer.PendingGrenades[key];
				if (command[0] >= commandResendLimit)
				{
					LocalPlayer.PendingGrenades.Remove(key);
				}
				else
				{
					command[0] = command[0] + 1;
					low = command.Count;
					value = 1;
					while (value < low)
					{
						data.Add(((byte) command[value]));
						value++;
					}
				}
				index++;
			}
			// A running reload is repeated in every packet as 23 plus the slot, then the reload
			// id.
			if (LocalPlayer.ReloadId >= 0)
			{
				data.Add(((byte) (23 + LocalPlayer.WeaponSlot)));
				data.Add(((byte) LocalPlayer.ReloadId));
			}
			// An activation is announced with byte 27 for up to 3 s. After that, if no update has
			// cleared it, the equipment is set back to 6.
			if (LocalPlayer.EquipmentActivationTime > 0)
			{
				if (Time.time - LocalPlayer.EquipmentActivationTime > 3f)
				{
					LocalPlayer.EquipmentActivationTime = 0;
					LocalPlayer.Equipment = 6;
				}
				else
				{
					data.Add(27);
				}
			}
		}
		else if (SelectedClass > 0)
		{
			data.Add(9);
			data.Add(((byte) ClassStats[0]));
			data.Add(((byte) ClassStats[1]));
			data.Add(((byte) ClassStats[2]));
			data.Add(((byte) SelectedTeam));
		}
		if (statsRequested)
		{
			data.Add(8);
		}
		if (unknownPlayerId > 0)
		{
			data.Add(7);
			data.Add(((byte) unknownPlayerId));
			unknownPlayerId = 0;
		}
		// Only the first message is written each call, with a length byte of its byte count plus
		// 3. Example: "hi" is 4 UTF-16 bytes, so its length byte is 7. The message stays queued
		// and is written again until RemoveCachedEntry(3, id) drops it.
		if (outgoingMessages.Count > 0)
		{
			keys = new List<int>(outgoingMessages.Keys);
			key = keys[0];
			low = outgoingMessages[key].Length;
			data.Add(5);
			data.Add(((byte) (low + 3)));
			data.Add(((byte) key));
			index = 0;
			while (index < low)
			{
				high = outgoingMessages[key][index];
				data.Add(((byte) high));
				index++;
			}
		}
	}
	
	/// <summary>
	/// Without a loaded level the zone stays disabled; with one it is enabled and centred on the
	/// level.
	/// </summary>
	private void ActivateZone ()
	{
		if (! CurrentLevel)
		{
			return;
		}
		Zone.enabled = true;
		Zone.SetFocus((levelSize * 0.5f), true);
	}
	
	/// <summary>
	/// Removes the local and all remote units with their labels, then clears bodies, trails,
	/// pickups and the current room.
	/// </summary>
	private void ClearUnits ()
	{
		RemovePlayerUnit();
		List<int> unitIds = new List<int>(RemoteUnits.Keys);
		int unitCount = unitIds.Count;
		int index = 0;
		while (index < unitCount)
		{
			RemoveRemoteUnit(unitIds[index]);
			index++;
		}
		ClearKillBodies();
		ClearGrenadeTrails();
		CurrentRoom = 0;
		ClearPickups();
	}
	
	private void ResetRound ()
	{
	}
	
	private void RemoveRemoteUnit (int unitId)
	{
		if (! RemoteUnits.ContainsKey(unitId))
		{
			return;
		}
		RASO unit = RemoteUnits[unitId];
		overlay.RemoveLabel(unitId);
		Zone.RemoveElement(unit.Element);
		RemoteUnits.Remove(unitId);
	}
	
	virtual public void RemovePlayerUnit ()
	{
		if (LocalPlayer == null)
		{
			return;
		}
		overlay.RemoveLabel(LocalPlayer.UnitId);
		Zone.RemoveElement(LocalPlayer.Element);
		LocalPlayer = null;
		SetHudVisible(false);
	}
	
	/// <summary>
	/// The ids are copied first because AnimateRemoteUnit works per id against the live dictionary.
	/// </summary>
	private void AnimateRemoteUnits ()
	{
		List<int> unitIds = new List<int>(RemoteUnits.Keys);
		int unitCount = unitIds.Count;
		int index = 0;
		while (index < unitCount)
		{
			AnimateRemoteUnit(unitIds[index]);
			index++;
		}
	}
	
	/// <summary>
	/// Draws the unit from its stored state, sets its carrier icon for the mode, and shows or
	/// removes its name label.
	/// </summary>
	private void AnimateRemoteUnit (int unitId)
	{
		if (! RemoteUnits.ContainsKey(unitId))
		{
			return;
		}
		RASO unit = RemoteUnits[unitId];
		ZoneElement element = unit.Element;
		Transform unitTransform = element.Root;
		AnimateUnit(false, element, unit.Team, unit.Character, unit.WeaponSlot, unit.PrimaryId, unit.PrimaryMod, unit.Primary, unit.SecondaryId, unit.SecondaryMod, unit.Secondary, unit.Angle, unit.Position, (unit.WeaponLock == 1), unit.Visibility, 1f);
		if (gameMode == 3)
		{
			if (objective1Carrier == unitId)
			{
				if (! element.IconRenderer.enabled)
				{
					element.IconRenderer.enabled = true;
					element.IconRenderer.sprite = Resourcer.GetSprite("#Game/BombIcon.png", 0);
				}
			}
			else if (element.IconRenderer.enabled)
			{
				element.IconRenderer.enabled = false;
			}
		}
		else if (gameMode == 4)
		{
			if (objective1Carrier == unitId)
			{
				if (! element.IconRenderer.enabled)
				{
					element.IconRenderer.enabled = true;
					element.IconRenderer.sprite = Resourcer.GetSprite("#Game/FlagIcon_Blue.png", 0);
				}
			}
			else if (objective2Carrier == unitId)
			{
				if (! element.IconRenderer.enabled)
				{
					element.IconRenderer.enabled = true;
					element.IconRenderer.sprite = Resourcer.GetSprite("#Game/FlagIcon_Green.png", 0);
				}
			}
			else if (element.IconRenderer.enabled)
			{
				element.IconRenderer.enabled = false;
			}
		}
		// A label is shown only for a visible unit with a known name and visibility other than 2,
		// and only when it is farther than overlay_radius from the zone's overlay_position. Labels
		// are marked as own team outside solo mode when the teams match.
		if (element.Visible && playerNames.ContainsKey(unitId) && unit.Visibility != 2)
		{
			Vector2 position = unitTransform.localPosition;
			if (Vector2.Distance(element.Zone.overlay_position, position) > element.Zone.overlay_radius)
			{
				bool ownTeam = true;
				if (IsSoloMode() || playerTeam != unit.Team)
				{
					ownTeam = false;
				}
				overlay.ShowLabel(unitId, playerNames[unitId][1], position, ownTeam);
				return;
			}
		}
		overlay.RemoveLabel(unitId);
	}
	
	/// <summary>
	/// Visibility 0 or 1 shows the body, weapon and icon; 2 or more makes the body transparent and
	/// deactivates the weapon and icon.
	/// </summary>
	private void SetUnitVisibility (ZoneElement element, int visibility)
	{
		if (element == null)
		{
			return;
		}
		if (visibility < 2)
		{
			Color color = element.Renderer.color;
			color.a = 1f;
			element.Renderer.color = color;
			if (! element.WeaponRenderer.gameObject.activeSelf)
			{
				element.WeaponRenderer.gameObject.SetActive(true);
			}
			if (! element.IconRenderer.gameObject.activeSelf)
			{
				element.IconRenderer.gameObject.SetActive(true);
			}
		}
		else
		{
			Color color = element.Renderer.color;
			color.a = 0;
			element.Renderer.color = color;
			if (element.WeaponRenderer.gameObject.activeSelf)
			{
				element.WeaponRenderer.gameObject.SetActive(false);
			}
			if (element.IconRenderer.gameObject.activeSelf)
			{
				element.IconRenderer.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// In state 3, and while no throw or equipment activation is running, joystick input moves the
	/// player, aims it (optionally with auto-aim) and tries to fire. Then, in any state, the unit
	/// is animated, the camera follows it, and its carrier icon is set.
	/// </summary>
	private void UpdateLocalPlayer ()
	{
		if (LocalPlayer == null)
		{
			return;
		}
		int index = 0;
		int count = 0;
		ZoneElement element = LocalPlayer.Element;
		Transform unitTransform = element.Root;
		float speedFactor = 1f;
		Transform zoneTransform = Zone.transform;
		Vector2 zoneOffset = Zone.ContentRoot.localPosition;
		float zoneScale = zoneTransform.lossyScale.x;
		Vector2 position = LocalPlayer.Position;
		Vector2 worldPosition = zoneTransform.TransformPoint((position + zoneOffset));
		bool aiming = false;
		if (GameState == 3)
		{
			if (LocalPlayer.Throwing)
			{
				// A throw blocks input until the throw animation ends (the animator reports an
				// empty state). AnimateUnit uses the same test to clear element.Throwing.
				if (element.Throwing)
				{
					if (element.Animator.GetCurrentState() == string.Empty)
					{
						LocalPlayer.Throwing = false;
					}
				}
			}
			else if (LocalPlayer.EquipmentActivationTime <= 0)
			{
				aiming = joystick.Held;
				// Deflection below 0.3 does not move. Above it, speed runs from 0.5 to 1. Example:
				// deflection 0.4 moves at 0.75 of moveSpeed, while the animation factor becomes
				// 0.75 * 1.5 = 1.125, capped at 1.
				if (joystick.Deflection > 0.3f)
				{
					speedFactor = 0.5f + (joystick.Deflection - 0.3f) * 2.5f;
					if (speedFactor > 1f)
					{
						speedFactor = 1f;
					}
					Vector2 direction = joystick.Direction;
					Vector2 target = position + direction * Time.smoothDeltaTime * moveSpeed * speedFactor;
					speedFactor = speedFactor * 1.5f;
					if (speedFactor > 1f)
					{
						speedFactor = 1f;
					}
					// The step target is clamped to the level rectangle before any wall test.
					if (target.x < 0)
					{
						target.x = 0;
					}
					else if (target.x > levelSize.x)
					{
						target.x = levelSize.x;
					}
					if (target.y < 0)
					{
						target.y = 0;
					}
					else if (target.y > levelSize.y)
					{
						target.y = levelSize.y;
					}
					float distance = Vector2.Distance(position, target);
					if (distance > 1)
					{
						if (Vector2.Distance(serverPosition, target) < maxMoveDistance)
						{
							// Up to three circle casts toward the target. deviation is the largest
							// component of direction minus the wall normal. Moving straight into a
							// wall gives 2, so the player stops 30 units short of it. A glancing
							// hit slides along the wall. At 1 or less, for example a wall parallel
							// to the motion, the full step is taken.
							count = 3;
							for (index = 0; index < count; index++)
							{
								RaycastHit2D hit = Physics2D.CircleCast(worldPosition, moveCastRadius, direction, distance * zoneScale, levelMask);
								if (hit.collider)
								{
									Vector2 difference = direction - hit.normal;
									float deviation = Mathf.Max(Mathf.Abs(difference.x), Mathf.Abs(difference.y));
									if (deviation > 1f)
									{
										if (deviation < 1.9999f)
										{
											// The slide direction is halfway between the direction
											// and its reflection. Example: direction (1, 0)
											// against normal (-0.6, 0.8) reflects to (0.28, 0.96)
											// and slides along (0.8, 0.6).
											Vector2 reflected = Vector2.Reflect(direction, hit.normal);
											direction = ((reflected + direction) * 0.5f).normalized;
											target = LocalPlayer.Position + direction * Time.smoothDeltaTime * moveSpeed;
											if (target.x < 0)
											{
												target.x = 0;
											}
											else if (target.x > levelSize.x)
											{
												target.x = levelSize.x;
											}
											if (target.y < 0)
											{
												target.y = 0;
											}
											else if (target.y > levelSize.y)
											{
												target.y = levelSize.y;
											}
											distance = Vector2.Distance(position, target);
											continue;
										}
										distance = hit.distance / zoneScale - 30f;
										if (distance >= 1)
										{
											position = position + direction * distance;
										}
										break;
									}
								}
								position = target;
								break;
							}
							LocalPlayer.Position = position;
						}
					}
				}
				float aimAngle = joystick.Angle;
				// Dragging on the fire button turns the aim by the drag's component across the
				// joystick direction, times dragTurnSpeed, wrapped into 0..360.
				if (fireButton.PressStateEvent > 0)
				{
					Vector2 dragNormal = fireButton.DragOffset.normalized;
					dragNormal = new Vector2(- dragNormal.y, dragNormal.x);
					float turn = fireButton.DragOffset.magnitude * Vector2.Dot(joystick.Direction, dragNormal);
					aimAngle -= turn * dragTurnSpeed;
					if (aimAngle < 0)
					{
						aimAngle += 360f;
					}
					aimAngle %= 360f;
					aiming = true;
				}
				bool targetFound = false;
				float targetOffset = 0;
				float targetDeviation = 0;
				if (aiming)
				{
					if (autoAimEnabled)
					{
						bool solo = IsSoloMode();
						// Auto-aim picks the enemy closest to the aim line among those within
						// autoAimRange and 40 degrees. Teammates are skipped unless the mode is
						// solo, and units with visibility 2 are skipped too. The facing is then
						// eased toward that enemy the short way round, within 0..360, instead of
						// snapping.
						Collider2D[] candidates = Physics2D.OverlapCircleAll(worldPosition, autoAimRange / zoneScale, remoteMask);
						count = candidates.Length;
						for (index = 0; index < count; index++)
						{
							Collider2D candidate = candidates[index];
							string candidateName = candidate.name;
							if (candidateName.StartsWith("ASO"))
							{
								int unitId = Encode.FirstNumber(candidateName.Substring(3));
								if (RemoteUnits.ContainsKey(unitId))
								{
									RASO unit = RemoteUnits[unitId];
									if (playerTeam != unit.Team || solo)
									{
										if (unit.Visibility != 2)
										{
											Vector3 offset = candidate.transform.localPosition - (Vector3) position;
											if (offset.magnitude > autoAimRange)
											{
												continue;
											}
											float angle = Mathf.Atan2(offset.x, offset.y) * 57.29578f;
											angle = Mathf.DeltaAngle(aimAngle, angle);
											float deviation = Mathf.Abs(angle);
											if (deviation > 40)
											{
												continue;
											}
											if (! targetFound)
											{
												targetFound = true;
											}
											else if (deviation > targetDeviation)
											{
												continue;
											}
											targetOffset = angle;
											targetDeviation = deviation;
										}
									}
								}
							}
						}
					}
				}
				if (targetFound)
				{
					// A found target eases the facing toward aim angle plus offset at
					// smoothDeltaTime times 15 per frame; otherwise the facing follows the aim
					// exactly.
					LocalPlayer.Angle = Mathf.Repeat(Mathf.LerpAngle(LocalPlayer.Angle, aimAngle + targetOffset, Time.smoothDeltaTime * 15f), 360f);
				}
				else
				{
					LocalPlayer.Angle = aimAngle;
				}
				TryFire();
			}
		}
		// Being in any room switches footsteps to the inside clips.
		int indoors = 0;
		if (CurrentRoom > 0)
		{
			indoors = 1;
		}
		AnimateUnit(true, element, LocalPlayer.Team, LocalPlayer.Character, LocalPlayer.WeaponSlot, LocalPlayer.PrimaryId, LocalPlayer.PrimaryMod, LocalPlayer.Primary, LocalPlayer.SecondaryId, LocalPlayer.SecondaryMod, LocalPlayer.Secondary, LocalPlayer.Angle, LocalPlayer.Position, LocalPlayer.Throwing, indoors, speedFactor);
		Zone.SetFocus(unitTransform.localPosition, false);
		if (gameMode == 3)
		{
			if (objective1Carrier == LocalPlayer.UnitId)
			{
				if (! element.IconRenderer.enabled)
				{
					element.IconRenderer.enabled = true;
					element.IconRenderer.sprite = Resourcer.GetSprite("#Game/BombIcon.png", 0);
				}
			}
			else if (element.IconRenderer.enabled)
			{
				element.IconRenderer.enabled = false;
			}
		}
		else if (gameMode == 4)
		{
			if (objective1Carrier == LocalPlayer.UnitId)
			{
				if (! element.IconRenderer.enabled)
				{
					element.IconRenderer.enabled = true;
					element.IconRenderer.sprite = Resourcer.GetSprite("#Game/FlagIcon_Blue.png", 0);
				}
			}
			else if (objective2Carrier == LocalPlayer.UnitId)
			{
				if (! element.IconRenderer.enabled)
				{
					element.IconRenderer.enabled = true;
					element.IconRenderer.sprite = Resourcer.GetSprite("#Game/FlagIcon_Green.png", 0);
				}
			}
			else if (element.IconRenderer.enabled)
			{
				element.IconRenderer.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Shared by the local and remote units. It fires the first queued shot once the element's
	/// timer allows, places and rotates the rotor, smooths the position, sorts the sprite by y, and
	/// picks one of the throw, switch, walk or idle animations.
	/// </summary>
	private void AnimateUnit (bool isLocal, ZoneElement element, int team, int character, int weaponSlot, int primaryId, int primaryMod, WeaponData primary, int secondaryId, int secondaryMod, WeaponData secondary, float angle, Vector2 targetPosition, bool throwing, int indoors, float speedFactor)
	{
		int index = 0;
		float volume = 0;
		Transform unitTransform = element.Root;
		Transform rotor = element.Rotor;
		SpriteAnimator animator = element.Animator;
		if (element.MuzzleShown)
		{
			element.MuzzleShown = false;
			element.MuzzleRenderer.enabled = false;
		}
		if (element.ShotQueue.Count > 0)
		{
			// The queued shot's slot picks the weapon, and falls back to the other slot when that
			// one is missing.
			weaponSlot = (int) element.ShotQueue[0][0];
			WeaponData shotWeapon = null;
			int shotMod = 0;
			if (weaponSlot == 2)
			{
				shotWeapon = secondary;
				shotMod = secondaryMod;
				if (shotWeapon == null)
				{
					weaponSlot = 1;
					shotWeapon = primary;
					shotMod = primaryMod;
				}
			}
			else
			{
				shotWeapon = primary;
				shotMod = primaryMod;
				if (shotWeapon == null)
				{
					weaponSlot = 2;
					shotWeapon = secondary;
					shotMod = secondaryMod;
				}
			}
			if (shotWeapon != null)
			{
				float shotAngle = element.ShotQueue[0][1];
				if (shotAngle > 180)
				{
					shotAngle -= 360f;
				}
				float turn = Mathf.DeltaAngle(shotAngle, - rotor.localEulerAngles.z);
				// If the rotor is further from the shot angle than the weapon's spread, the unit
				// is turned to the shot angle for this draw.
				if (Mathf.Abs(turn) > shotWeapon.spread)
				{
					angle = element.ShotQueue[0][1];
				}
				if (Time.time > element.Timer)
				{
					float shotDistance = element.ShotQueue[0][2];
					Vector2 hitPoint = new Vector2(element.ShotQueue[0][3], element.ShotQueue[0][4]);
					element.ShotQueue.RemoveAt(0);
					// Shots are spaced by 90 percent of the weapon's fire delay: a delay of 100
					// waits 0.09 s before the next queued shot.
					element.Timer = Time.time + shotWeapon.fireDelay * 0.0009f;
					if (shotDistance > 0)
					{
						if (hitPoint.magnitude > 0)
						{
							PlayImpact(hitPoint, shotWeapon.impact, shotDistance);
						}
					}
					else
					{
						// A shot without a distance gets its own ray, within the per-frame budget.
						// The rotor is turned to the shot angle to get the direction, and the
						// shooter is moved to the IASO layer, which shotMask leaves out, so the
						// ray cannot hit it. Both changes are undone after the cast.
						shotDistance = maxShotDistance;
						if (remoteRaycasts < maxRemoteRaycastsPerFrame)
						{
							remoteRaycasts++;
							float previousAngle = rotor.localEulerAngles.z;
							Vector3 rotorAngles = rotor.localEulerAngles;
							rotorAngles.z = - shotAngle;
							rotor.localEulerAngles = rotorAngles;
							Transform zoneTransform = Zone.transform;
							Vector2 zoneOffset = Zone.ContentRoot.localPosition;
							float zoneScale = zoneTransform.lossyScale.x;
							Vector2 direction = rotor.up.normalized;
							float castLength = maxShotDistance * zoneScale;
							Vector2 origin = zoneTransform.TransformPoint(element.Root.localPosition + rotor.localPosition / zoneScale + (Vector3) zoneOffset);
							GameObject unitObject = element.Root.gameObject;
							int unitLayer = unitObject.layer;
							if (unitLayer == remoteLayer)
							{
								unitObject.layer = playerLayer;
							}
							RaycastHit2D hit = Physics2D.Raycast(origin, direction, castLength, shotMask);
							if (hit.collider)
							{
								hitPoint = zoneTransform.InverseTransformPoint(hit.point) - (Vector3) zoneOffset;
								shotDistance = Vector2.Distance(origin, hit.point) / zoneScale;
								if (shotDistance <= maxShotDistance)
								{
									int hitLayer = hit.collider.gameObject.layer;
									// Hits on units keep their distance but drop the hit point, so
									// only walls get impact effects.
									if (hitLayer == remoteLayer || hitLayer == playerLayer)
									{
										hitPoint = Vector2.zero;
									}
								}
								else
								{
									shotDistance = maxShotDistance;
									hitPoint = Vector2.zero;
								}
							}
							else
							{
								hitPoint = Vector2.zero;
							}
							unitObject.layer = unitLayer;
							rotorAngles = rotor.localEulerAngles;
							rotorAngles.z = previousAngle;
							rotor.localEulerAngles = rotorAngles;
							if (shotDistance > 300)
							{
								if (hitPoint.magnitude > 0)
								{
									PlayImpact(hitPoint, shotWeapon.impact, shotDistance);
								}
							}
						}
					}
					element.ShotPending = true;
					element.ShotWeapon = shotWeapon;
					element.ShotMod = shotMod;
					element.ShotDistance = shotDistance;
					element.ShotAngle = shotAngle;
				}
			}
		}
		PlayShotEffects(element);
		WeaponData currentWeapon = null;
		if (weaponSlot == 2)
		{
			currentWeapon = secondary;
		}
		else
		{
			currentWeapon = primary;
		}
		if (element.Team != team)
		{
			element.Team = team;
			if (IsSoloMode())
			{
				element.Renderer.material = neutralMaterial;
			}
			else if (team == 2)
			{
				element.Renderer.material = team2Material;
			}
			else
			{
				element.Renderer.material = team1Material;
			}
		}
		if (angle > 180)
		{
			angle -= 360f;
		}
		Vector3 angles = rotor.localEulerAngles;
		angles.z = - angle;
		rotor.localEulerAngles = angles;
		// The rotor's y offset grows with the absolute angle in four bands. Examples: 30 gives
		// 0.045, 90 gives 0.36, 120 gives (120 - 90) * 0.022 = 0.66, and 180 gives 1.494.
		float rotorOffset = Mathf.Abs(angle);
		if (rotorOffset < 45)
		{
			rotorOffset *= 0.0015f;
		}
		else if (rotorOffset < 105)
		{
			rotorOffset *= 0.004f;
		}
		else if (rotorOffset < 135)
		{
			rotorOffset = (rotorOffset - 90) * 0.022f;
		}
		else
		{
			rotorOffset = (rotorOffset - 90) * 0.0166f;
		}
		Vector3 rotorPosition = rotor.localPosition;
		rotorPosition.y = rotorOffset;
		rotor.localPosition = rotorPosition;
		bool flip = angle < 0;
		string animation = string.Empty;
		bool walking = false;
		Vector2 currentPosition = unitTransform.localPosition;
		float moveDistance = Vector2.Distance(currentPosition, targetPosition);
		// A jump over teleportDistance is taken at once. Walking is only animated when the unit
		// also moved on the previous call, so a single small correction does not start a walk
		// cycle.
		if (moveDistance > teleportDistance)
		{
			walking = true;
			element.WasMoving = true;
			unitTransform.localPosition = targetPosition;
		}
		else if (moveDistance > 0.5f)
		{
			if (moveDistance < snapDistance)
			{
				unitTransform.localPosition = targetPosition;
			}
			else
			{
				unitTransform.localPosition = Vector2.Lerp(currentPosition, targetPosition, Time.smoothDeltaTime * positionLerpSpeed);
			}
			if (element.WasMoving)
			{
				walking = true;
			}
			element.WasMoving = true;
		}
		else
		{
			element.WasMoving = false;
		}
		// Units sort by y - 100, above kill bodies (y + 100) and pickups (y + 200) at the same
		// height. Example: y 1000 with depthScale 0.128 gives 32000 - 7031.25, stored as 24968,
		// and the weapon draws one higher.
		index = (int) (- ((unitTransform.localPosition.y - 100f) / depthScale - 32000));
		element.Renderer.sortingOrder = index;
		element.Visible = true;
		bool changed = false;
		if (element.Character != character)
		{
			element.Character = character;
			animator.SetAnimation("Character" + character + "_Actions");
			changed = true;
		}
		if (currentWeapon != null)
		{
			if (element.WeaponKey != currentWeapon.p)
			{
				element.WeaponKey = currentWeapon.p;
				animator.SetAttachedAnimation("Weapon_" + element.WeaponKey);
				changed = true;
			}
		}
		if (throwing)
		{
			if (element.Flip != flip)
			{
				element.Flip = flip;
				element.Renderer.flipX = flip;
			}
			if (! element.Throwing)
			{
				element.Throwing = true;
				if (isLocal)
				{
					volume = 1f;
				}
				else
				{
					volume = GetSoundVolume(targetPosition, 0.5f);
				}
				if (volume > 0)
				{
					AudioSystem.PlayEffect("Audio/ASO/throw_grenade", volume, 0.01f);
				}
				if (! animator.IsVisible())
				{
					animator.SetVisible(true);
					element.IdleFrame = -1;
					changed = true;
				}
				animator.FrameRate = actionFrameRate;
				// Throw directions use 45-degree steps of the absolute angle, mirrored by flip.
				// Example: 100 degrees plays Throw_2.
				index = (int) Mathf.Abs(Encode.Round(angle / 45f));
				animation = "Throw_" + index;
				animator.PlayAnimation(animation, 0, 1);
			}
		}
		else if (element.Throwing)
		{
			if (animator.GetCurrentState() == string.Empty)
			{
				element.Throwing = false;
				element.IdleFrame = -1;
				changed = true;
			}
		}
		// Changing slots starts a three-frame switch animation at 20 frames per second, so it ends
		// after about 0.15 s. The switch sound is limited to once per 0.5 s.
		if (! element.Throwing)
		{
			if (element.LastWeaponSlot < 0)
			{
				element.LastWeaponSlot = weaponSlot;
			}
			else if (element.LastWeaponSlot != weaponSlot)
			{
				element.LastWeaponSlot = weaponSlot;
				element.StartTime = Time.time;
				element.SwitchFrame = -1;
				if (Time.time - element.SwitchSoundTime > 0.5f)
				{
					element.SwitchSoundTime = Time.time;
					if (isLocal)
					{
						volume = 1f;
					}
					else
					{
						volume = GetSoundVolume(targetPosition, 0.5f);
					}
					if (volume > 0)
					{
						AudioSystem.PlayEffect("Audio/ASO/switch_weapon", volume, 0.01f);
					}
				}
			}
			int switchFrame = -1;
			int idleFrame = -1;
			if (element.StartTime > 0)
			{
				switchFrame = (int) ((Time.time - element.StartTime) * 20);
				if (switchFrame > 2)
				{
					element.StartTime = 0;
					switchFrame = -1;
					element.IdleFrame = -1;
				}
			}
			// A unit outside the view hides its animator and is marked not visible, which also
			// hides its name label.
			if (! Zone.IsInView(unitTransform.localPosition))
			{
				animator.SetVisible(false);
				element.Visible = false;
			}
			else
			{
				if (! animator.IsVisible())
				{
					animator.SetVisible(true);
					element.IdleFrame = -1;
					changed = true;
				}
				if (switchFrame >= 0)
				{
					// Walk and switch animations use 10-degree steps of the absolute angle, and
					// idle poses 7.5-degree steps, mirrored for negative angles. Example: -120
					// flips the sprite and plays Walk_12, or idle frame 16.
					index = (int) Mathf.Abs(Encode.Round(angle / 10f));
					animation = "Switch_" + index;
				}
				else if (walking)
				{
					index = (int) Mathf.Abs(Encode.Round(angle / 10f));
					animation = "Walk_" + index;
					// Steps are spaced by footstepInterval / speedFactor. Example: at speed factor
					// 0.5 a step sounds every 0.48 s.
					if (Time.time - element.FootstepTime > footstepInterval / speedFactor)
					{
						element.FootstepTime = Time.time + UnityEngine.Random.Range(0, 0.02f);
						if (isLocal)
						{
							volume = 1f;
						}
						else
						{
							volume = GetSoundVolume(targetPosition, 1f);
						}
						if (volume > 0)
						{
							int step = UnityEngine.Random.Range(0, footstepSoundCount);
							if (step == lastFootstep)
							{
								step = UnityEngine.Random.Range(0, footstepSoundCount);
								if (step == lastFootstep)
								{
									step = UnityEngine.Random.Range(0, footstepSoundCount);
								}
							}
							lastFootstep = step;
							if (indoors > 0)
							{
								AudioSystem.PlayEffect("Audio/ASO/Footsteps_Inside/step_" + step, volume, 0.01f);
							}
							else
							{
								AudioSystem.PlayEffect("Audio/ASO/Footsteps_Outside/step_" + step, volume, 0.01f);
							}
						}
					}
				}
				else
				{
					animation = "Idle";
					idleFrame = (int) Mathf.Abs(Encode.Round(angle / 7.5f));
				}
				if (element.CurrentAnimation != animation)
				{
					changed = true;
				}
				if (element.Flip != flip || changed)
				{
					element.Flip = flip;
					element.Renderer.flipX = flip;
				}
				animator.FrameRate = walkFrameRate * speedFactor;
				if (changed)
				{
					int startFrame = 0;
					// Turning while walking keeps the walk cycle going, starting the new direction
					// at the next frame of the current one modulo 8.
					if (animation.Length > 5 && element.CurrentAnimation.Length > 5)
					{
						if (animation.Substring(0, 5) == "Walk_" && element.CurrentAnimation.Substring(0, 5) == "Walk_")
						{
							startFrame = (int) (animator.GetCurrentFrame() + 1);
							startFrame = startFrame % 8;
						}
					}
					element.CurrentAnimation = animation;
					if (switchFrame >= 0)
					{
						animator.PlayAnimation(animation, 0, - 1);
					}
					else if (idleFrame >= 0)
					{
						animator.PlayAnimation(animation, 0, - 1);
					}
					else
					{
						animator.PlayAnimation(animation, startFrame, 0);
					}
				}
				if (switchFrame >= 0)
				{
					element.SwitchFrame = -1;
					if (element.SwitchFrame != switchFrame)
					{
						element.SwitchFrame = switchFrame;
						animator.GoTo((uint) switchFrame);
					}
				}
				else if (idleFrame >= 0)
				{
					if (element.IdleFrame != idleFrame)
					{
						element.IdleFrame = idleFrame;
						animator.GoTo((uint) idleFrame);
					}
				}
				else if (element.IdleFrame >= 0)
				{
					element.IdleFrame = -1;
				}
			}
		}
		element.WeaponRenderer.sortingOrder = element.Renderer.sortingOrder + 1;
		element.WeaponRenderer.flipX = element.Renderer.flipX;
	}
	
	/// <summary>
	/// Distance to the zone focus is scaled by factor; a factor of 0.5 makes a sound audible twice
	/// as far. Example with factor 1: 2000 gives 1 - sqrt(2000) / sqrt(3400), about 0.23, and
	/// anything at or beyond 3400 is silent.
	/// </summary>
	private float GetSoundVolume (Vector2 position, float factor)
	{
		float volume = Vector2.Distance(Zone.GetFocus(), position) * factor;
		if (volume < fullVolumeDistance)
		{
			return 1f;
		}
		volume = 1f - Mathf.Sqrt(volume) / Mathf.Sqrt(hearingDistance);
		return (volume >= 0.001f) ? volume : 0;
	}
	
	/// <summary>
	/// Example: a shot 2000 away plays at 1 - sqrt(2000) / sqrt(8000) = 0.5, and shots within 500
	/// at full volume.
	/// </summary>
	private float GetShotVolume (Vector2 position)
	{
		float volume = Vector2.Distance(Zone.GetFocus(), position);
		if (volume < 500)
		{
			return 1f;
		}
		volume = 1f - Mathf.Sqrt(volume) / Mathf.Sqrt(maxShotDistance);
		return (volume >= 0.001f) ? volume : 0;
	}
	
	/// <summary>
	/// Hides the roof of the room the player is in and shows again the roof of the room it left.
	/// </summary>
	private void UpdateRoofs ()
	{
		if (PreviousRoom != CurrentRoom)
		{
			if (PreviousRoom > 0)
			{
				SetRoofHidden(PreviousRoom, false);
			}
			if (CurrentRoom > 0)
			{
				SetRoofHidden(CurrentRoom, true);
			}
			PreviousRoom = CurrentRoom;
		}
	}
	
	/// <summary>
	/// Turns the batched shot angles into one pending command: [send count 0, 10 + n (or 15 + n for
	/// slot 2), id, angles...]. Example: three primary shots give [0, 13, id, a1, a2, a3].
	/// </summary>
	private void FlushShots ()
	{
		if (LocalPlayer == null)
		{
			return;
		}
		int shotCount = LocalPlayer.ShotBatch.Count;
		if (shotCount < 1)
		{
			return;
		}
		List<int> command = new List<int>();
		command.Add(0);
		if (LocalPlayer.ShotBatchSlot == 2)
		{
			command.Add(15 + shotCount);
		}
		else
		{
			command.Add(10 + shotCount);
		}
		int commandId = gameStream.NextId("shot");
		command.Add(commandId);
		int index = 0;
		while (index < shotCount)
		{
			command.Add(LocalPlayer.ShotBatch[index]);
			index++;
		}
		LocalPlayer.PendingShots[commandId] = command;
		LocalPlayer.ShotBatch = new List<int>();
	}
	
	/// <summary>
	/// A batch holds one slot only, so a slot change flushes it first. Five angles fill a batch and
	/// flush it. Returns false, adding nothing, while maxPendingCommands shot commands are pending.
	/// </summary>
	private bool QueueShot (int weaponSlot, float angle)
	{
		if (LocalPlayer == null)
		{
			return false;
		}
		if (LocalPlayer.ShotBatch.Count > 0)
		{
			if (LocalPlayer.ShotBatchSlot != weaponSlot)
			{
				FlushShots();
			}
		}
		if (LocalPlayer.PendingShots.Count >= maxPendingCommands)
		{
			return false;
		}
		LocalPlayer.ShotBatchSlot = weaponSlot;
		// Same packing as in WriteNetworkState: 0..360 degrees becomes 0..255, capped at 255.
		int encodedAngle = (int) (angle * 0.7085f);
		if (encodedAngle < 0)
		{
			encodedAngle += 360;
		}
		if (encodedAngle > 255)
		{
			encodedAngle = 255;
		}
		LocalPlayer.ShotBatch.Add(encodedAngle);
		if (LocalPlayer.ShotBatch.Count >= 5)
		{
			FlushShots();
		}
		return true;
	}
	
	/// <summary>
	/// A shot that hit a unit is sent at once as its own command: [0, 21 or 22 for slot 2, id,
	/// angle, target id].
	/// </summary>
	private bool QueueHitShot (int weaponSlot, float angle, int targetId)
	{
		if (LocalPlayer == null)
		{
			return false;
		}
		if (LocalPlayer.PendingShots.Count >= maxPendingCommands)
		{
			return false;
		}
		List<int> command = new List<int>();
		command.Add(0);
		if (weaponSlot == 2)
		{
			command.Add(22);
		}
		else
		{
			command.Add(21);
		}
		int commandId = gameStream.NextId("shot");
		command.Add(commandId);
		int encodedAngle = (int) (angle * 0.7085f);
		if (encodedAngle < 0)
		{
			encodedAngle += 360;
		}
		if (encodedAngle > 255)
		{
			encodedAngle = 255;
		}
		command.Add(encodedAngle);
		command.Add(targetId);
		LocalPlayer.PendingShots[commandId] = command;
		return true;
	}
	
	/// <summary>
	/// Fires one shot of the current weapon when input, timing, lock and ammo allow. Each pellet is
	/// raycast with random spread, and thin walls can be passed through. The first remote unit hit
	/// ends the pellet loop. The result is reported to the simulator or queued as a command, then
	/// shown through the element's ShotQueue.
	/// </summary>
	virtual public void TryFire ()
	{
		if (LocalPlayer == null)
		{
			return;
		}
		if (GameState != 3)
		{
			return;
		}
		if (LocalPlayer.Throwing)
		{
			return;
		}
		IASO player = LocalPlayer;
		if (player.Element.StartTime > 0)
		{
			return;
		}
		if (player.ReloadId >= 0)
		{
			return;
		}
		if (Time.time < player.NextFireTime)
		{
			return;
		}
		int fireDelay = player.Weapon.fireDelay;
		// Modification type 5 shortens the fire delay by its value. Type 4 on a semi-automatic
		// weapon arms one extra follow-up shot, counted in FollowUpShots, which fires without waiting
		// for another press.
		if (player.ModType == 5)
		{
			fireDelay -= player.ModValue;
		}
		// A follow-up shot fires without a press and doubles the delay after it. Example: with a
		// delay of 200, the follow-up fires 200 ms after the pressed shot, and the next shot waits
		// 400 ms.
		if (player.FollowUpShots > 0)
		{
			player.FollowUpShots = player.FollowUpShots - 1;
			fireDelay += player.Weapon.fireDelay;
		}
		else
		{
			int fireState = fireButton.GetState();
			// No fire without a fire-button state of at least 1; non-automatic weapons need state
			// 2.
			if (fireState < 1)
			{
				return;
			}
			if (! player.Weapon.automatic)
			{
				if (fireState != 2)
				{
					return;
				}
				if (player.ModType == 4)
				{
					player.FollowUpShots = 1;
				}
			}
		}
		if (player.WeaponSlot == 2)
		{
			// Weapon locks 2 and 3 block the secondary and 1 and 3 the primary. A blocked or empty
			// weapon cancels any follow-up and starts a reload instead of firing.
			if (player.WeaponLock == 2 || player.WeaponLock == 3 || player.SecondaryAmmo < 1)
			{
				player.FollowUpShots = 0;
				StartReload(string.Empty);
				return;
			}
			player.SecondaryAmmo = player.SecondaryAmmo - 1;
		}
		else
		{
			if (player.WeaponLock == 1 || player.WeaponLock == 3 || player.PrimaryAmmo < 1)
			{
				player.FollowUpShots = 0;
				StartReload(string.Empty);
				return;
			}
			player.PrimaryAmmo = player.PrimaryAmmo - 1;
		}
		LastFireTime = Time.unscaledTime;
		ZoneElement element = player.Element;
		int hitUnit = 0;
		float aimAngle = player.Angle;
		float hitDistance = maxShotDistance;
		Transform zoneTransform = Zone.transform;
		Vector2 zoneOffset = Zone.ContentRoot.localPosition;
		float zoneScale = zoneTransform.lossyScale.x;
		Transform rotor = element.Rotor;
		Vector2 origin = (element.Root.localPosition + rotor.localPosition / zoneScale + (Vector3) zoneOffset);
		origin = zoneTransform.TransformPoint(origin);
		float shotAngle = aimAngle;
		int pellets = player.Weapon.pellets;
		int spread = player.Weapon.spread;
		float range = player.Weapon.range * zoneScale;
		float probeLength = wallProbeDistance * zoneScale;
		Vector2 hitPoint = Vector2.zero;
		int pellet = 0;
		while (pellet < pellets)
		{
			if (spread > 0)
			{
				// Each pellet deviates up to spread degrees either way from the aim, kept below
				// 360.
				shotAngle = aimAngle + spread * (UnityEngine.Random.Range(0, 2f) - 1f);
				if (shotAngle >= 360)
				{
					shotAngle -= 360f;
				}
			}
			float rotorAngle = shotAngle;
			if (rotorAngle > 180)
			{
				rotorAngle -= 360f;
			}
			Vector3 rotorAngles = rotor.localEulerAngles;
			rotorAngles.z = - rotorAngle;
			rotor.localEulerAngles = rotorAngles;
			Vector2 direction = rotor.up.normalized;
			RaycastHit2D hit = Physics2D.Raycast(origin, direction, range, shotMask);
			if (hit.collider)
			{
				hitPoint = zoneTransform.InverseTransformPoint(hit.point) - (Vector3) zoneOffset;
				hitDistance = Vector2.Distance(origin, hit.point) / zoneScale;
				if (hitDistance > maxShotDistance)
				{
					hitDistance = maxShotDistance;
					hitPoint = Vector2.zero;
				}
				else
				{
					string hitName = hit.collider.name;
					int hitLayer = hit.collider.gameObject.layer;
					if (hitLayer == remoteLayer)
					{
						hitPoint = Vector2.zero;
						if (hitName.StartsWith("ASO"))
						{
							hitUnit = Encode.FirstNumber(hitName.Substring(3));
							break;
						}
					}
					// Wall penetration: a ray is cast back from probeLength beyond the hit point.
					// If it finds the far side of the wall closer than probeLength, the wall is
					// thin enough, and the shot continues from there. The muzzle stays the origin of
					// the next pellet and of the hit distance.
					Vector2 probe = hit.point + direction * probeLength;
					hit = Physics2D.Raycast(probe, - direction, probeLength, shotMask);
					if (hit.collider)
					{
						float wallThickness = Vector2.Distance(probe, hit.point);
						if (wallThickness > 0.001f)
						{
							if (wallThickness < probeLength)
							{
								hit = Physics2D.Raycast(probe, direction, range, shotMask);
								if (hit.collider)
								{
									hitPoint = zoneTransform.InverseTransformPoint(hit.point) - (Vector3) zoneOffset;
									hitDistance = Vector2.Distance(origin, hit.point) / zoneScale;
									if (hitDistance > maxShotDistance)
									{
										hitDistance = maxShotDistance;
										hitPoint = Vector2.zero;
									}
									else
									{
										hitName = hit.collider.name;
										hitLayer = hit.collider.gameObject.layer;
										if (hitLayer == remoteLayer)
										{
											hitPoint = Vector2.zero;
											if (hitName.StartsWith("ASO"))
											{
												hitUnit = Encode.FirstNumber(hitName.Substring(3));
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			pellet++;
		}
		// The rotor was turned for each pellet and is set back to the aim here. The angle reported
		// and queued is the last pellet's.
		Vector3 restoredAngles = rotor.localEulerAngles;
		restoredAngles.z = - aimAngle;
		rotor.localEulerAngles = restoredAngles;
		if (! IsOnlineGame)
		{
			if (hitUnit > 0)
			{
				streamSimulator.ShotHitBot(hitUnit, hitDistance);
			}
		}
		else if (hitUnit > 0)
		{
			// A refused command makes the next attempt come 50 ms later; the round taken above is
			// not given back.
			if (! QueueHitShot(player.WeaponSlot, shotAngle, hitUnit))
			{
				player.NextFireTime = Time.time + 0.05f;
				return;
			}
		}
		else if (! QueueShot(player.WeaponSlot, shotAngle))
		{
			player.NextFireTime = Time.time + 0.05f;
			return;
		}
		// The shot is pushed onto the local element's ShotQueue with its distance and hit point,
		// so AnimateUnit draws it without another raycast.
		player.NextFireTime = Time.time + fireDelay * 0.001f;
		player.Element.ShotQueue.Add(new float[] {player.WeaponSlot, shotAngle, hitDistance, hitPoint.x, hitPoint.y});
		RefreshAmmo();
	}
	
	/// <summary>
	/// Switching weapons is blocked during a throw or a switch animation, and cancels any running
	/// reload, also in the simulator when offline. The mod values are then taken from the new
	/// weapon.
	/// </summary>
	virtual public void ToggleWeapon (string value)
	{
		if (LocalPlayer == null)
		{
			return;
		}
		if (GameState != 3)
		{
			return;
		}
		if (LocalPlayer.Throwing)
		{
			return;
		}
		IASO player = LocalPlayer;
		if (player.Element.StartTime > 0)
		{
			return;
		}
		if (player.ReloadId >= 0)
		{
			player.ReloadId = -1;
			if (! IsOnlineGame)
			{
				streamSimulator.CancelReload();
			}
		}
		player.FollowUpShots = 0;
		if (player.WeaponSlot == 1)
		{
			player.WeaponSlot = 2;
			player.Weapon = player.Secondary;
			player.WeaponId = player.SecondaryId;
			player.WeaponMod = player.SecondaryMod;
		}
		else
		{
			player.WeaponSlot = 1;
			player.Weapon = player.Primary;
			player.WeaponId = player.PrimaryId;
			player.WeaponMod = player.PrimaryMod;
		}
		if (player.WeaponMod == 1)
		{
			player.ModType = player.Weapon.mod1Type;
			player.ModValue = player.Weapon.mod1Value;
		}
		else if (player.WeaponMod == 2)
		{
			player.ModType = player.Weapon.mod2Type;
			player.ModValue = player.Weapon.mod2Value;
		}
		else
		{
			player.ModType = 0;
			player.ModValue = 0;
		}
		RefreshAmmo();
	}
	
	/// <summary>
	/// Throws a grenade, or a smoke grenade when kind is "smoke", which does not use up grenades.
	/// One pending grenade command at a time and one throw per 0.5 s are allowed.
	/// </summary>
	virtual public void ThrowGrenade (string kind)
	{
		if (LocalPlayer == null)
		{
			return;
		}
		if (GameState != 3)
		{
			return;
		}
		if (LocalPlayer.Throwing)
		{
			return;
		}
		IASO player = LocalPlayer;
		if (player.Element.StartTime > 0)
		{
			return;
		}
		if (player.PendingGrenades.Count > 0)
		{
			return;
		}
		if (Time.time < player.NextThrowTime)
		{
			return;
		}
		player.FollowUpShots = 0;
		player.NextThrowTime = Time.time + 0.5f;
		if (kind != "smoke")
		{
			if (player.GrenadeCount < 1)
			{
				grenadeButtonImage.enabled = false;
				return;
			}
			player.GrenadeCount = player.GrenadeCount - 1;
			if (player.GrenadeCount > 0)
			{
				if (! grenadeButtonImage.enabled)
				{
					grenadeButtonImage.enabled = true;
				}
			}
			else if (grenadeButtonImage.enabled)
			{
				grenadeButtonImage.enabled = false;
			}
			LastFireTime = Time.unscaledTime;
		}
		ZoneElement element = player.Element;
		player.Throwing = true;
		Vector2 landing = Vector2.zero;
		Transform zoneTransform = Zone.transform;
		Vector2 zoneOffset = Zone.ContentRoot.localPosition;
		float zoneScale = zoneTransform.lossyScale.x;
		Vector2 direction = element.Rotor.up.normalized;
		float distance = default(float);
		float range = grenadeRange * zoneScale;
		float probeLength = wallProbeDistance * zoneScale;
		Vector2 start = (element.Root.localPosition + element.Rotor.localPosition / zoneScale);
		Vector2 origin = zoneTransform.TransformPoint((start + zoneOffset));
		RaycastHit2D hit = default(RaycastHit2D);
		// Solo mode takes the first hit. Team modes take up to four hits and skip teammates, so a
		// grenade flies past them.
		if (IsSoloMode())
		{
			hit = Physics2D.Raycast(origin, direction, range, shotMask);
		}
		else
		{
			RaycastHit2D[] hits = new RaycastHit2D[4];
			ContactFilter2D filter = default(ContactFilter2D);
			filter.useTriggers = false;
			filter.useLayerMask = true;
			filter.layerMask = shotMask;
			int hitCount = Physics2D.Raycast(origin, direction, filter, hits, range);
			int index = 0;
			while (index < hitCount)
			{
				hit = hits[index];
				if (hit.collider)
				{
					string hitName = hit.collider.name;
					int hitLayer = hit.collider.gameObject.layer;
					if (hitLayer == remoteLayer)
					{
						if (hitName.StartsWith("ASO"))
						{
							int unitId = Encode.FirstNumber(hitName.Substring(3));
							if (RemoteUnits.ContainsKey(unitId))
							{
								if (playerTeam == RemoteUnits[unitId].Team)
								{
									hit = default(RaycastHit2D);
									index++;
									continue;
								}
							}
						}
					}
				}
				break;
			}
		}
		// A thin wall behind the hit is passed through as in TryFire. The landing point stops
		// short of the hit: 1000 units to a wall lands 960 units out, while with nothing hit the
		// grenade flies grenadeRange - 20.
		if (hit.collider)
		{
			Vector2 probeOrigin = hit.point + direction * probeLength;
			RaycastHit2D backHit = Physics2D.Raycast(probeOrigin, - direction, probeLength, shotMask);
			if (backHit.collider)
			{
				distance = Vector2.Distance(probeOrigin, backHit.point);
				if (distance > 0.001f)
				{
					if (distance < probeLength)
					{
						hit = Physics2D.Raycast(probeOrigin, direction, range, shotMask);
					}
				}
			}
			if (hit.collider)
			{
				distance = Vector2.Distance(origin, hit.point) / zoneScale;
				if (distance < 50)
				{
					distance = 0;
				}
				else
				{
					distance -= 20;
				}
				landing = start + direction * (distance - 20);
			}
			else
			{
				landing = start + direction * (grenadeRange - 20);
			}
		}
		else
		{
			landing = start + direction * (grenadeRange - 20);
		}
		// A landing point outside the level throws nothing further. The throw flag and the count
		// change made above stay in place.
		if (landing.x < 0)
		{
			return;
		}
		else if (landing.x > levelSize.x)
		{
			return;
		}
		if (landing.y < 0)
		{
			return;
		}
		else if (landing.y > levelSize.y)
		{
			return;
		}
		// The command is [0, 23 or 26 for smoke, id, x high, x low, y high, y low], packed as in
		// WriteNetworkState.
		List<int> command = new List<int>();
		command.Add(0);
		if (kind == "smoke")
		{
			command.Add(26);
		}
		else
		{
			command.Add(23);
		}
		int commandId = gameStream.NextId("grenade");
		command.Add(commandId);
		int high = (int) landing.x;
		int low = high % 256;
		high = (high - low) / 256;
		command.Add(high);
		command.Add(low);
		high = (int) landing.y;
		low = high % 256;
		high = (high - low) / 256;
		command.Add(high);
		command.Add(low);
		player.PendingGrenades[commandId] = command;
		SpawnGrenadeTrail(start, landing, 0.25f);
		// Offline, the blast is resolved after 0.6 s: kind 2 for smoke, 1 when the player's
		// equipment is 4, and 0 otherwise.
		if (! IsOnlineGame)
		{
			int explosionKind = 0;
			if (kind == "smoke")
			{
				explosionKind = 2;
			}
			else if (player.Equipment == 4)
			{
				explosionKind = 1;
			}
			StartCoroutine(BlastDamageRoutine(true, explosionKind, landing, 0.6f));
		}
	}
	
	/// <summary>
	/// Offline blast resolution against the remote units (bots). Each unit within the radius and
	/// with no wall in the way is hit; closer than half the radius it takes full damage, and
	/// further out the damage falls linearly. Kind 3 doubles the damage scale.
	/// </summary>
	virtual public IEnumerator BlastDamageRoutine (bool fromPlayer, int kind, Vector2 position, float delay)
	{
		if (GameState < -10)
		{
			yield break;
		}
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		SpawnExplosion(kind, position);
		int playerRadius = 1400;
		int otherRadius = 1400;
		float damageFactor = 1f;
		float damageScale = 1.2f;
		if (kind == 3)
		{
			damageScale = 2f;
			otherRadius = 1800;
		}
		else if (kind == 1)
		{
			otherRadius = 2000;
			damageFactor = 1.3f;
		}
		float damage = 0;
		float falloff = 0;
		int radius = 0;
		if (fromPlayer)
		{
			radius = playerRadius;
		}
		else
		{
			radius = otherRadius;
		}
		List<int> unitIds = new List<int>(RemoteUnits.Keys);
		int unitCount = unitIds.Count;
		int index = 0;
		while (index < unitCount)
		{
			int unitId = unitIds[index];
			RASO unit = RemoteUnits[unitId];
			falloff = Vector2.Distance(position, unit.Position);
			if (falloff < radius)
			{
				if (! streamSimulator.IsWallBetween(position, unit.Position))
				{
					// Example: radius 1400 at distance 1000 gives 1 - 1000 / 1400 = 0.29, so 28.6
					// damage, times 1.2 gives 34. At distance 500 the full 100 times 1.2 gives
					// 120.
					falloff = 1 - falloff / (radius * 1f);
					if (falloff > 0.5f)
					{
						damage = 100 * damageFactor;
					}
					else
					{
						damage = 100 * falloff * damageFactor;
					}
					streamSimulator.BlastHitBot(unitId, (int) Mathf.Round(damage * damageScale));
				}
			}
			index++;
		}
	}
	
	/// <summary>
	/// Starts a reload unless one is running, a throw or switch is active, or the magazine is
	/// already full. The new ReloadId is sent in every packet until FinishReload with the same id
	/// ends it.
	/// </summary>
	virtual public void StartReload (string value)
	{
		if (LocalPlayer == null)
		{
			return;
		}
		if (GameState != 3)
		{
			return;
		}
		if (LocalPlayer.Throwing)
		{
			return;
		}
		IASO player = LocalPlayer;
		if (player.Element.StartTime > 0)
		{
			return;
		}
		if (player.ReloadId >= 0)
		{
			return;
		}
		if (player.Weapon == null)
		{
			return;
		}
		if (player.WeaponSlot == 2)
		{
			if (player.SecondaryAmmo >= player.SecondaryCapacity)
			{
				return;
			}
		}
		else if (player.PrimaryAmmo >= player.PrimaryCapacity)
		{
			return;
		}
		player.ReloadStartTime = Time.unscaledTime;
		player.ReloadId = gameStream.NextId("reload");
		if (! IsOnlineGame)
		{
			streamSimulator.StartReload(player.WeaponSlot, player.ReloadId);
		}
		AudioSystem.PlayEffect("Audio/ASO/reload_start", 1f, 0.01f);
		RefreshAmmo();
	}
	
	private bool IsSoloMode ()
	{
		return (gameMode == 1);
	}
	
	/// <summary>
	/// Plays the effects of the shot AnimateUnit marked pending: its sound, and when the volume is
	/// above 0.5, the muzzle effect and a random flash. Single-pellet weapons also get a tracer.
	/// Mod type 3 counts as silenced and uses the quieter silencer sounds.
	/// </summary>
	private void PlayShotEffects (ZoneElement element)
	{
		if (element.ShotPending)
		{
			element.ShotPending = false;
			Transform zoneTransform = Zone.transform;
			Vector2 muzzlePosition = (element.Root.localPosition + element.Rotor.localPosition / zoneTransform.lossyScale.x);
			if (element.ShotWeapon == null)
			{
				return;
			}
			int modification = 0;
			if (element.ShotMod == 1)
			{
				modification = element.ShotWeapon.mod1Type;
			}
			else if (element.ShotMod == 2)
			{
				modification = element.ShotWeapon.mod2Type;
			}
			bool silenced = (modification == 3);
			bool multiShot = (element.ShotWeapon.pellets > 1);
			float volume = default(float);
			if (silenced)
			{
				volume = GetSoundVolume(element.Root.localPosition, 0.7f);
			}
			else
			{
				volume = GetShotVolume(element.Root.localPosition);
			}
			if (volume > 0)
			{
				if (silenced)
				{
					AudioSystem.PlayEffect("Audio/Shots/Silencer_" + element.ShotWeapon.silencerSound, volume, 0.01f);
				}
				else
				{
					AudioSystem.PlayEffect("Audio/Shots/" + element.ShotWeapon.p, volume, 0.01f);
				}
				if (volume > 0.5f)
				{
					string effectName = "Shot_1";
					if (element.ShotWeapon.shotEffect != string.Empty)
					{
						effectName = element.ShotWeapon.shotEffect;
					}
					ParticleSystemElement effect = particles.SpawnEffect("FX/" + effectName, muzzlePosition, new Vector3(0, 0, - element.ShotAngle), 1f);
					// The effect is placed relative to the rotor by parenting it there briefly,
					// then returned to its own parent.
					Transform effectParent = effect.ct.parent;
					effect.ct.parent = element.Rotor;
					effect.ct.localPosition = new Vector3(0, 3.6f, 0);
					effect.ct.localEulerAngles = Vector3.zero;
					effect.ct.parent = effectParent;
					element.Muzzle.localPosition = element.ShotWeapon.muzzlePosition;
					element.Muzzle.localScale = element.ShotWeapon.muzzleScale;
					if (UnityEngine.Random.Range(0, 1f) < element.ShotWeapon.flashChance)
					{
						if (! element.MuzzleShown)
						{
							element.MuzzleShown = true;
							element.MuzzleRenderer.sprite = muzzleSprites[UnityEngine.Random.Range(0, muzzleSprites.Length)];
							element.MuzzleRenderer.enabled = true;
						}
					}
				}
			}
			if (! multiShot)
			{
				// Tracers for shots between 300 and 1500 are drawn 1500 long. Silenced shots draw
				// a tracer only 2 times in 10.
				float rayLength = element.ShotDistance;
				if (rayLength < 1500 && rayLength > 300)
				{
					rayLength = 1500;
				}
				if (silenced)
				{
					if (UnityEngine.Random.Range(0, 10) < 2)
					{
						particles.SpawnTracer("FX/ShotRay_Suppressor", 1200, - element.ShotAngle, muzzlePosition, rayLength, 700, 15000);
					}
				}
				else
				{
					particles.SpawnTracer("FX/ShotRay", 600, - element.ShotAngle, muzzlePosition, rayLength, 900, 15000);
				}
			}
		}
	}
	
	private void ClearKillBodies ()
	{
		List<string> keys = new List<string>(killBodies.Keys);
		int keyCount = keys.Count;
		int index = 0;
		while (index < keyCount)
		{
			Zone.RemoveElement(killBodies[keys[index]]);
			index++;
		}
		killBodies = new Dictionary<string , ZoneElement>();
		killBodyIndex = 0;
	}
	
	/// <summary>
	/// Bodies older than killBodyLifetime are removed from the zone. Bodies the zone no longer has
	/// are only dropped from the dictionary.
	/// </summary>
	private void ExpireKillBodies ()
	{
		float now = Time.time;
		List<string> keys = new List<string>(killBodies.Keys);
		int keyCount = keys.Count;
		for (int index = 0; index < keyCount; index++)
		{
			ZoneElement body = killBodies[keys[index]];
			if (Zone.HasElement(body))
			{
				if (now - body.StartTime < killBodyLifetime)
				{
					continue;
				}
				Zone.RemoveElement(keys[index]);
			}
			killBodies.Remove(keys[index]);
		}
	}
	
	/// <summary>
	/// A second body for the same unit within 0.5 s is ignored. Bodies use the next name in the
	/// KILL ring, sort by y + 100, and are tinted by team (neutral for 0). The death animation uses
	/// 45-degree steps of the facing, mirrored for negative angles.
	/// </summary>
	private void SpawnKillBody (int unitId, int character, int team, float angle, Vector2 position, bool isLocal)
	{
		if (killTimes.ContainsKey(unitId))
		{
			if (Time.unscaledTime - killTimes[unitId] < 0.5f)
			{
				return;
			}
		}
		killTimes[unitId] = Time.unscaledTime;
		killBodyIndex++;
		if (killBodyIndex >= maxKillBodies)
		{
			killBodyIndex = 0;
		}
		string bodyName = "KILL" + killBodyIndex;
		ZoneElement body = Zone.AddElement(bodyName, "KilledCharacter", "KILL");
		if (body == null)
		{
			return;
		}
		killBodies[bodyName] = body;
		body.StartTime = Time.time;
		body.Root.localPosition = position;
		int sortOrder = (int) (- ((position.y + 100f) / depthScale - 32000));
		body.Renderer.sortingOrder = sortOrder;
		if (team == 2)
		{
			body.Renderer.material = team2Material;
		}
		else if (team == 1)
		{
			body.Renderer.material = team1Material;
		}
		else
		{
			body.Renderer.material = neutralMaterial;
		}
		body.Animator.FrameRate = actionFrameRate;
		body.Animator.SetAnimation("Character" + character + "_Actions");
		if (angle > 180)
		{
			angle -= 360f;
		}
		body.Renderer.flipX = (angle < 0);
		int direction = (int) Mathf.Abs(Encode.Round(angle / 45f));
		body.Animator.PlayAnimation("Death_" + direction, 0, 1);
		PlayBodyFall(position, isLocal);
	}
	
	private void ClearGrenadeTrails ()
	{
		List<string> keys = new List<string>(grenadeTrails.Keys);
		int keyCount = keys.Count;
		int index = 0;
		while (index < keyCount)
		{
			Zone.RemoveElement(grenadeTrails[keys[index]]);
			index++;
		}
		grenadeTrails = new Dictionary<string , ZoneElement>();
		grenadeTrailIndex = 0;
	}
	
	/// <summary>
	/// Trails longer than grenadeRange + 2000 are not drawn. A trail stays invisible until its
	/// delay has passed.
	/// </summary>
	private void SpawnGrenadeTrail (Vector2 from, Vector2 to, float delay)
	{
		if (Vector2.Distance(from, to) > (grenadeRange + 2000))
		{
			return;
		}
		grenadeTrailIndex++;
		if (grenadeTrailIndex >= maxGrenadeTrails)
		{
			grenadeTrailIndex = 0;
		}
		string trailName = "TWG" + grenadeTrailIndex;
		ZoneElement trail = Zone.AddElement(trailName, "FX/ThrowGrenade", "TWG");
		if (trail == null)
		{
			return;
		}
		grenadeTrails[trailName] = trail;
		trail.StartTime = Time.time + delay;
		trail.Renderer.enabled = false;
		trail.Timer = 0;
		trail.TrailDelta = to - from;
		trail.TrailFrom = from;
		trail.Root.localPosition = from;
	}
	
	private void UpdateGrenadeTrails ()
	{
		int trailCount = grenadeTrails.Count;
		if (trailCount < 1)
		{
			return;
		}
		List<string> keys = new List<string>(grenadeTrails.Keys);
		int keyCount = keys.Count;
		int index = 0;
		while (index < keyCount)
		{
			ZoneElement trail = grenadeTrails[keys[index]];
			if (Time.time > trail.StartTime)
			{
				if (! trail.Renderer.enabled)
				{
					trail.Renderer.enabled = true;
				}
				trail.Timer = trail.Timer + Time.smoothDeltaTime * grenadeTrailSpeed;
				if (trail.Timer > 1)
				{
					Zone.RemoveElement(trail);
					grenadeTrails.Remove(keys[index]);
				}
				else
				{
					// The trail follows a straight line plus an arc of 200 * (1 - (2t - 1)^2): 0
					// at both ends, 150 at t = 0.25, and 200 at the middle.
					trail.Root.localPosition = trail.TrailFrom + trail.TrailDelta * trail.Timer + new Vector2(0, 200f * (1f - Mathf.Pow(Mathf.Abs(trail.Timer * 2f - 1f), 2)));
				}
			}
			index++;
		}
	}
	
	/// <summary>
	/// Equipment 3 shows the smoke button (sprite 2) and 6 shows sprite 3; anything else hides the
	/// button. Nothing is redrawn while the value is unchanged.
	/// </summary>
	private void RefreshEquipmentButton ()
	{
		if (LocalPlayer == null)
		{
			return;
		}
		int equipment = LocalPlayer.Equipment;
		if (equipment == shownEquipment)
		{
			return;
		}
		shownEquipment = equipment;
		if (equipment == 3)
		{
			equipmentButtonImage.enabled = true;
			equipmentButtonImage.sprite = Resourcer.GetSprite("UI/Sprites/Controls_ExtraButtons", 2);
		}
		else if (equipment == 6)
		{
			equipmentButtonImage.enabled = true;
			equipmentButtonImage.sprite = Resourcer.GetSprite("UI/Sprites/Controls_ExtraButtons", 3);
		}
		else
		{
			equipmentButtonImage.enabled = false;
		}
	}
	
	/// <summary>
	/// Acts only when the button shown still matches the equipment. Equipment 3 throws smoke and is
	/// used up. Equipment 6 online starts an activation that WriteNetworkState announces; offline
	/// it asks the simulator to lay a mine and clears the equipment when LayMine returns false.
	/// </summary>
	virtual public void UseExtraButton (string value)
	{
		if (LocalPlayer == null)
		{
			return;
		}
		int equipment = LocalPlayer.Equipment;
		if (shownEquipment != equipment)
		{
			return;
		}
		if (shownEquipment == 3)
		{
			ThrowGrenade("smoke");
			LocalPlayer.Equipment = 0;
		}
		else if (shownEquipment == 6)
		{
			if (IsOnlineGame)
			{
				LocalPlayer.EquipmentActivationTime = Time.time;
				LocalPlayer.Equipment = 0;
			}
			else
			{
				LocalPlayer.EquipmentActivationTime = 0;
				if (! streamSimulator.LayMine())
				{
					LocalPlayer.Equipment = 0;
				}
			}
		}
		RefreshEquipmentButton();
	}
	
	/// <summary>
	/// Offline hides all chat and the stats button. Online with chat on (c_on "1") shows the input;
	/// with chat off, the chat button toggles an alert instead.
	/// </summary>
	private void RefreshChatControls ()
	{
		if (! IsOnlineGame)
		{
			chatInputObject.SetActive(false);
			chatButton.enabled = false;
			chatButtonImage.enabled = false;
			chatAlertText.enabled = false;
			statsButtonImage.enabled = false;
		}
		else
		{
			statsButtonImage.enabled = true;
			if (GAME.UserSettings["c_on"] == "1")
			{
				chatInputObject.SetActive(true);
				chatButton.enabled = false;
				chatButtonImage.enabled = true;
				chatAlertText.enabled = false;
			}
			else
			{
				chatInputObject.SetActive(false);
				chatButton.enabled = true;
				chatButtonImage.enabled = true;
				chatAlertText.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Only with chat off; the alert hides itself after chatAlertLifetime seconds.
	/// </summary>
	virtual public void ToggleChatAlert (string value)
	{
		if (GAME.UserSettings["c_on"] == "1")
		{
			return;
		}
		chatAlertText.enabled = ! chatAlertText.enabled;
		chatAlertTime = Time.unscaledTime;
	}
	
	/// <summary>
	/// The field is always emptied. Empty text, or two messages already waiting, sends nothing.
	/// Text is stored as UTF-16 bytes under a new id.
	/// </summary>
	virtual public void SendChatMessage ()
	{
		string message = chatInput.text;
		chatInput.text = string.Empty;
		if (message.Length < 1)
		{
			return;
		}
		if (outgoingMessages.Count >= 2)
		{
			return;
		}
		outgoingMessages[gameStream.NextId("message")] = System.Text.Encoding.Unicode.GetBytes(message);
	}
	
	/// <summary>
	/// Messages are dropped unless chat is on. The sender name falls back to "Player", and fonts
	/// above 18 are drawn at 90 percent. The newest line goes first, and the oldest line beyond
	/// maxChatMessages is returned to the cache.
	/// </summary>
	virtual public void AddChatMessage (int playerId, int channel, string message)
	{
		if (! (GAME.UserSettings["c_on"] == "1"))
		{
			return;
		}
		string senderName = "Player";
		if (playerNames.ContainsKey(playerId))
		{
			senderName = playerNames[playerId][1];
		}
		float fontSize = chatAlertText.fontSize;
		if (fontSize > 18)
		{
			fontSize *= 0.9f;
		}
		ChatMessage chatMessage = new ChatMessage(playerId, senderName, message, fontSize, chatNameColor, chatBuffer);
		chatMessages.Insert(0, chatMessage);
		int messageCount = chatMessages.Count;
		if (messageCount > maxChatMessages)
		{
			chatMessage = chatMessages[messageCount - 1];
			chatMessages.RemoveAt(messageCount - 1);
			Resourcer.CacheGameObject(chatMessage.LineObject);
		}
	}
	
	private void ClearChatMessages ()
	{
		int messageCount = chatMessages.Count;
		int index = 0;
		while (index < messageCount)
		{
			Resourcer.CacheGameObject(chatMessages[index].LineObject);
			index++;
		}
		chatMessages = new List<ChatMessage>();
	}
	
	/// <summary>
	/// Runs at most once a second and removes at most the oldest message per run once it is older
	/// than chatMessageLifetime. A burst of five messages therefore clears over several seconds.
	/// </summary>
	private void ExpireChatMessages ()
	{
		float now = Time.unscaledTime;
		if (now - lastChatCleanup >= 1f)
		{
			lastChatCleanup = now;
			int lastIndex = chatMessages.Count - 1;
			if (lastIndex >= 0)
			{
				if (now - chatMessages[lastIndex].CreationTime > chatMessageLifetime)
				{
					Resourcer.CacheGameObject(chatMessages[lastIndex].LineObject);
					chatMessages.RemoveAt(lastIndex);
				}
			}
			if (chatAlertText.enabled)
			{
				if (Time.unscaledTime - chatAlertTime > chatAlertLifetime)
				{
					chatAlertText.enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Finds and caches the roof renderer of room n under the level child ROOM_n. On first lookup
	/// the child named room is put on the RoomTrigger layer, which roomTriggerMask and the room
	/// check in WriteNetworkState look for.
	/// </summary>
	private void SetRoofHidden (int room, bool hidden)
	{
		if (! CurrentLevel)
		{
			return;
		}
		SpriteRenderer roofRenderer = null;
		if (roofRenderers == null)
		{
			roofRenderers = new Dictionary<int , SpriteRenderer>();
		}
		if (roofRenderers.ContainsKey(room))
		{
			roofRenderer = roofRenderers[room];
		}
		else
		{
			GameObject roomObject = Stage.FindChild(CurrentLevel.gameObject, "ROOM_" + room);
			if (! roomObject)
			{
				return;
			}
			GameObject roofObject = Stage.FindChild(roomObject, "roof");
			GameObject triggerObject = Stage.FindChild(roomObject, "room");
			if (triggerObject)
			{
				triggerObject.layer = roomTriggerLayer;
			}
			roofRenderer = (roofObject.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer);
			roofRenderers[room] = roofRenderer;
		}
		if (roofRenderer)
		{
			roofRenderer.enabled = ! hidden;
		}
	}
	
	private void StopLevelSounds ()
	{
		if (levelSounds == null)
		{
			return;
		}
		int soundCount = levelSounds.Count;
		int index = 0;
		while (index < soundCount)
		{
			AudioSource source = levelSounds[index];
			source.playOnAwake = false;
			source.Stop();
			index++;
		}
		levelSounds = null;
	}
	
	/// <summary>
	/// Clears everything tied to the old level, loads Levels/Level_n into the zone, and sizes the
	/// level. Example: 3 by 4 blocks gives 6144 by 8192 and depthScale 0.128. Online, the base
	/// positions are read from the BASE1 and BASE2 children, which are then hidden.
	/// </summary>
	private void LoadLevel ()
	{
		particles.ClearEffects();
		ClearPickups();
		Zone.ClearElements();
		ClearKillBodies();
		ClearGrenadeTrails();
		smokeTimes = new List<float>();
		missionFailedFitter.SetHidden(true);
		missionCompleteFitter.SetHidden(true);
		oneTeamStatManager.RemoveAllItems();
		oneTeamStatManager.SyncList();
		oneTeamStatList.Sync(true);
		twoTeamsStatManager.RemoveAllItems();
		twoTeamsStatManager.SyncList();
		twoTeamsStatList.Sync(true);
		overlay.ClearLabels();
		Zone.DestroyLevel();
		roofRenderers = null;
		GameObject levelObject = Zone.LoadLevel("Levels/Level_" + levelId);
		if (! levelObject)
		{
			return;
		}
		Transform levelTransform = levelObject.transform;
		levelTransform.localScale = new Vector3(1, 1, 1);
		levelTransform.localPosition = Vector3.zero;
		CurrentLevel = (levelObject.GetComponent(typeof(Level)) as Level);
		if (! CurrentLevel)
		{
			return;
		}
		levelObject.name = "Level_" + levelId;
		levelSize.x = CurrentLevel.LevelWidthBlocks * 2048;
		levelSize.y = CurrentLevel.LevelHeightBlocks * 2048;
		depthScale = levelSize.y / 64000f;
		GameObject child = Stage.FindChild(levelObject, "Area");
		if (child)
		{
			child.SetActive(false);
		}
		if (IsOnlineGame)
		{
			child = Stage.FindChild(levelObject, "BASE1");
			base1Position = child.transform.localPosition;
			child.SetActive(false);
			child = Stage.FindChild(levelObject, "BASE2");
			base2Position = child.transform.localPosition;
			child.SetActive(false);
		}
		else
		{
			base1Position = Vector2.zero;
			base2Position = Vector2.zero;
		}
		levelSounds = Stage.Get_AudioSources(levelObject);
		int soundCount = levelSounds.Count;
		int index = 0;
		// With s_off set to "1" level sounds stay silent. Otherwise each one is pushed to z -20000
		// as a looping 3D source and played.
		while (index < soundCount)
		{
			AudioSource source = levelSounds[index];
			if (GAME.UserSettings["s_off"] == "1")
			{
				source.playOnAwake = false;
				source.Stop();
			}
			else
			{
				Vector3 soundPosition = source.transform.localPosition;
				soundPosition.z = - 20000;
				source.transform.localPosition = soundPosition;
				source.spatialBlend = 1f;
				source.loop = true;
				source.playOnAwake = true;
				source.priority = 0;
				source.Play();
			}
			index++;
		}
		Zone.SetLevelSize(levelSize);
	}
	
	/// <summary>
	/// Remote deaths are faded by distance, and below volume 0.01 nothing plays. A body-fall clip
	/// always plays; the damage clip that follows is rate-limited and avoids the previous clip
	/// once.
	/// </summary>
	private void PlayBodyFall (Vector2 position, bool isLocal)
	{
		float volume = 1f;
		if (! isLocal)
		{
			volume = GetSoundVolume(position, 1f);
		}
		if (volume < 0.01f)
		{
			return;
		}
		AudioSystem.PlayEffect("Audio/ASO/bodyfall_" + UnityEngine.Random.Range(0, bodyfallSoundCount), volume, 0.1f);
		if (Time.time - damageSoundTime < 0.5f)
		{
			if (damageSoundsPlayed >= maxDamageSounds)
			{
				return;
			}
			damageSoundsPlayed++;
		}
		else
		{
			damageSoundTime = Time.time;
			damageSoundsPlayed = 1;
		}
		int sound = UnityEngine.Random.Range(0, damageSoundCount) + 1;
		if (sound == lastDamageSound)
		{
			sound = UnityEngine.Random.Range(0, damageSoundCount) + 1;
		}
		lastDamageSound = sound;
		AudioSystem.PlayEffect("Audio/ASO/Damage/Damage_" + sound, volume, 1f);
	}
	
	/// <summary>
	/// Within 2500 of the listener a ricochet plays half the time. The impact sound is rate-limited
	/// and avoids the previous clip once. The impact effect appears within 5000 and only for shots
	/// longer than 300.
	/// </summary>
	private void PlayImpact (Vector2 position, int impactType, float shotDistance)
	{
		float listenerDistance = Vector2.Distance(position, Zone.GetFocus());
		if (listenerDistance < 2500)
		{
			if (UnityEngine.Random.Range(0, 10) < 5)
			{
				AudioSystem.PlayEffect("Audio/Impacts/ricochet_" + (UnityEngine.Random.Range(0, ricochetSoundCount) + 1), 1f, 0.01f);
			}
		}
		float volume = GetSoundVolume(position, 1f);
		if (volume > 0.01f)
		{
			if (Time.time - impactSoundTime < 0.5f)
			{
				if (impactSoundsPlayed >= maxImpactSounds)
				{
					return;
				}
				impactSoundsPlayed++;
			}
			else
			{
				impactSoundTime = Time.time;
				impactSoundsPlayed = 1;
			}
			int sound = UnityEngine.Random.Range(0, impactSoundCount) + 1;
			if (sound == lastImpactSound)
			{
				sound = UnityEngine.Random.Range(0, impactSoundCount) + 1;
			}
			lastImpactSound = sound;
			AudioSystem.PlayEffect("Audio/Impacts/impact_" + sound, volume, 0.01f);
		}
		if (listenerDistance < 5000)
		{
			if (shotDistance > 300)
			{
				particles.SpawnEffect("FX/Impact_" + impactType, position, Vector3.zero, 1f);
			}
		}
	}
}
