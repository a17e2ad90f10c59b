// Stand-in for the Unity UI system: events (UnityEvent<T0>, UnityAction<T0>), pointer event handlers, and the UI
// components Graphic, Image, Text, InputField and RectMask2D. Nothing is drawn; values are only kept.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0> {
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems {
	public class UIBehaviour : MonoBehaviour { }

	/// <summary>
	/// Made here without an EventSystem, unlike Unity, whose PointerEventData constructor takes
	/// one.
	/// </summary>
	public class PointerEventData {
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI {
	public interface IClippable { }

	public abstract class Graphic : UIBehaviour {
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
	}

	public abstract class MaskableGraphic : Graphic, IClippable { }

	public class Image : MaskableGraphic {
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1;
	}

	public class Text : MaskableGraphic {
		public string text { get; set; } = string.Empty;
		public int fontSize { get; set; } = 14;
	}

	public class Selectable : UIBehaviour { }

	public class InputField : Selectable {
		public class SubmitEvent : UnityEvent<string> { }
		public string text { get; set; } = string.Empty;
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
	}

	public class RectMask2D : UIBehaviour {
		readonly List<IClippable> clippables = new List<IClippable>();
		/// <summary>
		/// Only records the clippable: nothing is ever clipped here, unlike Unity, where the mask
		/// clips its graphics to its rect.
		/// </summary>
		public void AddClippable(IClippable clippable) { if (!clippables.Contains(clippable)) clippables.Add(clippable); }
		public void RemoveClippable(IClippable clippable) => clippables.Remove(clippable);
	}
}
