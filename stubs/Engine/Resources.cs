// Stand-in for the Unity engine's assets: Resources (text files under Resources.Root, prefabs the host
// registers, blank placeholders for art), AssetBundle (nothing loads bundles here), TextAsset, Sprite,
// AudioClip and Material.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	public class TextAsset : Object {
		public TextAsset(string text) { this.text = text; bytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] data) { bytes = data; text = new StreamReader(new MemoryStream(data), Encoding.UTF8).ReadToEnd(); }
		public string text { get; }
		public byte[] bytes { get; }
	}

	public sealed class Sprite : Object { }
	public sealed class AudioClip : Object {
		public float length { get; set; }
	}
	public class Material : Object { }

	public sealed class AssetBundle : Object {
		public Object LoadAsset(string name, Type type) => null;
		public T[] LoadAssetWithSubAssets<T>(string name) where T : Object => new T[0];
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public static class Resources {
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		/// <summary>Folder of the text assets; default &lt;AppContext.BaseDirectory&gt;/Resources.</summary>
		public static string Root { get; set; } = DefaultRoot;
		static string DefaultRoot => Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Makes an asset loadable at a path. A GameObject becomes a prefab: it leaves the scene
		/// (no updates, not found by GameObject.Find) and is only copied by Instantiate.</summary>
		public static void Register(string path, Object asset) {
			registered[path] = asset;
			if (asset is GameObject g) Unlist(g.transform);
		}
		static void Unlist(Transform t) {
			GameObject.All.Remove(t.gameObject);
			foreach (Transform c in t.children) Unlist(c);
		}

		internal static void Clear() {
			foreach (Object o in registered.Values) if (o is GameObject g) g.Kill(false);
			registered.Clear();
			loaded.Clear();
			Root = DefaultRoot;
		}

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type) {
			if (registered.TryGetValue(path, out Object r) && r && type.IsInstanceOfType(r)) return r;
			if (loaded.TryGetValue((path, type), out Object o)) return o;
			string name = Path.GetFileName(path);
			if (type == typeof(Sprite)) o = new Sprite();
			else if (type == typeof(AudioClip)) o = new AudioClip();
			else if (type == typeof(Material)) o = new Material();
			else if (type.IsAssignableFrom(typeof(TextAsset)) && FindFile(path) is string file) o = new TextAsset(File.ReadAllBytes(file));
			else return null;
			o.name = name;
			return loaded[(path, type)] = o;
		}

		/// <summary>"dir/X" finds dir/X or dir/X.&lt;any extension&gt; under Root.</summary>
		static string FindFile(string path) {
			string full = Path.Combine(Root, path), dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			if (File.Exists(full)) return full;
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, name + ".*")) if (Path.GetFileNameWithoutExtension(f) == name) return f;
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object => Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
		/// <summary>Sprites: one blank sprite. Text: every file of the folder. Otherwise the registered assets under the path.</summary>
		public static Object[] LoadAll(string path, Type type) {
			if (type == typeof(Sprite)) return new Object[] { Load(path, type) };
			var list = new List<Object>();
			foreach (var pair in registered)
				if ((pair.Key == path || pair.Key.StartsWith(path.TrimEnd('/') + "/")) && pair.Value && type.IsInstanceOfType(pair.Value)) list.Add(pair.Value);
			string dir = Path.Combine(Root, path);
			if (type.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir)) list.Add(Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), type));
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets() {
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}
}
