// Stand-in for the game's HTTPS gateway (Game.GATEWAY_URL): accounts, the start handshake, mission sync,
// purchase records and the game server search. HTTPS on 127.0.0.1 with a self-signed certificate made at
// start; accounts in memory. Request and answer formats: src/Netcom.cs; makeS / makeC: src/Encode.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class GatewayServer {
	/// <summary>
	/// An account. The client holds its key (AddAccount's result), whose first 24 characters are UserId.
	/// </summary>
	public class Account {
		public string UserId;
		public string Name;
		/// <summary>
		/// The public name of the player in matches ("psag"); the client's player key is UserId + Agent.
		/// </summary>
		public string Agent = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4));
		/// <summary>
		/// The mission best times, in Game's "a:b:..;..." text.
		/// </summary>
		public string Missions = "";
		/// <summary>
		/// The number of unlocked class slots.
		/// </summary>
		public string Classes = "4";
		public Dictionary<string, string> Stats = new Dictionary<string, string> { ["rank"] = "0", ["coins"] = "0" };
	}

	/// <summary>
	/// The "host:port" of the game server that "find" names (";" between several).
	/// </summary>
	public string GameServer = "127.0.0.1:7777";
	/// <summary>
	/// The accounts by key.
	/// </summary>
	public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
	/// <summary>
	/// A client whose version ("cv") is below this gets "version" (too old) to every request.
	/// </summary>
	public int MinClientVersion = 0;
	public int Port { get; private set; }
	public string Url => "https://127.0.0.1:" + Port + "/client/gateway.php";

	TcpListener listener;
	X509Certificate2 certificate;

	/// <summary>
	/// Makes an account and returns its key: the 24-character userId and a secret. The client stores the key
	/// as "master_account" (or "project_account") and sends it as "auth".
	/// </summary>
	public string AddAccount(string userId, string name) {
		string key = userId + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
		lock(Accounts) Accounts[key] = new Account { UserId = userId, Name = name };
		return key;
	}

	/// <summary>
	/// Serves on 127.0.0.1:port (0: any free port) and returns the port.
	/// </summary>
	public int Start(int port) {
		using(ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256)) {
			CertificateRequest request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
			SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
			names.AddIpAddress(IPAddress.Loopback);
			request.CertificateExtensions.Add(names.Build());
			using(X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
				certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
		}
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint) listener.LocalEndpoint).Port;
		_ = AcceptAll();
		return Port;
	}

	public void Stop() => listener.Stop();

	async Task AcceptAll() {
		while(true) {
			TcpClient client;
			try { client = await listener.AcceptTcpClientAsync(); }
			catch(Exception) { return; }
			_ = Serve(client);
		}
	}

	/// <summary>
	/// One HTTP/1.1 request (a form POST) and its answer, then the connection closes.
	/// </summary>
	async Task Serve(TcpClient client) {
		using(client)
		using(SslStream ssl = new SslStream(client.GetStream())) {
			try {
				await ssl.AuthenticateAsServerAsync(certificate);
				StreamReader reader = new StreamReader(ssl, Encoding.Latin1);
				int length = 0;
				for(string line = await reader.ReadLineAsync(); !string.IsNullOrEmpty(line); line = await reader.ReadLineAsync())
					if(line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
				char[] body = new char[length];
				await reader.ReadBlockAsync(body, 0, length);
				Dictionary<string, string> form = new Dictionary<string, string>();
				foreach(string pair in new string(body).Split('&', StringSplitOptions.RemoveEmptyEntries)) {
					int split = pair.IndexOf('=');
					if(split > 0) form[WebUtility.UrlDecode(pair.Substring(0, split))] = WebUtility.UrlDecode(pair.Substring(split + 1));
				}
				byte[] answer;
				lock(Accounts) answer = Encoding.UTF8.GetBytes(MakeS(Answer(form)));
				await ssl.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n"));
				await ssl.WriteAsync(answer);
			}
			catch(Exception) {
				// A client that hung up.
			}
		}
	}

	Dictionary<string, string> Answer(Dictionary<string, string> form) {
		Dictionary<string, string> answer = new Dictionary<string, string>();
		answer["c"] = form.ContainsKey("c") ? form["c"] : "";
		Account account = null;
		if(form.ContainsKey("cv") && int.Parse(form["cv"]) < MinClientVersion) {
			answer["c"] = "version";
			return answer;
		}
		// Section_Registration: a new account under the name; the client stores link_pa as its account.
		if(answer["c"] == "register") {
			answer["link_pa"] = AddAccount(Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12)), form["name"]);
			return answer;
		}
		// Section_Home.PlayersOnline: the stand-in counts its accounts.
		if(answer["c"] == "online") {
			answer["players"] = "" + Accounts.Count;
			return answer;
		}
		// Requests that need no account are answered before this.
		if(!form.ContainsKey("auth") || !Accounts.TryGetValue(form["auth"], out account)) {
			answer["c"] = "unauthorized";
			return answer;
		}
		// Every request carries the missions the client has not yet seen confirmed, and any purchase records;
		// the store stand-in confirms no purchase, so the records are never "ok".
		if(form.ContainsKey("save_missions")) account.Missions = form["save_missions"];
		if(form.ContainsKey("apc")) answer["apc"] = "unpaid";
		switch(answer["c"]) {
			case "start": AnswerStart(account, answer); break;
			case "up": break;
			case "purchase": break;
			case "find": answer["go"] = GameServer; break;
		}
		return answer;
	}

	void AnswerStart(Account account, Dictionary<string, string> answer) {
		string name = Convert.ToBase64String(Encoding.UTF8.GetBytes(account.Name));
		answer["pcv"] = "1";
		answer["pcf"] = account.UserId + ":" + MakeS(new Dictionary<string, string> { ["n"] = name });
		answer["session"] = MakeS(new Dictionary<string, string> { ["userid"] = account.UserId, ["n"] = name, ["missions"] = account.Missions, ["c"] = account.Classes });
		answer["stats"] = MakeS(account.Stats);
		answer["psag"] = account.Agent;
		answer["pskb"] = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
		answer["svi"] = "10008";
		answer["sto"] = "" + DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		answer["dtr"] = "0";
		answer["mad_max"] = "3";
		answer["mad_init_delay"] = "60";
		answer["mad_delay"] = "300";
	}

	/// <summary>
	/// The makeS text of values (see src/Encode.cs).
	/// </summary>
	static string MakeS(Dictionary<string, string> values) {
		List<string> pairs = new List<string>();
		foreach(KeyValuePair<string, string> entry in values) pairs.Add(Uri.EscapeDataString(entry.Key) + "=" + Uri.EscapeDataString(entry.Value));
		return string.Join("&", pairs);
	}

	/// <summary>
	/// The gateway on the port given as the first argument (default 8443) and the game server (GameServer.cs)
	/// on the second (default 7777), which "find" names.
	/// </summary>
	public static void Main(string[] args) {
		GatewayServer server = new GatewayServer();
		server.GameServer = "127.0.0.1:" + new GameServer(server).Start(args.Length > 1 ? int.Parse(args[1]) : 7777);
		server.Start(args.Length > 0 ? int.Parse(args[0]) : 8443);
		Console.WriteLine("Gateway: " + server.Url);
		Console.WriteLine("Game server: " + server.GameServer);
		Thread.Sleep(Timeout.Infinite);
	}
}
