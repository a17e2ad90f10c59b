/*
 * Slides, fades or cross-fades a full-size UI rect between open and closed. Update steps one
 * Position value, 0 fully open and 1 fully closed, toward the state in open. SyncPosition turns
 * that value into rect offsets, CanvasGroup alphas, overlay alpha and border thickness. Open and
 * Close animate when UIPanelComponent.AnimationEnabled is set and jump otherwise; SetOpen and
 * SetClosed jump, optionally after a delay. Setup runs from Start, or from the first SyncPosition
 * that finds no CanvasGroup, and builds the components before offsets are written.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIPanel : MonoBehaviour {
	public bool open = false;

	public UIPanelDirections direction = UIPanelDirections.Up;
	public Vector2 OpenTransitionOffset = Vector2.zero;
	public Vector2 CloseTransitionOffset = Vector2.zero;
	public float openDurationSec = 0.8f;
	public Vector2 openCubicBezier1 = new Vector2(0.5f, 0.61f);
	public Vector2 openCubicBezier2 = new Vector2(0.20f, 0.95f);
	public float closeDurationSec = 0.8f;
	public Vector2 closeCubicBezier1 = new Vector2(0.5f, 0.61f);
	public Vector2 closeCubicBezier2 = new Vector2(0.20f, 0.95f);
	public bool useAlpha = false;
	public Color TransitionColor = new Color(0f, 0f, 0f, 1);
	public GameObject MaskForContainer;
	public GameObject AnimatedBorder;
	public float AnimatedBorderMax = 50;

	Coroutine OpenCoroutine = null;
	Coroutine CloseCoroutine = null;
	RectTransform ObjectRectTransform = null;
	/// <summary>
	/// 0 is fully open and 1 fully closed; Hidden is true only at exactly 1.
	/// </summary>
	float Position = 0;
	bool Hidden = false;
	CanvasGroup Group = null;
	GameObject TransitionGameObject = null;
	CanvasGroup TransitionGroup = null;
	Image TransitionImage = null;
	RectMask2D ComponentMask = null;
	/// <summary>
	/// Clippables registered on ComponentMask, kept so the next UpdateMaskedContent can unregister
	/// them.
	/// </summary>
	List<IClippable> Masked = new List<IClippable>();
	CanvasGroup MaskedGroup = null;
	RectTransform MaskedRectTransform = null;
	RectTransform AnimatedBorderRectTransform = null;
	
	/// <summary>
	/// Cancels pending delayed calls, then either schedules SetOpen(0) after delay_sec or jumps to
	/// fully open with no animation.
	/// </summary>
	public virtual void SetOpen(float delay_sec) {
		AbortDelay();

		if(delay_sec > 0) OpenCoroutine = StartCoroutine(OpenDelayed(delay_sec));
		else {
			open = true;
			Position = 0;
			SyncPosition();
		}
	}
	public virtual void SetClosed(float delay_sec) {
		AbortDelay();

		if(delay_sec > 0) CloseCoroutine = StartCoroutine(CloseDelayed(delay_sec));
		else {
			open = false;
			Position = 1;
			SyncPosition();
		}
	}
	/// <summary>
	/// With animation off this jumps like SetOpen(0); otherwise it only sets the target and Update
	/// moves Position toward 0 over the next frames.
	/// </summary>
	public virtual void Open() {
		if(!UIPanelComponent.AnimationEnabled) SetOpen(0);
		else {
			AbortDelay();
			open = true;
		}
	}
	public virtual void Close() {
		if(!UIPanelComponent.AnimationEnabled) SetClosed(0);
		else {
			AbortDelay();
			open = false;
		}
	}
	public virtual void Switch() {
		if(open) Close();
		else Open();
	}

	/// <summary>
	/// Unregisters the previous clippables, then registers every IClippable under MaskForContainer,
	/// inactive ones included, on the panel's RectMask2D; clippables added to the container later
	/// are not registered until this runs again.
	/// </summary>
	public virtual void UpdateMaskedContent() {
		int i;
		int l;
		if(ComponentMask) {
			l = Masked.Count;
			for(i = 0; i < l; i ++) ComponentMask.RemoveClippable(Masked[i]);
		}
		Masked = new List<IClippable>();
		if(ComponentMask && MaskForContainer) {
			Component[] components = MaskForContainer.GetComponentsInChildren(typeof(IClippable), true);
			l = components.Length;
			for(i = 0; i < l; i ++) {
				IClippable clippable = components[i] as IClippable;
				ComponentMask.AddClippable(clippable);
				Masked.Add(clippable);
			}
		}
	}
	/// <summary>
	/// Applies at once if the overlay Image exists; otherwise Setup uses the stored color when it
	/// creates the overlay.
	/// </summary>
	public virtual void SetTransitionColor(Color c) {
		TransitionColor = c;
		if(TransitionImage) TransitionImage.color = TransitionColor;
	}

	public virtual void Start() { Setup(); }
	/// <summary>
	/// Moves Position toward the target each frame and syncs; once at rest it syncs only when
	/// Environment reports a screen size change, since offsets scale with screen size.
	/// </summary>
	public virtual void Update() {
		if(open) {
			if(Position > 0) {
				// Rate is 2/openDurationSec per second, so a full sweep takes half the duration:
				// 0.8 gives 0.4 seconds.
				Position -= Time.smoothDeltaTime * 2 / openDurationSec;
				// Snapping near the ends lets Position reach exactly 0 or 1, which stops the
				// animation and, at 1, marks the panel hidden.
				if(Position < 0.01f) Position = 0;
				SyncPosition();
				return;
			}
		} else {
			if(Position < 1) {
				Position += Time.smoothDeltaTime * 2 / closeDurationSec;
				if(Position > 0.99f) Position = 1;
				SyncPosition();
				return;
			}
		}
		if(Environment.ScreenSizeChanged) SyncPosition();
	}

	/// <summary>
	/// Stops both delayed coroutines so an older SetOpen or SetClosed request cannot fire later and
	/// override the newest one.
	/// </summary>
	void AbortDelay() {
		if(OpenCoroutine != null) {
			StopCoroutine(OpenCoroutine);
			OpenCoroutine = null;
		}
		if(CloseCoroutine != null) {
			StopCoroutine(CloseCoroutine);
			CloseCoroutine = null;
		}
	}
	IEnumerator OpenDelayed(float delay_sec) {
		if(delay_sec > 0) {
			yield return new WaitForSeconds(delay_sec);
			SetOpen(0);
		}
	}
	IEnumerator CloseDelayed(float delay_sec) {
		if(delay_sec > 0) {
			yield return new WaitForSeconds(delay_sec);
			SetClosed(0);
		}
	}

	/// <summary>
	/// Finds or creates every component SyncPosition needs and lays them out; component setup for a
	/// new direction or container happens only when this runs.
	/// </summary>
	void Setup() {
		Hidden = Position == 1;

		// The panel fills its parent with zero offsets; SyncPosition then moves it by writing
		// equal offsetMin and offsetMax, which shifts it without resizing.
		ObjectRectTransform = (RectTransform)gameObject.GetComponent(typeof(RectTransform));
		if(!ObjectRectTransform) ObjectRectTransform = (RectTransform)gameObject.AddComponent(typeof(RectTransform));
		ObjectRectTransform.anchorMin = Vector2.zero;
		ObjectRectTransform.anchorMax = new Vector2(1, 1);
		ObjectRectTransform.offsetMax = Vector2.zero;
		ObjectRectTransform.offsetMin = Vector2.zero;
		ObjectRectTransform.pivot = new Vector2(0.5f, 0.5f);

		if(AnimatedBorder) {
			AnimatedBorderRectTransform = (RectTransform)AnimatedBorder.GetComponent(typeof(RectTransform));
			if(!AnimatedBorderRectTransform) AnimatedBorderRectTransform = (RectTransform)AnimatedBorder.AddComponent(typeof(RectTransform));
			AnimatedBorderRectTransform.offsetMax = Vector2.zero;
			AnimatedBorderRectTransform.offsetMin = Vector2.zero;

			// The border becomes a zero-thickness strip on one panel edge: bottom for Up, top for
			// Down, right for Left, left for Right.
			if(direction == UIPanelDirections.Up) {
				AnimatedBorderRectTransform.anchorMin = Vector2.zero;
				AnimatedBorderRectTransform.anchorMax = new Vector2(1, 0);
				AnimatedBorderRectTransform.pivot = Vector2.zero;
				AnimatedBorderRectTransform.sizeDelta = new Vector2(AnimatedBorderRectTransform.sizeDelta.x, 0);
			} else if(direction == UIPanelDirections.Down) {
				AnimatedBorderRectTransform.anchorMin = new Vector2(0, 1);
				AnimatedBorderRectTransform.anchorMax = new Vector2(1, 1);
				AnimatedBorderRectTransform.pivot = new Vector2(0, 1);
				AnimatedBorderRectTransform.sizeDelta = new Vector2(AnimatedBorderRectTransform.sizeDelta.x, 0);
			} else if(direction == UIPanelDirections.Left) {
				AnimatedBorderRectTransform.anchorMin = new Vector2(1, 0);
				AnimatedBorderRectTransform.anchorMax = new Vector2(1, 1);
				AnimatedBorderRectTransform.pivot = new Vector2(1, 1);
				AnimatedBorderRectTransform.sizeDelta = new Vector2(0, AnimatedBorderRectTransform.sizeDelta.y);
			} else if(direction == UIPanelDirections.Right) {
				AnimatedBorderRectTransform.anchorMin = Vector2.zero;
				AnimatedBorderRectTransform.anchorMax = new Vector2(0, 1);
				AnimatedBorderRectTransform.pivot = new Vector2(0, 1);
				AnimatedBorderRectTransform.sizeDelta = new Vector2(0, AnimatedBorderRectTransform.sizeDelta.y);
			}

			AnimatedBorderRectTransform.anchoredPosition3D = new Vector3(AnimatedBorderRectTransform.anchoredPosition3D.x, AnimatedBorderRectTransform.anchoredPosition3D.y, 0);
		} else AnimatedBorderRectTransform = null;

		ComponentMask = (RectMask2D)gameObject.GetComponent(typeof(RectMask2D));

		if(!Group) {
			Group = (CanvasGroup)gameObject.GetComponent(typeof(CanvasGroup));
			if(!Group) Group = (CanvasGroup)gameObject.AddComponent(typeof(CanvasGroup));
		}

		if(MaskForContainer) {
			MaskedGroup = (CanvasGroup)MaskForContainer.GetComponent(typeof(CanvasGroup));
			if(!MaskedGroup) MaskedGroup = (CanvasGroup)MaskForContainer.AddComponent(typeof(CanvasGroup));

			// A container needs a RectMask2D on the panel; without a container any existing one is
			// removed, immediately in edit mode where Destroy cannot be used.
			if(!ComponentMask) ComponentMask = (RectMask2D)gameObject.AddComponent(typeof(RectMask2D));

			MaskedRectTransform = (RectTransform)MaskForContainer.GetComponent(typeof(RectTransform));
			if(!MaskedRectTransform) MaskedRectTransform = (RectTransform)MaskForContainer.AddComponent(typeof(RectTransform));
			MaskedRectTransform.anchorMin = Vector2.zero;
			MaskedRectTransform.anchorMax = new Vector2(1, 1);
			MaskedRectTransform.offsetMax = Vector2.zero;
			MaskedRectTransform.offsetMin = Vector2.zero;
			MaskedRectTransform.pivot = new Vector2(0.5f, 0.5f);
			MaskedRectTransform.anchoredPosition3D = new Vector3(MaskedRectTransform.anchoredPosition3D.x, MaskedRectTransform.anchoredPosition3D.y, 0);
		} else if(ComponentMask) {
			if(!Application.isPlaying) DestroyImmediate(ComponentMask);	
			else Destroy(ComponentMask);
			ComponentMask = null;
		}

		// InPlaceTransition reuses or creates a child named transition_overlay holding a full-size
		// Image in TransitionColor.
		if(direction == UIPanelDirections.InPlaceTransition) {
			if(!TransitionGameObject) {
				TransitionGameObject = Stage.FindChild(gameObject, "transition_overlay");
				if(!TransitionGameObject) {
					TransitionGameObject = new GameObject("transition_overlay");
					Transform t = TransitionGameObject.transform;
					t.parent = transform;
					t.localPosition = Vector3.zero;
					t.localScale = new Vector3(1, 1, 1);
				}
			}

			TransitionGroup = (CanvasGroup)TransitionGameObject.GetComponent(typeof(CanvasGroup));
			if(!TransitionGroup) {
				TransitionGroup = (CanvasGroup)TransitionGameObject.AddComponent(typeof(CanvasGroup));
				// Ignoring parent groups keeps the overlay visible while the panel's own Group
				// alpha is 0.
				TransitionGroup.ignoreParentGroups = true;
			}

			TransitionImage = (Image)TransitionGameObject.GetComponent(typeof(Image));
			if(!TransitionImage) TransitionImage = (Image)TransitionGameObject.AddComponent(typeof(Image));
			TransitionImage.color = TransitionColor;
			TransitionImage.raycastTarget = false;

			RectTransform transition_trans = (RectTransform)TransitionGameObject.GetComponent(typeof(RectTransform));
			if(!transition_trans) transition_trans = (RectTransform)TransitionGameObject.AddComponent(typeof(RectTransform));
			transition_trans.anchorMin = Vector2.zero;
			transition_trans.anchorMax = new Vector2(1, 1);
			transition_trans.offsetMax = Vector2.zero;
			transition_trans.offsetMin = Vector2.zero;
			transition_trans.pivot = new Vector2(0.5f, 0.5f);
		} else if(TransitionGameObject) {
			if(!Application.isPlaying) DestroyImmediate(TransitionGameObject);
			else TransitionGroup.alpha = 0;
		}

		// Position is reset to match open, so any half-finished animation is discarded.
		if(open) Position = 0;
		else Position = 1;

		UpdateMaskedContent();
		SyncPosition();
	}
	void SyncPosition() {
		Hidden = Position == 1;
		Vector2 screen_size = Environment.ScreenSize;

		// Setup ends by calling this again with Group present, so the call does not recurse
		// further.
		if(!Group) Setup();
		// With useAlpha the panel fades linearly (Position 0.3 gives alpha 0.7); otherwise alpha
		// is 1 or 0. A visible InPlaceTransition panel sets its alpha below instead.
		if(direction != UIPanelDirections.InPlaceTransition || Hidden) {
			if(useAlpha) Group.alpha = 1 - Position;
			else {
				if(Hidden) Group.alpha = 0;
				else Group.alpha = 1;
			}
		}

		if(Hidden) {
			// Hidden panels are shifted by 9000 units on both axes while keeping their size.
			ObjectRectTransform.offsetMax = new Vector2(9000, 9000);
			ObjectRectTransform.offsetMin = new Vector2(9000, 9000);
		} else {
			// (1,1) is the curve's end point; only the y of the curve result is used as eased
			// progress, for horizontal moves too.
			Vector2 DestinationPosition = new Vector2(1, 1);
			if(direction != UIPanelDirections.InPlaceTransition && TransitionGroup) TransitionGroup.alpha = 0;

			if(direction == UIPanelDirections.Up) {
				if(open) {
					// Opening, progress is 1 - Position and the offset shrinks from one screen
					// height to 0; if the curve gives y = 0.25, the panel sits 0.75 screen heights
					// up.
					DestinationPosition = Math.AnimationCurve(1 - Position, Vector2.zero, openCubicBezier1, openCubicBezier2, DestinationPosition);
					DestinationPosition.y = (1 - DestinationPosition.y) * screen_size.y;
				} else {
					DestinationPosition = Math.AnimationCurve(Position, Vector2.zero, closeCubicBezier1, closeCubicBezier2, DestinationPosition);
					DestinationPosition.y = DestinationPosition.y * screen_size.y;
				}
				DestinationPosition.x = 0;

				ObjectRectTransform.offsetMax = DestinationPosition;
				ObjectRectTransform.offsetMin = DestinationPosition;
			} else if(direction == UIPanelDirections.Down) {
				if(open) {
					DestinationPosition = Math.AnimationCurve(1 - Position, Vector2.zero, openCubicBezier1, openCubicBezier2, DestinationPosition);
					// Down mirrors Up with negative heights.
					DestinationPosition.y = (1 - DestinationPosition.y) * -screen_size.y;
				} else {
					DestinationPosition = Math.AnimationCurve(Position, Vector2.zero, closeCubicBezier1, closeCubicBezier2, DestinationPosition);
					DestinationPosition.y = DestinationPosition.y * -screen_size.y;
				}
				DestinationPosition.x = 0;

				ObjectRectTransform.offsetMax = DestinationPosition;
				ObjectRectTransform.offsetMin = DestinationPosition;
			} else if(direction == UIPanelDirections.Left) {
				if(open) {
					DestinationPosition = Math.AnimationCurve(1 - Position, Vector2.zero, openCubicBezier1, openCubicBezier2, DestinationPosition);
					// Left and Right use screen width, negative for Left and positive for Right.
					DestinationPosition.x = (1 - DestinationPosition.y) * -screen_size.x;
				} else {
					DestinationPosition = Math.AnimationCurve(Position, Vector2.zero, closeCubicBezier1, closeCubicBezier2, DestinationPosition);
					DestinationPosition.x = DestinationPosition.y * -screen_size.x;
				}
				DestinationPosition.y = 0;

				ObjectRectTransform.offsetMax = DestinationPosition;
				ObjectRectTransform.offsetMin = DestinationPosition;
			} else if(direction == UIPanelDirections.Right) {
				if(open) {
					DestinationPosition = Math.AnimationCurve(1 - Position, Vector2.zero, openCubicBezier1, openCubicBezier2, DestinationPosition);
					DestinationPosition.x = (1 - DestinationPosition.y) * screen_size.x;
				} else {
					DestinationPosition = Math.AnimationCurve(Position, Vector2.zero, closeCubicBezier1, closeCubicBezier2, DestinationPosition);
					DestinationPosition.x = DestinationPosition.y * screen_size.x;
				}
				DestinationPosition.y = 0;

				ObjectRectTransform.offsetMax = DestinationPosition;
				ObjectRectTransform.offsetMin = DestinationPosition;
			} else if(direction == UIPanelDirections.InPlace) {
				ObjectRectTransform.offsetMax = Vector2.zero;
				ObjectRectTransform.offsetMin = Vector2.zero;

				if(open) DestinationPosition = OpenTransitionOffset;
				else DestinationPosition = CloseTransitionOffset;

				if(DestinationPosition.magnitude > 0) {
					DestinationPosition = DestinationPosition * screen_size.y * Position;
					ObjectRectTransform.offsetMax = DestinationPosition;
					ObjectRectTransform.offsetMin = DestinationPosition;
				}
			} else if(direction == UIPanelDirections.InPlaceTransition && TransitionGroup) {
				if(Position > 0.5f) Group.alpha = 0;
				else Group.alpha = 1;

				TransitionGroup.alpha = 1 - Mathf.Abs(Position - 0.5f) * 2;

				ObjectRectTransform.offsetMax = Vector2.zero;
				ObjectRectTransform.offsetMin = Vector2.zero;

				if(open) DestinationPosition = OpenTransitionOffset;
				else DestinationPosition = CloseTransitionOffset;

				if(DestinationPosition.magnitude > 0) {
					DestinationPosition = DestinationPosition * screen_size.y * Position;
					ObjectRectTransform.offsetMax = DestinationPosition;
					ObjectRectTransform.offsetMin = DestinationPosition;
				}
			}
		}
		// The container copies the panel's alpha and, when hidden, its offsets; when visible, its
		// offsets return to zero.
		if(MaskedGroup) {
			MaskedGroup.alpha = Group.alpha;
			if(Hidden) {
				MaskedRectTransform.offsetMax = ObjectRectTransform.offsetMax;
				MaskedRectTransform.offsetMin = ObjectRectTransform.offsetMin;
			} else {
				MaskedRectTransform.offsetMax = Vector2.zero;
				MaskedRectTransform.offsetMin = Vector2.zero;
			}
		}
		// Border thickness is AnimatedBorderMax times PhysicalScreenScale times Position while
		// moving, e.g. 50 × 2 × 0.3 = 30, and zero at rest; in-place directions only get the
		// reset.
		if(AnimatedBorderRectTransform) {
			if((Position > 0) && (Position < 1)) {
				if((direction == UIPanelDirections.Up) || (direction == UIPanelDirections.Down)) {
					AnimatedBorderRectTransform.sizeDelta = new Vector2(AnimatedBorderRectTransform.sizeDelta.x, (AnimatedBorderMax * Environment.PhysicalScreenScale) * Position);
				} else if((direction == UIPanelDirections.Left) || (direction == UIPanelDirections.Right)) {
					AnimatedBorderRectTransform.sizeDelta = new Vector2((AnimatedBorderMax * Environment.PhysicalScreenScale) * Position, AnimatedBorderRectTransform.sizeDelta.y);
				}
			} else AnimatedBorderRectTransform.sizeDelta = Vector2.zero;
		}
	}
}
