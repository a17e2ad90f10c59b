using UnityEngine;

/// <summary>
/// The start component, on the Game object: the engine's calls reach Game through it.
/// Order: it must be added after Game (and after Game.GATEWAY_URL is set), so that its OnEnable
/// runs Game.Init() before the engine's first Start() reaches Game.Start.
/// </summary>
public class Startup : MonoBehaviour
{
	Game GAME;

	void OnEnable()
	{
		GAME = (Game) gameObject.GetComponent(typeof(Game));
		Global.GAME = GAME;
		GAME.Init();
	}

	void Update()
	{
		Environment.Frame();
		GAME.Frame();
	}

	void OnApplicationQuit()
	{
		// Game.Quit is private.
		gameObject.SendMessage("Quit");
	}
}
