using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The play field. Elements are pooled GameObjects (Resourcer.GetGameObject with the cache) under
/// the content root, found by name; only the zone removes them, so the zone returns them to the
/// pool. The level is one plain instance whose children are elements of their own name's kind.
/// The view is a rectangle around the focus, UnitsPerPixel zone units for each screen pixel.
/// </summary>
public class SpriteZone : MonoBehaviour {
	/// <summary>Zone units shown per screen pixel: 1280x720 sees 10240x5760 units.</summary>
	public const float UnitsPerPixel = 8;
	/// <summary>A following view closes this share of the gap to its target per second.</summary>
	const float FollowSpeed = 5;
	/// <summary>Names are shown only outside this circle (zone units).</summary>
	public Vector2 overlay_position = Vector2.zero;
	public float overlay_radius = 0;

	Transform content = null;
	ElementSetupCb setup = null;
	Dictionary<string, ZoneElement> elements = new Dictionary<string, ZoneElement>();
	GameObject level = null;
	Vector2 size = Vector2.zero;
	Vector2 focus = Vector2.zero;
	Vector2 target = Vector2.zero;

	/// <summary>The content root: the child "Content", made when missing.</summary>
	public Transform ContentRoot {
		get {
			if(!content) content = transform.Find("Content");
			if(!content) {
				content = new GameObject("Content").transform;
				content.SetParent(transform, false);
			}
			return content;
		}
	}

	public void SetSetupCallback(ElementSetupCb cb) { setup = cb; }

	/// <summary>
	/// Makes the element "name" from the prefab, replacing any of that name; null when the prefab
	/// is missing.
	/// </summary>
	public ZoneElement AddElement(string name, string resource, string kind) {
		RemoveElement(name);
		GameObject instance = Resourcer.GetGameObject(resource, true);
		if(!instance) return null;
		instance.name = name;
		instance.transform.SetParent(ContentRoot);
		instance.transform.localPosition = Vector3.zero;
		ZoneElement element = Register(instance.transform, kind);
		element.Rigidbody = (Rigidbody2D)instance.GetComponent(typeof(Rigidbody2D));
		elements[name] = element;
		if(setup != null) setup(element);
		return element;
	}

	ZoneElement Register(Transform root, string kind) {
		ZoneElement element = new ZoneElement();
		element.Root = root;
		element.Kind = kind;
		element.Renderer = (SpriteRenderer)root.gameObject.GetComponent(typeof(SpriteRenderer));
		element.Zone = this;
		return element;
	}

	public void RemoveElement(string name) {
		if(elements.ContainsKey(name)) RemoveElement(elements[name]);
	}

	public void RemoveElement(ZoneElement e) {
		if(!HasElement(e)) return;
		elements.Remove(e.Root.gameObject.name);
		Resourcer.CacheGameObject(e.Root.gameObject);
	}

	public bool HasElement(ZoneElement e) {
		return e != null && e.Root && elements.ContainsKey(e.Root.gameObject.name) && elements[e.Root.gameObject.name] == e;
	}

	public void ClearElements() {
		foreach(ZoneElement e in new List<ZoneElement>(elements.Values)) RemoveElement(e);
	}

	/// <summary>Instantiates the level under the content root; its children reach the setup callback.</summary>
	public GameObject LoadLevel(string resource) {
		level = Resourcer.GetGameObject(resource, false);
		if(!level) return null;
		level.transform.SetParent(ContentRoot);
		int count = level.transform.childCount;
		for(int i = 0; i < count; i ++) {
			Transform child = level.transform.GetChild(i);
			ZoneElement element = Register(child, child.name);
			if(setup != null) setup(element);
		}
		return level;
	}

	public void DestroyLevel() {
		if(level) Destroy(level);
		level = null;
	}

	public void SetLevelSize(Vector2 levelSize) { size = levelSize; }

	/// <summary>Sets the view focus; snap jumps there, otherwise Update follows it.</summary>
	public void SetFocus(Vector2 pos, bool snap) {
		target = Clamp(pos);
		if(snap) focus = target;
	}

	public Vector2 GetFocus() { return focus; }

	public bool IsInView(Vector2 pos) {
		return Mathf.Abs(pos.x - focus.x) <= Screen.width * UnitsPerPixel * 0.5f && Mathf.Abs(pos.y - focus.y) <= Screen.height * UnitsPerPixel * 0.5f;
	}

	public void ResetFocus() {
		focus = Vector2.zero;
		target = Vector2.zero;
	}

	Vector2 Clamp(Vector2 pos) {
		if(size.x <= 0 || size.y <= 0) return pos;
		if(pos.x < 0) pos.x = 0;
		if(pos.y < 0) pos.y = 0;
		if(pos.x > size.x) pos.x = size.x;
		if(pos.y > size.y) pos.y = size.y;
		return pos;
	}

	public virtual void Update() {
		focus = Vector2.Lerp(focus, target, Time.deltaTime * FollowSpeed);
	}
}
