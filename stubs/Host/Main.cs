// Stand-in for the engine's player: builds the scene (Scene.cs) and runs it on typed commands, one a line:
//   tap <button> | hold <button> | release <button> | stick <angle> <amount> | stick off | type <field> <text>
//   run <seconds> | print <object> | state | quit
// Time moves only on "run" (and two frames for tap). Usage: Host [gateway url]; without a url the gateway
// and game server stand-ins (stubs/Server) run in this process, and the game stores its settings in a new folder.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class HostMain {
	public static void Main(string[] args) {
		string url = args.Length > 0 ? args[0] : null;
		if(url == null) {
			// Its accounts live as long as this process, so the game keeps its own in a new folder too.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
			GatewayServer gateway = new GatewayServer();
			gateway.Start(0);
			gateway.GameServer = "127.0.0.1:" + new GameServer(gateway).Start(0);
			url = gateway.Url;
		}
		Game game = Scene.Build(url);
		Console.WriteLine("gateway " + url);
		for(string line; (line = Console.ReadLine()) != null; ) {
			string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if(w.Length == 0) continue;
			try {
				switch(w[0]) {
					case "tap": Scene.Tap(w[1]); break;
					case "hold": Scene.Hold(w[1]); break;
					case "release": Scene.Release(w[1]); break;
					case "stick":
						if(w[1] == "off") Scene.StickOff();
						else Scene.Stick(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
						break;
					case "type": Scene.Type(w[1], w.Length > 2 ? w[2] : ""); break;
					case "run": Run(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
					case "print": Console.WriteLine(Scene.Print(w[1])); break;
					case "state": Console.WriteLine(Scene.State(game)); break;
					case "quit": EngineLoop.Quit(); return;
					default: Console.WriteLine("unknown command " + w[0]); break;
				}
			}
			catch(Exception e) {
				Console.WriteLine(e.Message);
			}
		}
	}

	/// <summary>
	/// Frames at the pace of real time, so that the servers' answers come within the run as in a game.
	/// </summary>
	static void Run(float seconds) {
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for(int frame = 1; frame * EngineLoop.FrameTime < seconds + 0.001f; frame ++) {
			EngineLoop.Step();
			System.Threading.Thread.Sleep(System.Math.Max(0, (int) (frame * EngineLoop.FrameTime * 1000 - clock.ElapsedMilliseconds)));
		}
	}
}
