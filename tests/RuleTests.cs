/*
 * Exercises the game's rules through xunit facts run on a simulated player loop. Each fact either
 * builds the full game scene through Launch or builds a small scene by hand, then advances
 * simulated time with PlayerLoop.Run or PlayerLoop.Step. It then checks positions, store balances,
 * captured console text and PlayerLoop.exceptionCount. The helpers share process-wide state: the
 * player loop, Console.Out while Capture runs, the store balances, the prefs stores and, in one
 * fact, CultureInfo.CurrentCulture. Every Launch without a chosen directory gets a fresh save
 * directory, so saves from different facts never meet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using net.talvira;
using net.talvira.unity5;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Direction = CharactorDirectionHelper.Direction;
using ItemType = LoginBonusDef.ItemType;
using Reward = LoginBonusDef.Reward;

/// <summary>
/// The calls for other code (jobs 26-29) and the rules, branches and error paths the jobs rest on.
/// </summary>
public class RuleTests {
	// ---- helpers ----

	/// <summary>A behaviour that only hosts coroutines.</summary>
	public class Runner : MonoBehaviour {
	}

	/// <summary>
	/// Only builds a unique path under the temp folder; the "N" Guid format gives 32 hex digits
	/// with no hyphens. Nothing is created here: DefsURL creates its directory itself, and Launch
	/// hands the path to the scene builder.
	/// </summary>
	static string NewDir() {
		return Path.Combine(Path.GetTempPath(), "ruletests", Guid.NewGuid().ToString("N"));
	}

	/// <summary>Builds the game's scene; a later launch first launches once and saves.</summary>
	static MainController Launch(SceneOptions o, bool later = false, Action<MainController> beforeRelaunch = null) {
		// The directory is written back into the caller's options, so passing the same
		// SceneOptions again rebuilds against the same save. The round-trip fact relies on that.
		if (o.saveDir == null) o.saveDir = NewDir();
		var mc = GameScene.Build(o);
		// A later launch steps once so the first build's startup runs, then saves. Next it gives
		// the hook a chance to change the save or prefs, and only then builds again. The
		// controller returned is the second one, which has read what the first one wrote.
		if (later) {
			PlayerLoop.Step();
			mc.Save();
			if (beforeRelaunch != null) beforeRelaunch(mc);
			mc = GameScene.Build(o);
		}
		return mc;
	}

	static GameObject Find(string path) {
		// Every lookup path is relative to the Canvases root, so callers start at "MainCanvas/..."
		// or "FrontCanvas/...".
		return GameScene.Find("Canvases/" + path);
	}

	/// <summary>
	/// The defs text goes into its own fresh directory and comes back as a file: URI, so the
	/// scene's defsURL loads it like a remote file. No two launches share a defs file.
	/// </summary>
	static string DefsURL(string text) {
		var dir = NewDir();
		Directory.CreateDirectory(dir);
		var path = Path.Combine(dir, "defs.txt");
		File.WriteAllText(path, text);
		return new Uri(path).AbsoluteUri;
	}

	static int Balance(string itemId) {
		return StoreInventory.GetItemBalance(itemId);
	}

	/// <summary>
	/// The old writer is restored in finally, so a throwing action still leaves the console as it
	/// was. The exception then propagates and no text is returned. Only what goes through
	/// Console.Out is captured.
	/// </summary>
	static string Capture(Action a) {
		var old = Console.Out;
		var sw = new StringWriter();
		Console.SetOut(sw);
		try {
			a();
		} finally {
			Console.SetOut(old);
		}
		return sw.ToString();
	}

	static int Count(string s, string part) {
		int n = 0;
		// Each search resumes after the previous match, so matches are counted without overlap:
		// "aaaa" holds "aa" twice, not three times.
		for (int i = s.IndexOf(part); i >= 0; i = s.IndexOf(part, i + part.Length)) n++;
		return n;
	}

	/// <summary>A tiny scene: a root with a coroutine host, and a 200x40 text line prefab.</summary>
	static (Runner, GameObject, GameObject) TextScene() {
		// The scene objects are created between BeginScene and EndScene so the loop treats them as
		// one scene.
		PlayerLoop.Reset();
		PlayerLoop.BeginScene();
		var root = new GameObject("root");
		var runner = root.AddComponent<Runner>();
		// The prefab carries a Text for the line and the rect-transform behaviour whose x and y
		// the facts read. Its 200-wide size gives the danmaku start point of 400 + 200 / 2 = 500
		// used below.
		var prefab = PlayerLoop.MakePrefab(new GameObject("line", typeof(Text), typeof(MyBehaviour2DSpriteWithRectTransform)));
		((RectTransform)prefab.transform).sizeDelta = new Vector2(200, 40);
		PlayerLoop.EndScene();
		return (runner, root, prefab);
	}

	/// <summary>
	/// Each helper under test gets its own holder, so child counts and child indices belong to that
	/// helper alone.
	/// </summary>
	static GameObject Placeholder(GameObject root) {
		var go = new GameObject("texts");
		go.transform.SetParent(root.transform, false);
		return go;
	}

	static MyBehaviour2DSpriteWithRectTransform Line(GameObject holder, int i) {
		// Child i is the i-th created line: the helpers add one child per text line, in text
		// order.
		return holder.transform.GetChild(i).GetComponent<MyBehaviour2DSpriteWithRectTransform>();
	}

	static GameObject Child(GameObject parent, string name, params Type[] components) {
		var go = new GameObject(name, components);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static Reward R(ItemType type, int amount) {
		return new Reward { itemType = type, amount = amount };
	}

	/// <summary>
	/// Local today shifted by whole days and written as yyyyMMdd digits parsed as an int, the same
	/// form the login bonus and its save field use.
	/// </summary>
	static int Ymd(int daysFromToday) {
		return int.Parse(DateTime.Now.AddDays(daysFromToday).ToString("yyyyMMdd"));
	}

	// ---- 26-29: calls for other code ----

	[Fact]
	public void I18nTest1_and_Get_fall_back_to_the_default_language() {
		// Test1's log must show the Japanese entry for test1 and the English fallback for test2.
		var log = Capture(() => I18nTest.Test1());
		Assert.Contains("Get Test 1 : テスト文字列1", log);
		Assert.Contains("Get Test 2 : hello world! test2", log);

		var i18n = new I18n { currentLang = SystemLanguage.Japanese, defaultLang = SystemLanguage.English };
		// An empty entry in the current language counts as missing, so the default language's text
		// is used.
		I18n.dict[SystemLanguage.Japanese]["test1"] = "";
		Assert.Equal("hello world! test1", i18n.Get<string>("test1"));
		// A language with no entries at all also falls back; a key missing from both languages
		// throws.
		i18n.currentLang = SystemLanguage.French;
		Assert.Equal("hello world! test2", i18n.Get<string>("test2"));
		Assert.Throws<KeyNotFoundException>(() => i18n.Get<string>("missing"));
	}

	[Fact]
	public void Experience_thresholds_are_running_sums_and_level_follows_experience() {
		// Each threshold is the sum of the needs before it: 0, 10, 10 + 20 = 30. The final need
		// adds no threshold but the -1 end mark, so level 3 is the top.
		var e = new Experience(new List<int> { 10, 20, 30 });
		Assert.Equal(new[] { 0, 10, 30, -1 }, e.needExps);
		// Experience has no setter of its own: its stored value is replaced.
		var field = typeof(Experience).GetField("experience", BindingFlags.NonPublic | BindingFlags.Instance);
		var levels = new List<int>();
		foreach (int exp in new[] { 0, 9, 10, 29, 30, 500 }) {
			// Seed 1 is arbitrary; level reads the value back with the same seed. With the
			// thresholds 0, 10 and 30, the values 9 → 1, 10 → 2, 29 → 2, 30 → 3 and 500 → 3 show
			// that a threshold is reached inclusively.
			field.SetValue(e, new XorInt(1, exp));
			levels.Add(e.level);
		}
		Assert.Equal(new[] { 1, 1, 2, 2, 3, 3 }, levels);
		// A non-positive need caps the table there.
		Assert.Equal(new[] { 0, 10, -1 }, new Experience(new List<int> { 10, 0, 30 }).needExps);
	}

	[Fact]
	public void DanmakuHelper_scrolls_lines_skips_by_press_calls_back_once_and_destroys() {
		var (runner, root, prefab) = TextScene();
		var holder = Placeholder(root);
		var fastHolder = Placeholder(root);
		var stuckHolder = Placeholder(root);
		int done = 0, fastDone = 0, stuckDone = 0;
		// Three helpers on the same text: a normal one that is never pressed, one that is always
		// pressed, and one that is pressed but not skippable. The 400 is the scroll speed in units
		// a second.
		var helper = new DanmakuHelper(runner, "a\n[sec:1]b", null, Color.white, null, holder, prefab, () => done++, true, () => false, 20, 400);
		new DanmakuHelper(runner, "a\n[sec:1]b", null, Color.white, null, fastHolder, prefab, () => fastDone++, true, () => true, 20, 400);
		new DanmakuHelper(runner, "a\n[sec:1]b", null, Color.white, null, stuckHolder, prefab, () => stuckDone++, false, () => true, 20, 400);
		// All lines exist as children as soon as the helper is built, before any time has run.
		Assert.Equal(2, holder.transform.childCount);

		// After 0.5 s the first line is at 500 − 0.5 × 400 = 300. The [sec:1] line is parked at x
		// 10000 until its time comes.
		PlayerLoop.Run(0.5f);
		// From 400 + width/2 leftwards at the scroll speed; the tagged line waits off screen.
		Assert.InRange(Line(holder, 0).x, 295, 305);
		Assert.Equal(10000, Line(holder, 1).x);
		Assert.Equal(0, fastDone);

		// At 0.7 s the pressed helper has run 0.7 × 6 = 4.2 s of timeline, which is past 3.5, so
		// it is done. At 0.5 s it had run only 3.0.
		PlayerLoop.Run(0.2f);
		// A held press runs six times as fast (1 + (800 + 200) / 400 = 3.5 s of timeline), unless not skippable.
		Assert.Equal(1, fastDone);
		Assert.Equal(0, stuckDone);

		// At 0.5 + 0.2 + 2.6 = 3.3 s the normal helper is short of 3.5; 0.3 s more passes it. The
		// last line is deactivated once it is off screen.
		PlayerLoop.Run(2.6f);
		Assert.Equal(0, done);
		PlayerLoop.Run(0.3f);
		Assert.Equal(1, done);
		Assert.False(Line(holder, 1).gameObject.activeSelf);
		// More time after the end must not fire the callback again.
		PlayerLoop.Run(0.5f);
		Assert.Equal(1, done);

		// The Step lets the destroyed line objects actually leave the hierarchy before the child
		// count is read.
		helper.Destroy();
		PlayerLoop.Step();
		Assert.Equal(0, holder.transform.childCount);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void StaffRollHelper_rolls_lines_up_with_fades_skips_by_press_calls_back_and_destroys() {
		var (runner, root, prefab) = TextScene();
		var holder = Placeholder(root);
		var fastHolder = Placeholder(root);
		int done = 0, fastDone = 0;
		// lineHeight 40, fadeSize 100: lines enter at -580, are opaque from -480, done when the last passes 620.
		var helper = new StaffRollHelper(runner, "A\nB\nC", null, Color.white, null, holder, prefab, () => done++, true, () => false, 20, 40, 100, 0, 400);
		new StaffRollHelper(runner, "A\nB\nC", null, Color.white, null, fastHolder, prefab, () => fastDone++, true, () => true, 20, 40, 100, 0, 400);
		Assert.Equal(3, holder.transform.childCount);
		// Lines start inside the bottom fade band, so their text starts fully transparent.
		Assert.Equal(0, Line(holder, 0).GetComponent<Text>().color.a);

		// The last line starts at −660 and must travel 1280 to pass 620, so the roll needs 3.2 s.
		// Pressed, 0.6 s × 6 = 3.6 s is enough.
		PlayerLoop.Run(0.6f);
		Assert.Equal(1, fastDone);
		PlayerLoop.Run(0.4f);
		Assert.InRange(Line(holder, 0).y, -185, -175);
		Assert.InRange(Line(holder, 2).y, -265, -255);
		Assert.Equal(1, Line(holder, 0).GetComponent<Text>().color.a);

		// Unpressed, the roll is not done at 3.1 s but is done at 3.3 s, and it fires only once.
		PlayerLoop.Run(2.1f);
		Assert.Equal(0, done);
		PlayerLoop.Run(0.2f);
		Assert.Equal(1, done);
		PlayerLoop.Run(0.5f);
		Assert.Equal(1, done);

		helper.Destroy();
		PlayerLoop.Step();
		Assert.Equal(0, holder.transform.childCount);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void RespawnLogic_static_helpers() {
		// Ver1, first phase: each missing chara costs one interval.
		Assert.Equal(6, RespawnLogicVer1_0_0.GetNextFullCharaSec(new List<Chara>(), 7, 10, 60, 2));
		// Later phase: until the latest deflated waiting chara is back; 0 when none waits or it is overdue.
		PlayerLoop.Reset();
		// All deflate times are taken relative to one reading of the clock, and the 49..51 range
		// below allows the clock to tick while the fact runs.
		long now = Utils.GetUnixTime();
		var charas = new List<Chara>();
		foreach (long ago in new long[] { 10, 50, 0 }) {
			var c = new GameObject("c", typeof(Chara)).GetComponent<Chara>();
			c.latestDeflateUnixtime = now - ago;
			charas.Add(c);
		}
		charas[2]._state = Chara.State.wait;
		// Passing 11 selects the later phase.
		Assert.InRange(RespawnLogicVer1_0_0.GetNextFullCharaSec(charas, 11, 10, 60, 2), 49, 51);
		charas[0]._state = Chara.State.walk;
		charas[1].latestDeflateUnixtime = now - 100;
		Assert.Equal(0, RespawnLogicVer1_0_0.GetNextFullCharaSec(charas, 11, 10, 60, 2));
		charas[1]._state = Chara.State.wait;
		Assert.Equal(0, RespawnLogicVer1_0_0.GetNextFullCharaSec(charas, 11, 10, 60, 2));

		// Ver2: cumulative schedule, the rest to fill, and how many should exist after some time.
		var secs = new List<int> { 10, 10, 30, 30 };
		// The schedule is summed: 10, 10 + 10 = 20, 20 + 30 = 50, 50 + 30 = 80.
		var sums = RespawnLogicVer2_0_0.GetElapsedSums(4, secs);
		Assert.Equal(new[] { 10, 20, 50, 80 }, sums);
		// The seconds from index 2 to the end are added: 30 + 30 = 60. From index 4 nothing is
		// left, so the result is 0.
		Assert.Equal(60, RespawnLogicVer2_0_0.SumFillByBack(secs, 2));
		Assert.Equal(60, RespawnLogicVer2_0_0.GetNextFullCharaSec(secs, 2));
		Assert.Equal(0, RespawnLogicVer2_0_0.SumFillByBack(secs, 4));
		// A chara counts only once the elapsed time is past its sum: 10 → 0, 11 → 1, 20 → 1, 21 →
		// 2 and 81 → 4.
		var counts = new[] { 0, 10, 11, 20, 21, 81 }.Select(t => RespawnLogicVer2_0_0.GetCurrentExistCountByElapsedTime(sums, t));
		Assert.Equal(new[] { 0, 0, 1, 1, 2, 4 }, counts);
	}

	[Fact]
	public void AdManager_UNITTEST_CountUpAndShowFullscreenAd_succeeds() {
		PlayerLoop.Reset();
		var log = Capture(() => new GameObject("ads").AddComponent<AdManager>().UNITTEST_CountUpAndShowFullscreenAd());
		// The unit-test routine must log three successes, no failure, and its counter-reached
		// line.
		Assert.Equal(3, Count(log, "succeed."));
		Assert.Equal(0, Count(log, "FAILURE"));
		Assert.Contains("testCounter Reached!", log);
	}

	[Fact]
	public void FrameAnimations_step_through_sprites_stop_at_the_end_or_loop() {
		PlayerLoop.Reset();
		PlayerLoop.BeginScene();
		var a = new Sprite("a");
		var b = new Sprite("b");
		var c = new Sprite("c");
		var image = new GameObject("image", typeof(ImageAnimation)).GetComponent<ImageAnimation>();
		image._sprites = new List<Sprite> { a, b, c };
		image.playOnAwake = true;
		var sprite = new GameObject("sprite", typeof(SpriteAnimation)).GetComponent<SpriteAnimation>();
		sprite._sprites = new List<Sprite> { a, b };
		sprite.playOnAwake = true;
		sprite.looping = true;
		PlayerLoop.EndScene();

		// At 0.15 s the image shows the first sprite and currentFrame already points at the next
		// one.
		PlayerLoop.Run(0.15f);
		Assert.Same(a, image.image.sprite);
		Assert.Equal(1, image.currentFrame);
		PlayerLoop.Run(0.2f);
		// A non-looping animation stops on its last sprite and rewinds.
		Assert.Same(c, image.image.sprite);
		Assert.True(image.isStopped);
		Assert.Equal(0, image.currentFrame);
		// In the looping animation, currentFrame keeps counting past the list. Five frames in, it
		// shows index 4 % 2, which is sprite a.
		PlayerLoop.Run(0.2f);
		Assert.Same(c, image.image.sprite);
		Assert.Same(a, sprite.sprRenderer.sprite);
		Assert.Equal(5, sprite.currentFrame);
		Assert.True(sprite.isPlaying);

		// Setting the sprites shows the first at once; disabling stops.
		sprite.sprites = new List<Sprite> { c, b };
		Assert.Same(c, sprite.sprRenderer.sprite);
		sprite.gameObject.SetActive(false);
		Assert.True(sprite.isStopped);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void MyPanel_fades_open_runs_init_once_closes_with_callback_and_by_a_tap_outside() {
		PlayerLoop.Reset();
		PlayerLoop.BeginScene();
		// The children are found by their names "clickguard" and "Button", and the Step after
		// EndScene lets the panel set itself up and add its CanvasGroup.
		var go = new GameObject("Panel", typeof(MyPanel));
		var guard = Child(go, "clickguard", typeof(Image));
		var button = Child(go, "Button", typeof(Image), typeof(Button)).GetComponent<Button>();
		var panel = go.GetComponent<MyPanel>();
		panel.fadeSpeed = 0.2f;
		PlayerLoop.EndScene();
		PlayerLoop.Step();
		var cg = go.GetComponent<CanvasGroup>();

		int inits = 0, closed = 0;
		panel.SetInitAction(() => inits++);
		// Open marks the panel open at once but starts from alpha 0. With fadeSpeed 0.2, 0.3 s is
		// enough to reach 1.
		panel.Open();
		Assert.True(panel.isOpen);
		Assert.Equal(0, cg.alpha);
		PlayerLoop.Run(0.3f);
		Assert.Equal(1, cg.alpha);
		Assert.True(button.interactable);

		// Buttons stop taking input as soon as closing starts, before the fade ends.
		panel.Close(() => closed++);
		Assert.False(button.interactable);
		PlayerLoop.Run(0.3f);
		Assert.False(go.activeSelf);
		Assert.False(panel.isOpen);
		Assert.Equal(1, closed);

		// The init action ran on the first open only, so a second open leaves inits at 1.
		panel.Open();
		PlayerLoop.Run(0.3f);
		Assert.Equal(1, inits);
		// A tap on the guard closes the panel without calling the earlier close callback again.
		PlayerLoop.Tap(guard);
		PlayerLoop.Run(0.3f);
		Assert.False(go.activeSelf);
		Assert.Equal(1, closed);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void PanelNowLoading_turns_its_icon_cancels_by_its_button_and_times_out() {
		PlayerLoop.Reset();
		PlayerLoop.BeginScene();
		var go = new GameObject("Panel_NowLoading", typeof(PanelNowLoading));
		// The panel's own cancellable flag is off, yet the cancel button is shown because Open got
		// a cancel action.
		go.GetComponent<MyPanel>().cancellable = false;
		var icon = Child(go, "loadingicon", typeof(Image));
		var cancel = Child(go, "Button_cancel", typeof(Image), typeof(Button));
		var loading = go.GetComponent<PanelNowLoading>();
		loading.fadeSpeed = 0.2f;
		PlayerLoop.EndScene();
		PlayerLoop.Step();

		int cancelled = 0, timedOut = 0;
		loading.Open(() => cancelled++);
		PlayerLoop.Run(0.25f);
		// 45 degrees every rotateIntervalSec (0.09 s).
		Assert.Equal(-90, icon.transform.localEulerAngles.z, 1);
		Assert.True(cancel.activeSelf);
		PlayerLoop.Tap(cancel);
		Assert.Equal(1, cancelled);
		PlayerLoop.Run(0.3f);
		Assert.False(go.activeSelf);

		// With a 0.3 s timeout, the callback fires once within 0.5 s. Afterwards the icon no
		// longer turns and the callback does not repeat.
		loading.Open(null, 0.3f, () => timedOut++);
		PlayerLoop.Run(0.5f);
		Assert.Equal(1, timedOut);
		float z = icon.transform.localEulerAngles.z;
		PlayerLoop.Run(0.3f);
		Assert.Equal(z, icon.transform.localEulerAngles.z);
		Assert.Equal(1, timedOut);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void Fader_fades_in_and_out_with_the_bgm_volume_mirrored_and_calls_back() {
		PlayerLoop.Reset();
		PlayerLoop.BeginScene();
		var fader = new GameObject("fader", typeof(Fader)).GetComponent<Fader>();
		var bgm = new GameObject("bgm", typeof(AudioSource)).GetComponent<AudioSource>();
		fader.fadeSec = 0.2f;
		PlayerLoop.EndScene();
		PlayerLoop.Step();

		// The immediate form deactivates the fader at once, with no fade.
		fader.FadeOutImmediate();
		Assert.False(fader.gameObject.activeSelf);
		int inDone = 0, outDone = 0;
		fader.FadeIn(() => inDone++, bgm);
		Assert.True(fader.gameObject.activeSelf);
		// Halfway through the 0.2 s fade the alpha is between 0 and 1, and the music volume is its
		// complement.
		PlayerLoop.Run(0.1f);
		Assert.InRange(fader.alpha, 0.1f, 0.9f);
		Assert.Equal(1 - fader.alpha, bgm.volume, 3);
		PlayerLoop.Run(0.15f);
		Assert.Equal(1, fader.alpha);
		Assert.Equal(1, inDone);

		// Colour changes keep the alpha.
		fader.color = new Color(1, 0, 0, 0.5f);
		Assert.Equal(new Color(1, 0, 0, 1), fader.color);

		// Fading out first drops the music to 0, and the volume is back at 1 when the fade ends
		// and the fader is deactivated.
		fader.FadeOut(() => outDone++, bgm);
		Assert.Equal(0, bgm.volume);
		PlayerLoop.Run(0.25f);
		Assert.Equal(0, fader.alpha);
		Assert.Equal(1, bgm.volume);
		Assert.False(fader.gameObject.activeSelf);
		Assert.Equal(1, outDone);
		Assert.Equal(1, inDone);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void InspectableDictionaryBase_turns_its_list_into_a_table_and_rejects_repeated_keys() {
		var r1 = R(ItemType.Coin, 1);
		var r2 = R(ItemType.Boost1, 2);
		var t = new LoginBonusDef.RewardItemDOWPairTable();
		t.SetListForTest(new List<LoginBonusDef.RewardItemDOWPair> {
			new LoginBonusDef.RewardItemDOWPair(DayOfWeek.Monday, r1), new LoginBonusDef.RewardItemDOWPair(DayOfWeek.Friday, r2),
		});
		// The table is built from the list when it is read, keyed by weekday.
		Assert.Equal(2, t.GetTable().Count);
		Assert.Same(r2, t.GetTable()[DayOfWeek.Friday]);
		var dup = new LoginBonusDef.RewardItemDOWPairTable();
		dup.SetListForTest(new List<LoginBonusDef.RewardItemDOWPair> {
			new LoginBonusDef.RewardItemDOWPair(DayOfWeek.Monday, r1), new LoginBonusDef.RewardItemDOWPair(DayOfWeek.Monday, r2),
		});
		// A repeated weekday is accepted by SetListForTest and fails only when GetTable builds the
		// table, as a dictionary does on a duplicate key.
		Assert.Throws<ArgumentException>(() => dup.GetTable());
	}

	[Fact]
	public void XorInt_keeps_only_the_encoded_form_and_reads_back_with_its_seed() {
		var saved = new XorInt(1234, 42).encvalue;
		Assert.NotEqual(42, saved);
		// A value reads back only with the seed it was encoded with.
		Assert.Equal(42, new XorInt(1234, 0) { encvalue = saved }.intvalue);
		Assert.NotEqual(42, new XorInt(4321, 0) { encvalue = saved }.intvalue);
		// Adding to a XorInt keeps its seed, so 40 + 2 encodes exactly like 42 with the same seed.
		var sum = new XorInt(1234, 40) + 2;
		Assert.Equal(saved, sum.encvalue);
	}

	// ---- rules ----

	static int[] Levels(SceneOptions o, Action<MainController> setup, out MainController mc, params int[] exps) {
		// The controller goes through a local because a lambda cannot use an out parameter. The
		// Step lets the setup take effect before the levels are read.
		var m = mc = Launch(o);
		setup(m);
		PlayerLoop.Step();
		return exps.Select(x => {
			m.saveData.experience.intvalue = x;
			return m.level;
		}).ToArray();
	}

	[Fact]
	public void Level_thresholds_are_cumulative_capped_at_the_max_and_instant_in_debug() {
		MainController mc;
		// The scene's forms need 6, 9 and 12: thresholds 6, 15, 27, then the -1 cap.
		Assert.Equal(new[] { 1, 2, 2, 3, 3, 4, 4 }, Levels(new SceneOptions(), m => { }, out mc, 5, 6, 14, 15, 26, 27, 999));
		// instantLevelupMode: one eatExperience (3) a level, only in debug mode.
		Assert.Equal(new[] { 1, 2, 3, 4, 4 }, Levels(new SceneOptions { debugMode = true }, m => m.instantLevelupMode = true, out mc, 2, 3, 6, 9, 999));
		// Outside debug mode the flag is ignored, so 5 is still level 1.
		Assert.Equal(new[] { 1, 1, 2 }, Levels(new SceneOptions(), m => m.instantLevelupMode = true, out mc, 3, 5, 6));
		// A form that needs nothing is the last one.
		Assert.Equal(new[] { 1, 2, 2 }, Levels(new SceneOptions(), m => m.mutantLevels[1].nextLevelExp = 0, out mc, 5, 6, 999));

		// The gauge and text show the progress in the level; at the max both are hidden.
		var text = Find("MainCanvas/MainScreen/Text_experience").GetComponent<Text>();
		var slider = Find("MainCanvas/MainScreen/Slider_exp").GetComponent<Slider>();
		mc.saveData.experience.intvalue = 1;
		// A gain of 0 leaves the set value as it is while the display is refreshed.
		mc.UpExperience(0);
		Assert.Equal("EXP 1 / 6", text.text);
		Assert.Equal(1 / 6f, slider.value, 3);
		mc.saveData.experience.intvalue = 999;
		mc.UpExperience(0);
		Assert.Equal("", text.text);
		Assert.False(slider.gameObject.activeSelf);
	}

	[Fact]
	public void A_gain_over_two_thresholds_levels_up_once_to_the_reached_form_and_does_not_count_as_exp() {
		var mc = Launch(new SceneOptions(), later: true);
		PlayerLoop.Run(0.2f);
		// The level-up gain must leave this ad counter at 4.
		mc.adManager.interstitialExp = 4;
		// 15 passes the thresholds 6 and 15: one level-up, to level 3, after levelUpMarginSec (1.2 s).
		mc.UpExperience(15);
		Assert.Equal(3, mc.level);
		Assert.Equal(MainController.State.levelupFx, mc.state);
		Assert.True(mc.eatAndStopper);
		Assert.Equal(4, mc.adManager.interstitialExp);
		var lv3 = Find("FrontCanvas/Panel_ScrollText/Seq_Lv3_CharaUp/imageAnim");
		// The level-3 sequence appears between 1.0 s and 1.4 s, after the 1.2 s margin. The
		// level-2 sequence never plays, and the eat stopper is released by then.
		PlayerLoop.Run(1.0f);
		Assert.False(lv3.activeSelf);
		PlayerLoop.Run(0.4f);
		Assert.True(lv3.activeSelf);
		Assert.False(Find("FrontCanvas/Panel_ScrollText/Seq_Lv2_CharaUp/imageAnim").activeSelf);
		Assert.False(mc.eatAndStopper);

		// Skipping the sequence leads to the library screen and changes the background to level 3.
		PlayerLoop.Tap(Find("FrontCanvas/Panel_ScrollText/Button_Skip"));
		PlayerLoop.Run(2f);
		Assert.Equal(MainController.State.libraryScreen, mc.state);
		Assert.True(Find("MainCanvas/LibraryScreen").activeSelf);
		Assert.Equal("bg_lv3", Find("MainCanvas/MainScreen/background_fix").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void Respawn_Ver0_stops_while_the_main_screen_is_hidden_and_reports_no_full_time() {
		var mc = Launch(new SceneOptions { respawnLogic = SceneOptions.RespawnLogicType.Ver0_1_0_firstTest }, later: true);
		var cm = mc.charaManager;
		// One chara exists at start. The library state stops respawning even though 4 s pass.
		PlayerLoop.Run(0.25f);
		Assert.Equal(1, cm.CountExistChara());
		mc.state = MainController.State.libraryScreenImmediate;
		PlayerLoop.Run(4f);
		Assert.Equal(1, cm.CountExistChara());
		// Back on the main screen the interval is long over: one comes at the next check.
		mc.state = MainController.State.mainScreenImmediate;
		PlayerLoop.Run(1f);
		Assert.Equal(2, cm.CountExistChara());
		Assert.Equal(-1, cm.GetNextFullCharaSec());
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void Respawn_Ver1_boost_divides_the_first_phase_interval() {
		var mc = Launch(new SceneOptions { respawnLogic = SceneOptions.RespawnLogicType.Ver1_0_0 }, later: true);
		var cm = mc.charaManager;
		// Unboosted, one chara in 2.5 s.
		PlayerLoop.Run(2.5f);
		Assert.Equal(1, cm.CountExistChara());
		// 2 s / 5: one at every check (each second).
		mc.currentBoostRatio = 5;
		// The boosted interval of 0.4 s is shorter than the 1 s check, so each of the 3 checks
		// adds one: 1 + 3 = 4.
		PlayerLoop.Run(3f);
		Assert.Equal(4, cm.CountExistChara());
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void Respawn_Ver2_boost_time_counts_ratio_times_over() {
		// The scene's schedule sums to 2,4,7,10,15,20,30,40,60,90; the save says it began 12 s ago.
		var mc = Launch(new SceneOptions { respawnLogic = SceneOptions.RespawnLogicType.Ver2_0_0 }, later: true, beforeRelaunch: m => {
			// The base time is written into the plain prefs before the second build reads it;
			// Flush writes it out first.
			PreviewLabs.PlayerPrefs.SetString("respawnlogicver200_respawnBaseTime", (Utils.GetUnixTime() - 12).ToString());
			PreviewLabs.PlayerPrefs.Flush();
		});
		var cm = mc.charaManager;
		PlayerLoop.Run(0.5f);
		// Twelve seconds cover the sums 2, 4, 7 and 10 but not 15, so four charas exist.
		Assert.Equal(4, cm.CountExistChara());
		// One boosted second at 50 reaches the 60 s step (checks run at 2 s and 3 s).
		mc.currentBoostRatio = 50;
		PlayerLoop.Run(2f);
		// Waits until the Unix second changes, so the next check sees at least one whole boosted
		// second. That second counts 50 times and carries the elapsed time past the 60 s step,
		// giving 9 charas; 10 is allowed as well.
		long start = Utils.GetUnixTime();
		while (Utils.GetUnixTime() == start) System.Threading.Thread.Sleep(10);
		PlayerLoop.Run(1f);
		Assert.InRange(cm.CountExistChara(), 9, 10);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void LoginBonus_streak_continues_resets_after_a_gap_wraps_and_adds_the_weekday_reward() {
		PlayerLoop.Reset();
		var go = new GameObject("login", typeof(LoginBonusDef));
		var def = go.GetComponent<LoginBonusDef>();
		def.resetWithDateInterval = true;
		def.continuousRewardItems = new List<Reward> { R(ItemType.Coin, 10), R(ItemType.Coin, 20), R(ItemType.NoItem, 0), R(ItemType.Boost1, 1) };
		def.dayOfWeekRewardItems = new LoginBonusDef.RewardItemDOWPairTable();
		def.dayOfWeekRewardItems.SetListForTest(new List<LoginBonusDef.RewardItemDOWPair> {
			new LoginBonusDef.RewardItemDOWPair(DayOfWeek.Wednesday, R(ItemType.Coin, 15)),
		});
		int monday = (int)DayOfWeek.Monday;
		Func<int, int, int, string> get = (days, ymd, dow) => {
			// In each call, days is the stored streak, ymd the last rewarded day with 0 for none,
			// and dow the weekday. The streak's reward is at index days % 4 and the next streak is
			// that index + 1.
			var r = LoginBonus.GetRewards(def, days, ymd, dow);
			return r.resultType + " " + r.nextContinuousDays + string.Concat(r.rewards.Select(x => " " + x.rewardType + ":" + x.itemType + "x" + x.amount));
		};
		// First login never resets; yesterday continues; a gap resets; the list wraps.
		Assert.Equal("RewardingNow 2 ContinuousDaily:Coinx20", get(1, 0, monday));
		// A streak of 3 continued from yesterday gives index 3, Boost1, and next 4. A two-day gap
		// resets to index 0, and a streak of 5 wraps to 5 % 4 = 1.
		Assert.Equal("RewardingNow 4 ContinuousDaily:Boost1x1", get(3, Ymd(-1), monday));
		Assert.Equal("RewardingNow 1 ContinuousDaily:Coinx10", get(3, Ymd(-2), monday));
		Assert.Equal("RewardingNow 2 ContinuousDaily:Coinx20", get(5, Ymd(-1), monday));
		// The weekday reward comes on top; a NoItem day gives only that and still advances.
		Assert.Equal("RewardingNow 1 ContinuousDaily:Coinx10 DayOfWeek:Coinx15", get(0, Ymd(-1), (int)DayOfWeek.Wednesday));
		Assert.Equal("RewardingNow 3 DayOfWeek:Coinx15", get(2, Ymd(-1), (int)DayOfWeek.Wednesday));
		// Already rewarded today, or a last day in the future, gives nothing and a next streak of
		// 0.
		Assert.Equal("AlreadyRewarded 0", get(1, Ymd(0), monday));
		Assert.Equal("Backdated 0", get(1, Ymd(1), monday));
		def.resetWithDateInterval = false;
		// With the gap reset turned off, a five-day gap still continues the streak.
		Assert.Equal("RewardingNow 4 ContinuousDaily:Boost1x1", get(3, Ymd(-5), monday));
	}

	[Fact]
	public void Serial_code_precedence_embedded_before_remote_and_remote_coin_before_remote_boost() {
		string sha(string s) => Utils.GetSHA256String(s);
		var mc = Launch(new SceneOptions {
			defsURL = DefsURL("SerialCodeItem: ON\ncoin77: " + sha("BOOST1-EMBEDDED") + "\nboost3: " + sha("BOTH") + "\ncoin123: " + sha("BOTH") + "\n"),
		});
		PlayerLoop.Run(0.1f);
		mc.OpenSerialKeyPanel();
		var input = Find("FrontCanvas/Panel_SerialKey/InputField").GetComponent<InputField>();
		var result = Find("FrontCanvas/Panel_SerialKey/Text_result").GetComponent<Text>();
		Func<string, string> submit = s => {
			input.text = s;
			mc.GetBySerialKey();
			return result.text;
		};
		Func<string, string> t = key => mc.i18n.Get<string>(key);
		int coins = Balance("currency_my_coin");

		// The embedded serial wins over the remote coin line with the same hash, and the remote
		// coin line wins over the remote boost3 line.
		Assert.Equal(t("serialGet").Replace("[itemname]", t("boostItemTitle1")), submit("BOOST1-EMBEDDED"));
		Assert.Equal(t("serialGetCoin").Replace("[coincount]", "123"), submit("BOTH"));
		// Embedded serials are compared as typed.
		Assert.Equal(t("serialNotMatchError"), submit("boost1-embedded"));
		// Only the 123 coins and the single boost1 were granted, and the used serials are kept as
		// typed, in order.
		Assert.Equal(coins + 123, Balance("currency_my_coin"));
		Assert.Equal(1, Balance("boost1"));
		Assert.Equal(0, Balance("boost3"));
		Assert.Equal(new[] { "BOOST1-EMBEDDED", "BOTH" }, mc.saveData.usedSerials);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	[Fact]
	public void Server_defs_trim_and_skip_comments_and_each_kind_of_bad_line_is_logged_and_skipped_or_thrown_in_debug() {
		string defs = "# comment\n   # indented comment\n\nSocialConnectorReward: OFF\nnocolon\na: b: c\nMovieReward: maybe\n"
			+ "coinABC: 0123\nboost4: 0123\nunknown: x\n coin50 : " + Utils.GetSHA256String("LATE-COIN") + " \nMovieReward: on\nSerialCodeItem: ON\n";
		MainController mc = null;
		var log = Capture(() => {
			mc = Launch(new SceneOptions { defsURL = DefsURL(defs) });
			PlayerLoop.Run(0.1f);
		});
		Assert.False(mc.enableSocialConnectorReward);
		Assert.True(mc.enableMovieReward);
		Assert.True(Find("MainCanvas/MainScreen/SpriteButton_serialInput").activeSelf);
		// The bad-format message appears once per bad line, and each of the other two failures
		// logs its own message. None of them reaches the loop as an exception.
		Assert.Equal(4, Count(log, "不正な書式"));
		Assert.Contains("coinStrのパースに失敗", log);
		Assert.Contains("boostアイテムが未定義", log);
		Assert.Equal(0, PlayerLoop.exceptionCount);

		int coins = Balance("currency_my_coin");
		mc.OpenSerialKeyPanel();
		Find("FrontCanvas/Panel_SerialKey/InputField").GetComponent<InputField>().text = "LATE-COIN";
		mc.GetBySerialKey();
		Assert.Equal(coins + 50, Balance("currency_my_coin"));

		// Debug mode throws at the first bad line: the lines after it are not read, and the game goes on.
		Capture(() => {
			// The first bad line is "nocolon", so MovieReward is never enabled. The item button
			// still gets its English sprite, which shows that setup went on past the exception.
			mc = Launch(new SceneOptions { defsURL = DefsURL(defs), debugMode = true });
			PlayerLoop.Run(1);
		});
		Assert.Equal(1, PlayerLoop.exceptionCount);
		Assert.False(mc.enableMovieReward);
		Assert.Equal("i18n/en/button_item", Find("MainCanvas/MainScreen/SpriteButton_item").GetComponent<Image>().sprite.name);
	}

	[Fact]
	public void Every_saved_field_round_trips_through_the_plugin_store_and_through_the_plain_store_on_failover() {
		var o = new SceneOptions { saveDir = NewDir() };
		string uuid = null;
		Launch(o, later: true, beforeRelaunch: m => {
			// Every saved field gets a value different from a fresh launch, and the hook saves
			// again after setting them.
			uuid = m.saveData.uuid;
			m.saveData.experience.intvalue = 10;
			m.saveData.usedSerials.Add("USED-1");
			m.saveData.usedSerials.Add("USED-2");
			m.saveData.dailyBonusContinuousDays.intvalue = 3;
			m.saveData.dailyBonusLastRewardedYmdInt.intvalue = 20200101;
			m.saveData.lastAlternativeMutantSelected = true;
			m.adManager.interstitialExp = 4;
			m.charaManager.deflateCount = 7;
			m.charaManager.charas[2].latestDeflateUnixtime = 1234567;
			m.Save();
		});
		Action check = () => {
			var mc = UnityEngine.Object.FindObjectOfType<MainController>();
			PlayerLoop.Step();
			Assert.Equal(uuid, mc.saveData.uuid);
			// The second build is the second launch.
			Assert.Equal(2, mc.saveData.launchCount);
			Assert.Equal(10, mc.saveData.experience.intvalue);
			Assert.Equal(new[] { "USED-1", "USED-2" }, mc.saveData.usedSerials);
			Assert.Equal(3, mc.saveData.dailyBonusContinuousDays.intvalue);
			Assert.Equal(20200101, mc.saveData.dailyBonusLastRewardedYmdInt.intvalue);
			Assert.True(mc.saveData.lastAlternativeMutantSelected);
			// The saved flag makes the fourth form the alternative one.
			Assert.Same(mc.lastAlternativeMutant, mc.mutantLevels[3]);
			Assert.Equal(4, mc.adManager.interstitialExp);
			Assert.Equal(7, mc.charaManager.deflateCount);
			Assert.Equal(1234567, mc.charaManager.charas[2].latestDeflateUnixtime);
			Assert.Equal(0, PlayerLoop.exceptionCount);
		};
		check();
		// The plain number is never stored.
		int stored = UnityEngine.PlayerPrefs.GetInt("experience_encvalue");
		Assert.NotEqual(0, stored);
		Assert.NotEqual(10, stored);

		// Overwriting the plug-in store's file makes the next build log a failover and read every
		// field from the plain store.
		File.WriteAllText(Path.Combine(o.saveDir, "plprefs.txt"), "%% not a store %%");
		var log = Capture(() => {
			GameScene.Build(o);
			check();
		});
		Assert.Contains("pls failover start", log);
		log = Capture(() => {  // the plug-in store was rebuilt: it reads back again
			GameScene.Build(o);
			check();
		});
		Assert.DoesNotContain("failover", log);
	}

	[Fact]
	public void Interstitial_counters_fire_at_the_goal_drop_the_overshoot_goal_0_disables_and_goals_are_read_once() {
		int fired = 0;
		var c = new AdManager.Counter { goal = 9, count = 7, onReached = () => fired++ };
		// The goal is 9 and the count is 7 + 3 = 10: it fires, and the count restarts at 0,
		// dropping the overshoot of 1.
		Assert.True(c.CountUp(3));
		Assert.Equal(0, c.count);
		// With a goal of 0 the counter never fires and never counts.
		c.goal = 0;
		Assert.False(c.CountUp(5));
		Assert.Equal(0, c.count);
		Assert.Equal(1, fired);

		// The manager takes its ivc_ goals at first use; later changes are ignored.
		PlayerLoop.Reset();
		var ad = new GameObject("ads").AddComponent<AdManager>();
		ad.adMode = AdManager.AdMode.NendOnly;
		ad.ivc_OnEmaki = 2;
		// OnEmaki's first count of 1 is below its goal of 2.
		Assert.False(ad.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.OnEmaki));
		ad.ivc_OnEmaki = 1;
		ad.ivc_ShareComplete = 0;
		// Changing the goals after first use has no effect, so ShareComplete still fires with its
		// earlier goal, and OnEmaki's second count reaches the goal of 2.
		Assert.True(ad.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.ShareComplete));
		Assert.True(ad.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.OnEmaki));
	}

	[Fact]
	public void Direction_angles_split_at_the_diagonals_and_missing_sides_are_mirrored() {
		var left = new List<Sprite> { new Sprite("l") };
		var up = new List<Sprite> { new Sprite("u") };
		var h = CharactorDirectionHelper.Builder().SetLeftSprites(left);
		// The boundaries show that 45 and 135 belong to the nearer horizontal side and −135 and
		// −45 likewise. latestIsLeft is true only when the angle's size is over 90.
		var cases = new (float deg, Direction dir, bool isLeft)[] {
			(0, Direction.Right, false), (45, Direction.Right, false), (45.01f, Direction.Up, false), (90, Direction.Up, false),
			(90.01f, Direction.Up, true), (135, Direction.Up, true), (135.01f, Direction.Left, true), (180, Direction.Left, true),
			(-135, Direction.Left, true), (-134.99f, Direction.Down, true), (-90, Direction.Down, false), (-45, Direction.Down, false),
			(-44.99f, Direction.Right, false),
		};
		foreach (var (deg, dir, isLeft) in cases) {
			Assert.Equal((deg, dir, isLeft), (deg, h.CheckDirection(deg), h.latestIsLeft));
		}
		// Right has no sprites of its own: left mirrored. Up without sprites follows the last side.
		Assert.Equal((Direction.Right, true), (h.CheckDirection(new Vector2(0, 0), new Vector2(5, 0)), h.mirrored));
		Assert.Same(left, h.GetCurrentAnimation());
		// Up without its own sprites reuses the left set and is mirrored only on the right-hand
		// side, at 60 degrees and not at 120.
		Assert.Equal((Direction.Up, true), (h.CheckDirection(60), h.mirrored));
		Assert.Equal((Direction.Up, false), (h.CheckDirection(120), h.mirrored));
		Assert.Same(left, h.GetCurrentAnimation());
		Assert.Equal((Direction.Left, false), (h.CheckDirection(new Vector2(1, 1), new Vector2(-3, 1)), h.mirrored));
		Assert.Equal(180, h.latestDegree, 3);

		var hUp = CharactorDirectionHelper.Builder().SetLeftSprites(left).SetUpSprites(up);
		Assert.Equal((Direction.Up, false), (hUp.CheckDirection(60), hUp.mirrored));
		Assert.Same(up, hUp.GetCurrentAnimation());
		// Giving a side its sprites a second time throws.
		Assert.Throws<Exception>(() => hUp.SetLeftSprites(left));
	}

	static DanmakuHelper Danmaku(Runner runner, GameObject root, GameObject prefab, string text) {
		// A helper that cannot be skipped, with no callback, in a fresh holder. The failure cases
		// only need its constructor.
		return new DanmakuHelper(runner, text, null, Color.white, null, Placeholder(root), prefab, null, false, null, 20, 400);
	}

	[Fact]
	public void Danmaku_time_tags_place_untagged_lines_between_tags_and_bad_tags_throw() {
		var (runner, root, prefab) = TextScene();
		var holder = Placeholder(root);
		new DanmakuHelper(runner, "intro\n[sec:1]a\nb\nc\n[sec:3]d", null, Color.white, null, holder, prefab, null, false, null, 20, 400);
		Assert.Equal(new[] { "intro", "a", "b", "c", "d" }, Enumerable.Range(0, 5).Select(i => Line(holder, i).GetComponent<Text>().text));
		// Each line starts at 400 + width/2 = 500 at its time and moves 400 a second: its time is now - (500 - x) / 400.
		PlayerLoop.Run(2.95f);
		var secs = Enumerable.Range(0, 4).Select(i => 2.95f - (500 - Line(holder, i).x) / 400).ToArray();
		Assert.Equal(0, secs[0], 1);
		Assert.Equal(1, secs[1], 1);
		// Untagged lines b and c fall between their surrounding tags, 1 and 3, in text order.
		Assert.InRange(secs[2], 0.98f, 2.92f);
		Assert.InRange(secs[3], secs[2], 2.92f);
		Assert.Equal(10000, Line(holder, 4).x);
		// At 3.05 s, d has moved 0.05 × 400 = 20 from 500.
		PlayerLoop.Run(0.1f);
		Assert.InRange(Line(holder, 4).x, 470, 490);

		// The constructor throws for three cases: an untagged line after the last tag, a tag time
		// that is not a number, and a tag with no text after it.
		var ex = Assert.Throws<UnityException>(() => Danmaku(runner, root, prefab, "a\n[sec:1]b\nc"));
		Assert.Contains("最後の要素", ex.Message);
		ex = Assert.Throws<UnityException>(() => Danmaku(runner, root, prefab, "a\n[sec:x]b"));
		Assert.Contains("floatパース", ex.Message);
		ex = Assert.Throws<UnityException>(() => Danmaku(runner, root, prefab, "a\n[sec:2]"));
		Assert.Contains("時間書式", ex.Message);
	}

	[Fact]
	public void Danmaku_a_tagged_first_line_starts_at_0_the_later_groups_keep_their_times_and_a_line_after_a_gap_shows() {
		var (runner, root, prefab) = TextScene();
		var holder = Placeholder(root);
		var gap = Placeholder(root);
		int done = 0;
		new DanmakuHelper(runner, "[sec:5]intro\n[sec:1]a\nb\n[sec:3]d", null, Color.white, null, holder, prefab, null, false, null, 20, 400);
		new DanmakuHelper(runner, "a\n[sec:5]b", null, Color.white, null, gap, prefab, () => done++, false, null, 20, 400);
		PlayerLoop.Run(2.95f);
		// The first line starts at 0 despite its [sec:5] tag, while the later tags keep their own
		// times.
		Assert.Equal(0, 2.95f - (500 - Line(holder, 0).x) / 400, 1);
		Assert.InRange(2.95f - (500 - Line(holder, 2).x) / 400, 0.98f, 2.92f);
		Assert.Equal(10000, Line(holder, 3).x);
		// "a" is gone at 2.5 s and "b" starts at 5 s: the call back waits for "b".
		PlayerLoop.Run(3.05f);
		Assert.Equal(0, done);
		// At 6.0 s, b has run 1 s from its start at 5 s and is at 500 − 400 = 100. It needs 2.5 s
		// in all, so the callback comes between 7.5 s and 7.6 s.
		Assert.InRange(Line(gap, 1).x, 95, 105);
		PlayerLoop.Run(1.6f);
		Assert.Equal(1, done);

		// The scene's DanmakuText, played by the debug button Fx2: every line scrolls before it ends.
		Launch(new SceneOptions { debugMode = true });
		PlayerLoop.Run(1);
		PlayerLoop.Tap(Find("FrontCanvas/Panel_ScrollText/Button_Skip"));  // the first launch's intro
		PlayerLoop.Run(4);
		var seq = Find("FrontCanvas/Panel_ScrollText/Seq_Intro_Danmaku");
		seq.GetComponent<Text>().text = "[sec:2]First line\nSecond line\n[sec:1]Third line\n[sec:4.5]Last line";
		// Times are written with a dot, also on a device whose locale writes a decimal comma.
		var culture = CultureInfo.CurrentCulture;
		// The culture is switched only around the tap, which is when the times are parsed, and
		// restored at once.
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		PlayerLoop.Tap(Find("MainCanvas/MainScreen/TestItems/Button_Fx2"));
		CultureInfo.CurrentCulture = culture;
		var scrolled = new HashSet<string>();
		// Steps for at most 1200 frames while the panel is open, recording each line that has
		// moved left of 450, which means it has started scrolling.
		for (int i = 0; i < 20 * 60 && Find("FrontCanvas/Panel_ScrollText").activeSelf; i++) {
			foreach (Transform line in seq.transform.Find("texts")) {
				if (line.GetComponent<MyBehaviour2DSpriteWithRectTransform>().x < 450) scrolled.Add(line.GetComponent<Text>().text);
			}
			PlayerLoop.Step();
		}
		Assert.False(Find("FrontCanvas/Panel_ScrollText").activeSelf);
		Assert.Equal(new[] { "First line", "Last line", "Second line", "Third line" }, scrolled.OrderBy(t => t));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}
}
