// Stand-in for the Unity engine's object model: Object (fake-null, Destroy, Instantiate), GameObject, Component,
// Behaviour, MonoBehaviour (coroutines), the yield instructions and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		static int lastId;
		int id = ++lastId;
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value; }
		public int GetInstanceID() => id;
		public override string ToString() => name;
		public override bool Equals(object o) => o is Object other ? this == other : o == null && destroyed;
		public override int GetHashCode() => id;

		static bool IsNull(Object o) => (object)o == null || o.destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		/// <summary>Immediate here: the object is false from now on and leaves its parent and the scene.</summary>
		public static void Destroy(Object obj) {
			if (IsNull(obj)) return;
			// No OnDisable or OnDestroy is sent to the behaviours of a destroyed object here,
			// while Unity sends both before it removes them.
			if (obj is GameObject go) go.Kill(true);
			else if (obj is Transform) return;
			else if (obj is Component c) { c.destroyed = true; c.go?.components.Remove(c); }
			else obj.destroyed = true;
		}
		public static void DestroyImmediate(Object obj) => Destroy(obj);

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static Object Instantiate(Object original) {
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go) return Cloner.Clone(go);
			if (original is Component c) {
				GameObject copy = Cloner.Clone(c.gameObject, out var map);
				return (Object)map[c];
			}
			Object o = (Object)original.MemberwiseClone();
			o.id = ++lastId;
			o.name = original.name + "(Clone)";
			return o;
		}
	}

	/// <summary>Copies an object tree with its components' fields (collections get their own copies;
	/// references into the copied tree point to the copies, like Unity).</summary>
	static class Cloner {
		public static GameObject Clone(GameObject original) => Clone(original, out _);
		public static GameObject Clone(GameObject original, out Dictionary<object, object> map) {
			map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var made = new List<GameObject>();
			GameObject root = Copy(original, null, map, made);
			root.name = original.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
			foreach (GameObject g in made) if (g.activeInHierarchy) g.Activate();
			return root;
		}

		static GameObject Copy(GameObject src, Transform parent, Dictionary<object, object> map, List<GameObject> made) {
			GameObject g = new GameObject(src.name);
			g.layer = src.layer;
			g.activeSelfField = src.activeSelf;
			map[src] = g;
			Transform st = src.transform, t = g.transform;
			if (st is RectTransform srt) {
				g.AddComponent(typeof(RectTransform));
				t = g.transform;
				((RectTransform)t).CopyRect(srt);
			}
			map[st] = t;
			t.SetLocal(st);
			if (parent) { t.parentT = parent; parent.children.Add(t); }
			made.Add(g);
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in st.children.ToArray()) Copy(child.gameObject, t, map, made);
			return g;
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map) {
			for (Type t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType) {
				if (t == typeof(MonoBehaviour)) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Private fields are copied too, unlike Unity's Instantiate, which carries
					// over only serialized fields, so in Unity a private field without
					// SerializeField keeps the value its initializer gives.
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object v = CopyValue(f.GetValue(src), map);
					if (v != Keep) f.SetValue(dst, v);
				}
			}
		}

		static readonly object Keep = new object();
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object Remap(object v, Dictionary<object, object> map) => v != null && map.TryGetValue(v, out object n) ? n : v;

		/// <summary>Objects are remapped, collections copied, [Serializable] classes copied one level; other
		/// classes (events, runtime state) are not serialized by Unity, so the copy keeps its own.</summary>
		static object CopyValue(object v, Dictionary<object, object> map) {
			Type t = v?.GetType();
			if (t == null || t.IsValueType || v is string) return v;
			if (v is Object) return Remap(v, map);
			if (v is Array a) {
				Array c = (Array)a.Clone();
				if (!t.GetElementType().IsValueType) for (int i = 0; i < c.Length; i++) c.SetValue(Remap(c.GetValue(i), map), i);
				return c;
			}
			bool plain = t.GetConstructor(Type.EmptyTypes) != null;
			if (v is IList list && plain) {
				IList c = (IList)Activator.CreateInstance(t);
				foreach (object e in list) c.Add(Remap(e, map));
				return c;
			}
			if (v is IDictionary dict && plain) {
				IDictionary c = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in dict) c[Remap(e.Key, map)] = Remap(e.Value, map);
				return c;
			}
			return (t.Attributes & TypeAttributes.Serializable) != 0 && t.Namespace?.StartsWith("System") != true ? memberwiseClone.Invoke(v, null) : Keep;
		}
	}

	public sealed class GameObject : Object {
		internal static readonly List<GameObject> All = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformField;
		internal bool activeSelfField = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			transformField = new Transform { go = this };
			components.Add(transformField);
			All.Add(this);
		}

		public Transform transform => transformField;
		public int layer { get; set; }
		public bool activeSelf => activeSelfField;
		public bool activeInHierarchy {
			get {
				for (Transform t = transformField; (object)t != null; t = t.parentT) if (!t.go.activeSelfField) return false;
				return true;
			}
		}

		public void SetActive(bool value) {
			if (activeSelfField == value) return;
			ChangeActivity(transformField, () => activeSelfField = value);
		}

		/// <summary>Runs a change and sends Awake/OnEnable to behaviours that it brings into the active hierarchy.</summary>
		internal static void ChangeActivity(Transform top, Action change) {
			var before = new List<(GameObject, bool)>();
			Collect(top, before);
			change();
			// Only objects that become active are woken; one that goes inactive gets no OnDisable
			// here, unlike Unity.
			foreach (var (g, was) in before) if (!was && !g.destroyed && g.activeInHierarchy) g.Activate();
		}
		static void Collect(Transform t, List<(GameObject, bool)> list) {
			list.Add((t.go, t.go.activeInHierarchy));
			foreach (Transform c in t.children) Collect(c, list);
		}
		internal void Activate() {
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed) b.Wake();
		}

		internal void Kill(bool detach) {
			if (detach && (object)transformField.parentT != null) { transformField.parentT.children.Remove(transformField); transformField.parentT = null; }
			destroyed = true;
			All.Remove(this);
			foreach (Component c in components) c.destroyed = true;
			foreach (Transform child in transformField.children.ToArray()) child.go.Kill(false);
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component[] GetComponents(Type type) => components.FindAll(type.IsInstanceOfType).ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
			var found = new List<Component>();
			Gather(transformField, type, includeInactive, found);
			return found.ToArray();
		}
		static void Gather(Transform t, Type type, bool includeInactive, List<Component> found) {
			if (!includeInactive && !t.go.activeInHierarchy) return;
			found.AddRange(t.go.components.FindAll(type.IsInstanceOfType));
			foreach (Transform c in t.children) Gather(c, type, includeInactive, found);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type == typeof(RectTransform) && !(transformField is RectTransform)) {
					var rt = new RectTransform { go = this };
					rt.TakeOver(transformField);
					components[0] = rt;
					transformField = rt;
				}
				return transformField;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour b && activeInHierarchy) b.Wake();
			return c;
		}

		public void SendMessage(string methodName) {
			// A name that no behaviour defines is skipped without a word here, while Unity's
			// default RequireReceiver option logs an error.
			foreach (Component c in components.ToArray()) if (c is MonoBehaviour b && !b.destroyed) Messages.Send(b, methodName);
		}

		/// <summary>Looks among active objects only; "a/b" is not supported.</summary>
		public static GameObject Find(string name) {
			foreach (GameObject g in All) if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transformField;
		public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
		public Component GetComponent(Type type) => go.GetComponent(type);
	}

	public class Behaviour : Component {
		bool enabledField = true;
		public bool enabled {
			get => enabledField;
			set {
				if (enabledField == value) return;
				// Turning a behaviour off sends no OnDisable here, unlike Unity, and OnEnable goes
				// only to a behaviour that has already had Awake on an active object.
				enabledField = value;
				if (value && this is MonoBehaviour b && b.awoken && go != null && go.activeInHierarchy) Messages.Send(b, "OnEnable");
			}
		}
		public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		/// <summary>Awake once, then OnEnable if enabled (called when the behaviour enters the active hierarchy).</summary>
		internal void Wake() {
			if (!awoken) { awoken = true; Messages.Send(this, "Awake"); }
			if (enabled && !destroyed) Messages.Send(this, "OnEnable");
		}

		/// <summary>Runs the routine at once up to its first yield, like Unity; null on an inactive object.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null || go == null || !go.activeInHierarchy) return null;
			var co = new Coroutine { owner = this };
			co.stack.Push(routine);
			EngineLoop.coroutines.Add(co);
			EngineLoop.Advance(co);
			return co;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal int waitFrame;
		internal double waitUntil;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	/// <summary>
	/// Advance treats this like any other plain yield and resumes it on the next Step, while Unity
	/// resumes it at the end of the same frame.
	/// </summary>
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>An engine operation that finishes later; completed is raised on the main loop.</summary>
	public class AsyncOperation : YieldInstruction {
		Action<AsyncOperation> handlers;
		public bool isDone { get; private set; }
		public event Action<AsyncOperation> completed {
			add { if (isDone) value(this); else handlers += value; }
			remove { handlers -= value; }
		}
		internal Action completedAction;
		internal void Finish() {
			completedAction?.Invoke();
			isDone = true;
			try { handlers?.Invoke(this); } catch (Exception e) { EngineLoop.Report(e); }
		}
	}

	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Serialization {
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute {
		public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
		public string oldName { get; }
	}
}
