using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class ServiceTests {
	static string NewUserId() => System.Guid.NewGuid().ToString("N").Substring(0, 24);

	[Fact]
	public void StorageKeepsEachUsersSectionAndTheTopLevelValues() {
		EngineLoop.Reset();
		string before = Application.persistentDataPath;
		// A fresh folder per run keeps these saves apart from other tests' files; the finally
		// block deletes it and puts the old path back.
		Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "storage-test-" + NewUserId());
		try {
			// Only the keys named in defaults exist after Load, each as an empty string, so "s1n"
			// later exists only in b's saved section.
			Storage.defaults["user"] = new string[] { "lang", "apc" };
			string a = NewUserId(), b = NewUserId();
			Storage.Load("user");
			Storage.s["user"]["lang"] = "de";
			Assert.True(Storage.Save("user", a));
			Storage.Load("user");
			Storage.s["user"]["lang"] = "fr";
			Storage.s["user"]["s1n"] = "Sniper = 1; x&y";
			Assert.True(Storage.Save("user", b));

			// Load resets the section to the defaults, and Check then reads back only the section
			// saved under the given id. An id that was never saved makes Check return false.
			Storage.Load("user");
			Assert.Equal("", Storage.s["user"]["lang"]);
			Assert.True(Storage.Check("user", a));
			Assert.Equal("de", Storage.s["user"]["lang"]);
			Assert.Equal("", Storage.s["user"]["apc"]);
			Assert.False(Storage.s["user"].ContainsKey("s1n"));
			Assert.True(Storage.Check("user", b));
			// The spaces, '=', ';' and '&' in this value come back unchanged.
			Assert.Equal("Sniper = 1; x&y", Storage.s["user"]["s1n"]);
			Assert.False(Storage.Check("user", NewUserId()));

			// A top-level value is replaced in place, and Remove drops it.
			Assert.Equal("", Storage.Get("master_account"));
			Assert.True(Storage.Add("master_account", a + "one"));
			Assert.True(Storage.Add("master_account", a + "two"));
			Assert.Equal(a + "two", Storage.Get("master_account"));
			Storage.Remove("master_account");
			Assert.Equal("", Storage.Get("master_account"));
		}
		finally {
			System.IO.Directory.Delete(Application.persistentDataPath, true);
			Application.persistentDataPath = before;
		}
	}

	[Fact]
	public void LocaleFallsBackToEnglishAndHoldsEveryKey() {
		EngineLoop.Reset();
		Locale.SetLanguage("de");
		Assert.Equal("en", Locale.Language);
		Locale.SetLanguage("");
		Assert.Equal("en", Locale.Language);
		foreach(string key in new string[] { "default_class", "res_time", "res_best_time", "res_score" }) Assert.Contains("[A]", Locale.Get(key));
		List<string> keys = new List<string> { "classes_title", "classes_title_start", "game_id", "res_new_best_time" };
		for(int mission = 1; mission <= 20; mission++) keys.Add("mission_" + mission);
		for(int act = 1; act <= 4; act++) keys.Add("act_title_" + act);
		foreach(string key in keys) Assert.NotEqual(key, Locale.Get(key));
		Assert.Equal("no_such_key", Locale.Get("no_such_key"));
	}

	/// <summary>
	/// Sends one request and steps the engine until its callback came (at most about 20 s).
	/// </summary>
	static List<string> Send(Dictionary<string, string> data, List<Dictionary<string, string>> answers) {
		List<string> order = new List<string>();
		Netcom.message = (status, answer) => order.Add("message " + status + " " + (answer == null));
		Assert.True(Netcom.request(data, (status, answer) => { order.Add("callback " + status + " " + (answer == null)); answers.Add(answer); }, true) > 0);
		for(int frame = 0; frame < 4000 && order.Count < 2; frame++) {
			EngineLoop.Step();
			System.Threading.Thread.Sleep(5);
		}
		return order;
	}

	[Fact]
	public void NetcomAnswersReachMessageThenCallback() {
		EngineLoop.Reset();
		GatewayServer server = new GatewayServer();
		server.Start(0);
		try {
			string userId = NewUserId();
			string account = server.AddAccount(userId, "Ann é");
			Netcom.gateway_url = server.Url;
			Netcom.client_version = "10008";
			List<Dictionary<string, string>> answers = new List<Dictionary<string, string>>();

			// Without "auth" the gateway still answers with status 200, but its "c" field is
			// "unauthorized".
			Assert.Equal(new List<string> { "message 200 False", "callback 200 False" }, Send(new Dictionary<string, string> { ["c"] = "start" }, answers));
			Assert.Equal("unauthorized", answers[0]["c"]);

			// The answer lands at answers[1] because the first Send added answers[0]. The session
			// echoes save_missions and holds the name in base64.
			Send(new Dictionary<string, string> { ["c"] = "start", ["auth"] = account, ["save_missions"] = "5:0;0:7" }, answers);
			Dictionary<string, string> session = Encode.makeS(answers[1]["session"]);
			Assert.Equal(userId, session["userid"]);
			Assert.Equal("Ann é", Encode.B642S(session["n"]));
			Assert.Equal("5:0;0:7", session["missions"]);
			Assert.NotEmpty(Encode.makeC(answers[1]["pcf"]));

		}
		finally {
			server.Stop();
		}
	}

	[Fact]
	public void NetcomFailureGivesNullToMessageThenCallback() {
		EngineLoop.Reset();
		// Binding port 0 and then stopping frees a port that nothing listens on, so the request
		// fails: status 0 and a null answer reach both the hook and the callback.
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		int port = ((IPEndPoint) closed.LocalEndpoint).Port;
		closed.Stop();
		Netcom.gateway_url = "https://127.0.0.1:" + port + "/client/gateway.php";
		List<Dictionary<string, string>> answers = new List<Dictionary<string, string>>();
		Assert.Equal(new List<string> { "message 0 True", "callback 0 True" }, Send(new Dictionary<string, string> { ["c"] = "up" }, answers));
	}
}
