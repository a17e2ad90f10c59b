// Stand-in for the Unity engine's player loop and runtime services: EngineLoop (one Step per frame: Start,
// Update, coroutines, web request completions), Time, Application, Screen and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.Networking;

namespace UnityEngine {
	public static class EngineLoop {
		public const float FrameTime = 1f / 60f;
		/// <summary>Exceptions thrown by scripts (the loop logs them to stderr and goes on, like Unity).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<UnityWebRequestAsyncOperation> webRequests = new List<UnityWebRequestAsyncOperation>();
		internal static readonly Queue<Action> posted = new Queue<Action>();
		const int WebWaitMs = 15000;

		/// <summary>One frame: time moves by FrameTime; requests in flight are waited for (real time, up to
		/// 15 s) and completed; queued engine callbacks run; pending Start once, then Update; then coroutines.</summary>
		public static void Step() {
			Time.frameCount++;
			Time.now += FrameTime;
			foreach (UnityWebRequestAsyncOperation op in webRequests.ToArray()) {
				if (!op.task.Wait(WebWaitMs)) continue;
				webRequests.Remove(op);
				op.Finish();
			}
			for (int n = posted.Count; n > 0; n--) {
				try { posted.Dequeue()(); } catch (Exception e) { Report(e); }
			}
			List<MonoBehaviour> behaviours = Behaviours();
			foreach (MonoBehaviour b in behaviours)
				if (!b.started && b.isActiveAndEnabled && !b.destroyed) {
					b.started = true;
					MethodInfo m = Messages.Find(b.GetType(), "Start", 0);
					if (m != null && Messages.Call(m, b, null) is IEnumerator routine) b.StartCoroutine(routine);
				}
			foreach (MonoBehaviour b in behaviours)
				if (b.started && b.isActiveAndEnabled && !b.destroyed) Messages.Send(b, "Update");
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
				else Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }
		public static void RunSeconds(float seconds) => Run((int)Math.Ceiling(seconds / FrameTime - 0.001));

		/// <summary>Destroys every object, clears coroutines, requests, registered resources and the store, resets time and screen.</summary>
		public static void Reset() {
			foreach (GameObject g in GameObject.All.ToArray()) g.Kill(false);
			GameObject.All.Clear();
			coroutines.Clear();
			webRequests.Clear();
			posted.Clear();
			Errors.Clear();
			Resources.Clear();
			Purchasing.UnityPurchasing.Clear();
			Time.now = 0;
			Time.frameCount = 0;
			Screen.width = 1280;
			Screen.height = 720;
			Screen.dpi = 160;
		}

		public static void Quit() {
			foreach (MonoBehaviour b in Behaviours()) Messages.Send(b, "OnApplicationQuit");
		}
		/// <summary>Sends OnApplicationPause(paused) to every behaviour, as the engine does when the app goes to the background.</summary>
		public static void Pause(bool paused) {
			foreach (MonoBehaviour b in Behaviours()) {
				MethodInfo m = Messages.Find(b.GetType(), "OnApplicationPause", 1);
				if (m != null && !b.destroyed) Messages.Call(m, b, new object[] { paused });
			}
		}

		static List<MonoBehaviour> Behaviours() {
			var list = new List<MonoBehaviour>();
			foreach (GameObject g in GameObject.All.ToArray())
				foreach (Component c in g.components) if (c is MonoBehaviour b) list.Add(b);
			return list;
		}

		/// <summary>Runs a coroutine until it yields something that is not ready yet, or ends.</summary>
		internal static void Advance(Coroutine co) {
			while (!co.done) {
				if (co.waitFor != null || co.waitFrame > 0) {
					if (!Ready(co)) return;
					co.waitFor = null;
					co.waitFrame = 0;
				}
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); } catch (Exception e) { Report(e); co.done = true; return; }
				if (!more) {
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitFor = y;
				co.waitFrame = Time.frameCount + 1;
				if (y is WaitForSeconds w) co.waitUntil = Time.now + w.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co) {
			if (Time.frameCount < co.waitFrame) return false;
			switch (co.waitFor) {
				case WaitForSeconds _: return Time.now >= co.waitUntil - 1e-6;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		public static void Report(Exception e) {
			Errors.Add(e);
			Console.Error.WriteLine(e);
		}
	}

	/// <summary>Finds script messages (Start, Update, OnEnable, ...) by name, private ones too, and calls them.</summary>
	static class Messages {
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

		public static MethodInfo Find(Type type, string name, int argc) {
			if (cache.TryGetValue((type, name, argc), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition) { found = m; break; }
			return cache[(type, name, argc)] = found;
		}

		public static object Call(MethodInfo m, object target, object[] args) {
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { EngineLoop.Report(e.InnerException); return null; }
		}

		public static void Send(MonoBehaviour b, string name) {
			MethodInfo m = Find(b.GetType(), name, 0);
			if (m != null) Call(m, b, null);
		}
	}

	public static class Time {
		internal static double now;
		public static float time => (float)now;
		public static float unscaledTime => (float)now;
		public static float deltaTime => EngineLoop.FrameTime;
		public static float smoothDeltaTime => EngineLoop.FrameTime;
		public static int frameCount { get; internal set; }
	}

	public static class Screen {
		public static int width = 1280;
		public static int height = 720;
		public static float dpi = 160;
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum StackTraceLogType { None }

	public static class Application {
		static string dataPath;
		public static bool isPlaying => true;
		public static bool isEditor => false;
		/// <summary>Default: a "game-data" folder under the system temp folder (created on first use).</summary>
		public static string persistentDataPath {
			get {
				if (dataPath == null) dataPath = Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set => dataPath = value;
		}
		/// <summary>Prints the URL on the console.</summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
	}

	public static class Debug {
		/// <summary>Debug.Log writes to the console only when this is true.</summary>
		public static bool Verbose;
		public static void Log(object message) { if (Verbose) Console.WriteLine(message); }
	}
}
