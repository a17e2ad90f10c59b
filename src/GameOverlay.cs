using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Name labels of units: one child with a Text per unit id, placed at the unit's offset from the
/// zone's view focus, in screen pixels (SpriteZone.UnitsPerPixel).
/// </summary>
public class GameOverlay : MonoBehaviour {
	SpriteZone zone = null;
	Dictionary<int, Text> labels = new Dictionary<int, Text>();

	public void SetZone(SpriteZone z) { zone = z; }

	public void ClearLabels() {
		foreach(Text label in labels.Values) Destroy(label.gameObject);
		labels = new Dictionary<int, Text>();
	}

	/// <summary>Shows or moves a unit's label; own team in green, others in red.</summary>
	public void ShowLabel(int unitId, string name, Vector2 zonePos, bool ownTeam) {
		if(!labels.ContainsKey(unitId)) {
			GameObject labelObject = new GameObject("Label_" + unitId);
			labelObject.transform.SetParent(transform);
			labels[unitId] = (Text)labelObject.AddComponent(typeof(Text));
		}
		Text text = labels[unitId];
		text.text = name;
		text.color = ownTeam ? new Color(0, 1, 0, 1) : new Color(1, 0, 0, 1);
		text.transform.localPosition = (zonePos - zone.GetFocus()) * (1f / SpriteZone.UnitsPerPixel);
	}

	public void RemoveLabel(int unitId) {
		if(!labels.ContainsKey(unitId)) return;
		Destroy(labels[unitId].gameObject);
		labels.Remove(unitId);
	}
}
