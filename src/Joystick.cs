using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A floating stick: the press point is its centre and the drag from there sets the deflection
/// and direction.
/// </summary>
public class Joystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
	/// <summary>
	/// Drag distance, in screen pixels, that gives full deflection.
	/// </summary>
	public float Radius = 100;
	/// <summary>
	/// The stick is held.
	/// </summary>
	public bool _28274370 = false;
	/// <summary>
	/// Deflection 0..1: drag distance over Radius.
	/// </summary>
	public float _45738870 = 0;
	/// <summary>
	/// Normalized direction, y up; kept after release.
	/// </summary>
	public Vector2 _77934535 = new Vector2(0, 1);
	/// <summary>
	/// Angle of the direction in degrees, 0..360, 0 up and growing clockwise; kept after release.
	/// </summary>
	public float _07498619 = 0;

	/// <summary>
	/// Releases the stick back to the centre.
	/// </summary>
	public void _88454523() {
		_28274370 = false;
		_45738870 = 0;
	}

	public void OnPointerDown(PointerEventData eventData) {
		_28274370 = true;
		OnDrag(eventData);
	}
	public void OnDrag(PointerEventData eventData) {
		if(!_28274370) return;
		Vector2 offset = eventData.position - eventData.pressPosition;
		float distance = offset.magnitude;
		_45738870 = distance < Radius ? distance / Radius : 1;
		if(distance == 0) return;
		_77934535 = offset.normalized;
		_07498619 = Mathf.Atan2(offset.x, offset.y) * 57.29578f;
		if(_07498619 < 0) _07498619 += 360;
	}
	public void OnPointerUp(PointerEventData eventData) { _88454523(); }
}
