/*
 * Exercises the whole game end to end, one xUnit fact per job. Each test builds the game through
 * Launch, LaterLaunch or Relaunch from the statically imported Play helpers, sometimes adjusting
 * save data or scene settings first. It then advances the player loop with Run, Until and
 * PlayThrough, and taps objects found by their hierarchy path. Results are read back from the
 * scene (shown objects, texts, sprite names), from mc's save data and managers, and from Count of
 * logged lines for ads, billing and similar calls. A Relaunch keeps only what has been saved, so
 * tests call mc.Save before relaunching to carry state across. Every test also requires
 * PlayerLoop.exceptionCount to stay zero, so an exception in any script fails it even when the
 * screen looks right.
 */
using System;
using System.IO;
using ChartboostSDK;
using Host;
using Soomla.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>One test for each job of the game (JOBS.md 1-25), run through host's scene and the player loop.</summary>
public class GameFlowTests {
	/// <summary>
	/// Paths are built by plain string concatenation onto Front, so each prefix ends in a slash and
	/// the names appended to it must not start with one. Inv lies inside IAP, so inventory rows
	/// resolve under Panel_ItemAndShop/Panel_Inventry/.
	/// </summary>
	const string IAP = Front + "Panel_ItemAndShop/", Inv = IAP + "Panel_Inventry/", Serial = Front + "Panel_SerialKey/";

	/// <summary>
	/// Reads the sprite name from the object's UI Image when it has one, and otherwise from its
	/// SpriteRenderer, so the same helper serves canvas buttons and world sprites such as the
	/// mutant. An object with neither component, or with a null sprite, ends in a
	/// NullReferenceException rather than a failed assertion.
	/// </summary>
	static string SpriteOf(string path) {
		var image = Go(path).GetComponent<Image>();
		return image != null ? image.sprite.name : Go(path).GetComponent<SpriteRenderer>().sprite.name;
	}

	/// <summary>
	/// Counts the children under a sequence's texts node. The tests read any count above zero as
	/// that danmaku or staff roll having started to emit lines, and zero as it never having run.
	/// </summary>
	static int Texts(string sequence) {
		return Go(Front + "Panel_ScrollText/" + sequence + "/texts").transform.childCount;
	}

	/// <summary>
	/// A CharaUp counts as shown while its imageAnim child is shown; the tests use this to tell
	/// when an intro or level sequence starts and ends.
	/// </summary>
	static bool CharaUpShown(string sequence) {
		return Shown(Front + "Panel_ScrollText/" + sequence + "/imageAnim");
	}

	/// <summary>
	/// This is the creature count that the respawn tests compare before and after running the loop.
	/// </summary>
	static int Exist() {
		return mc.charaManager.CountExistChara();
	}

	/// <summary>
	/// Writes the defs text to a new temp file named with a fresh GUID, so repeated or parallel
	/// tests never share a file. It returns the file URI, to be used as SceneOptions.defsURL or as
	/// one of the scene's defs URL fields.
	/// </summary>
	static string DefsFile(string text) {
		var path = Path.Combine(Path.GetTempPath(), "defs-" + Guid.NewGuid().ToString("N") + ".txt");
		File.WriteAllText(path, text);
		return new Uri(path).AbsoluteUri;
	}

	// Job 1
	[Fact]
	public void FirstLaunch_MakesSave_GivesCoinsOnce_PlaysIntroThenMainScreen() {
		Launch();
		Assert.Equal(1, mc.saveData.launchCount);
		Assert.Equal(234, Balance());
		Relaunch();  // nothing saved yet: a first launch again, but the first-launch coins are not given twice
		Assert.Equal(1, mc.saveData.launchCount);
		Assert.Equal(234, Balance());
		var cover = Go(Front + "whitePlain").GetComponent<SpriteRenderer>().color;
		Assert.True(Shown(Front + "whitePlain"));
		Assert.Equal(new Color(0, 0, 0, 1), cover);  // the intro CharaUp's fadeColor
		// One step lets the main screen set its localized sprites; with the default English
		// language they resolve under i18n/en.
		PlayerLoop.Step();
		Assert.Equal("i18n/en/button_item", SpriteOf(Main + "SpriteButton_item"));
		Assert.Equal("i18n/en/button_share", SpriteOf(Main + "SpriteButton_share"));

		// Each variable records the loop time at which that part of the intro first became
		// visible, with -1 meaning not yet seen. The check after PlayThrough therefore fails if a
		// part never appears or if the parts appear out of order.
		float charaUp = -1, danmaku = -1, staffRoll = -1;
		PlayThrough(40, () => {
			if (charaUp < 0 && CharaUpShown("Seq_Intro_CharaUp")) charaUp = Time.time;
			if (danmaku < 0 && Texts("Seq_Intro_Danmaku") > 0) danmaku = Time.time;
			if (staffRoll < 0 && Texts("Seq_Intro_StaffRoll") > 0) staffRoll = Time.time;
		});
		Assert.True(charaUp >= 0 && danmaku > charaUp && staffRoll > danmaku, "intro order: " + charaUp + ", " + danmaku + ", " + staffRoll);
		Assert.True(Shown(Main + "gameRect/mutant"));
		Assert.StartsWith("mutant_lv1_", SpriteOf(Main + "gameRect/mutant"));
		// Level 1 starts at 0 of 6 experience, so the slider sits at its minimum of 0.
		Assert.Equal("EXP 0 / 6", Text(Main + "Text_experience"));
		Assert.Equal(0f, Go(Main + "Slider_exp").GetComponent<Slider>().value);
		// 2.5 s of play gives the respawn logic time to put at least one creature on the field.
		Run(2.5f);
		Assert.True(Exist() > 0);
		Assert.Equal(0, PlayerLoop.exceptionCount);

		// This later relaunch must keep the same uuid and count as launch 2, so by now the first
		// session's data has been saved.
		var uuid = mc.saveData.uuid;
		Relaunch();
		Assert.Equal(uuid, mc.saveData.uuid);
		Assert.Equal(2, mc.saveData.launchCount);

		// With its wait not skippable, a tap while it waits skips nothing, and the tap once it waits for one ends it.
		Launch(null, m => Go(Front + "Panel_ScrollText/Seq_Intro_CharaUp").GetComponent<CharaUp>().waitSkippable = false);
		// The first tap comes 1 s in, during the wait, and is ignored. 4.5 s later the CharaUp is
		// still up, and Until then allows 2 s for the second tap to close it.
		Run(1);
		PlayerLoop.Tap(Go(Front + "Panel_ScrollText/Seq_Intro_CharaUp/clickTarget"));
		Run(4.5f);
		Assert.True(CharaUpShown("Seq_Intro_CharaUp"));
		PlayerLoop.Tap(Go(Front + "Panel_ScrollText/Seq_Intro_CharaUp/clickTarget"));
		Until(() => !CharaUpShown("Seq_Intro_CharaUp"), 2, "the end of the CharaUp");
	}

