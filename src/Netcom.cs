// The gateway (Netcom.gateway_url, HTTPS):
//   Request: a form POST (application/x-www-form-urlencoded) of the caller's fields plus "cv", the client
//     version. "c" names the request: "start", "up", "purchase", "find", ... Game.SendRequest adds "auth"
//     (the stored account, whose first 24 characters are the user id), "apc", "pskb", "mskb", "pcv" and
//     "save_missions" when it has them.
//   Answer: status 200 and a makeS text (see Encode.cs) holding "c": the request's name, or "unauthorized"
//     (the account is unknown) or "version" (the client is too old), plus that request's fields.
//   Anything else (no connection, another status) is a failure: status 0 and null data.
using System.Collections.Generic;
using UnityEngine.Networking;

public delegate void NetcomCallback(int status, Dictionary<string, string> data);
public delegate bool PurchaseCallback(string productId, string transactionId, string receipt);
public delegate void ResponseCallback(string channel, string eventName, byte[] data);

/// <summary>
/// The client of the game's gateway and the resolver of the game servers' endpoints.
/// </summary>
public static class Netcom {
	public static string gateway_url = "";
	public static string client_version = "";
	/// <summary>
	/// The global handler; it gets every answer of a request sent with notify, before the request's own callback.
	/// </summary>
	public static NetcomCallback message;

	static int last_id = 0;

	/// <summary>
	/// Sends data (not changed) and returns the request's id, above 0. The answer comes on the engine's main
	/// loop: first to message when notify is set (Game always sets it), then to callback (may be null).
	/// </summary>
	public static int request(Dictionary<string, string> data, NetcomCallback callback, bool notify) {
		Dictionary<string, string> form = new Dictionary<string, string>(data);
		form["cv"] = client_version;
		UnityWebRequest web = UnityWebRequest.Post(gateway_url, form);
		web.SendWebRequest().completed += operation => {
			int status = 0;
			Dictionary<string, string> answer = null;
			if(web.result == UnityWebRequest.Result.Success && web.responseCode == 200) {
				status = 200;
				answer = Encode.makeS(web.downloadHandler.text);
			}
			web.Dispose();
			if(notify && message != null) message(status, answer);
			if(callback != null) callback(status, answer);
		};
		return ++last_id;
	}

	/// <summary>
	/// Resolves host and port to an endpoint. An address literal is taken as it is, IPv4 or IPv6;
	/// a name takes its first address.
	/// </summary>
	public static System.Net.EndPoint ResolveEndPoint(string host, int port) {
		System.Net.IPAddress address;
		if(!System.Net.IPAddress.TryParse(host, out address)) address = System.Net.Dns.GetHostAddresses(host)[0];
		return new System.Net.IPEndPoint(address, port);
	}
}
