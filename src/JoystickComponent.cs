using UnityEngine;

public static class JoystickComponent {
	/// <summary>
	/// The Joystick on the active object of that name, or null.
	/// </summary>
	public static Joystick Get(string objectName) {
		GameObject found = GameObject.Find(objectName);
		return found ? (Joystick)found.GetComponent(typeof(Joystick)) : null;
	}
}
