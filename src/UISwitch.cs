/*
 * Shows or hides a UI rect by its offsets: hidden sets both to (20000, 20000), shown sets both to
 * zero. Sync applies this on Start, on SetHidden, and from Update when Hidden differs from the
 * last synced value.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UISwitch : MonoBehaviour {
	public bool Hidden = false;
	bool sync_hidden = false;

	RectTransform ObjectRectTransform = null;

	public virtual void SetHidden(bool is_hidden) {
		Hidden = is_hidden;
		Sync();
	}

	public virtual void Start() { Sync(); }
	public virtual void Update() {
		// Catches changes made to the public Hidden field without going through SetHidden.
		if(sync_hidden != Hidden) Sync();
	}
	void Sync() {
		if(!ObjectRectTransform) {
			ObjectRectTransform = (RectTransform)gameObject.GetComponent(typeof(RectTransform));
			if(!ObjectRectTransform) ObjectRectTransform = (RectTransform)gameObject.AddComponent(typeof(RectTransform));
		}

		// Offsets are written only when more than 0.0001 away from the target, so repeated syncs
		// leave a placed rect untouched.
		float threshold = 0.0001f;
		sync_hidden = Hidden;
		if(Hidden) {
			Vector2 destination = new Vector2(20000, 20000);
			if(Vector2.Distance(ObjectRectTransform.offsetMax, destination) > threshold) ObjectRectTransform.offsetMax = destination;
			if(Vector2.Distance(ObjectRectTransform.offsetMin, destination) > threshold) ObjectRectTransform.offsetMin = destination;
		} else {
			Vector2 destination = Vector2.zero;
			if(Vector2.Distance(ObjectRectTransform.offsetMax, destination) > threshold) ObjectRectTransform.offsetMax = destination;
			if(Vector2.Distance(ObjectRectTransform.offsetMin, destination) > threshold) ObjectRectTransform.offsetMin = destination;
		}
	}
}
