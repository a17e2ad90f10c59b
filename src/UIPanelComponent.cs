using UnityEngine;

public static class UIPanelComponent {
	/// <summary>
	/// When false, UIPanel.Open and Close snap instead of easing.
	/// </summary>
	public static bool AnimationEnabled = true;

	/// <summary>
	/// The UIPanel on the active object of that name, or null.
	/// </summary>
	public static UIPanel Get(string objectName) {
		GameObject found = GameObject.Find(objectName);
		return found ? (UIPanel)found.GetComponent(typeof(UIPanel)) : null;
	}
}
