using UnityEngine;

public static class UIListComponent {
	/// <summary>
	/// The UIList on the active object of that name, or null.
	/// </summary>
	public static UIList Get(string objectName) {
		GameObject found = GameObject.Find(objectName);
		return found ? (UIList)found.GetComponent(typeof(UIList)) : null;
	}
}
