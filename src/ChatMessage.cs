using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One chat line under the chat buffer, from the pooled prefab "UI/ChatMessage" (GameController
/// names none), whose Text shows "&lt;color=#name colour&gt;name&lt;/color&gt;: text".
/// </summary>
public class ChatMessage {
	/// <summary>The line's object; GameController returns it to the pool.</summary>
	public GameObject _18560075;
	/// <summary>Time.unscaledTime at creation.</summary>
	public float _28091367;

	public ChatMessage(int playerId, string senderName, string text, float fontSize, string nameColorHex, Transform parent) {
		_18560075 = Resourcer.GetGameObject("UI/ChatMessage", true);
		_18560075.transform.SetParent(parent);
		Text line = (Text)_18560075.GetComponent(typeof(Text));
		if(!line) line = (Text)_18560075.AddComponent(typeof(Text));
		line.text = "<color=#" + nameColorHex + ">" + senderName + "</color>: " + text;
		line.fontSize = (int)fontSize;
		_28091367 = Time.unscaledTime;
	}
}
