/*
 * Command-line host that parses options, builds one scene and then drives the player loop in real
 * time at 60 frames a second. A background thread feeds lines from standard input into a queue.
 * Between frames, the main loop applies queued commands until a wait or hold sets a future time.
 * It ends on quit or at end of input.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Host {
	/// <summary>
	/// Starts the game's scene (or, with "i18n", the i18n sample scene), runs the player loop at 60 frames a second
	/// in real time and applies the player's commands, read from standard input, between frames.
	/// </summary>
	public static class Program {
		const string Usage = "usage: host [i18n] [--save DIR] [--lang English|Japanese] [--debug] [--debuglang English|Japanese] [--instantlevelup] [--lastforcereset] [--admode AdMob|IMobileOnly|NendOnly] [--adtest]"
			+ " [--respawn Ver0_1_0_firstTest|Ver1_0_0|Ver2_0_0] [--defs URL] [--news URL]";
		const string Help = "commands: wait SECONDS | tap PATH | hold SECONDS | type PATH TEXT | show [PATH] | page MESSAGE"
			+ " | pause | resume | offline | online | quit";

		static float waitUntil;
		static bool holding;

		public static int Main(string[] args) {
			// Invariant culture keeps decimal points stable for float.Parse and for the "0.00"
			// formats in Show.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			var o = new SceneOptions();
			bool i18n = false;
			// A missing value after an option, an unknown enum name or an unknown word all land in
			// the catch. The program prints the usage and exits with 2.
			try {
				for (int i = 0; i < args.Length; i++) {
					switch (args[i]) {
						case "i18n": i18n = true; break;
						case "--save": o.saveDir = args[++i]; break;
						case "--lang": o.language = Enum.Parse<SystemLanguage>(args[++i]); break;
						case "--debug": o.debugMode = true; break;
						case "--debuglang": o.debugLanguage = Enum.Parse<SystemLanguage>(args[++i]); break;
						case "--instantlevelup": o.instantLevelupMode = true; break;
						case "--lastforcereset": o.lastForceReset = true; break;
						case "--admode": o.adMode = Enum.Parse<AdManager.AdMode>(args[++i]); break;
						case "--adtest": o.adTestMode = true; break;
						case "--respawn": o.respawnLogic = Enum.Parse<SceneOptions.RespawnLogicType>(args[++i]); break;
						case "--defs": o.defsURL = args[++i]; break;
						case "--news": o.newsURL = args[++i]; break;
						default: throw new ArgumentException(args[i]);
					}
				}
			} catch (Exception) {
				Console.Error.WriteLine(Usage);
				return 2;
			}

			// Filled by the reader thread. CompleteAdding at end of input lets the loop turn an
			// empty, finished queue into quit.
			var input = new BlockingCollection<string>();
			var reader = new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null) input.Add(line);
				input.CompleteAdding();
			});
			reader.IsBackground = true;

			Console.WriteLine(Help);
			// Only the i18n scene reports a result, so for the game scene the report counts as
			// already done.
			bool reported = !i18n;
			if (i18n) I18nScene.Build(o);
			else GameScene.Build(o);
			reader.Start();

			var clock = System.Diagnostics.Stopwatch.StartNew();
			long startFrame = Time.frameCount;
			while (true) {
				// Applies commands while the wait time is reached. The 0.0001 slack keeps float
				// rounding from costing one extra frame. Pending hold presses are released before
				// the next command.
				while (Time.time >= waitUntil - 0.0001f) {
					if (holding) {
						PlayerLoop.Press(false);
						holding = false;
					}
					string line;
					if (!input.TryTake(out line)) {
						if (input.IsCompleted) line = "quit";
						else break;
					}
					try {
						if (!Apply(line.Trim())) return 0;
					} catch (FormatException) {
						Console.WriteLine("? " + line + "\n" + Help);
					}
				}
				// Frame n is due at (n+1)·1000/60 ms after start. After 59 frames the next is due
				// at 1000 ms, so the loop sleeps only when ahead of that time.
				double due = (Time.frameCount - startFrame + 1) * 1000.0 / 60.0 - clock.Elapsed.TotalMilliseconds;
				if (due > 0) Thread.Sleep(TimeSpan.FromMilliseconds(due));
				PlayerLoop.Step();
				if (!reported && I18nScene.Result() != null) {
					Console.WriteLine("MainScript set: " + I18nScene.Result());
					reported = true;
				}
			}
		}

		/// <summary>Applies one command; false after quit.</summary>
		static bool Apply(string line) {
			// At most three words. For type, the third word keeps the rest of the line, spaces
			// included.
			string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return true;
			// The text after the command word, used whole by wait, hold, tap, show and page.
			string arg = line.Substring(w[0].Length).Trim();
			GameObject go;
			switch (w[0]) {
				case "wait":
					// A bad number throws FormatException, which Main catches and answers with the
					// help text.
					waitUntil = Time.time + float.Parse(arg, CultureInfo.InvariantCulture);
					break;
				case "hold":
					// The press stays down until the wait ends; Main then releases it.
					PlayerLoop.Press(true);
					holding = true;
					waitUntil = Time.time + float.Parse(arg, CultureInfo.InvariantCulture);
					break;
				case "tap":
					go = Target(arg);
					if (go != null) PlayerLoop.Tap(go);
					break;
				case "type":
					go = w.Length > 1 ? Target(w[1]) : null;
					if (go != null) go.GetComponent<UnityEngine.UI.InputField>().text = w.Length > 2 ? w[2] : "";
					break;
				case "show":
					Console.Write(GameScene.Show(arg == "" ? null : arg));
					break;
				case "page":
					go = GameObject.Find("WebViewObject");
					if (go == null) Console.WriteLine("no web view is open");
					else go.GetComponent<WebViewObject>().SendPageMessage(arg);
					break;
				case "pause":
				case "resume":
					PlayerLoop.Pause(w[0] == "pause");
					break;
				case "offline":
				case "online":
					Application.internetReachability = w[0] == "online"
						? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
					break;
				case "quit":
					PlayerLoop.Quit();
					return false;
				default:
					Console.WriteLine("? " + line + "\n" + Help);
					break;
			}
			return true;
		}

		/// <summary>
		/// Looks up path with GameScene.Find and reports a miss on standard output. Returns null
		/// then.
		/// </summary>
		static GameObject Target(string path) {
			var go = GameScene.Find(path);
			if (go == null) Console.WriteLine("no object at " + path);
			return go;
		}
	}
}
