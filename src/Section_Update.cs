using UnityEngine;

/// <summary>
/// The screen of state 2 (the client is too old): "Button_Update" opens the store page.
/// </summary>
public class Section_Update : MonoBehaviour
{
	void Start()
	{
		UIButtonComponent.AssignClickCallback(Stage.FindChildRecursively(gameObject, "Button_Update"), delegate { (Global.GAME as Game).OpenMarketPage(); }, "");
	}

	public void StartController()
	{
	}

	public void StopController()
	{
	}
}
