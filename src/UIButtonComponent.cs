using System.Collections.Generic;
using UnityEngine;

public static class UIButtonComponent {
	/// <summary>
	/// The UIButton on the active object of that name, or null.
	/// </summary>
	public static UIButton Get(string objectName) {
		GameObject found = GameObject.Find(objectName);
		return found ? (UIButton)found.GetComponent(typeof(UIButton)) : null;
	}
	/// <summary>
	/// Every UIButton under root, inactive ones too, keyed by its object's name.
	/// </summary>
	public static Dictionary<string, UIButton> GetAll(GameObject root) {
		Dictionary<string, UIButton> buttons = new Dictionary<string, UIButton>();
		foreach(Component button in root.GetComponentsInChildren(typeof(UIButton), true)) buttons[button.gameObject.name] = (UIButton)button;
		return buttons;
	}
	/// <summary>
	/// Adds a UIButton to the object if it has none, so a plain image becomes clickable.
	/// </summary>
	public static UIButton AssignClickCallback(GameObject target, UIButtonCallback callback, string value) {
		UIButton button = (UIButton)target.GetComponent(typeof(UIButton));
		if(!button) button = (UIButton)target.AddComponent(typeof(UIButton));
		button.AssignClickCallback(callback, value);
		return button;
	}
	public static UIButton AssignClickCallback(string objectName, UIButtonCallback callback, string value) => AssignClickCallback(GameObject.Find(objectName), callback, value);
}
