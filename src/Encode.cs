// makeS: "key=value" pairs joined by '&'; keys and values percent-escaped (Uri.EscapeDataString); returns null for null/empty text or a pair without '='.
// makeC: entries joined by ';', each "code:" followed by a makeS text; returns code → that dictionary; an entry without ':' or with a bad makeS body is skipped.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Parsing, hashing and the gateway's payload formats (above).
/// </summary>
public static class Encode {
	/// <summary>
	/// 0 for empty or bad input.
	/// </summary>
	public static int AF2I(string text) {
		int value;
		return int.TryParse(text, out value) ? value : 0;
	}

	/// <summary>
	/// The first run of digits: "ROOM_3" gives 3, "ASO12" 12, "4_wall" 4; 0 when there is none.
	/// </summary>
	public static int FirstNumber(string text) {
		Match match = Regex.Match(text, "[0-9]+");
		return match.Success ? int.Parse(match.Value) : 0;
	}

	/// <summary>
	/// Rounds to a whole number.
	/// </summary>
	public static float Round(float value) => UnityEngine.Mathf.Round(value);

	/// <summary>
	/// A checkpoint code: a number is itself; any other code ("A3") becomes a hash of its
	/// characters, the same on every run.
	/// </summary>
	public static int ToCode(string code) {
		code = code.Trim();
		int value;
		if(int.TryParse(code, out value)) return value;
		value = 17;
		foreach(char c in code) value = unchecked(value * 31 + c);
		return value;
	}

	public static string MD5(string text) => Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));

	public static string B642S(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

	public static Dictionary<string, string> makeS(string text) {
		if(string.IsNullOrEmpty(text)) return null;
		Dictionary<string, string> output = new Dictionary<string, string>();
		foreach(string pair in text.Split('&')) {
			int split = pair.IndexOf('=');
			if(split < 0) return null;
			output[Uri.UnescapeDataString(pair.Substring(0, split))] = Uri.UnescapeDataString(pair.Substring(split + 1));
		}
		return output;
	}

	public static Dictionary<string, Dictionary<string, string>> makeC(string text) {
		Dictionary<string, Dictionary<string, string>> output = new Dictionary<string, Dictionary<string, string>>();
		foreach(string entry in text.Split(';')) {
			int split = entry.IndexOf(':');
			if(split < 0) continue;
			Dictionary<string, string> body = makeS(entry.Substring(split + 1));
			if(body != null) output[entry.Substring(0, split)] = body;
		}
		return output;
	}

	/// <summary>
	/// The datagram signature hash: SHA-1, 20 bytes.
	/// </summary>
	public static byte[] SHA1(byte[] data) => System.Security.Cryptography.SHA1.HashData(data);
}
