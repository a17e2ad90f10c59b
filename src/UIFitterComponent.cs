using UnityEngine;

public static class UIFitterComponent {
	/// <summary>
	/// The UIFitter on the active object of that name, or null.
	/// </summary>
	public static UIFitter Get(string objectName) {
		GameObject found = GameObject.Find(objectName);
		return found ? (UIFitter)found.GetComponent(typeof(UIFitter)) : null;
	}
}
