using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One chat line under the chat buffer, from the pooled prefab "UI/ChatMessage" (GameController
/// names none), whose Text shows "&lt;color=#name colour&gt;name&lt;/color&gt;: text".
/// </summary>
public class ChatMessage {
	/// <summary>The line's object; GameController returns it to the pool.</summary>
	public GameObject LineObject;
	/// <summary>Time.unscaledTime at creation.</summary>
	public float CreationTime;

	public ChatMessage(int playerId, string senderName, string text, float fontSize, string nameColorHex, Transform parent) {
		LineObject = Resourcer.GetGameObject("UI/ChatMessage", true);
		LineObject.transform.SetParent(parent);
		Text line = (Text)LineObject.GetComponent(typeof(Text));
		if(!line) line = (Text)LineObject.AddComponent(typeof(Text));
		line.text = "<color=#" + nameColorHex + ">" + senderName + "</color>: " + text;
		line.fontSize = (int)fontSize;
		CreationTime = Time.unscaledTime;
	}
}