	// Job 2
	[Fact]
	public void LaterLaunch_LoadsSave_OpensLoading_PlaysBgm_AsksPopup_ShowsSavedLevel() {
		Launch();
		// Marking today as already rewarded keeps the login bonus out of the relaunch; Job 14
		// shows that a same-day relaunch gives no bonus.
		mc.saveData.dailyBonusLastRewardedYmdInt.intvalue = LoginBonus.GetTodayYmdInt();
		mc.saveData.experience.intvalue = 27;  // the final form, which has its own BGM
		// A used serial and two boost3 items are saved, so the relaunch can show that both the
		// serial list and the store balance were loaded unchanged.
		mc.saveData.usedSerials.Add("USED-1");
		StoreInventory.GiveItem("boost3", 2);
		mc.Save();
		Relaunch();
		// Right after the relaunch the loading panel is up; Until allows 3 s for both it and the
		// white cover to go.
		Assert.True(Shown(Front + "Panel_NowLoading"));
		Until(() => !Shown(Front + "Panel_NowLoading") && !Shown(Front + "whitePlain"), 3, "the loading panel closed");
		Assert.Equal(2, mc.saveData.launchCount);
		Assert.Equal(new[] { "USED-1" }, mc.saveData.usedSerials);
		Assert.Equal(234, Balance());
		Assert.Equal(2, Balance("boost3"));
		var bgm = GameObject.Find("bgm").GetComponent<AudioSource>();
		Assert.Equal("bgm_final", bgm.clip.name);
		Assert.True(bgm.isPlaying);
		// The launch popup's log line is expected exactly once on this launch.
		Assert.Equal(1, Count("i-mobile stand-in: shows spot 0"));
		// Experience 27 selects the level 4 sprites and background. At that form the slider is
		// hidden and the experience text is empty.
		Assert.StartsWith("mutant_lv4_", SpriteOf(Main + "gameRect/mutant"));
		Assert.Equal("bg_lv4", SpriteOf(Main + "background_fix"));
		Assert.False(Shown(Main + "Slider_exp"));
		Assert.Equal("", Text(Main + "Text_experience"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 3
	[Fact]
	public void Respawn_Ver0ByInterval_Ver1ByIntervalThenDeflateTime_Ver2BySchedule_BoostSpeedsUp() {
		var o = new SceneOptions { respawnLogic = SceneOptions.RespawnLogicType.Ver0_1_0_firstTest };
		// Ver0 here, and the default Ver1 below, are each expected to add exactly two creatures in
		// 4 s of play.
		LaterLaunch(o);
		int n = Exist();
		Assert.True(n >= 1);
		Run(4);
		Assert.Equal(n + 2, Exist());
		Assert.Equal(0, PlayerLoop.exceptionCount);

		LaterLaunch();  // Ver1
		n = Exist();
		Run(4);
		Assert.Equal(n + 2, Exist());

		// All ten have come once: each comes back respawnSec (30) after it was eaten.
		long now = Utils.GetUnixTime();
		mc.charaManager.respawnCount = 11;
		// With i < 4, four creatures were eaten 100 s ago, past the 30 s, and six were eaten 10 s
		// ago. So 1.5 s after the relaunch exactly four exist.
		for (int i = 0; i < 10; i++) mc.charaManager.charas[i].latestDeflateUnixtime = i < 4 ? now - 100 : now - 10;
		// The save must come before the relaunch, because the relaunch loads the deflate times and
		// respawnCount from it.
		mc.Save();
		Relaunch();
		Run(1.5f);
		Assert.Equal(4, Exist());
		// A boost of ratio 5 shortens the 30 s to 6 s: the ones eaten 10 s ago come back.
		StoreInventory.GiveItem("boost1", 1);
		// Opening the item panel, pressing Use and confirming each get 0.4 s for their panel. The
		// final 1.1 s is enough for the shortened 6 s respawns of the six eaten 10 s ago.
		Tap(Main + "SpriteButton_item");
		Run(0.4f);
		Tap(Inv + "Item1/Button_Use");
		Run(0.4f);
		Tap(IAP + "Panel_UseConfirm/Button_yes");
		Run(1.1f);
		Assert.Equal(10, Exist());
		Assert.Equal(0, PlayerLoop.exceptionCount);

		o.respawnLogic = SceneOptions.RespawnLogicType.Ver2_0_0;
		Launch(o);
		// Saving right after the fresh launch makes the next Relaunch a later launch, not another
		// first one.
		mc.Save();
		// The schedule [2, 2, 3, 3, 5, ...] sums to 2, 4, 7, 10, 15, 20, ...: 16 s after the base time, five.
		string baseTime = (Utils.GetUnixTime() - 16).ToString();
		PreviewLabs.PlayerPrefs.SetString("respawnlogicver200_respawnBaseTime", baseTime);
		PreviewLabs.PlayerPrefs.Flush();
		UnityEngine.PlayerPrefs.SetString("respawnlogicver200_respawnBaseTime", baseTime);
		Relaunch(o);
		Run(1.5f);
		Assert.Equal(5, Exist());
		// About 18.5 s have now passed since the base time. That is still short of the sixth
		// creature at 20 s, so the count stays five.
		Run(1);
		Assert.Equal(5, Exist());
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 4
	[Fact]
	public void Attack_TapLivingCreature_MutantDashesAndAttacks_CreatureDamagedThenDead() {
		LaterLaunch();
		var c = mc.charaManager.charas[0];
		// Until advances the loop for at most 4 s and fails with the given description if the
		// condition is still false by then.
		Until(() => c.isAlive, 4, "a living creature");
		// The tap goes directly to the creature object, and the mutant must already be in dash
		// when the call returns.
		PlayerLoop.Tap(c.gameObject);
		Assert.Equal(Mutant.State.dash, mc.mutant.state);
		Until(() => c.state == Chara.State.damage, 1, "damage");
		Assert.Equal("chara_lv1_damage", c.sprite.name);
		Assert.Equal("mutant_lv1_attack1", mc.mutant.sprite.name);
		// During the creature's damage state, the mutant shows its attack sprite and stands less
		// than one unit away.
		Assert.True(Vector2.Distance(c.pos, mc.mutant.pos) < 1);
		Until(() => c.state == Chara.State.dead, 1, "dead");
		Assert.Equal("chara_lv1_dead", c.sprite.name);
		// A kill alone gives no experience; only eating does, as Job 5 shows.
		Assert.Equal("EXP 0 / 6", Text(Main + "Text_experience"));
		// Back to waiting after the attack; hidden by the library and shown again, the mutant walks on.
		Until(() => mc.mutant.state == Mutant.State.wait, 1, "the mutant waiting");
		// Opening the library hides the mutant. Returning must set it walking again rather than
		// leave it in wait.
		Tap(Main + "SpriteButton_charaLibs");
		Until(() => Shown(Lib) && !Shown(Front + "whitePlain"), 2, "the library");
		Tap(Lib + "SpriteButton_backToHome");
		Until(() => mc.mutant.state == Mutant.State.walk, 3, "the mutant walking");
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 5
	[Fact]
	public void Eat_TapDeadCreature_RaisesExperience_DisablesWithDeflateTime_ThenRespawns() {
		LaterLaunch();
		var c = mc.charaManager.charas[0];
		Until(() => c.isAlive, 4, "a living creature");
		PlayerLoop.Tap(c.gameObject);
		// Waits both for the creature's death and for the mutant to finish its action before the
		// eating tap, which must start dashToEat at once.
		Until(() => c.state == Chara.State.dead && !mc.mutant.isAction, 2, "a dead creature");
		// before and the later GetUnixTime bracket the deflate time: it must fall between the tap
		// and the check.
		long before = Utils.GetUnixTime();
		PlayerLoop.Tap(c.gameObject);
		Assert.Equal(Mutant.State.dashToEat, mc.mutant.state);
		Until(() => c.state == Chara.State.disable, 1, "eaten");
		Assert.Equal("mutant_lv1_eat1", mc.mutant.sprite.name);
		// One meal gives 3 experience, so the text reads 3 / 6 and the slider reads 3 / 6 = 0.5.
		Assert.Equal("EXP 3 / 6", Text(Main + "Text_experience"));
		Assert.Equal(0.5f, Go(Main + "Slider_exp").GetComponent<Slider>().value);
		Assert.InRange(c.latestDeflateUnixtime, before, Utils.GetUnixTime());
		// With the default respawn logic, the eaten creature is expected back within 3 s.
		Until(() => c.state != Chara.State.disable, 3, "the respawn");
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 6
	[Fact]
	public void LevelUp_StopsMutant_PlaysNextFormAfterMargin_ThenLibraryShowsNewLevel() {
		// Starting from 3, one meal reaches 6, the level 1 limit, so the mutant eats and stops
		// instead of returning to wait.
		LaterLaunch(null, () => mc.saveData.experience.intvalue = 3);
		Feed(mc.charaManager.charas[0]);
		Assert.Equal(Mutant.State.eatAndStop, mc.mutant.state);
		// The level 2 CharaUp must not show within 1 s but must show by 2 s, so the margin before
		// the next form lies between those times.
		Run(1);
		Assert.False(CharaUpShown("Seq_Lv2_CharaUp"));
		Until(() => CharaUpShown("Seq_Lv2_CharaUp"), 1, "the level 2 sequence");
		PlayThrough();
		Assert.True(Shown(Lib));
		Assert.False(Shown(Main));
		// After its sequence, the library opens on the new level 2 entry, and exactly one
		// interstitial is logged for the level-up.
		Assert.Equal("Lv.2  Strength 50  Length 80cm  Weight 48kg", Text(Lib + "Text_CharaStatus"));
		Assert.StartsWith("mutant_lv2_", SpriteOf(Main + "gameRect/mutant"));
		Assert.Equal(1, Count("AdMob stand-in: shows interstitial YOUR_ANDROID_ADMOB_INTERSTITIAL_UNIT_ID"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 7
	[Fact]
	public void MaxLevel_ChoiceBSavedWithEndingBAndLastResetPanel_ForcedResetChainsEndingAWithLevel0() {
		// 24 plus one meal's 3 gives 27, the final form.
		LaterLaunch(null, () => mc.saveData.experience.intvalue = 24);
		Feed(mc.charaManager.charas[0]);
		Until(() => CharaUpShown("Seq_Lv4_CharaUp"), 2, "the final form's sequence");
		const string confirm = Front + "Panel_lastLevelupConfirm/";
		PlayThrough();
		Until(() => Shown(confirm + "Button_B"), 1, "the final confirm panel");
		Assert.Equal("Your monster has reached its final form. Which path will it take?", Text(confirm + "Text"));
		Assert.Equal("Path A", Text(confirm + "Button_A/Text"));
		Assert.Equal("Path B", Text(confirm + "Button_B/Text"));
		Tap(confirm + "Button_B");
		// The choice of path B is saved at the tap, before its ending starts.
		Assert.True(mc.saveData.lastAlternativeMutantSelected);
		Until(() => Texts("Seq_EndingB_Danmaku") > 0, 3, "ending B");
		bool staffRoll = false;
		PlayThrough(30, () => staffRoll |= Texts("Seq_EndingB_StaffRoll") > 0);
		Assert.True(staffRoll);
		// On path B, ending A's danmaku never emits a line.
		Assert.Equal(0, Texts("Seq_EndingA_Danmaku"));
		Until(() => Shown(Front + "Panel_resetLast/Button_yes"), 1, "the last reset panel");
		Assert.Equal("The story is over. Start again from the beginning?", Text(Front + "Panel_resetLast/Text"));
		Assert.StartsWith("mutant_lv4B_", SpriteOf(Main + "gameRect/mutant"));
		Assert.False(Shown(Main + "Slider_exp"));
		Assert.Equal(0, PlayerLoop.exceptionCount);

		// After a relaunch, the B form's sprites are still loaded.
		Relaunch();
		Run(1);
		Assert.StartsWith("mutant_lv4B_", SpriteOf(Main + "gameRect/mutant"));

		// A forced last reset (a scene setting): ending A, then the level-0 scene, then level 1.
		LaterLaunch(null, () => mc.saveData.experience.intvalue = 24, m => m.lastForceReset = true);
		Feed(mc.charaManager.charas[0]);
		Until(() => CharaUpShown("Seq_Lv4_CharaUp"), 2, "the final form's sequence");
		PlayThrough();
		Until(() => Shown(Front + "Panel_lastLevelupConfirm/Button_A"), 1, "the final confirm panel");
		Tap(Front + "Panel_lastLevelupConfirm/Button_A");
		// order records each part once, the first time it shows text (or, for the intro CharaUp,
		// its image). The assertion therefore checks both which parts ran and the order they ran
		// in.
		var order = new System.Collections.Generic.List<string>();
		Action seen = () => {
			foreach (var s in new[] { "Seq_EndingA_Danmaku", "Seq_EndingA_StaffRoll", "Seq_Intro_Danmaku", "Seq_Intro_StaffRoll" }) {
				if (Texts(s) > 0 && !order.Contains(s)) order.Add(s);
			}
			if (CharaUpShown("Seq_Intro_CharaUp") && !order.Contains("Seq_Intro_CharaUp")) order.Add("Seq_Intro_CharaUp");
		};
		Until(() => Texts("Seq_EndingA_Danmaku") > 0, 3, "ending A");
		PlayThrough(60, seen);
		Assert.Equal(new[] { "Seq_EndingA_Danmaku", "Seq_EndingA_StaffRoll", "Seq_Intro_CharaUp", "Seq_Intro_Danmaku", "Seq_Intro_StaffRoll" }, order);
		// The chain ends at level 1 with zero experience on the main screen; the relaunch confirms
		// that this reset was saved.
		Assert.Equal("EXP 0 / 6", Text(Main + "Text_experience"));
		Assert.StartsWith("mutant_lv1_", SpriteOf(Main + "gameRect/mutant"));
		Assert.True(Shown(Main));
		Assert.False(Shown(Front + "Panel_resetLast"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
		Relaunch();
		Assert.Equal("EXP 0 / 6", Text(Main + "Text_experience"));
	}

	// Job 8
	[Fact]
	public void Library_OpensWithFade_PrevNextCurrentChangeLevel_BackReturns() {
		// 15 experience opens the library on level 3, the current form, so the next and current
		// buttons are hidden.
		LaterLaunch(null, () => mc.saveData.experience.intvalue = 15);
		Tap(Main + "SpriteButton_charaLibs");
		Assert.True(Shown(Front + "whitePlain"));
		Until(() => Shown(Lib) && !Shown(Front + "whitePlain"), 2, "the library");
		Assert.False(Shown(Main));
		Assert.Equal("Lv.3  Strength 75  Length 120cm  Weight 108kg", Text(Lib + "Text_CharaStatus"));
		Assert.Equal("About: Now it is as big as a dog, and twice as hungry.", Text(Lib + "ScrollTextPanel_AboutChara/Text"));
		Assert.Equal("lib_back_lv3", SpriteOf(Lib + "back_lib"));
		Assert.False(Shown(Lib + "SpriteButton_next") || Shown(Lib + "SpriteButton_current"));

		// Each page change passes through the white fade, and the page's texts and background are
		// read once the fade is gone.
		Tap(Lib + "SpriteButton_prev");
		Until(() => !Shown(Front + "whitePlain"), 2, "the fade");
		Assert.Equal("Lv.2  Strength 50  Length 80cm  Weight 48kg", Text(Lib + "Text_CharaStatus"));
		Assert.Equal("About: It grew legs. Nobody asked it to.", Text(Lib + "ScrollTextPanel_AboutChara/Text"));
		Assert.Equal("lib_back_lv2", SpriteOf(Lib + "back_lib"));
		// On a page below the current one, all three navigation buttons show.
		Assert.True(Shown(Lib + "SpriteButton_next") && Shown(Lib + "SpriteButton_current") && Shown(Lib + "SpriteButton_prev"));
		Tap(Lib + "SpriteButton_prev");
		Until(() => !Shown(Front + "whitePlain"), 2, "the fade");
		Assert.StartsWith("Lv.1 ", Text(Lib + "Text_CharaStatus"));
		// Level 1 is the first page, so prev is hidden there.
		Assert.False(Shown(Lib + "SpriteButton_prev"));
		Tap(Lib + "SpriteButton_next");
		Until(() => !Shown(Front + "whitePlain"), 2, "the fade");
		Assert.StartsWith("Lv.2 ", Text(Lib + "Text_CharaStatus"));
		Tap(Lib + "SpriteButton_current");
		Until(() => !Shown(Front + "whitePlain"), 2, "the fade");
		Assert.StartsWith("Lv.3 ", Text(Lib + "Text_CharaStatus"));

		Tap(Lib + "SpriteButton_backToHome");
		Until(() => Shown(Main) && !Shown(Front + "whitePlain"), 2, "the main screen");
		Assert.False(Shown(Lib));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 9
	[Fact]
	public void Reset_NoCloses_YesReturnsToLevel1WithAppearance_ClearsCounters() {
		LaterLaunch(null, () => mc.saveData.experience.intvalue = 15);
		Tap(Main + "SpriteButton_charaLibs");
		Until(() => Shown(Lib) && !Shown(Front + "whitePlain"), 2, "the library");
		const string panel = Front + "Panel_reset1/";
		Tap(Lib + "SpriteButton_reset");
		// Each panel gets 0.4 s to open or close.
		Run(0.4f);
		Assert.Equal("Start over from level 1?", Text(panel + "Text"));
		Assert.Equal("Yes", Text(panel + "Button_yes/Text"));
		Tap(panel + "Button_no");
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_reset1"));
		Assert.StartsWith("Lv.3 ", Text(Lib + "Text_CharaStatus"));
		// After No, the reset button is still interactable, so the second attempt below can open
		// the panel again.
		Assert.True(Go(Lib + "SpriteButton_reset").GetComponent<Button>().interactable);

		Tap(Lib + "SpriteButton_reset");
		Run(0.4f);
		Tap(panel + "Button_yes");
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_reset1"));
		// Yes clears the respawn and deflate counters and the experience at once, then plays the
		// appearance sequence before the main screen.
		Assert.Equal(0, mc.charaManager.respawnCount);
		Assert.Equal(0, mc.charaManager.deflateCount);
		Assert.Equal("EXP 0 / 6", Text(Main + "Text_experience"));
		Until(() => CharaUpShown("Seq_Intro_CharaUp"), 2, "the appearance sequence");
		PlayThrough();
		Assert.True(Shown(Main));
		Assert.False(Shown(Lib));
		Assert.StartsWith("mutant_lv1_", SpriteOf(Main + "gameRect/mutant"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
		// The relaunch confirms that the reset to 0 experience was saved.
		Relaunch();
		Assert.Equal("EXP 0 / 6", Text(Main + "Text_experience"));
	}

	// Job 10
	[Fact]
	public void ItemPanel_BuyWithCoins_ShopPacksToBilling_TabsSwitch_Closes_LegalNoticeInJapanese() {
		LaterLaunch();
		Tap(Main + "SpriteButton_item");
		Run(0.4f);
		Assert.True(Shown(Inv + "Item1") && Shown(Front + "ClickGuard"));
		Assert.False(Shown(IAP + "Panel_Shop"));
		Assert.False(Shown(IAP + "Button_Tokushouhou"));  // English
		Assert.Equal("234 coins", Text(IAP + "Panel_Coin/Text_CurrentCurrency"));
		Assert.Equal("Speed Boost S: food comes back a little faster for a while. Owned: 0 / Cost: 100 coins", Text(Inv + "Item1/Text_Detail"));
		Assert.False(Go(Inv + "Item3/Button_Buy").GetComponent<EventTrigger>().enabled);  // 300 coins
		Assert.Equal(0.5f, Go(Inv + "Item3/Button_Buy").GetComponent<Image>().color.a);
		Assert.False(Go(Inv + "Item1/Button_Use").GetComponent<EventTrigger>().enabled);  // none owned
		// Tapping the disabled Buy changes nothing, because its 300 coins exceed the 234 owned.
		Tap(Inv + "Item3/Button_Buy");
		Assert.Equal(234, Balance());
		// Item1 costs 100, so 234 - 100 = 134. Owning one boost1 now enables its Use button.
		Tap(Inv + "Item1/Button_Buy");
		Assert.Equal(134, Balance());
		Assert.Equal(1, Balance("boost1"));
		Assert.Equal("134 coins", Text(IAP + "Panel_Coin/Text_CurrentCurrency"));
		Assert.EndsWith("Owned: 1 / Cost: 100 coins", Text(Inv + "Item1/Text_Detail"));
		Assert.True(Go(Inv + "Item1/Button_Use").GetComponent<EventTrigger>().enabled);
		// With 134 left, Item2's Buy is expected to be disabled too.
		Assert.False(Go(Inv + "Item2/Button_Buy").GetComponent<EventTrigger>().enabled);

		Tap(IAP + "tab_shop");
		Run(0.4f);
		Assert.True(Shown(IAP + "Panel_Shop"));
		Assert.False(Shown(IAP + "Panel_Inventry"));
		Assert.Equal("100コインです。 (100円)", Text(IAP + "Panel_Shop/Buy1/Text_Detail"));
		Assert.Equal("300コインです。 (200円)", Text(IAP + "Panel_Shop/Buy2/Text_Detail"));
		Assert.Equal("500コインです。 (300円)", Text(IAP + "Panel_Shop/Buy3/Text_Detail"));
		Assert.Equal("1000コインです。 (1000円)", Text(IAP + "Panel_Shop/Buy4/Text_Detail"));
		// The first shop purchase is not paid, so the balance stays at 134 and the loading panel
		// must be gone after 1.2 s.
		Tap(IAP + "Panel_Shop/Buy2/Button_Buy");
		Assert.Equal(1, Count("Billing stand-in: purchase of koumonsama_item002 not paid (cancelled)"));
		Assert.Equal(134, Balance());
		Run(1.2f);
		Assert.False(Shown(Front + "Panel_NowLoading"));
		SoomlaStore.billingAnswersPaid = true;  // the test's own call: the billing stand-in pays
		Tap(IAP + "Panel_Shop/Buy2/Button_Buy");
		// The paid pack 2 adds 300 coins: 134 + 300 = 434.
		Assert.Equal(434, Balance());
		Assert.Equal("434 coins", Text(IAP + "Panel_Coin/Text_CurrentCurrency"));
		Run(1.2f);
		Assert.False(Shown(Front + "Panel_NowLoading"));
		Tap(IAP + "tab_inventry");
		Run(0.4f);
		Assert.True(Shown(IAP + "Panel_Inventry"));
		Assert.False(Shown(IAP + "Panel_Shop"));

		Tap(IAP + "Button_Back");
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_ItemAndShop") || Shown(Front + "ClickGuard"));
		Tap(Main + "SpriteButton_item");
		Run(0.4f);
		// A tap on the click guard outside the panel also closes it.
		Tap(Front + "ClickGuard");
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_ItemAndShop") || Shown(Front + "ClickGuard"));
		Assert.Equal(0, PlayerLoop.exceptionCount);

		LaterLaunch(new SceneOptions { language = SystemLanguage.Japanese });  // the legal notice
		Tap(Main + "SpriteButton_item");
		Run(0.4f);
		// The Japanese coin format has its own word and no space.
		Assert.Equal("234コイン", Text(IAP + "Panel_Coin/Text_CurrentCurrency"));
		Tap(IAP + "Button_Tokushouhou");
		Run(0.4f);
		Assert.True(Shown(Front + "Panel_Tokushouhou"));
		Assert.False(Shown(Front + "Panel_ItemAndShop"));
		// The legal panel shows exactly mc.tokushouhouText, and its back button returns to the
		// inventory.
		Assert.Equal(mc.tokushouhouText, Text(Front + "Panel_Tokushouhou/ScrollView/Viewport/Content/Text"));
		Tap(Front + "Panel_Tokushouhou/Button_back");
		Run(0.4f);
		Assert.True(Shown(Inv + "Item1"));
		Assert.False(Shown(Front + "Panel_Tokushouhou"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 11
	[Fact]
	public void UseBoost_NoCloses_YesTakesItem_BoostsWithBgmAndTimeLeft_EndsAfterItsSeconds() {
		LaterLaunch(null, () => StoreInventory.GiveItem("boost1", 1));
		var bgm = GameObject.Find("bgm").GetComponent<AudioSource>();
		Tap(Main + "SpriteButton_item");
		Run(0.4f);
		Tap(Inv + "Item1/Button_Use");
		Run(0.4f);
		Assert.Equal("Use this item?", Text(IAP + "Panel_UseConfirm/Text"));
		Tap(IAP + "Panel_UseConfirm/Button_no");
		Run(0.4f);
		Assert.False(Shown(IAP + "Panel_UseConfirm"));
		// No leaves the item in stock.
		Assert.Equal(1, Balance("boost1"));

		Tap(Inv + "Item1/Button_Use");
		Run(0.4f);
		Tap(IAP + "Panel_UseConfirm/Button_yes");
		// Yes takes the item at once, sets the boost ratio to 5 and switches the BGM.
		Assert.Equal(0, Balance("boost1"));
		Assert.Equal(5, mc.currentBoostRatio);
		Assert.Equal("bgm_boost", bgm.clip.name);
		Assert.True(bgm.isPlaying);
		Run(1);
		Assert.False(Shown(Front + "Panel_ItemAndShop"));
		// One second after use, the label shows 50 to 59 s left, which fits a boost of about a
		// minute.
		Assert.Matches(@"^Boost: 5\ds left$", Text(Main + "Text_itemcount"));
		// 59.2 s more brings the total past 60 s, so the label clears and the ratio is back to 1.
		// The main BGM is checked only 1.2 s later, at full volume.
		Run(59.2f);
		Assert.Equal("", Text(Main + "Text_itemcount"));
		Assert.Equal(1, mc.currentBoostRatio);
		Run(1.2f);
		Assert.Equal("bgm_main", bgm.clip.name);
		Assert.Equal(1, bgm.volume);
		Assert.Equal(0, PlayerLoop.exceptionCount);

		// A boost that runs out while a level-up's sequence plays ends all the same.
		LaterLaunch(null, () => { StoreInventory.GiveItem("boost1", 1); mc.saveData.experience.intvalue = 3; }, m => m.boost1sec = 8);
		Tap(Main + "SpriteButton_item");
		Run(0.4f);
		Tap(Inv + "Item1/Button_Use");
		Run(0.4f);
		Tap(IAP + "Panel_UseConfirm/Button_yes");
		Feed(mc.charaManager.charas[0]);
		Until(() => Shown(Front + "Panel_ScrollText"), 2, "the level 2 sequence");
		// Eight seconds after use, with boost1sec set to 8, the boost must have ended even though
		// the level 2 sequence is still on screen.
		Run(8);
		Assert.True(Shown(Front + "Panel_ScrollText"));
		Assert.Equal(1, mc.currentBoostRatio);
	}

	// Job 12
	[Fact]
	public void SerialCode_EachOutcome_ResultsSaved() {
		LaterLaunch();
		// Sets the input field's text, presses submit and returns the result text, all without
		// advancing the loop.
		Func<string, string> submit = code => {
			Go(Serial + "InputField").GetComponent<InputField>().text = code;
			Tap(Serial + "Button_submit");
			return Text(Serial + "Text_result");
		};
		Tap(Main + "SpriteButton_serialInput");
		Run(0.4f);
		Assert.Equal("Enter a serial code", Text(Serial + "Text"));
		Assert.Equal("Please enter a code.", submit(""));
		// The embedded code grants boost2 once; the same code submitted again is refused.
		Assert.Equal("You got Speed Boost M!", submit("BOOST2-EMBEDDED"));
		Assert.Equal(1, Balance("boost2"));
		Assert.Equal("This code has already been used.", submit("BOOST2-EMBEDDED"));
		// 500 coins are added to 234, making 734.
		Assert.Equal("You got 500 coins!", submit("COIN500-SAMPLE"));
		Assert.Equal(734, Balance());
		Assert.Equal("You got Speed Boost M!", submit("BOOST2-SAMPLE"));
		Assert.Equal(2, Balance("boost2"));
		Assert.Equal("This code is not valid.", submit("NO-SUCH-CODE"));
		Tap(Serial + "Button_close");
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_SerialKey"));
		Assert.Equal(0, PlayerLoop.exceptionCount);

		// No Save is called before this relaunch, yet COIN500-SAMPLE is still refused and the
		// balance unchanged, so each result was saved when it was given.
		Relaunch();
		Run(1);
		Tap(Main + "SpriteButton_serialInput");
		Run(0.4f);
		Assert.Equal("This code has already been used.", submit("COIN500-SAMPLE"));
		Assert.Equal(734, Balance());
	}

	// Job 13
	[Fact]
	public void ServerDefs_SwitchFeaturesOn_AddSerials() {
		// The defs file turns the movie reward on (written in lowercase) and the serial items on.
		// It also adds a boost3 serial that is given only as Utils.GetSHA256String of its code, so
		// entering the plain code must match that hash.
		LaterLaunch(new SceneOptions { defsURL = DefsFile("MovieReward: on\nSerialCodeItem: ON\nboost3: " + Utils.GetSHA256String("REMOTE-BOOST") + "\n") });
		Assert.True(Shown(Main + "SpriteButton_movieReward"));
		Tap(Main + "SpriteButton_serialInput");
		Run(0.4f);
		Go(Serial + "InputField").GetComponent<InputField>().text = "REMOTE-BOOST";
		Tap(Serial + "Button_submit");
		Assert.Equal(1, Balance("boost3"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 14
	[Fact]
	public void LoginBonus_NewDayRewardsStreakAndWeekday_SavesAndShowsPanel_OncePerDay() {
		// The weekday part depends on today: Wednesday gives 15 coins, Sunday 50, Saturday one
		// Speed Boost S and no coins, and other days nothing. Both the expected text and the
		// expected balance are therefore built from DayOfWeek.
		var day = DateTime.Now.DayOfWeek;
		int weekdayCoins = day == DayOfWeek.Wednesday ? 15 : day == DayOfWeek.Sunday ? 50 : 0;
		string weekdayLine = day == DayOfWeek.Wednesday ? "Weekday bonus:  coins x15\n" : day == DayOfWeek.Sunday ? "Weekday bonus:  coins x50\n"
			: day == DayOfWeek.Saturday ? "Weekday bonus: Speed Boost S x1\n" : "";
		// A last-rewarded day of 0 makes today a new day, with the streak starting at day 1 worth
		// 10 coins.
		LaterLaunch(null, () => mc.saveData.dailyBonusLastRewardedYmdInt.intvalue = 0);
		Run(0.5f);
		Assert.True(Shown(Front + "Panel_LoginBonus/Button_OK"));
		Assert.Equal("Login bonus!\nDay 1:  coins x10\n" + weekdayLine, Text(Front + "Panel_LoginBonus/back/Text"));
		Assert.Equal(234 + 10 + weekdayCoins, Balance());
		Tap(Front + "Panel_LoginBonus/Button_OK");
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_LoginBonus"));

		Relaunch();  // already rewarded today
		Run(2);
		Assert.False(Shown(Front + "Panel_LoginBonus"));
		Assert.Equal(234 + 10 + weekdayCoins, Balance());

		// A streak of 3, last rewarded yesterday, makes today day 4, worth 30 coins. The total is
		// 234 + 10 + 30 = 234 + 40, plus the weekday bonus once for each day rewarded.
		mc.saveData.dailyBonusContinuousDays.intvalue = 3;
		mc.saveData.dailyBonusLastRewardedYmdInt.intvalue = LoginBonus.GetYesterdayYmdInt();
		mc.Save();
		Relaunch();
		Run(1.5f);
		Assert.Equal("Login bonus!\nDay 4:  coins x30\n" + weekdayLine, Text(Front + "Panel_LoginBonus/back/Text"));
		Assert.Equal(234 + 40 + 2 * weekdayCoins, Balance());
		Assert.Equal(0, PlayerLoop.exceptionCount);
		// The relaunch reads back streak 4 and today's date, so the bonus saved both.
		Relaunch();
		Assert.Equal(4, mc.saveData.dailyBonusContinuousDays.intvalue);
		Assert.Equal(LoginBonus.GetTodayYmdInt(), mc.saveData.dailyBonusLastRewardedYmdInt.intvalue);
	}

	// Job 15
	[Fact]
	public void Share_HandsTextLinkAndScreenshot_RewardsOncePerInterval() {
		LaterLaunch();
		const string confirm = Front + "Panel_ShareConfirm/";
		Tap(Main + "SpriteButton_share");
		Run(0.4f);
		Assert.Equal("Share now and get 30 coins!", Text(confirm + "Text_left"));
		// Sharing hands over the text, the link and a screenshot file under dir, then gives 30
		// coins: 234 + 30 = 264.
		Tap(confirm + "Button_share");
		Assert.Equal("My monster reached level 1! #MonsterFeeder", SocialConnector.lastText);
		Assert.Equal("https://play.google.com/store/apps/details?id=net.example.monsterfeeder", SocialConnector.lastUrl);
		Assert.True(File.Exists(SocialConnector.lastImagePath));
		Assert.Equal(Path.Combine(dir, "screenShot.png"), Path.GetFullPath(SocialConnector.lastImagePath));
		Assert.Equal(264, Balance());
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_ShareConfirm"));
		Assert.True(Shown(Front + "Panel_Shared"));
		Assert.Equal("Thanks for sharing! You got 30 coins.", Text(Front + "Panel_Shared/Text_result"));
		Tap(Front + "Panel_Shared/Button_close");
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_Shared"));
		Assert.Equal(0, PlayerLoop.exceptionCount);

		Relaunch();
		Run(1);
		Tap(Main + "SpriteButton_share");
		Run(0.4f);
		// Within the 24 h interval the text shows the time left, which may already have ticked
		// down a few seconds. The share still goes out, but with no reward and no result panel.
		Assert.Matches(@"^The next share reward comes in (24h 0m 0s|23h 59m \d+s)\.$", Text(confirm + "Text_left"));
		Tap(confirm + "Button_share");
		Run(0.4f);
		Assert.Equal("My monster reached level 1! #MonsterFeeder", SocialConnector.lastText);
		Assert.Equal(264, Balance());
		Assert.False(Shown(Front + "Panel_Shared"));

		// The server's switch off: sharing starts at once, unrewarded.
		LaterLaunch(new SceneOptions { defsURL = DefsFile("SocialConnectorReward: OFF\n") });
		Tap(Main + "SpriteButton_share");
		Run(0.4f);
		Assert.Equal("My monster reached level 1! #MonsterFeeder", SocialConnector.lastText);
		Assert.False(Shown(Front + "Panel_ShareConfirm") || Shown(Front + "Panel_Shared"));
		Assert.Equal(234, Balance());
	}

	// Job 16
	[Fact]
	public void MovieReward_CompletionGivesCoinsAndCloses_FailureOpensNetworkError() {
		LaterLaunch();
		// With the reward amount set to 25, a completed video gives 234 + 25 = 259.
		Chartboost.rewardAmount = 25;
		Tap(Main + "SpriteButton_movieReward");
		Run(0.4f);
		Assert.Equal("Watch a video to get coins?", Text(Front + "Panel_MovieReward/Text"));
		Tap(Front + "Panel_MovieReward/Button_yes");
		Assert.Equal(259, Balance());
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_MovieReward") || Shown(Front + "ClickGuard"));

		Tap(Main + "SpriteButton_movieReward");
		Run(0.4f);
		// Offline, Yes opens the network error panel instead of the video and gives no coins.
		Application.internetReachability = NetworkReachability.NotReachable;
		Tap(Front + "Panel_MovieReward/Button_yes");
		Assert.False(Shown(Front + "Panel_MovieReward"));
		Assert.True(Shown(Front + "Panel_NetworkError"));
		Assert.Equal(259, Balance());
		Tap(Front + "Panel_NetworkError/Button_close");
		Run(0.4f);
		// Reachability is restored so the last tap can show that the panel opens again after the
		// failed video.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Tap(Main + "SpriteButton_movieReward");  // opens again after the failed video
		Run(0.4f);
		Assert.True(Shown(Front + "Panel_MovieReward"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 17
	[Fact]
	public void News_OpensWebViewOnNewsUrl_CloseMessageDestroysItAndCounts() {
		LaterLaunch();
		Tap(Main + "SpriteButton_charaLibs");
		Until(() => Shown(Lib) && !Shown(Front + "whitePlain"), 2, "the library");
		int ads = Count("AdMob stand-in: shows interstitial YOUR_ANDROID_ADMOB_INTERSTITIAL_UNIT_ID");
		// The first close sets the KawarabanComplete counter to 1 with no ad. The second wraps it
		// to 0 and shows one interstitial, hence ads + 1 afterwards.
		for (int i = 1; i <= 2; i++) {
			Tap(Lib + "SpriteButton_news");
			var web = GameObject.Find("WebViewObject").GetComponent<WebViewObject>();
			Assert.Equal(SceneOptions.LocalFileURL("news.html"), web.url);
			Assert.True(web.visible);
			// The page's close message must destroy the web view within 0.1 s.
			web.SendPageMessage("close");
			Run(0.1f);
			Assert.Null(GameObject.Find("WebViewObject"));
			Assert.Equal(i % 2, mc.adManager.interstitialSceneSettings[AdManager.InterstitialScene.KawarabanComplete].count);
		}
		Assert.Equal(ads + 1, Count("AdMob stand-in: shows interstitial YOUR_ANDROID_ADMOB_INTERSTITIAL_UNIT_ID"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 18
	[Fact]
	public void Offline_ItemSerialShareMovieNews_OpenNetworkErrorInstead_CloseButtonCloses() {
		LaterLaunch();
		Tap(Main + "SpriteButton_charaLibs");
		Until(() => Shown(Lib) && !Shown(Front + "whitePlain"), 2, "the library");
		// The rest of the test runs offline. Each network-bound button must open the network error
		// panel and none of its own panels.
		Application.internetReachability = NetworkReachability.NotReachable;
		Tap(Lib + "SpriteButton_news");
		Run(0.4f);
		Assert.Null(GameObject.Find("WebViewObject"));
		Assert.Equal("Could not connect to the network. Please try again later.", Text(Front + "Panel_NetworkError/Text"));
		Tap(Front + "Panel_NetworkError/Button_close");
		Run(0.4f);
		Assert.False(Shown(Front + "Panel_NetworkError"));
		Tap(Lib + "SpriteButton_backToHome");
		Until(() => Shown(Main) && !Shown(Front + "whitePlain"), 2, "the main screen");
		foreach (var button in new[] { "item", "serialInput", "share", "movieReward" }) {
			Tap(Main + "SpriteButton_" + button);
			Run(0.4f);
			Assert.True(Shown(Front + "Panel_NetworkError"), button);
			foreach (var panel in new[] { "Panel_ItemAndShop", "Panel_SerialKey", "Panel_ShareConfirm", "Panel_MovieReward" }) {
				Assert.False(Shown(Front + panel), panel);
			}
			Tap(Front + "Panel_NetworkError/Button_close");
			Run(0.4f);
			Assert.False(Shown(Front + "Panel_NetworkError"), button);
		}
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 19
	[Fact]
	public void Saving_AutosaveEveryInterval() {
		LaterLaunch();
		Feed(mc.charaManager.charas[0]);
		Assert.Equal("EXP 3 / 6", Text(Main + "Text_experience"));
		// No explicit Save is called, so the EXP 3 / 6 after the relaunch must come from an
		// autosave within these 10 s.
		Run(10);
		Relaunch();
		Assert.Equal("EXP 3 / 6", Text(Main + "Text_experience"));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 20
	[Fact]
	public void Ads_BannerAndFullScreenByMode_CountersPerScene_PopupOnResume() {
		// For each ad mode, with and without test mode, this pairs the log line its banner must
		// print once at launch with the line each interstitial prints.
		var modes = new (AdManager.AdMode mode, bool test, string banner, string fullScreen)[] {
			(AdManager.AdMode.AdMob, false, "AdMob stand-in: shows banner YOUR_ANDROID_ADMOB_BANNER_UNIT_ID at Bottom", "AdMob stand-in: shows interstitial YOUR_ANDROID_ADMOB_INTERSTITIAL_UNIT_ID"),
			(AdManager.AdMode.AdMob, true, "i-mobile stand-in: registers full-screen spot 342419", "AdMob stand-in: shows interstitial YOUR_ANDROID_ADMOB_INTERSTITIAL_UNIT_ID"),
			(AdManager.AdMode.IMobileOnly, false, "i-mobile stand-in: shows Inline spot 0 at Top Center", "i-mobile stand-in: shows spot 0"),
			(AdManager.AdMode.IMobileOnly, true, "i-mobile stand-in: shows Inline spot 342414 at Top Center", "i-mobile stand-in: shows spot 342419"),
			(AdManager.AdMode.NendOnly, false, "nend stand-in: shows banner NendAdBanner", "nend stand-in: shows interstitial"),
			(AdManager.AdMode.NendOnly, true, "nend stand-in: shows banner NendAdBanner_test", "nend stand-in: shows interstitial"),
		};
		foreach (var m in modes) {
			LaterLaunch(new SceneOptions { adMode = m.mode, adTestMode = m.test });
			Assert.Equal(1, Count(m.banner));
			int before = Count(m.fullScreen);
			Tap(Main + "SpriteButton_charaLibs");
			Until(() => Shown(Lib) && !Shown(Front + "whitePlain"), 2, "the library");
			Tap(Lib + "SpriteButton_backToHome");  // one interstitial each time
			Until(() => Shown(Main) && !Shown(Front + "whitePlain"), 2, "the main screen");
			// Assert.True with a message is used so that a failure names the mode and the expected
			// line.
			Assert.True(before + 1 == Count(m.fullScreen), m.mode + (m.test ? " test" : "") + ": " + m.fullScreen);
			Assert.Equal(0, PlayerLoop.exceptionCount);
		}

		// Per-scene counters (AdMob) and the popup on resume
		const string ad = "AdMob stand-in: shows interstitial YOUR_ANDROID_ADMOB_INTERSTITIAL_UNIT_ID", popup = "i-mobile stand-in: shows spot 0";
		var counters = new Func<AdManager.InterstitialScene, int>(s => mc.adManager.interstitialSceneSettings[s].count);
		LaterLaunch(null, () => {
			mc.saveData.experience.intvalue = 15;
			mc.adManager.interstitialExp = 6;  // saved: three more experience points make nine
		});
		Assert.Equal(6, mc.adManager.interstitialExp);
		Feed(mc.charaManager.charas[0]);
		Assert.Equal(1, Count(ad));
		// After the meal, the count of 9 shows one interstitial and resets interstitialExp to 0.
		Assert.Equal(0, mc.adManager.interstitialExp);

		int popups = Count(popup);
		PlayerLoop.Pause(true);
		PlayerLoop.Pause(false);  // ignored once after the interstitial
		Assert.Equal(popups, Count(popup));
		PlayerLoop.Pause(true);
		PlayerLoop.Pause(false);
		Assert.Equal(popups + 1, Count(popup));

		// While the item panel is open, a resume shows no popup, and opening the panel only
		// advances the OnIAPPanelOpen counter.
		Tap(Main + "SpriteButton_item");
		Run(0.4f);
		Assert.Equal(1, counters(AdManager.InterstitialScene.OnIAPPanelOpen));
		PlayerLoop.Pause(true);
		PlayerLoop.Pause(false);
		Assert.Equal(popups + 1, Count(popup));
		Tap(IAP + "Button_Back");
		Run(0.4f);

		// Opening the library advances OnEmaki to 1 without a second interstitial.
		Tap(Main + "SpriteButton_charaLibs");
		Until(() => Shown(Lib) && !Shown(Front + "whitePlain"), 2, "the library");
		Assert.Equal(1, counters(AdManager.InterstitialScene.OnEmaki));
		Assert.Equal(1, Count(ad));
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 21
	[Fact]
	public void PauseOrQuit_SchedulesCreaturesFullNotification() {
		LaterLaunch();
		var fello = mc.fello;
		// Pausing schedules the chara_max notification for the time when all creatures are back.
		PlayerLoop.Pause(true);
		Assert.Equal("chara_max", fello.lastId);
		Assert.Equal("The food is full! Come back and eat.", fello.lastMessage);
		double expected = (10 - mc.charaManager.respawnCount) * 2;  // Ver1's first phase: 2 s for each one still to come
		// Worked example: with respawnCount 7, three creatures remain, so the expected time is 6 s
		// from now, accepted between 4 and 7 s.
		Assert.InRange((fello.lastAt - DateTime.UtcNow).TotalSeconds, expected - 2, expected + 1);
		// After 4 s more creatures have come, and quitting schedules again from the new count.
		Run(4);
		PlayerLoop.Quit();
		expected = (10 - mc.charaManager.respawnCount) * 2;
		Assert.InRange((fello.lastAt - DateTime.UtcNow).TotalSeconds, expected - 2, expected + 1);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 22
	[Fact]
	public void Skip_FinishesEverySequence_HoldFastForwardsDanmakuAndStaffRoll() {
		Launch();
		Run(1);
		Assert.True(CharaUpShown("Seq_Intro_CharaUp"));
		bool later = false;
		// Skip ends the whole intro: neither the danmaku nor the staff roll may emit a line before
		// the panel and the cover close, and the skip button stays interactable afterwards.
		Tap(Front + "Panel_ScrollText/Button_Skip");
		Until(() => {
			later |= Texts("Seq_Intro_Danmaku") > 0 || Texts("Seq_Intro_StaffRoll") > 0;
			return !Shown(Front + "Panel_ScrollText") && !Shown(Front + "whitePlain");
		}, 4, "the end of the skipped intro");
		Assert.False(later);
		Assert.False(CharaUpShown("Seq_Intro_CharaUp"));
		Assert.True(Go(Front + "Panel_ScrollText/Button_Skip").GetComponent<Button>().interactable);
		Assert.True(Shown(Main));

		Launch();
		// 5.5 s in, the CharaUp waits for its tap. The tap moves the intro on to the danmaku, and
		// the press is held from there.
		Run(5.5f);
		PlayerLoop.Tap(Go(Front + "Panel_ScrollText/Seq_Intro_CharaUp/clickTarget"));
		Until(() => Texts("Seq_Intro_Danmaku") > 0, 2, "the danmaku");
		PlayerLoop.Press(true);
		float start = Time.time;
		Until(() => !Shown(Front + "Panel_ScrollText") && !Shown(Front + "whitePlain"), 8, "the end of the intro");
		Assert.True(Time.time - start < 6, "held for " + (Time.time - start) + " s");  // about 16 s without the press
		PlayerLoop.Press(false);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 23
	[Fact]
	public void DebugMode_TestItems_TestButtons_DebugLanguage_InstantLevelup_DebugRewarding_DevDefsUrl() {
		// The release and dev defs disagree on the movie reward, so a shown movie button means
		// debug mode loaded the dev URL.
		string release = DefsFile("MovieReward: OFF\n"), dev = DefsFile("MovieReward: ON\n");
		LaterLaunch(new SceneOptions { debugMode = true }, null, m => {
			m.ServerSideDefsURL_Android = release;
			m.ServerSideDefsURL_Android_dev = dev;
			// debugLanguage Japanese overrides the scene's English for sprites, texts and sounds.
			m.debugLanguage = SystemLanguage.Japanese;
			m.instantLevelupMode = true;
		});
		Assert.True(Shown(Main + "TestItems"));
		Assert.True(Shown(Front + "dummy_layout_800x1200_guide"));
		Assert.True(Shown(Main + "SpriteButton_movieReward"));
		Assert.Equal("i18n/ja/spr1", SpriteOf(Main + "TestItems/i18nTestIcon"));
		Assert.Equal("i18n/ja/button_item", SpriteOf(Main + "SpriteButton_item"));
		// With instantLevelupMode, the first limit is 3, which one meal reaches.
		Assert.Equal("経験値 0 / 3", Text(Main + "Text_experience"));
		// debugRewarding: a streak of one day, last rewarded yesterday, so today is day 2
		Assert.StartsWith("ログインボーナス！\n2日目: コイン ×20\n", Text(Front + "Panel_LoginBonus/back/Text"));
		Tap(Front + "Panel_LoginBonus/Button_OK");
		Run(0.4f);

		int coins = Balance();
		// The test buttons give 1000 coins, play a localized sound and log a click. Fx1, Fx2 and
		// Fx3 start the level 2 CharaUp, the intro danmaku and ending A's staff roll.
		Tap(Main + "TestItems/Button_Get1000Coin");
		Assert.Equal(coins + 1000, Balance());
		Tap(Main + "TestItems/Button_PlayI18nSound");
		var sound = mc.GetComponent<AudioSource>();
		Assert.Equal("i18n/ja/newKey", sound.clip.name);
		Assert.True(sound.isPlaying);
		Tap(Main + "TestItems/Button_Test");
		Assert.Equal(1, Count("test clicked"));
		Tap(Main + "TestItems/Button_Fx1");
		Until(() => CharaUpShown("Seq_Lv2_CharaUp"), 2, "seqTest1");
		PlayThrough();
		Tap(Main + "TestItems/Button_Fx2");
		Until(() => Texts("Seq_Intro_Danmaku") > 0, 2, "seqTest2");
		PlayThrough();
		Tap(Main + "TestItems/Button_Fx3");
		Until(() => Texts("Seq_EndingA_StaffRoll") > 0, 2, "seqTest3");
		PlayThrough();

		Feed(mc.charaManager.charas[0]);  // one meal, one level
		Until(() => CharaUpShown("Seq_Lv2_CharaUp"), 2, "the level 2 sequence");
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 24
	[Fact]
	public void DebugParts_ParticleButtons_CreatureAlphas_OnScreenLogAndText_KeyPressChecker() {
		LaterLaunch(new SceneOptions { debugMode = true });
		const string dtb = Main + "TestItems/DebugTestButton/";
		var particles = Go(dtb + "Particle").GetComponent<ParticleSystem>();
		// Play emits one particle, DumpStatus writes the state to log, Clear empties the system
		// without stopping it, and Stop ends playing.
		Tap(dtb + "Button_Play");
		Assert.True(particles.isPlaying);
		Assert.Equal(1, particles.particleCount);
		Tap(dtb + "Button_DumpStatus");
		Assert.Contains("isPlaying=True", log.ToString());
		Tap(dtb + "Button_Clear");
		Assert.Equal(0, particles.particleCount);
		Assert.True(particles.isPlaying);
		Tap(dtb + "Button_Stop");
		Assert.False(particles.isPlaying);

		var check = mc.GetComponent<DebugCharaTransparentCheck>();
		Until(() => mc.charaManager.charas[0].isAlive, 4, "a living creature");
		// After one step the checker reads creature 1 as opaque and creature 10, not yet spawned,
		// as fully transparent.
		PlayerLoop.Step();
		Assert.Equal(1f, check.c1);
		Assert.Equal(0f, check.c10);

		// A newline inside a log entry is drawn as a space on that entry's line.
		OnScreenLog.Add("hello\nlog");
		OnScreenFixedText.Set("fixed text");
		PlayerLoop.Step();
		Assert.Contains(GUI.drawn, l => l.Contains(" hello log\n"));
		Assert.Equal("fixed text", Text(Main + "TestItems/OnScreenFixedText"));

		// KeyPressChecker follows the held press on the next step and its release on the step
		// after.
		PlayerLoop.Press(true);
		PlayerLoop.Step();
		Assert.True(KeyPressChecker.pressed);
		PlayerLoop.Press(false);
		PlayerLoop.Step();
		Assert.False(KeyPressChecker.pressed);
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}

	// Job 25
	[Fact]
	public void I18nScene_MainScriptSetsImageTextAndText2() {
		// Builds only the i18n scene, in Japanese, and runs it for 0.1 s. Result joins the image
		// sprite and both texts for one comparison.
		I18nScene.Build(new SceneOptions { language = SystemLanguage.Japanese });
		PlayerLoop.Run(0.1f);
		Assert.Equal("Image.sprite=i18n/ja/spr1 Text=\"こんにちは、世界！\" Text2=\"このテキストは多言語テーブルから読み込まれました。\"", I18nScene.Result());
		Assert.Equal(0, PlayerLoop.exceptionCount);
	}
}
