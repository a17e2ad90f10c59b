using UnityEngine;

/// <summary>
/// The screen of state 1 (a request failed): "Button_Retry" starts the lobby again.
/// </summary>
public class Section_Reconnect : MonoBehaviour
{
	void Start()
	{
		UIButtonComponent.AssignClickCallback(Stage.FindChildRecursively(gameObject, "Button_Retry"), delegate { (Global.GAME as Game).StartLobby(); }, "");
	}

	public void StartController()
	{
	}

	public void StopController()
	{
	}
}
