using UnityEngine;

/// <summary>
/// The waiting screen of states 3, 4 and 7 (Game opens and closes its panel): one message line,
/// "Text_Standby".
/// </summary>
public class Section_Standby : MonoBehaviour
{
	/// <summary>
	/// 1: connecting (the start handshake, a match search); 2: waiting (state 3).
	/// </summary>
	public void SetMode(int mode)
	{
		Stage.Find_TextObject(gameObject, "Text_Standby", Locale.Get("standby_" + mode));
	}

	public void StartController()
	{
	}

	public void StopController()
	{
	}
}
