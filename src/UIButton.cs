using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Called on a click with the value given to AssignClickCallback.
/// </summary>
public delegate void UIButtonCallback(string value);

/// <summary>
/// A button driven by the engine's pointer events; while disabled it takes no new press and gives
/// no click.
/// </summary>
public class UIButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
	/// <summary>
	/// 1 while the button is held or dragged, 0 otherwise.
	/// </summary>
	public int PressStateEvent = 0;
	/// <summary>
	/// Pointer position minus press position while held, in inches (pixels over Screen.dpi), since
	/// GameController turns the aim by this length in degrees times its turn speed; zero after release.
	/// </summary>
	public Vector2 DragOffset = Vector2.zero;

	UIButtonCallback Callback = null;
	string Value = string.Empty;
	/// <summary>
	/// Set by a press and cleared by the first GetState after it, so each press reads as 2 exactly
	/// once, even a tap released before anyone looked.
	/// </summary>
	bool PressUnseen = false;

	public void AssignClickCallback(UIButtonCallback callback, string value) {
		Callback = callback;
		Value = value;
	}

	/// <summary>
	/// 2 on the first call after a press, then 1 while held, and 0 when not pressed.
	/// </summary>
	public int GetState() {
		if(!PressUnseen) return PressStateEvent;
		PressUnseen = false;
		return 2;
	}

	public void OnPointerDown(PointerEventData eventData) {
		if(!enabled) return;
		PressStateEvent = 1;
		PressUnseen = true;
		DragOffset = Vector2.zero;
	}
	public void OnDrag(PointerEventData eventData) {
		if(PressStateEvent > 0) DragOffset = (eventData.position - eventData.pressPosition) / Screen.dpi;
	}
	/// <summary>
	/// A release always ends the press; it is a click only if the button is still enabled.
	/// </summary>
	public void OnPointerUp(PointerEventData eventData) {
		bool click = enabled && PressStateEvent > 0;
		PressStateEvent = 0;
		DragOffset = Vector2.zero;
		if(click && Callback != null) Callback(Value);
	}
}
