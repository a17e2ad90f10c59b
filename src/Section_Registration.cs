using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The screen of state 5 (no account): a name in "Input_Name" and "Button_Register".
/// </summary>
public class Section_Registration : MonoBehaviour
{
	Game GAME;
	InputField nameInput;

	void Start()
	{
		GAME = Global.GAME as Game;
		nameInput = (InputField) Stage.FindChildRecursively(gameObject, "Input_Name").GetComponent(typeof(InputField));
		UIButtonComponent.AssignClickCallback(Stage.FindChildRecursively(gameObject, "Button_Register"), Register, "");
	}

	/// <summary>
	/// Asks the gateway for a new account under the typed name ("register", "name"); an empty
	/// name is refused. The answer's link_pa is stored by Game.OnServerResponse before
	/// OnRegistered runs.
	/// </summary>
	void Register(string value)
	{
		string name = nameInput.text.Trim();
		if(name == "") return;

		Dictionary<string, string> pdata = new Dictionary<string, string>();
		pdata["c"] = "register";
		pdata["name"] = name;
		GAME.SendRequest(pdata, OnRegistered);
	}

	void OnRegistered(int status, Dictionary<string, string> data)
	{
		// A refused link has already moved Game to the reconnect screen.
		if(GAME.CurrentState == 5 && GAME.UserId != "") GAME.StartLobby();
	}

	public void StartController()
	{
	}

	public void StopController()
	{
	}
}
