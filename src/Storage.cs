using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Settings kept across runs, as files under Application.persistentDataPath: each user's section in
/// "&lt;section&gt;_&lt;userId&gt;.txt", the top-level values (accounts) in "storage.txt". A file holds one
/// "key=value" line per entry, key and value percent-escaped.
/// </summary>
public static class Storage {
	/// <summary>
	/// The keys every loaded section holds ("" when unset), per section.
	/// </summary>
	public static Dictionary<string, string[]> defaults = new Dictionary<string, string[]>();
	/// <summary>
	/// The loaded sections.
	/// </summary>
	public static Dictionary<string, Dictionary<string, string>> s = new Dictionary<string, Dictionary<string, string>>();

	/// <summary>
	/// Resets the section to its defaults.
	/// </summary>
	public static void Load(string section) {
		s[section] = new Dictionary<string, string>();
		if(defaults.ContainsKey(section)) foreach(string key in defaults[section]) s[section][key] = "";
	}

	/// <summary>
	/// Loads the user's stored section over its defaults; false, leaving s alone, when there is none.
	/// </summary>
	public static bool Check(string section, string userId) {
		Dictionary<string, string> stored = Read(section + "_" + userId);
		if(stored == null) return false;
		Load(section);
		foreach(KeyValuePair<string, string> entry in stored) s[section][entry.Key] = entry.Value;
		return true;
	}

	public static bool Save(string section, string userId) => Write(section + "_" + userId, s[section]);

	/// <summary>
	/// A top-level value, "" when absent.
	/// </summary>
	public static string Get(string key) {
		Dictionary<string, string> values = Read("storage");
		return values != null && values.ContainsKey(key) ? values[key] : "";
	}

	/// <summary>
	/// Stores a top-level value in place of an older one; false only when the write fails.
	/// </summary>
	public static bool Add(string key, string value) {
		Dictionary<string, string> values = Read("storage") ?? new Dictionary<string, string>();
		values[key] = value;
		return Write("storage", values);
	}

	public static void Remove(string key) {
		Dictionary<string, string> values = Read("storage");
		if(values != null && values.Remove(key)) Write("storage", values);
	}

	static string PathOf(string name) => Path.Combine(Application.persistentDataPath, name + ".txt");

	static Dictionary<string, string> Read(string name) {
		if(!File.Exists(PathOf(name))) return null;
		Dictionary<string, string> values = new Dictionary<string, string>();
		foreach(string line in File.ReadAllLines(PathOf(name))) {
			int split = line.IndexOf('=');
			if(split > 0) values[System.Uri.UnescapeDataString(line.Substring(0, split))] = System.Uri.UnescapeDataString(line.Substring(split + 1));
		}
		return values;
	}

	static bool Write(string name, Dictionary<string, string> values) {
		List<string> lines = new List<string>();
		foreach(KeyValuePair<string, string> entry in values) lines.Add(System.Uri.EscapeDataString(entry.Key) + "=" + System.Uri.EscapeDataString(entry.Value));
		try {
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(PathOf(name), lines);
			return true;
		}
		catch(System.Exception) {
			return false;
		}
	}
}
