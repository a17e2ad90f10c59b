using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby (state 6): players online, version, stats, the two shops, and the two ways into a
/// match: "Mission_<n>" (offline mission n = 1..MissionRowCount x MissionColumnCount) and "Button_Play"
/// (online).
/// </summary>
public class Section_Home : MonoBehaviour
{
	/// <summary>
	/// Server time less client time in seconds, from "sto" (the server's epoch time).
	/// </summary>
	public int TimeOffset = 0;

	Game GAME;
	Text playersText;
	Text versionText;
	Text transferText;
	Text statsText;
	UIPanel starsShop;
	UIPanel boosterShop;
	bool askingOnline = false;

	void Start()
	{
		GAME = Global.GAME as Game;
		playersText = Stage.Find_TextObject(gameObject, "Text_PlayersOnline", "");
		versionText = Stage.Find_TextObject(gameObject, "Text_Version", "");
		transferText = Stage.Find_TextObject(gameObject, "Text_DataTransfer", "");
		statsText = Stage.Find_TextObject(gameObject, "Text_Stats", "");
		starsShop = (UIPanel) Stage.FindChildRecursively(gameObject, "Shop_Stars").GetComponent(typeof(UIPanel));
		boosterShop = (UIPanel) Stage.FindChildRecursively(gameObject, "Shop_Booster").GetComponent(typeof(UIPanel));

		Button("Button_Stars", delegate { starsShop.Open(); }, "");
		Button("Button_Booster", delegate { boosterShop.Open(); }, "");
		for(int i = 1; i <= 4; i++)
		{
			Button("Buy_stars" + i, delegate(string product) { GAME.BuyProduct(product); }, "stars" + i);
			Button("Buy_booster" + i, delegate(string product) { GAME.BuyProduct(product); }, "booster" + i);
		}
		for(int m = 1; m <= GAME.MissionRowCount * GAME.MissionColumnCount; m++) Button("Mission_" + m, PlayMission, "" + m);
		Button("Button_Play", FindMatch, "");
	}

	void Button(string name, UIButtonCallback callback, string value)
	{
		UIButtonComponent.AssignClickCallback(Stage.FindChildRecursively(gameObject, name), callback, value);
	}

	public void StartController()
	{
		Stats_Update();
		StartCoroutine(PlayersOnline());
	}

	public void StopController()
	{
	}

	/// <summary>
	/// Nothing in this lobby changes from frame to frame.
	/// </summary>
	public void Frame()
	{
	}

	/// <summary>
	/// Asks the gateway ("online") for the number of players online and shows its "players". One
	/// question at a time; the answer does not go to Netcom.message, which would ask again.
	/// </summary>
	public IEnumerator PlayersOnline()
	{
		if(askingOnline) yield break;
		askingOnline = true;

		Dictionary<string, string> pdata = new Dictionary<string, string>();
		pdata["c"] = "online";
		Netcom.request(pdata, OnPlayersOnline, false);
	}

	void OnPlayersOnline(int status, Dictionary<string, string> data)
	{
		askingOnline = false;
		if(data != null && data.ContainsKey("players")) playersText.text = data["players"];
	}

	public void SetVersionInfo(string svi)
	{
		versionText.text = svi;
	}

	public void SetTimeOffset(string sto)
	{
		TimeOffset = Encode.AF2I(sto) - Environment.EpochTime();
	}

	public void SetDataTransfer(string dtr)
	{
		transferText.text = dtr;
	}

	/// <summary>
	/// One "key: value" line per entry of Game.Stats.
	/// </summary>
	public void Stats_Update()
	{
		string text = "";
		if(GAME.Stats != null) foreach(KeyValuePair<string, string> entry in GAME.Stats) text += entry.Key + ": " + entry.Value + "\n";
		statsText.text = text;
	}

	/// <summary>
	/// phase 1: waiting for the store, 2: cancelled or failed, 3: the gateway answered.
	/// </summary>
	public void StarsShop(int phase)
	{
		Stage.Find_TextObject(gameObject, "Shop_Stars_Status", Locale.Get("shop_" + phase));
	}

	public void BoosterShop(int phase)
	{
		Stage.Find_TextObject(gameObject, "Shop_Booster_Status", Locale.Get("shop_" + phase));
	}

	/// <summary>
	/// Closes the shop, whether the purchase went through or not, and lifts the lock that
	/// Game.BuyProduct set.
	/// </summary>
	public void Fade_Shop(bool success)
	{
		starsShop.Close();
		Global.LOCK = false;
	}

	public void Fade_Booster_Shop(bool success)
	{
		boosterShop.Close();
		Global.LOCK = false;
	}

	void PlayMission(string mission)
	{
		GAME.QueueState = Encode.AF2I(mission);
		GAME.ChangeState(7);
	}

	/// <summary>
	/// Asks the gateway for a match ("find", with the same fields as GameController.JoinNextGame);
	/// its "go" list of "host:port" servers fills Game.ServerQueue.
	/// </summary>
	void FindMatch(string value)
	{
		Dictionary<string, string> pdata = new Dictionary<string, string>();
		pdata["c"] = "find";
		pdata["mode"] = "" + GAME.CoinBalance;
		pdata["geo"] = "" + GAME.RankPoints;
		GAME.SendRequest(pdata, OnFind);
	}

	void OnFind(int status, Dictionary<string, string> data)
	{
		if(data == null || !data.ContainsKey("go") || data["go"].Length < 6) return;
		GAME.ServerQueue = new List<string>(data["go"].Split(';'));
		GAME.ChangeState(7);
	}
}
