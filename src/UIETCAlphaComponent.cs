using UnityEngine;
using UnityEngine.UI;

public static class UIETCAlphaComponent {
	/// <summary>
	/// Puts the sprite on the image. Sprites here carry their own alpha, so no split-alpha material
	/// is set.
	/// </summary>
	public static void SetSprite(Image image, Sprite sprite) { image.sprite = sprite; }
}
