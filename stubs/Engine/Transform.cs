// Stand-in for the Unity engine's Transform and RectTransform: a 2D hierarchy (position, z rotation, scale)
// with world/local conversion, and plain RectTransform layout values kept consistent with each other.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// World values are worked out by walking up the parent chain on each read, with nothing
	/// cached; SetParent by default recomputes local values so the world ones stay.
	/// </summary>
	public class Transform : Component {
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 lp;
		float rz;
		Vector3 ls = new Vector3(1, 1, 1);

		public Vector3 localPosition { get => lp; set => lp = value; }
		/// <summary>
		/// Only z rotation is kept, normalised to [0, 360); x and y of a set value are dropped,
		/// where Unity keeps a full 3D rotation.
		/// </summary>
		public Vector3 localEulerAngles { get => new Vector3(0, 0, rz); set => rz = Norm(value.z); }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 lossyScale => (object)parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
		public Vector3 position {
			get => (object)parentT == null ? lp : parentT.TransformPoint(lp);
			set => lp = (object)parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Vector3 up { get { float a = WorldZ * Mathf.Deg2Rad; return new Vector3(-Mathf.Sin(a), Mathf.Cos(a), 0); } }

		internal float WorldZ => rz + ParentZ;
		float ParentZ => (object)parentT == null ? 0 : parentT.WorldZ;
		static float Norm(float a) { a %= 360; return a < 0 ? a + 360 : a; }

		public Transform parent { get => parentT; set => SetParent(value, true); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		/// <summary>A direct child by name; "a/b" walks down.</summary>
		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) {
				t = t.children.Find(c => c.go.name == part);
				if ((object)t == null) return null;
			}
			return t;
		}

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays) {
			if (!p) p = null;
			if ((object)p == parentT) return;
			Vector3 wp = position, wl = lossyScale;
			float wz = WorldZ;
			GameObject.ChangeActivity(this, () => {
				parentT?.children.Remove(this);
				parentT = p;
				p?.children.Add(this);
			});
			if (!worldPositionStays) return;
			position = wp;
			rz = Norm(wz - ParentZ);
			Vector3 s = (object)p == null ? new Vector3(1, 1, 1) : p.lossyScale;
			ls = new Vector3(Div(wl.x, s.x), Div(wl.y, s.y), Div(wl.z, s.z));
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Vector3 TransformPoint(Vector3 p) {
			float a = rz * Mathf.Deg2Rad, c = Mathf.Cos(a), s = Mathf.Sin(a);
			float x = p.x * ls.x, y = p.y * ls.y;
			var q = new Vector3(c * x - s * y + lp.x, s * x + c * y + lp.y, p.z * ls.z + lp.z);
			return (object)parentT == null ? q : parentT.TransformPoint(q);
		}
		public Vector3 InverseTransformPoint(Vector3 w) {
			Vector3 d = ((object)parentT == null ? w : parentT.InverseTransformPoint(w)) - lp;
			float a = rz * Mathf.Deg2Rad, c = Mathf.Cos(a), s = Mathf.Sin(a);
			return new Vector3(Div(c * d.x + s * d.y, ls.x), Div(-s * d.x + c * d.y, ls.y), Div(d.z, ls.z));
		}

		internal void SetLocal(Transform from) { lp = from.lp; rz = from.rz; ls = from.ls; }

		/// <summary>Takes the place of another transform in the hierarchy (AddComponent(typeof(RectTransform))).</summary>
		internal void TakeOver(Transform old) {
			SetLocal(old);
			parentT = old.parentT;
			if ((object)parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (Transform c in children) c.parentT = this;
			old.children.Clear();
			old.parentT = null;
			old.destroyed = true;
		}
	}

	/// <summary>sizeDelta = offsetMax - offsetMin; anchoredPosition = offsetMin + sizeDelta * pivot.</summary>
	public sealed class RectTransform : Transform {
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		/// <summary>
		/// Stored apart from localPosition in this stub, so setting one leaves the other unchanged,
		/// unlike Unity, where anchoredPosition moves the local position.
		/// </summary>
		public Vector2 anchoredPosition { get; set; }
		public Vector3 anchoredPosition3D {
			get => new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z);
			set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
		}
		public Vector2 offsetMin {
			get => anchoredPosition - Mul(sizeDelta, pivot);
			set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Mul(sizeDelta, pivot); }
		}
		public Vector2 offsetMax {
			get => anchoredPosition + Mul(sizeDelta, new Vector2(1 - pivot.x, 1 - pivot.y));
			set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Mul(sizeDelta, pivot); }
		}
		static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

		internal void CopyRect(RectTransform r) {
			anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot;
			sizeDelta = r.sizeDelta; anchoredPosition = r.anchoredPosition;
		}
		internal new void TakeOver(Transform old) {
			base.TakeOver(old);
			anchoredPosition = old.localPosition;
		}
	}
}
