using System.Collections.Generic;
using UnityEngine;

public class UIList : MonoBehaviour {
	Dictionary<string, UIListManager> managers = null;

	/// <summary>
	/// The groups of the list. Choice: built on first read, one group per direct child of this
	/// object, keyed by the child's name; the child is the container of that group's items. So a
	/// list read as Managers["group"] needs a child named "group".
	/// </summary>
	public Dictionary<string, UIListManager> Managers {
		get {
			if(managers == null) {
				managers = new Dictionary<string, UIListManager>();
				for(int i = 0; i < transform.childCount; i ++) {
					Transform child = transform.GetChild(i);
					managers[child.gameObject.name] = new UIListManager(child);
				}
			}
			return managers;
		}
	}

	/// <summary>
	/// Lays out every group's items again. Layout is always immediate, so now changes nothing.
	/// </summary>
	public void Sync(bool now) {
		foreach(UIListManager manager in Managers.Values) manager.Layout();
	}
}
