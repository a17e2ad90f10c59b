using UnityEngine;

/// <summary>
/// Process-wide state: the running Game, set by the start component, and the lock that keeps
/// Game.ChangeState and TrySync away while a purchase is open.
/// </summary>
public static class Global {
	public static MonoBehaviour GAME = null;
	public static bool LOCK = false;
}
