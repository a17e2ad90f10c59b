using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts, one table per language: the text asset "Locale/&lt;code&gt;", a "key=value" line each.
/// A language without a table falls back to English ("en").
/// </summary>
public static class Locale {
	/// <summary>
	/// The code of the table in use.
	/// </summary>
	public static string Language { get; private set; } = "en";

	static Dictionary<string, string> table;

	public static void SetLanguage(string code) {
		TextAsset text = code == "" ? null : Resourcer.GetTextAsset("Locale/" + code);
		if(text == null) {
			code = "en";
			text = Resourcer.GetTextAsset("Locale/en");
		}
		table = new Dictionary<string, string>();
		foreach(string line in text.text.Split('\n')) {
			int split = line.IndexOf('=');
			if(split > 0) table[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r');
		}
		Language = code;
	}

	/// <summary>
	/// The text for key; the key itself when the table has none. Texts keep "[A]" for the caller to replace.
	/// </summary>
	public static string Get(string key) {
		if(table == null) SetLanguage("en");
		return table.ContainsKey(key) ? table[key] : key;
	}
}
