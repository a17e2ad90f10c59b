/*
 * Drives the client's top-level flow as a Unity MonoBehaviour. Init builds the lookup tables,
 * registers purchases, wires the network gateway and loads per-user settings from Storage, and
 * Start then runs StartupSequence to create audio sources, attach section controllers to UI panels
 * and hand off to StartLobby. States are small integers: 1 reconnect, 2 update, 3 and 4 standby, 5
 * registration, 6 home, and 7 or more in game. ChangeState opens one section and stops the old one
 * 1.5 s later, while Frame resyncs, paces ads and saves. SendRequest attaches credentials and
 * pending data, and OnServerResponse applies replies and moves the state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Game : MonoBehaviour
{
	public string[] LANGUAGES = {"en", "de", "fr", "it", "nl", "sv", "es", "pt", "ru", "cs", "pl", "ko", "zh", "ja", "th", "vi"};

	/// <summary>
	/// Passed to Netcom in Init; a reply whose command is "version" sends the client to state 2.
	/// </summary>
	private string CLIENT_VERSION = "10008";

	public string STORE_ID_IOS = "YOUR_APP_STORE_ID";
	public string STORE_ID_ANDROID = "YOUR_PACKAGE_NAME";
	public string STORE_ID_WSA = "NONE";

	/// <summary>
	/// Prefix joined to short names to form store product ids; BuyProduct and OnPurchaseResult test
	/// PRODUCT_BASE+"booster" to tell booster purchases from star purchases.
	/// </summary>
	private string PRODUCT_BASE = "YOUR_PACKAGE_NAME.";	

	private string LEGAL_TERMS_URL = "https://www.publisher.example/legal/terms";
	private string LEGAL_PRIVACY_URL = "https://www.publisher.example/legal/application_privacy";

	public string GATEWAY_URL = "https://www.gateway.example/client/gateway.php";

	/// <summary>
	/// Seconds without any packet, measured by either clock, after which Frame in state 6 calls
	/// TrySync.
	/// </summary>
	private float NETWORK_RESYNC_INTERVAL = 90f;
	
	/// <summary>
	/// First 24 characters of the master account, else the project account, when longer than 24;
	/// empty means no account, and StartLobby then goes to registration (5).
	/// </summary>
	public string UserId = "";
	public string ProjectAccount = "";
	public string MasterAccount = "";

	/// <summary>
	/// Same dictionary object as Storage.s["user"]; reassigned whenever the user entry is reloaded.
	/// ApplyAudioSettings, SendRequest and the slot methods all read it.
	/// </summary>
	public Dictionary<string, string> UserSettings;

	/// <summary>
	/// Keys registered as Storage defaults for "user". apc holds unconfirmed purchase records, ams
	/// holds unsent mission values, and s_off and m_off are "1" when sound or music is off.
	/// </summary>
	private string[] user_default = {
		"apc", "ams", "lang", "s_off", "m_off", "c_on", "a_off", "rt", "of"
	};

	/// <summary>
	/// Seconds between Frame's calls to SaveUserIfDirty.
	/// </summary>
	private float user_write_delay = 5f;

	/// <summary>
	/// Dirty flag for UserSettings; only SaveUserIfDirty clears it, and only after Storage.Save
	/// succeeds.
	/// </summary>
	public bool NeedsSave = false;

	public float LastSaveCheckTime = 0;

	public int MissionRowCount = 4;
	public int MissionColumnCount = 5;

	/// <summary>
	/// Keys 0 to MissionRowCount-1, each an int[MissionColumnCount]; built by parseS, read and
	/// written 1-based through GetMissionValue and SetMissionValue.
	/// </summary>
	public Dictionary<int, int[]> MissionTable;

	/// <summary>
	/// Copy of ams as sent in the last request; a reply clears ams only if it still equals this, so
	/// edits made while the request was in flight are kept.
	/// </summary>
	private string pending_missions = "";

	/// <summary>
	/// Ad pacing from the server: the cap on prepares, the first delay and the repeat delay in
	/// seconds. They stay 0 until a reply sets them, and with a cap of 0 UpdateAdTimer does
	/// nothing.
	/// </summary>
	private int packet_MAD_MAX = 0;
	private int packet_MAD_INIT_DELAY = 0;
	private int packet_MAD_DELAY = 0;

	public bool InterstitialActive = false;

	private float INTERSTITIAL_CHECK_LAST = 0;

	/// <summary>
	/// Epoch seconds of the last ad trigger; 0 means the timer has not been started yet.
	/// </summary>
	private int INTERSTITIAL_EPOCH = 0;
	private int INTERSTITIAL_COUNT = 0;

	public int TeamSize = 4;
	public int SlotCount = 4;
	public int ClassCount = 6;

	/// <summary>
	/// pcv, pskb and mskb are copied from replies and echoed back in every request that SendRequest
	/// builds.
	/// </summary>
	private string pcv = "";
	public Dictionary<string, Dictionary<string, string>> PlayerCodes;

	public string PsAgent = "";

	private string pskb = "";
	private string mskb = "";

	public Dictionary<string, string> Session;
	public Dictionary<string, string> Stats;

	/// <summary>
	/// With QueueState 0, ChangeState refuses state 7 unless ServerQueue holds at least one entry;
	/// entering any state below 7 resets both.
	/// </summary>
	public int QueueState = 0;
	public int ReconnectAttempts = 0;
	public List<string> ServerQueue;
	public int RankPoints = 0;
	public int CoinBalance = 0;
	public int ControllerTick = 0;

	private List<int> game_costs;

	GameController gameController;
	Camera camera_main;
	Color camera_main_background_color;
	AudioSource aLM;
	AudioSource aGM;

	/// <summary>
	/// True from SendRequest until OnServerResponse; while set, TrySync returns true without
	/// sending.
	/// </summary>
	bool packet_process = false;
	float NETWORK_CHECK_LAST = 0f;
	/// <summary>
	/// Unscaled time and epoch seconds of the last send or reply; Frame and TrySync measure the
	/// gaps since then.
	/// </summary>
	float packet_last = 0f;
	int packet_last_current = 0;
	int pause_epoch = 0;

	private Section_Standby section_standby;
	private Section_Reconnect section_reconnect;
	private Section_Update section_update;
	private Section_Registration section_registration;
	private Section_Home section_home;

	private UIPanel panel_standby;
	private UIPanel panel_reconnect;
	private UIPanel panel_update;
	private UIPanel panel_registration;
	private UIPanel panel_home;

	public UISwitch GameStatusSwitch;
	public GameObject GameStatusObject;
	public UISwitch GameControlsSwitch;
	public GameObject GameControlsObject;
	public UISwitch Stats1TeamSwitch;
	public GameObject Stats1TeamObject;
	public UISwitch Stats2TeamsSwitch;
	public GameObject Stats2TeamsObject;
	public UIFitter ClassesFitter;
	public GameObject ClassesObject;
	public UISwitch ConnectingSwitch;
	public GameObject ConnectingObject;

	float frame_time = 0f;

	/// <summary>
	/// The pending delayed teardown started by ChangeState; null when none is waiting.
	/// </summary>
	Coroutine stopPreviousStateCoroutine;

	public int CurrentState = 0;

	private int previousState = 0;

	/// <summary>
	/// Pay_Lock allows one purchase at a time until OnPurchaseResult. Pay_Type is 1 for stars and 2
	/// for boosters, and picks which shop OnPurchaseResponse updates.
	/// </summary>
	bool Pay_Lock = false;
	int Pay_Type = 0;

	/// <summary>
	/// Keys are "P" or "S", then the class, "_" and an index from 1 to 5, filled by c_load.
	/// </summary>
	public Dictionary<string, WeaponData> WeaponCatalog = new Dictionary<string, WeaponData>();

	public string GetAppStoreUrl()
	{
		return "https://itunes.apple.com/us/app/keynote/id"+STORE_ID_IOS+"?mt=8";
	}

	public string GetPlayStoreUrl()
	{
		return "https://play.google.com/store/apps/details?id="+STORE_ID_ANDROID;
	}
	
	public void OpenMarketPage()
	{
		// The market: scheme opens the store app on Android rather than a browser page.
		Application.OpenURL("market://details?id="+STORE_ID_ANDROID);
	}

	public void OpenLegalLink(string mode)
	{
		// Any mode other than "terms" or "privacy" does nothing.
		if(mode=="terms") Application.OpenURL(LEGAL_TERMS_URL);
		else if(mode=="privacy") Application.OpenURL(LEGAL_PRIVACY_URL);
	}

	public void SendToGameObject(string mode)
	{
		// Calls the method named mode on every component of this GameObject, so ad actions can be
		// triggered by name.
		gameObject.SendMessage(mode);
	}

	/// <summary>
	/// Mute follows InterstitialActive, so reapplying the audio settings silences sound and music
	/// while an ad is shown.
	/// </summary>
	public void HandleInterstitialEvent(string mode)
	{
		if(mode == "interstitial_start") InterstitialActive = true;
		else if(mode == "interstitial_stop") InterstitialActive = false;

		ApplyAudioSettings();
	}

	public void UpdateAdTimer()
	{
		// Called from Frame only in state 6. It stops at the cap and checks at most once per
		// second.
		if(INTERSTITIAL_COUNT >= packet_MAD_MAX)
		{
			return;
		}

		if((Time.unscaledTime - INTERSTITIAL_CHECK_LAST) < 1f)
		{
			return;
		}
		INTERSTITIAL_CHECK_LAST = Time.unscaledTime;

		int ems = Environment.EpochTime();

		// The first call backdates the epoch so the first trigger comes INIT_DELAY seconds later.
		// Example: DELAY 120, INIT 30 and now 1000 give an epoch of 910, which fires once now
		// exceeds 1030, and after that every 120 s.
		if(INTERSTITIAL_EPOCH == 0)
		{
			INTERSTITIAL_EPOCH = ems - packet_MAD_DELAY + packet_MAD_INIT_DELAY;
		}
		else if((ems - INTERSTITIAL_EPOCH) > packet_MAD_DELAY)
		{
			INTERSTITIAL_EPOCH = ems;
			INTERSTITIAL_COUNT++;

			SendToGameObject("ADMOB_Prepare_Interstitial");
		}
	}

	/// <summary>
	/// Unity calls this with true on pause and false on resume. Being away more than 20 s drops an
	/// online game back to home and syncs; the second if also runs right after that change.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus) pause_epoch = Environment.EpochTime();
		else
		{
			int ems = Environment.EpochTime();
			int passed = (ems - pause_epoch);
			if(passed > 20)
			{
				if(CurrentState > 6 && gameController.IsOnlineGame==true) ChangeState(6);
				if(CurrentState == 6) TrySync();
			}

			// Reset so a later resume measures from this moment.
			pause_epoch = ems;
		}
	}

	void OnEnable()
	{
		Environment.UpdateScreenSizeInFrames = 2;
	}

	void Quit()
	{
		SaveUserIfDirty();
	}

	/// <summary>
	/// The order matters here: the catalog and prices come first, Storage defaults are registered
	/// before any Storage.Load, and UserSettings is set before Locale reads it. Global.LOCK is
	/// cleared last.
	/// </summary>
	public void Init ()
	{
		// Ascending second thresholds; FindLevelIndex depends on this order.
		game_costs = new List<int>();
		game_costs.Add(1);
		game_costs.Add(2);
		game_costs.Add(3);
		game_costs.Add(4);
		game_costs.Add(5);
		game_costs.Add(10);
		game_costs.Add(20);
		game_costs.Add(30);
		game_costs.Add(40);
		game_costs.Add(50);
		game_costs.Add(100);
		game_costs.Add(200);
		game_costs.Add(300);
		game_costs.Add(400);
		game_costs.Add(500);
		game_costs.Add(1000);
		game_costs.Add(1500);
		game_costs.Add(2000);
		c_load();

		Application.SetStackTraceLogType(LogType.Error, UnityEngine.StackTraceLogType.None);
		Application.SetStackTraceLogType(LogType.Exception, UnityEngine.StackTraceLogType.None);
		Application.SetStackTraceLogType(LogType.Log, UnityEngine.StackTraceLogType.None);
		Application.SetStackTraceLogType(LogType.Warning, UnityEngine.StackTraceLogType.None);
		Application.SetStackTraceLogType(LogType.Assert, UnityEngine.StackTraceLogType.None);

		/** Внутренняя покупка **/

		Dictionary<string, UnityEngine.Purchasing.ProductType> purchase_payload = new Dictionary<string, UnityEngine.Purchasing.ProductType>();

		// Eight consumable products; OnPurchaseResult is registered as the result callback for all
		// of them.
		purchase_payload[PRODUCT_BASE+"stars1"] = UnityEngine.Purchasing.ProductType.Consumable;
		purchase_payload[PRODUCT_BASE+"stars2"] = UnityEngine.Purchasing.ProductType.Consumable;
		purchase_payload[PRODUCT_BASE+"stars3"] = UnityEngine.Purchasing.ProductType.Consumable;
		purchase_payload[PRODUCT_BASE+"stars4"] = UnityEngine.Purchasing.ProductType.Consumable;

		purchase_payload[PRODUCT_BASE+"booster1"] = UnityEngine.Purchasing.ProductType.Consumable;
		purchase_payload[PRODUCT_BASE+"booster2"] = UnityEngine.Purchasing.ProductType.Consumable;
		purchase_payload[PRODUCT_BASE+"booster3"] = UnityEngine.Purchasing.ProductType.Consumable;
		purchase_payload[PRODUCT_BASE+"booster4"] = UnityEngine.Purchasing.ProductType.Consumable;
		Pay.Initialize(purchase_payload, OnPurchaseResult);

		/** Локальное хранилище **/

		string gateway_url = GATEWAY_URL;
		if(gateway_url.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase))
		{
			gateway_url = "https://" + gateway_url.Substring(7);
		}
		Netcom.gateway_url = gateway_url;
		Netcom.client_version = CLIENT_VERSION;
		// Replies land in OnServerResponse, which is the only place packet_process is cleared, so
		// this must be wired before any SendRequest.
		Netcom.message = OnServerResponse;

		// Must precede Storage.Load("user") so missing keys get these defaults.
		Storage.defaults["user"] = user_default;

		ProjectAccount = Storage.Get("project_account");
		MasterAccount = Storage.Get("master_account");

		UserId = "";

		// The master account wins over the project account. Example: a 30-character master account
		// gives UserId as its first 24 characters; accounts of 24 characters or fewer leave UserId
		// empty.
		if(MasterAccount.Length > 24) UserId = MasterAccount.Substring(0,24);
		else if(ProjectAccount.Length > 24) UserId = ProjectAccount.Substring(0,24);

		// The user entry is reloaded when there is no id or when Storage.Check fails for it.
		if(UserId == "") Storage.Load("user");
		else if(!Storage.Check("user", UserId)) Storage.Load("user");

		UserSettings = Storage.s["user"];
		NeedsSave = false;
		LastSaveCheckTime = 0;

		/** Язык **/

		Locale.SetLanguage(UserSettings["lang"]);
		// Written back so the stored value matches Locale.Language even if SetLanguage settled on
		// a different one.
		UserSettings["lang"] = Locale.Language;

		/** Share **/

		Share.clear();

		// While set, ChangeState and TrySync refuse to act; BuyProduct sets it.
		Global.LOCK = false;
	}

	void Start ()
	{
		Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
		StartCoroutine(StartupSequence());
	}

	public IEnumerator StartupSequence()
	{
		// Outside play mode the sequence stops at once.
		if(! Application.isPlaying) yield break;

		GameObject DPI = GameObject.Find("CanvasDPI");

		camera_main = Camera.main;
		// Kept so Camera_Background can restore it after hiding the view.
		camera_main_background_color = camera_main.backgroundColor;

		// The camera is hidden immediately; the first ChangeState away from state 0 shows it again
		// after 0.5 s.
		StartCoroutine(Camera_Background(false, 0));

		yield return null;
		yield return null;
		yield return null;
		yield return null;

		/** Music **/

		aLM = AudioSystem.Add("LM");
		aLM.Stop();
		aLM.priority = 0;
		aLM.loop = true;
		aLM.volume = 0;
		// Both sources start silent; ChangeState fades lobby music for state 6 and sets game audio
		// to full volume when entering a game.
		aLM.clip = Resourcer.GetAudioClip("Audio/music_lobby", 1u);

		aGM = AudioSystem.Add("GM");
		aGM.Stop();
		aGM.priority = 0;
		aGM.loop = false;
		aGM.volume = 0;

		/** Sections **/

		panel_standby = UIPanelComponent.Get("Panel_Standby");
		// Each panel is closed instantly before its section component is added, so every section
		// starts hidden.
		panel_standby.SetClosed(0);
		section_standby = (Section_Standby) panel_standby.gameObject.AddComponent(typeof(Section_Standby));

		panel_reconnect = UIPanelComponent.Get("Panel_Reconnect");
		panel_reconnect.SetClosed(0);
		section_reconnect = (Section_Reconnect) panel_reconnect.gameObject.AddComponent(typeof(Section_Reconnect));

		panel_update = UIPanelComponent.Get("Panel_Update");
		panel_update.SetClosed(0);
		section_update = (Section_Update) panel_update.gameObject.AddComponent(typeof(Section_Update));

		panel_registration = UIPanelComponent.Get("Panel_Registration");
		panel_registration.SetClosed(0);
		section_registration = (Section_Registration) panel_registration.gameObject.AddComponent(typeof(Section_Registration));

		panel_home = UIPanelComponent.Get("Home");
		panel_home.SetClosed(0);
		section_home = (Section_Home) panel_home.gameObject.AddComponent(typeof(Section_Home));

		/** Game HUD **/
		
		GameStatusObject = Stage.FindChild(DPI, "GameStatus");
		GameStatusSwitch = (UISwitch) GameStatusObject.GetComponent(typeof(UISwitch));

		GameControlsObject = Stage.FindChild(DPI, "GameControls");
		GameControlsSwitch = (UISwitch) GameControlsObject.GetComponent(typeof(UISwitch));

		Stats1TeamObject = Stage.FindChild(DPI, "GameStats_1Team");
		Stats1TeamSwitch = (UISwitch) Stats1TeamObject.GetComponent(typeof(UISwitch));

		Stats2TeamsObject = Stage.FindChild(DPI, "GameStats_2Teams");
		Stats2TeamsSwitch = (UISwitch) Stats2TeamsObject.GetComponent(typeof(UISwitch));

		ClassesObject = Stage.FindChild(DPI, "GameClasses");
		ClassesFitter = (UIFitter) ClassesObject.GetComponent(typeof(UIFitter));

		ConnectingObject = Stage.FindChild(DPI, "GameConnecting");
		ConnectingSwitch = (UISwitch) ConnectingObject.GetComponent(typeof(UISwitch));

		/** Controller 3D **/
		
		gameController = (GameController) GameObject.Find("GameController").GetComponent(typeof(GameController));
		// The controller's startup runs as its own coroutine; one frame passes before the HUD is
		// hidden and the lobby starts.
		StartCoroutine(gameController.RunStartup());

		yield return null;
			
		GameStatusSwitch.SetHidden(true);
		GameControlsSwitch.SetHidden(true);
		Stats1TeamSwitch.SetHidden(true);
		Stats2TeamsSwitch.SetHidden(true);
		ClassesFitter.SetHidden(true);
		ConnectingSwitch.SetHidden(true);

		StartLobby();
	}

	/// <summary>
	/// Setting CurrentState to 0 keeps ChangeState's same-state check from blocking, and a previous
	/// state of 0 reveals the camera. A known user goes to standby (4), which sends "start";
	/// otherwise registration (5). Also called after an account link when a session already exists.
	/// </summary>
	public void StartLobby()
	{
		Global.LOCK = false;
		CurrentState = 0;
		int network_mode = 4;

		SendToGameObject("ADMOB_Init");
		if(UserId == "") network_mode = 5;

		ChangeState(network_mode);
	}

	/// <summary>
	/// Must be called once per frame from outside.
	/// </summary>
	public void Frame()
	{
		if(CurrentState == 6)
		{
			// At most every 0.5 s. Example: with a last packet 95 s ago by unscaled time, 95 > 90,
			// so TrySync runs even if the epoch gap is smaller.
			if((Time.unscaledTime - NETWORK_CHECK_LAST) > 0.5f)
			{
				NETWORK_CHECK_LAST = Time.unscaledTime;

				int ems = Environment.EpochTime();

				float unscaled_passed = Time.unscaledTime - packet_last;
				float timestamp_passed = (ems - packet_last_current);

				if(unscaled_passed > NETWORK_RESYNC_INTERVAL || timestamp_passed > NETWORK_RESYNC_INTERVAL)
				{
					TrySync();
				}
			}

			section_home.Frame();

			UpdateAdTimer();
		}
		else if(CurrentState >= 7)
		{
			// Every in-game state hands its frame to the controller.
			gameController.Frame();
		}

		frame_time = Time.unscaledTime;

		// The save check runs in every state, every user_write_delay seconds.
		if((frame_time - LastSaveCheckTime) > user_write_delay)
		{
			LastSaveCheckTime = frame_time;
			SaveUserIfDirty();
		}
	}

	/// <summary>
	/// Ignored when the state is unchanged or Global.LOCK is set. Example: ChangeState(7) with
	/// QueueState 0 and an empty ServerQueue returns without any change.
	/// </summary>
	public void ChangeState(int newState)
	{
		if(CurrentState == newState) return;
		if(Global.LOCK == true) return;

		if(newState == 7 && QueueState == 0)
		{
			if(ServerQueue == null) return;
			if(ServerQueue.Count < 1) return;
		}

		// A state change before the last one finished tearing down: stop that teardown now, while
		// previousState still names the section it was for, so two sections never run at once.
		if(stopPreviousStateCoroutine != null)
		{
			StopCoroutine(stopPreviousStateCoroutine);
			stopPreviousStateCoroutine = null;

			StopPreviousState();
		}

		previousState = CurrentState;
		CurrentState = newState;

		// Leaving the in-game range drops the server queue.
		if(CurrentState < 7)
		{
			ServerQueue = null;
			QueueState = 0;
		}

		Environment.UpdateScreenSizeInFrames = 1;

		// The outgoing section keeps running for 1.5 s so its panel can animate out while the new
		// one opens.
		stopPreviousStateCoroutine = StartCoroutine(DelayedStopPreviousState(1.5f));

		// Only the first change after startup reveals the camera.
		if(previousState == 0) StartCoroutine(Camera_Background(true, 0.5f));

		if(newState == 1)
		{
			panel_reconnect.SetOpen(0);
			section_reconnect.StartController();
		}
		else panel_reconnect.SetClosed(0);

		if(newState == 2)
		{
			panel_update.SetOpen(0);
			section_update.StartController();
		}
		else panel_update.SetClosed(0);

		if(newState == 3)
		{
			panel_standby.SetOpen(0);
			section_standby.SetMode(2);
			section_standby.StartController();
		}
		else if(newState == 4)
		{
			panel_standby.SetOpen(0);
			section_standby.SetMode(1);
			section_standby.StartController();

			Dictionary<string, string> pdata = new Dictionary<string, string>();
			pdata["c"] = "start";
			// No callback is given, so the reply goes through OnServerResponse, which then moves
			// standby to home (6) or reconnect (1).
			SendRequest(pdata, null);
		}
		else if(newState == 7)
		{
			// State 7 reuses standby in mode 1 with an animated open; other states above 4 close
			// it animated, and states below 4 close it instantly.
			panel_standby.Open();
			section_standby.SetMode(1);
			section_standby.StartController();
		}
		else if(newState < 4) panel_standby.SetClosed(0);
		else panel_standby.Close();

		if(newState == 5)
		{
			panel_registration.SetOpen(0);
			section_registration.StartController();
		}
		else if(newState == 6) panel_registration.Close();
		else panel_registration.SetClosed(0);

		// Entering home fades lobby music and unloads unused assets; any other state fades that
		// music out.
		if(newState == 6)
		{
			AudioSystem.Fade("LM", 1.5f);

			Resources.UnloadUnusedAssets();
		}
		else AudioSystem.FadeOut("LM", 1.5f);

		if(newState > 6)
		{
			aGM.Stop();
			aGM.clip = null;
			aGM.volume = 1;
		}
		else AudioSystem.FadeOut("GM", 0.5f);

		// Home opens instantly when coming from a state below 6 and animated when returning from a
		// game; only states above 7 close it animated.
		if(newState == 6)
		{
			if(previousState < 6) panel_home.SetOpen(0);
			else panel_home.Open();

			section_home.StartController();
		}
		else if(newState > 7) panel_home.Close();
		else panel_home.SetClosed(0);

		// The controller starts only when crossing from 6 or below into 7 or above, and closes
		// when crossing back. Its StopController comes later, in StopPreviousState.
		if(newState >= 7 && previousState <= 6)
		{
			ControllerTick = 0;
			gameController.StartController();
		}
		else if(previousState > 6 && newState < 7)
		{
			gameController.CloseController();
		}

		ApplyAudioSettings();
	}

	/// <summary>
	/// A non-positive delay returns without stopping anything.
	/// </summary>
	private IEnumerator DelayedStopPreviousState(float delay_sec)
	{
		if(delay_sec <= 0) yield break;

		yield return new WaitForSeconds(delay_sec);

		StopPreviousState();
	}

	/// <summary>
	/// Standby serves states 3, 4 and 7, so it is stopped for any of them. Leaving 7 for a state of
	/// 6 or below also tears down the game, but moving between in-game states does not.
	/// </summary>
	public void StopPreviousState()
	{
		if(previousState == 3 || previousState == 4 || previousState == 7)
		{
			section_standby.StopController();
		}

		if(previousState == 1) section_reconnect.StopController();
		else if(previousState == 2) section_update.StopController();
		else if(previousState == 5) section_registration.StopController();
		else if(previousState == 6) section_home.StopController();
		else if(previousState >= 7 && CurrentState <= 6)
		{
			gameController.StopController();

			GameStatusSwitch.SetHidden(true);
			GameControlsSwitch.SetHidden(true);
			Stats1TeamSwitch.SetHidden(true);
			Stats2TeamsSwitch.SetHidden(true);
			ClassesFitter.SetHidden(true);
			ConnectingSwitch.SetHidden(true);

			aGM.Stop();
			aGM.clip = null;
		}

		// Cleared so ChangeState will not run this teardown a second time.
		stopPreviousStateCoroutine = null;
	}

	/// <summary>
	/// "1" means off, and an active interstitial forces both off. It needs UserSettings from Init
	/// and the audio sources from StartupSequence.
	/// </summary>
	public void ApplyAudioSettings()
	{
		if(UserSettings["s_off"] == "1" || InterstitialActive == true) AudioSystem.Enabled = false;
		else AudioSystem.Enabled = true;

		if(UserSettings["m_off"] == "1" || InterstitialActive == true)
		{
			aLM.mute = true;
			aGM.mute = true;
		}
		else
		{
			aLM.mute = false;
			aGM.mute = false;
		}
	}

    /// <summary>
    /// Writes only when a session exists whose 24-character userid equals UserId, so settings never
    /// land under another id. A failed save leaves NeedsSave set, and Frame retries it 5 s later.
    /// </summary>
    public void SaveUserIfDirty()
    {
    	if(NeedsSave == false) return;
    	if(Session == null) return;
    	if(Session["userid"].Length != 24 || Session["userid"] != UserId) return;

		// Resets Frame's timer so the next periodic check counts from this save.
		LastSaveCheckTime = Time.unscaledTime;
		if(Storage.Save("user", UserId)) NeedsSave = false;
    }

	private IEnumerator Camera_Background(bool show, float time)
	{
		if(time > 0)
		{
			yield return new WaitForSeconds(time);
		}

		// The Unity object check skips a camera that was destroyed during the wait.
		if(!camera_main) yield break;

		if(show == true)
		{
			// A culling mask of -1 renders every layer; 0 renders none, leaving only the black
			// background.
			camera_main.cullingMask = -1;
			camera_main.backgroundColor = camera_main_background_color;
		}
		else
		{
			camera_main.cullingMask = 0;
			camera_main.backgroundColor = new Color(0, 0, 0, 1);
		}
	}

	/// <summary>
	/// Floors to whole seconds; example: 2999 ms gives 2.
	/// </summary>
	public int MillisToSeconds(int millis)
	{
		return (int) Mathf.Round(Mathf.Floor(millis * 0.001f));
	}

	/// <summary>
	/// Example: 7500 ms is 7 s, which gives index 5.
	/// </summary>
	public int GetLevelForTime(int millis)
	{
		return FindLevelIndex(MillisToSeconds(millis));
	}

	/// <summary>
	/// Index of the first cost above seconds, or the list count (18) if none. Example: 7 gives 5,
	/// since 5 &lt; 7 &lt; 10.
	/// </summary>
	public int FindLevelIndex(int seconds)
	{
		int costs = this.game_costs.Count;
		int i;

		for(i=0;  i<costs;   i++)
		{
			// A value equal to a cost moves past it: 10 gives 6, 0 gives 0, and 2000 or more gives
			// 18.
			if(seconds < this.game_costs[i])
			{
				return i;
			}
		}

		return costs;
	}

	/// <summary>
	/// level is 1-based; out of range gives 0. Example: 6 gives 10.
	/// </summary>
	public int GetLevelThreshold(int level)
	{
		level--;

		if(level >= 0)
		{
			if(level < game_costs.Count)
			{
				return this.game_costs[level];
			}
		}

		return 0;
	}

	/// <summary>
	/// Example: level 6 gives 10000. Since FindLevelIndex(s) is i where game_costs[i-1] &lt;= s,
	/// GetLevelThreshold of that index is the threshold already reached: 7 s gives index 5, and
	/// level 5 gives 5.
	/// </summary>
	public int GetLevelThresholdMillis(int level)
	{
		return GetLevelThreshold(level) * 1000;
	}

	/// <summary>
	/// Rows are separated by ';' and cells by ':'; extra rows or cells are ignored, and cells past
	/// a row's end stay 0. A missing row parses as "", so only its first cell comes from
	/// Encode.AF2I(""). Example: "3:1;2" gives row 0 as 3,1,0,0,0 and row 1 as 2,0,0,0,0.
	/// </summary>
	private void parseS(string s)
	{
		MissionTable = new Dictionary<int, int[]>();

		string[] ta = s.Split(';');
		int tac = ta.Length;

		for(int m=0; m<MissionRowCount; m++)
   		{
   			string texto = "";
   			if(tac > m) texto = ta[m];

   			string[] ca = texto.Split(':');
			int cac = ca.Length;

			MissionTable[m] = new int[MissionColumnCount];

			for(int c=0; c<MissionColumnCount; c++)
	   		{
				MissionTable[m][c] = 0;
	   			if(cac > c) MissionTable[m][c] = Encode.AF2I(ca[c]);
	   		}
   		}
	}

	/// <summary>
	/// Inverse of parseS, and it needs MissionTable built. It always writes every row and column,
	/// for example four groups of five values such as "3:1:0:0:0" joined by ';'.
	/// </summary>
	private string maketS()
	{
		string str = "";

		for(int m=0; m<MissionRowCount; m++)
   		{
   			string str_1c = "";

   			for(int c=0; c<MissionColumnCount; c++)
   			{
	   			if(str_1c.Length > 0) str_1c += ":";

	   			str_1c += MissionTable[m][c];
   			}

   			if(str.Length > 0) str += ";";
   			str += str_1c;
   		}

   		return str;
	}

	/// <summary>
	/// Rows and columns are 1-based. Row 0 or a row past the table throws KeyNotFoundException, and
	/// a bad column throws an index error.
	/// </summary>
	public int GetMissionValue(int row, int column)
	{
		return MissionTable[row-1][column-1];
	}

	/// <summary>
	/// The whole table is stored in ams and sent by TrySync as save_missions; OnServerResponse
	/// clears ams once the reply answers that exact string.
	/// </summary>
	public void SetMissionValue(int row, int column, int value)
	{
		MissionTable[row-1][column-1] = value;
		UserSettings["ams"] = maketS();

		NeedsSave = true;
		TrySync();
	}

	/// <summary>
	/// Returns false when locked or when a packet was sent or received less than 1 s ago, and true
	/// when a request is already in flight or Netcom.request returns a positive value.
	/// </summary>
	public bool TrySync()
	{
		if(Global.LOCK == true) return false;
		if(packet_process == true) return true;
		if((Time.unscaledTime - packet_last) < 1f) return false;

		Dictionary<string, string> pdata = new Dictionary<string, string>();
		pdata["c"] = "up";

		return SendRequest(pdata, null) > 0;
	}

	/// <summary>
	/// Returns 0 for null data without marking a request in flight. data must contain "c", or the
	/// lookup throws. Once sent, Frame and TrySync measure from this moment.
	/// </summary>
	public int SendRequest(Dictionary<string, string> data, NetcomCallback callback)
	{
		if(data == null) return 0;

		packet_process = true;
		packet_last = Time.unscaledTime;
		packet_last_current = Environment.EpochTime();

		// Unconfirmed purchase records ride only on "start" and "purchase" requests.
		if(data["c"] == "start" || data["c"] == "purchase")
		{
			if(UserSettings["apc"] != "") // purchase commands
			{
				data["apc"] = UserSettings["apc"];
			}
		}

		if(pskb.Length > 0)
		{
			data["pskb"] = pskb;
		}

		// Auth uses the master account when present, else the project account; mskb is sent only
		// with a master account.
		if(MasterAccount != "")
		{
			if(mskb.Length > 0)
			{
				data["mskb"] = mskb;
			}

			data["auth"] = MasterAccount;
		}
		else if(ProjectAccount != "")
		{
			data["auth"] = ProjectAccount;
		}

		if(pcv.Length > 0)
		{
			data["pcv"] = pcv;
		}

		if(UserSettings["ams"] != "")
		{
			// Remembered so the reply can clear ams only if it was not changed meanwhile.
			data["save_missions"] = UserSettings["ams"];
			pending_missions = UserSettings["ams"];
		}

		return Netcom.request(data, callback, true);
    }

    public void OnServerResponse(int status, Dictionary<string, string> data)
    {
		// Every reply, failed or not, ends the in-flight request and restarts the resync timers.
		packet_process = false;
		packet_last = Time.unscaledTime;
		packet_last_current = Environment.EpochTime();

		// Null data is a failed request: standby goes to reconnect, and home just refreshes its
		// online list.
		if(data == null)
		{
			SaveUserIfDirty();
			if(CurrentState == 4) ChangeState(1);
			else if(CurrentState == 6) StartCoroutine(section_home.PlayersOnline());
		}
		else
		{
			string req_command = "";
			if(data.ContainsKey("c")) req_command = data["c"];

			if(req_command == "version") ChangeState(2);
			else if(req_command == "unauthorized")
			{
				// Only standby moves on to registration; every other state goes to reconnect.
				if(CurrentState == 4) ChangeState(5);
				else ChangeState(1);
			}
			else
			{
				if(pending_missions != "")
				{
					if(pending_missions == UserSettings["ams"])
					{
						UserSettings["ams"] = "";
						NeedsSave = true;
					}
					pending_missions = "";
				}
				
				/** purchase feedback **/
				if(data.ContainsKey("apc"))
				{
					// Any apc reply marks settings dirty; "ok" clears all queued purchase records.
					NeedsSave = true;

					if(data["apc"] == "ok")
					{
						UserSettings["apc"] = "";
						NeedsSave = true;
					}
				}

				/** /purchase feedback **/

				if(data.ContainsKey("link_pa"))
				{
					// A linked account shorter than 25 characters, or one that Storage fails to
					// add, sends the client to reconnect.
					ProjectAccount = data["link_pa"];
					if(ProjectAccount.Length < 25)
					{
						ChangeState(1);
						return;
					}

					if(Storage.Add("project_account", ProjectAccount) == false)
					{
						ChangeState(1);
						return;
					}

					// With a session already open, settings are saved and the lobby restarts,
					// sending a fresh "start" under the new credentials.
					if(Session != null)
					{
						SaveUserIfDirty();
						StartLobby();
						return;
					}

					// Without a session the new account becomes the user id, and its settings are
					// loaded unless Storage.Check accepts them.
					UserId = ProjectAccount.Substring(0, 24);
					if(!Storage.Check("user", UserId)) Storage.Load("user");
					UserSettings = Storage.s["user"];
				}
				else if(data.ContainsKey("link_ma"))
				{
					MasterAccount = data["link_ma"];
					if(MasterAccount.Length < 25)
					{
						ChangeState(1);
						return;
					}

					// The old master account is removed before the new one is added.
					Storage.Remove("master_account");
					if(Storage.Add("master_account", MasterAccount) == false)
					{
						ChangeState(1);
						return;
					}

					if(Session != null)
					{
						SaveUserIfDirty();
						StartLobby();
						return;
					}

					UserId = MasterAccount.Substring(0, 24);
					if(!Storage.Check("user", UserId)) Storage.Load("user");
					UserSettings = Storage.s["user"];
				}

				if(data.ContainsKey("psag")) PsAgent = data["psag"];

				if(data.ContainsKey("pskb"))
				{
					pskb = data["pskb"];
				}

				if(data.ContainsKey("mskb"))
				{
					mskb = data["mskb"];
				}

				// pcv and PlayerCodes update only when both keys arrive together.
				if(data.ContainsKey("pcv") && data.ContainsKey("pcf"))
				{
					pcv = data["pcv"];
					PlayerCodes = Encode.makeC(data["pcf"]);
				}

				// A session is taken only once PlayerCodes exists, and it is dropped if its userid
				// is not UserId. Unsent local missions in ams win over the server's copy.
				if(data.ContainsKey("session") && PlayerCodes != null)
				{
					NeedsSave = true;

					Session = Encode.makeS(data["session"]);
					if(Session != null)
					{
						if(Session["userid"].Length != 24 || Session["userid"] != UserId) Session = null;
						else
						{
							Session["n"] = Encode.B642S(Session["n"]);

							if(UserSettings["ams"] != "") parseS(UserSettings["ams"]);
							else parseS(Session["missions"]);
						}
					}
				}

				if(data.ContainsKey("stats")) Stats = Encode.makeS(data["stats"]);

				// A session accepted above enables this save, so it is the first point where user
				// settings can be written.
				SaveUserIfDirty();

				if(data.ContainsKey("session"))
				{
					// Any reply carrying "session", even a rejected one, shuts Pay down.
					Pay.Shutdown();
				}

				if(data.ContainsKey("svi"))
				{
					section_home.SetVersionInfo(data["svi"]);
				}

				if(data.ContainsKey("sto"))
				{
    				section_home.SetTimeOffset(data["sto"]);
				}

				if(data.ContainsKey("dtr"))
				{
				    section_home.SetDataTransfer(data["dtr"]);
				}

				if(data.ContainsKey("mad_max")) packet_MAD_MAX = Encode.AF2I(data["mad_max"]);
				if(data.ContainsKey("mad_init_delay")) packet_MAD_INIT_DELAY = Encode.AF2I(data["mad_init_delay"]);
				if(data.ContainsKey("mad_delay")) packet_MAD_DELAY = Encode.AF2I(data["mad_delay"]);

				if(CurrentState == 6)
				{
					StartCoroutine(section_home.PlayersOnline());
					if(data.ContainsKey("stats")) section_home.Stats_Update();
				}

				// From standby, a valid session leads to home and anything else to reconnect.
				if(CurrentState == 4)
				{
					if(Session != null) ChangeState(6);
					else ChangeState(1);
				}
			}
		}
	}

	/// <summary>
	/// Example: profile 2 reads "s2n"; a missing key gives "".
	/// </summary>
	public string GetSlotName(int profile)
	{
		string info = "s"+profile+"n";
		
		if(UserSettings.ContainsKey(info)) info = UserSettings[info];
		else info = "";

		return info;
	}

	/// <summary>
	/// Profiles run from 1 to SlotCount; others give null. Missing keys leave the ClassInfo
	/// defaults, and out-of-range weapons (0–4) and modes (0–2) become 0. Name and equipment are
	/// taken as stored.
	/// </summary>
	public ClassInfo LoadSlot(int profile)
	{
		if(profile < 1 || profile > SlotCount) return null;

		ClassInfo r = new ClassInfo();

		r.profile = profile;

		string[] info_list = new string[]{"s"+profile+"n", "s"+profile+"pw", "s"+profile+"pm", "s"+profile+"sw", "s"+profile+"sm", "s"+profile+"e"};
		int total = info_list.Length;
		for(int i = 0; i < total; i++)
		{
			string data = info_list[i];
			if(UserSettings.ContainsKey(data)) data = UserSettings[data];
			else continue;

			if(i == 0) r.name = data;
			else if(i == 1) r.primary_weapon = Encode.AF2I(data);
			else if(i == 2) r.primary_mode = Encode.AF2I(data);
			else if(i == 3) r.secondary_weapon = Encode.AF2I(data);
			else if(i == 4) r.secondary_mode = Encode.AF2I(data);
			else if(i == 5) r.equipment = Encode.AF2I(data);
		}

		if(r.primary_weapon < 0 || r.primary_weapon > 4) r.primary_weapon = 0;
		if(r.primary_mode < 0 || r.primary_mode > 2) r.primary_mode = 0;

		if(r.secondary_weapon < 0 || r.secondary_weapon > 4) r.secondary_weapon = 0;
		if(r.secondary_mode < 0 || r.secondary_mode > 2) r.secondary_mode = 0;

		return r;
	}

	/// <summary>
	/// Applies the same ranges as LoadSlot to the object passed in and cuts the name to 15
	/// characters. The save happens at once, subject to SaveUserIfDirty's session check.
	/// </summary>
	public void SaveSlot(ClassInfo profile)
	{
		int position = profile.profile;
		if(position < 1 || position > SlotCount) return;

		if(profile.primary_weapon < 0 || profile.primary_weapon > 4) profile.primary_weapon = 0;
		if(profile.primary_mode < 0 || profile.primary_mode > 2) profile.primary_mode = 0;

		if(profile.secondary_weapon < 0 || profile.secondary_weapon > 4) profile.secondary_weapon = 0;
		if(profile.secondary_mode < 0 || profile.secondary_mode > 2) profile.secondary_mode = 0;

		if(profile.name.Length > 15) profile.name = profile.name.Substring(0, 15);

		UserSettings["s"+position+"n"] = profile.name;
		UserSettings["s"+position+"pw"] = ""+profile.primary_weapon;
		UserSettings["s"+position+"pm"] = ""+profile.primary_mode;
		UserSettings["s"+position+"sw"] = ""+profile.secondary_weapon;
		UserSettings["s"+position+"sm"] = ""+profile.secondary_mode;
		UserSettings["s"+position+"e"] = ""+profile.equipment;

		NeedsSave = true;
		SaveUserIfDirty();
	}

	/// <summary>
	/// q is the short name, such as "booster1". Returns false only while another purchase is
	/// pending. Global.LOCK blocks state changes and syncs from here on.
	/// </summary>
	public bool BuyProduct(string q)
	{
		if(Pay_Lock) return false;
		Pay_Lock = true;

		q = PRODUCT_BASE+q;

		if(q.StartsWith(PRODUCT_BASE+ "booster"))
		{
			Pay_Type = 2;
			section_home.BoosterShop(1);
		}
		else
		{
			Pay_Type = 1;
			section_home.StarsShop(1);
		}

		Global.LOCK = true;
		// A store call that cannot start is reported at once as a failure through
		// OnPurchaseResult.
		if(Pay.BuyProduct(q) == false) OnPurchaseResult(q, "", "");

		return true;
	}

	/// <summary>
	/// An empty payload is a failure and shows shop step 2. Otherwise the record is
	/// "hash@payload@product@signature", where hash is the first 16 characters of Encode.MD5 over
	/// the record plus UserId. It is queued in apc, joined by ';', until the server answers "ok".
	/// </summary>
	public bool OnPurchaseResult(string product_id, string payload, string signature)
	{
		Pay_Lock = false;

		if(payload == "")
		{
			if(product_id.StartsWith(PRODUCT_BASE+ "booster"))
			{
				section_home.BoosterShop(2);
				section_home.Fade_Booster_Shop(false);
			}
			else
			{
				section_home.StarsShop(2);
				section_home.Fade_Shop(false);
			}

			return false;
		}

		if(product_id.StartsWith(PRODUCT_BASE+ "booster")) Pay_Type = 2;
		else Pay_Type = 1;

		string request = payload + "@" + product_id + "@" + signature;
		request = Encode.MD5(request + UserId).Substring(0, 16) + "@" + request;

		if(UserSettings["apc"] == "") UserSettings["apc"] = request;
		else UserSettings["apc"] = UserSettings["apc"] + ";" + request;
		NeedsSave = true;

		Dictionary<string, string> pdata = new Dictionary<string, string>();

		pdata["c"] = "purchase";
		SendRequest(pdata, OnPurchaseResponse);

	    return true;
	}

	/// <summary>
	/// Status and payload are ignored; Pay_Type alone picks which shop shows step 3.
	/// </summary>
	public void OnPurchaseResponse(int status, Dictionary<string, string> payload)
	{
		if(Pay_Type == 2)
		{
			section_home.BoosterShop(3);
			section_home.Fade_Booster_Shop(true);
		}
		else
		{
			section_home.StarsShop(3);
			section_home.Fade_Shop(true);
		}
	}

	/// <summary>
	/// w_index is 0-based while keys are 1-based: class 2, slot 1, index 0 reads "P2_1". Slots
	/// other than 1 and 2 give null, and a missing key throws.
	/// </summary>
	public WeaponData GetWeapon(int w_class, int w_slot, int w_index)
	{
		if(w_slot == 1) return WeaponCatalog["P"+w_class+"_"+(w_index+1)];
		if(w_slot == 2) return WeaponCatalog["S"+w_class+"_"+(w_index+1)];

		return null;
	}

	/// <summary>
	/// Builds 40 entries, for classes 1 to 4 with primary and secondary slots of five weapons each.
	/// </summary>
	private void c_load()
	{
		WeaponCatalog = new Dictionary<string, WeaponData>();

		WeaponCatalog["P1_1"] = new WeaponData("M4A1", 3, 2, 5, 8, true, 30, 26, 105, 6000, 2100, 0, 1, 2700, 0, 0.5f, "Shot_1", 1, 2);
		WeaponCatalog["P1_2"] = new WeaponData("L85A2", 3, 4, 2, 800, true, 40, 34, 125, 4000, 1300, 3, 1, 5000, 0.2f, 0.7f, "Shot_5", 3, 3);
		WeaponCatalog["P1_3"] = new WeaponData("SG552", 1, 10, 6, 3, true, 20, 30, 88, 5000, 1700, 0, 1, 1600, 0.1f, 0.7f, "Shot_3", 2, 1);
		WeaponCatalog["P1_4"] = new WeaponData("HK416", 5, 10, 1, 10, true, 20, 33, 130, 6000, 2700, 1, 1, 3000, 0.3f, 0.6f, "Shot_2", 3, 1);
		WeaponCatalog["P1_5"] = new WeaponData("G36", 2, 1000, 6, 3, true, 60, 27, 94, 5500, 1500, 0, 1, 5000, 0, 0.9f, "Shot_1", 1, 1);

		WeaponCatalog["S1_1"] = new WeaponData("Crusader", 4, 500, 6, 3, false, 10, 39, 90, 8000, 3300, 0, 1, 3200, 0.8f, 1f, "Shot_6", 3, 1);
		WeaponCatalog["S1_2"] = new WeaponData("Springfield M1", 1, 4, 4, 400, false, 8, 52, 100, 8000, 2600, 3, 1, 1000, 0.6f, 0.9f, "Shot_7", 4, 1);
		WeaponCatalog["S1_3"] = new WeaponData("Remington M24", 2, 800, 4, 600, false, 6, 63, 160, 8000, 4200, 0, 1, 2500, 1f, 1f, "Shot_6", 4, 1);
		WeaponCatalog["S1_4"] = new WeaponData("FN FNAR", 1, 5, 4, 500, false, 15, 40, 75, 8000, 3000, 1, 1, 1600, 0.3f, 0.8f, "Shot_2", 3, 1);
		WeaponCatalog["S1_5"] = new WeaponData("MK14 EBR", 5, 20, 6, 3, true, 30, 34, 240, 8000, 3900, 0, 1, 5000, 0.6f, 0.9f, "Shot_6", 4, 1);

		WeaponCatalog["P2_1"] = new WeaponData("Famas", 3, 3, 5, 10, true, 20, 27, 110, 6000, 2000, 2, 1, 3000, 0.1f, 0.5f, "Shot_3", 2, 1);
		WeaponCatalog["P2_2"] = new WeaponData("P90", 2, 1000, 6, 3, true, 50, 21, 80, 6000, 1200, 4, 1, 4000, 0, 0.5f, "Shot_1", 1, 1);
		WeaponCatalog["P2_3"] = new WeaponData("MTAR21", 3, 2, 5, 8, true, 20, 38, 100, 6000, 1500, 1, 1, 1200, 0.2f, 0.8f, "Shot_5", 3, 3);
		WeaponCatalog["P2_4"] = new WeaponData("F2000", 3, 2, 2, 1000, true, 30, 28, 85, 6000, 1800, 0, 1, 5000, 0, 0.5f, "Shot_1", 1, 2);
		WeaponCatalog["P2_5"] = new WeaponData("AUG", 2, 800, 6, 3, true, 42, 32, 92, 6000, 2800, 0, 1, 3600, 0.1f, 0.6f, "Shot_2", 2, 1);

		WeaponCatalog["S2_1"] = new WeaponData("Uzi", 3, 2, 1, 10, true, 20, 26, 80, 5000, 600, 10, 1, 1600, 0, 0.5f, "", 2, 1);
		WeaponCatalog["S2_2"] = new WeaponData("vz61", 5, 8, 6, 3, true, 40, 18, 90, 5000, 1000, 5, 1, 2300, 0, 0.5f, "", 1, 2);
		WeaponCatalog["S2_3"] = new WeaponData("MP5", 3, 2, 5, 10, true, 20, 23, 102, 5000, 1500, 1, 1, 3500, 0, 0.5f, "", 1, 1);
		WeaponCatalog["S2_4"] = new WeaponData("Bizon", 2, 1000, 6, 3, true, 64, 20, 92, 5000, 1300, 3, 1, 5500, 0, 0.5f, "Shot_3", 1, 1);
		WeaponCatalog["S2_5"] = new WeaponData("MP7", 3, 1, 6, 3, true, 30, 30, 80, 5000, 2000, 0, 1, 3000, 0, 0.7f, "Shot_2", 2, 3);

		WeaponCatalog["P3_1"] = new WeaponData("XCR", 3, 2, 1, 6, true, 12, 37, 130, 6500, 1400, 2, 1, 1000, 0.2f, 0.5f, "Shot_1", 4, 3);
		WeaponCatalog["P3_2"] = new WeaponData("AK74", 5, 10, 1, 15, true, 30, 31, 115, 4800, 2000, 3, 1, 3000, 0.1f, 0.5f, "Shot_5", 3, 1);
		WeaponCatalog["P3_3"] = new WeaponData("ACR Coyote", 5, 8, 6, 3, true, 40, 28, 90, 5500, 1800, 1, 1, 2500, 0, 0.5f, "Shot_2", 2, 1);
		WeaponCatalog["P3_4"] = new WeaponData("FN SCAR", 3, 2, 6, 3, true, 20, 34, 85, 6800, 2400, 0, 1, 1600, 0, 0.7f, "Shot_1", 3, 1);
		WeaponCatalog["P3_5"] = new WeaponData("AK12", 5, 10, 2, 1000, true, 45, 37, 120, 6200, 2600, 0, 1, 5000, 0.2f, 0.6f, "Shot_4", 4, 1);

		WeaponCatalog["S3_1"] = new WeaponData("MSR 15 Patrol", 2, 1000, 4, 500, false, 15, 29, 110, 8000, 3000, 0, 1, 3000, 0.3f, 0.7f, "Shot_3", 1, 1);
		WeaponCatalog["S3_2"] = new WeaponData("SR25", 3, 4, 5, 30, false, 10, 46, 160, 8000, 2500, 2, 1, 3500, 0.2f, 0.5f, "Shot_6", 2, 3);
		WeaponCatalog["S3_3"] = new WeaponData("MK12", 3, 2, 4, 0, false, 20, 43, 90, 8000, 3200, 0, 1, 1400, 0.1f, 0.6f, "Shot_2", 3, 1);
		WeaponCatalog["S3_4"] = new WeaponData("G3", 4, 500, 6, 3, false, 20, 51, 115, 6500, 3700, 1, 1, 5500, 0.5f, 0.7f, "Shot_6", 4, 1);
		WeaponCatalog["S3_5"] = new WeaponData("SIG516", 5, 20, 1, 10, true, 30, 48, 210, 8000, 4000, 0, 1, 4500, 0.3f, 0.7f, "Shot_4", 2, 1);

		WeaponCatalog["P4_1"] = new WeaponData("DP-27", 5, 10, 2, 800, true, 47, 26, 118, 4200, 1800, 4, 1, 3500, 0.8f, 0.7f, "Shot_Machinegun2", 3, 1);
		WeaponCatalog["P4_2"] = new WeaponData("M249", 2, 1000, 6, 3, true, 60, 22, 100, 6500, 2200, 2, 1, 5000, 0.6f, 1f, "", 2, 1);
		WeaponCatalog["P4_3"] = new WeaponData("RPK", 1, 15, 6, 3, true, 30, 32, 95, 5400, 3000, 0, 1, 2000, 0.3f, 0.7f, "Shot_Machinegun3", 2, 1);
		WeaponCatalog["P4_4"] = new WeaponData("PKM", 5, 15, 2, 1000, true, 50, 34, 135, 5000, 2800, 2, 1, 5500, 0.7f, 0.8f, "Shot_Machinegun1", 4, 1);
		WeaponCatalog["P4_5"] = new WeaponData("MG43", 5, 15, 6, 3, true, 80, 30, 128, 6500, 3800, 0, 1, 6000, 1f, 1f, "Shot_Machinegun3", 3, 1);

		WeaponCatalog["S4_1"] = new WeaponData("Beretta SO5", 1, 4, 4, 150, false, 6, 41, 80, 4000, 600, 11, 4, 1500, 0.1f, 0.6f, "Shot_Shotgun1", 1, 1);
		WeaponCatalog["S4_2"] = new WeaponData("Mossberg", 4, 200, 6, 3, false, 12, 45, 110, 4000, 900, 15, 4, 3000, 0.5f, 0.9f, "Shot_Shotgun2", 3, 1);
		WeaponCatalog["S4_3"] = new WeaponData("Stoeger", 1, 4, 6, 3, false, 6, 41, 70, 4000, 2000, 5, 3, 1000, 0.7f, 1f, "Shot_Shotgun3", 2, 1);
		WeaponCatalog["S4_4"] = new WeaponData("Benelli", 1, 6, 2, 1000, false, 10, 72, 250, 4000, 1600, 7, 4, 4000, 1f, 1f, "Shot_Shotgun2", 3, 1);
		WeaponCatalog["S4_5"] = new WeaponData("AA 12", 5, 20, 2, 1000, true, 20, 34, 280, 4000, 700, 9, 3, 5000, 0.5f, 0.8f, "Shot_Shotgun4", 1, 1);

		// Each entry records its own key in p.
		foreach(KeyValuePair<string, WeaponData> q in WeaponCatalog)
 		{
			q.Value.p = q.Key;
 		}
	}
}
