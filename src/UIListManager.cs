using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills one item object; itemId is the string given to AddItems.
/// </summary>
public delegate void UIListItemSetupCallback(string itemId, GameObject item);

/// <summary>
/// The item rows of one UIList group. Item objects come from Resourcer's pool and go back to it.
/// </summary>
public class UIListManager {
	public bool Optimized = false;
	public bool FastClick = false;

	Transform Container;
	string ItemResource = string.Empty;
	UIListItemSetupCallback SetupCallback = null;
	List<string> Items = new List<string>();
	List<GameObject> Objects = new List<GameObject>();

	public UIListManager(Transform container) { Container = container; }

	public void SetItemResource(string resource) { ItemResource = resource; }
	public void SetItemSetupCallback(UIListItemSetupCallback callback) { SetupCallback = callback; }
	public void AddItems(IEnumerable<string> itemIds) { Items.AddRange(itemIds); }

	/// <summary>
	/// Makes the objects of items added since the last call, hands every item to the setup
	/// callback, and lays them out.
	/// </summary>
	public void SyncList() {
		for(int i = 0; i < Items.Count; i ++) {
			if(i == Objects.Count) {
				GameObject item = Resourcer.GetGameObject(ItemResource, true);
				item.transform.SetParent(Container);
				Objects.Add(item);
			}
			SetupCallback(Items[i], Objects[i]);
		}
		Layout();
	}
	public void RemoveAllItems() {
		foreach(GameObject item in Objects) Resourcer.CacheGameObject(item);
		Items.Clear();
		Objects.Clear();
	}
	/// <summary>
	/// Stacks the items top to bottom from the container's origin, each one below the last by that
	/// item's RectTransform height (0 without one).
	/// </summary>
	public void Layout() {
		float y = 0;
		foreach(GameObject item in Objects) {
			item.transform.localPosition = new Vector3(0, -y, 0);
			RectTransform rect = (RectTransform)item.GetComponent(typeof(RectTransform));
			if(rect) y += rect.sizeDelta.y;
		}
	}
}
