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
	public bool Held = false;
	/// <summary>
	/// Deflection 0..1: drag distance over Radius.
	/// </summary>
	public float Deflection = 0;
	/// <summary>
	/// Normalized direction, y up; kept after release.
	/// </summary>
	public Vector2 Direction = new Vector2(0, 1);
	/// <summary>
	/// Angle of the direction in degrees, 0..360, 0 up and growing clockwise; kept after release.
	/// </summary>
	public float Angle = 0;

	/// <summary>
	/// Releases the stick back to the centre.
	/// </summary>
	public void Release() {
		Held = false;
		Deflection = 0;
	}

	public void OnPointerDown(PointerEventData eventData) {
		Held = true;
		OnDrag(eventData);
	}
	public void OnDrag(PointerEventData eventData) {
		if(!Held) return;
		Vector2 offset = eventData.position - eventData.pressPosition;
		float distance = offset.magnitude;
		Deflection = distance < Radius ? distance / Radius : 1;
		if(distance == 0) return;
		Direction = offset.normalized;
		Angle = Mathf.Atan2(offset.x, offset.y) * 57.29578f;
		if(Angle < 0) Angle += 360;
	}
	public void OnPointerUp(PointerEventData eventData) { Release(); }
}
