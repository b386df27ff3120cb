using System;
using System.IO;
using System.Linq;
using Host;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start as the game-flow tests join it: host's scene in a temp save folder, the player loop stepped at once,
/// the console (Debug.Log and the stand-ins' reports) kept in log.
/// </summary>
static class Play {
	public const string Main = "Canvases/MainCanvas/MainScreen/", Lib = "Canvases/MainCanvas/LibraryScreen/", Front = "Canvases/FrontCanvas/";
	public static MainController mc;
	public static string dir;
	public static StringWriter log;

	/// <summary>A first launch in a new save folder.</summary>
	public static MainController Launch(SceneOptions o = null, Action<MainController> scene = null) {
		if (dir != null && Directory.Exists(dir)) Directory.Delete(dir, true);
		dir = Path.Combine(Path.GetTempPath(), "gameflow-" + Guid.NewGuid().ToString("N"));
		return Relaunch(o, scene);
	}

	/// <summary>
	/// A new start of the game with the same save folder (what was not saved is gone); scene changes inspector
	/// values of the built scene before its first frame.
	/// </summary>
	public static MainController Relaunch(SceneOptions o = null, Action<MainController> scene = null) {
		o = o ?? new SceneOptions();
		o.saveDir = dir;
		log = new StringWriter();
		Console.SetOut(log);
		mc = GameScene.Build(o);
		if (scene != null) scene(mc);
		PlayerLoop.Step();
		return mc;
	}

	/// <summary>
	/// A first launch, edit (of what is to be saved; today's login bonus counts as taken), a save, then a later
	/// launch left to open its main screen.
	/// </summary>
	public static MainController LaterLaunch(SceneOptions o = null, Action edit = null, Action<MainController> scene = null) {
		Launch(o, scene);
		mc.saveData.dailyBonusLastRewardedYmdInt.intvalue = LoginBonus.GetTodayYmdInt();
		if (edit != null) edit();
		mc.Save();
		Relaunch(o, scene);
		Until(() => !Shown(Front + "whitePlain") && !Shown(Front + "Panel_NowLoading"), 3);
		return mc;
	}

	public static GameObject Go(string path) {
		var go = GameScene.Find(path);
		Assert.True(go != null, "no object at " + path);
		return go;
	}

	public static bool Shown(string path) {
		return Go(path).activeInHierarchy;
	}

	public static string Text(string path) {
		return Go(path).GetComponent<Text>().text;
	}

	public static void Tap(string path) {
		Assert.True(Shown(path), path + " is not shown");
		PlayerLoop.Tap(Go(path));
	}

	public static void Run(float seconds) {
		PlayerLoop.Run(seconds);
	}

	/// <summary>Steps until done() holds (asserted within maxSeconds of game time).</summary>
	public static void Until(Func<bool> done, float maxSeconds, string what = "the awaited state") {
		for (int i = 0; i < maxSeconds * 60 && !done(); i++) PlayerLoop.Step();
		Assert.True(done(), what + " not reached in " + maxSeconds + " s");
	}

	public static int Balance(string itemId = "currency_my_coin") {
		return StoreInventory.GetItemBalance(itemId);
	}

	public static int Count(string line) {
		return log.ToString().Split('\n').Count(l => l.TrimEnd() == line);
	}

	/// <summary>Taps a living creature, then taps it again once dead: the mutant attacks it, then eats it.</summary>
	public static void Feed(Chara c) {
		Until(() => c.isAlive && !mc.mutant.isAction, 5, "a living creature");
		PlayerLoop.Tap(c.gameObject);
		Until(() => c.state == Chara.State.dead && !mc.mutant.isAction, 2, "a dead creature");
		PlayerLoop.Tap(c.gameObject);
		Until(() => c.state == Chara.State.disable, 1, "the creature eaten");
	}

	/// <summary>
	/// Steps through the playing sequences as a player would: each CharaUp is tapped once it waits for the tap
	/// (5 s after its clickTarget shows); steps until the scroll panel closes and the screen is uncovered.
	/// </summary>
	public static void PlayThrough(float maxSeconds = 40, Action eachFrame = null) {
		float since = -1;
		for (int i = 0; i < maxSeconds * 60 && (Shown(Front + "Panel_ScrollText") || Shown(Front + "whitePlain")); i++) {
			GameObject target = null;
			foreach (var seq in Go(Front + "Panel_ScrollText").GetComponentsInChildren<CharaUp>()) {
				if (seq.clickTarget.activeInHierarchy) target = seq.clickTarget;
			}
			if (target == null) since = -1;
			else if (since < 0) since = Time.time;
			else if (Time.time - since > 5.2f) {
				PlayerLoop.Tap(target);
				since = -1;
			}
			if (eachFrame != null) eachFrame();
			PlayerLoop.Step();
		}
		Assert.False(Shown(Front + "Panel_ScrollText") || Shown(Front + "whitePlain"), "the sequences did not end");
	}
}
