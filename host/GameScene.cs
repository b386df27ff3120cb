/*
 * Builds the whole game scene in code: one object holding the game's scripts, two canvases of
 * screens and panels, and a set of inactive definition objects, with every script field filled in
 * and every button bound. Build is the only entry point. It sets the static mc and fader fields
 * and the shared linePrefab before the helpers that read them run. Button lambdas read mc when
 * clicked, not when bound. Child lookups rely on the names the Build* methods give, so a rename on
 * one side breaks the other. Find and Show then walk the finished hierarchy, by path or as a text
 * dump.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using NendUnityPlugin.AD;
using Reward = LoginBonusDef.Reward;
using ItemType = LoginBonusDef.ItemType;

namespace Host {
	/// <summary>
	/// Builds the game's scene as Unity would load it: the objects the scripts look up and the values they are
	/// handed in the inspector. Art is blank placeholder sprites.
	/// </summary>
	public static class GameScene {
		/// <summary>
		/// Set in Build before any button exists. The button lambdas and Wire read it later, so a
		/// second Build rebinds every existing lambda to the new controller.
		/// </summary>
		static MainController mc;
		/// <summary>
		/// The whitePlain Fader. It must be assigned before the first *Seq helper runs, because
		/// SetFader copies whatever value it holds at that moment.
		/// </summary>
		static Fader fader;
		/// <summary>
		/// Shared line template for every DanmakuText and StaffRoll sequence. It is made just
		/// before the sequences that copy it.
		/// </summary>
		static GameObject linePrefab;

		/// <summary>
		/// Fills the scene in a fixed order. Host state is reset first. Then the components are
		/// added to the main object, then the canvases are built, then the fields are filled. The
		/// panels must exist before Child looks them up, because Child throws on a missing path.
		/// Returns the wired MainController.
		/// </summary>
		public static MainController Build(SceneOptions o) {
			// Clears the previous scene and player state, so repeated builds in one process start
			// from nothing.
			PlayerLoop.Reset();
			// Without --save the default persistent data path stays, so loading and saving go
			// there.
			if (o.saveDir != null) Application.persistentDataPath = o.saveDir;
			Application.systemLanguage = o.language;
			// Reachability starts as online; the offline and online commands change it later.
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			// A new start of the player: the static guard of KeyPressChecker starts over, as on entering play mode.
			typeof(KeyPressChecker).GetField("started", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

			// All object creation and wiring below sits between BeginScene and EndScene.
			PlayerLoop.BeginScene();
			var canvases = new GameObject("Canvases");
			var defs = new GameObject("defs");
			new GameObject("bgm", typeof(AudioSource));
			var main = new GameObject("MainController");
			// The respawn logic first, so its Start (Ver2 builds its tables there) runs before MainController's.
			var logic = AddLogic(main, o.respawnLogic);
			// Components on this object are added in this order. MainController comes last, after
			// all the partners it is handed below.
			var cm = main.AddComponent<CharaManager>();
			main.AddComponent<DebugCharaTransparentCheck>();
			var sdm = main.AddComponent<SaveDataManager>();
			var ad = main.AddComponent<AdManager>();
			var share = main.AddComponent<ShareReward>();
			main.AddComponent<KeyPressChecker>();
			var fello = main.AddComponent<FelloPush>();
			main.AddComponent<AudioSource>();
			mc = main.AddComponent<MainController>();

			// Both canvases are children of the Canvases root, so Find paths begin with
			// Canvases/MainCanvas or Canvases/FrontCanvas.
			var mainCanvas = Go("MainCanvas", canvases);
			var front = Go("FrontCanvas", canvases);
			var mainScreen = BuildMainScreen(mainCanvas, share);
			var lib = BuildLibraryScreen(mainCanvas, share);
			BuildFrontCanvas(front, share);
			var whitePlain = Go("whitePlain", front, typeof(Fader));
			fader = whitePlain.GetComponent<Fader>();
			// The parent of every stage sequence built below. It is made in BuildFrontCanvas,
			// which must run first.
			var scrollText = Child(front, "Panel_ScrollText");

			// Main object
			mc.debugMode = o.debugMode;
			// With no --debuglang, the debug language follows the main language option.
			mc.debugLanguage = o.debugLanguage ?? o.language;
			mc.instantLevelupMode = o.instantLevelupMode;
			mc.lastForceReset = o.lastForceReset;
			mc.iOSAppAppleId = 123456789;
			mc.androidPackage = "net.example.monsterfeeder";
			mc.item1Serials = new List<string> { "BOOST1-EMBEDDED" };
			mc.item2Serials = new List<string> { "BOOST2-EMBEDDED" };
			mc.item3Serials = new List<string> { "BOOST3-EMBEDDED" };
			mc.tokushouhouText = "特定商取引法に基づく表記\n販売事業者: サンプル開発室\n販売価格: 各商品に表示\n支払時期: 購入時\nお問い合わせ: support@example.net";
			string defsURL = o.defsURL ?? SceneOptions.LocalFileURL("serverdefs.txt");
			// One URL serves all four definition fields, so release, dev and both platforms read
			// the same file. By default that is serverdefs.txt through LocalFileURL.
			mc.ServerSideDefsURL_iOS = mc.ServerSideDefsURL_Android = defsURL;
			mc.ServerSideDefsURL_iOS_dev = mc.ServerSideDefsURL_Android_dev = defsURL;
			mc.newsURL = o.newsURL ?? SceneOptions.LocalFileURL("news.html");
			mc.mainBGM = new AudioClip("bgm_main");
			mc.boostBGM = new AudioClip("bgm_boost");
			mc.FrontCanvasObj = front;
			mc.MainCanvasObj = mainCanvas;
			mc.Panel_NetworkError = Child(front, "Panel_NetworkError");
			mc.Panel_ItemAndShop = Child(front, "Panel_ItemAndShop");
			mc.Panel_Tokushouhou = Child(front, "Panel_Tokushouhou");
			mc.Panel_reset1 = Child(front, "Panel_reset1");
			mc.Panel_MovieReward = Child(front, "Panel_MovieReward");
			mc.clickGuardObj = Child(front, "ClickGuard");
			mc.clickGuard = mc.clickGuardObj.GetComponent<ClickGuard>();
			mc.whitePlain = whitePlain;
			// These paths match the names BuildMainScreen gives. A typo here throws inside Child
			// rather than leaving the field null.
			mc.mutantGameObject = Child(mainScreen, "gameRect/mutant");
			mc.charaManager = cm;
			mc.gameRectRTF = (RectTransform)Child(mainScreen, "gameRect").transform;
			mc.adManager = ad;
			mc.fello = fello;
			mc.saveDataManager = sdm;

			// Partners
			cm.mc = mc;
			cm.logic = logic;
			sdm.autoLoad = true;
			// The save manager is handed three partial stores in this order: the controller's save
			// data, the chara manager and the share reward.
			sdm.partialStores = new List<SaveDataManager.PartialStore> { mc.saveData, cm, share };
			ad.mainController = mc;
			ad.adMode = o.adMode;
			// One option drives both ad test flags.
			ad.imobileTestAdMode = ad.nendTestAdMode = o.adTestMode;
			ad.nendBanner1 = Go("NendAdBanner", main, typeof(NendAdBanner)).GetComponent<NendAdBanner>();
			ad.nendTestBanner1 = Go("NendAdBanner_test", main, typeof(NendAdBanner)).GetComponent<NendAdBanner>();
			ad.nendIcon1 = Go("NendAdIcon", main, typeof(NendAdIcon)).GetComponent<NendAdIcon>();
			ad.nendTestIcon1 = Go("NendAdIcon_test", main, typeof(NendAdIcon)).GetComponent<NendAdIcon>();
			share.releaseSetting = ScriptableObject.CreateInstance<ShareRewardSetting>();
			// Only the debug setting gets an interval (60); the release setting keeps the defaults
			// of a fresh instance.
			share.debugSetting = ScriptableObject.CreateInstance<ShareRewardSetting>();
			share.debugSetting.socialConnectRewardInterval = 60;
			share.mainController = mc;
			share.saveDataManager = sdm;
			lib.mc = mc;
			// With first = 1 this gives lib_back_lv1 to lib_back_lv4, not lib_back_lv0.
			lib.alternativeBackgrounds = Sprites("lib_back_lv", 4, 1);
			var login = Child(front, "Panel_LoginBonus").GetComponent<PanelLoginBonus>();
			login.mainController = mc;
			login.debugRewarding = o.debugMode;
			// Runs after the partners are made, so Wire sees the final mc and the chara manager.
			Wire(logic, cm, mainScreen);

			// Creatures, mutant levels and their sequences
			linePrefab = PlayerLoop.MakePrefab(new GameObject("ScrollTextLine", typeof(Text), typeof(MyBehaviour2DSpriteWithRectTransform)));
			((RectTransform)linePrefab.transform).sizeDelta = new Vector2(600, 80);
			mc.materialCharaLevels = new List<Chara>();
			// Four chara prefabs, levels 1 to 4, in list order. Index 0 is level 1.
			for (int lv = 1; lv <= 4; lv++) mc.materialCharaLevels.Add(CharaPrefab(lv));

			// The first form's sequence list. Its three sequences run in list order: chara-up,
			// text, then staff roll. The [sec:N] marks are left in the text for DanmakuText to
			// read.
			var intro = new List<StageSequence> {
				CharaUpSeq(scrollText, "Seq_Intro_CharaUp", 1, Color.black),
				DanmakuSeq(scrollText, "Seq_Intro_Danmaku", Color.black,
					"Deep under the old town...\n[sec:1]something small woke up.\nIt was hungry.\nVery hungry.\n[sec:3]And so it begins.",
					"古い町の地下深く……\n[sec:1]小さな何かが目を覚ました。\nお腹がすいている。\nとても、すいている。\n[sec:3]こうして物語は始まる。"),
				StaffRollSeq(scrollText, "Seq_Intro_StaffRoll", Color.black, "bgm_intro",
					"MONSTER FEEDER\n\nDirector  A. Sample\nArt  B. Sample\nMusic  C. Sample\n\nTap the creatures!",
					"モンスターフィーダー\n\n監督  サンプルA\n絵  サンプルB\n音楽  サンプルC\n\nいきものをタップしよう！"),
			};
			// Level 4B's chara-up uses lv 5, so its sprites are named charaup_lv5_0 and
			// charaup_lv5_1.
			var lv2 = new List<StageSequence> { CharaUpSeq(scrollText, "Seq_Lv2_CharaUp", 2, Color.white) };
			var lv3 = new List<StageSequence> { CharaUpSeq(scrollText, "Seq_Lv3_CharaUp", 3, Color.white) };
			var lv4 = new List<StageSequence> { CharaUpSeq(scrollText, "Seq_Lv4_CharaUp", 4, Color.white) };
			var lv4B = new List<StageSequence> { CharaUpSeq(scrollText, "Seq_Lv4B_CharaUp", 5, Color.white) };
			mc.endingA = new List<StageSequence> {
				DanmakuSeq(scrollText, "Seq_EndingA_Danmaku", Color.white,
					"It had eaten everything.\n[sec:1]The town was quiet.\n[sec:2]The end... for now.",
					"それはすべてを食べつくした。\n[sec:1]町は静かになった。\n[sec:2]おしまい……今のところは。"),
				StaffRollSeq(scrollText, "Seq_EndingA_StaffRoll", Color.white, "bgm_ending",
					"ENDING A\n\nThank you for playing!", "エンディングA\n\n遊んでくれてありがとう！"),
			};
			mc.endingB = new List<StageSequence> {
				DanmakuSeq(scrollText, "Seq_EndingB_Danmaku", Color.black,
					"It chose another path.\n[sec:1]Nobody saw it again.\n[sec:2]Or did they?",
					"それは別の道を選んだ。\n[sec:1]その後、誰も姿を見ていない。\n[sec:2]……本当に？"),
				StaffRollSeq(scrollText, "Seq_EndingB_StaffRoll", Color.black, "bgm_ending",
					"ENDING B\n\nThank you for playing!", "エンディングB\n\n遊んでくれてありがとう！"),
			};
			// The test lists reuse the very sequence objects of the real lists, not copies.
			mc.seqTest1 = lv2;
			// intro[1] is the Danmaku text sequence.
			mc.seqTest2 = new List<StageSequence> { intro[1] };
			// endingA[1] is ending A's staff roll.
			mc.seqTest3 = new List<StageSequence> { mc.endingA[1] };

			// Forms in level order, each with its experience target for the next level: 6, 9, 12.
			// The last form and the alternative form both get -1. Each form's index is its level
			// minus one.
			mc.mutantLevels = new List<Mutant> {
				MutantDef(defs, "mutant_lv1", 1, 6, intro, "A tiny blob that fits in a teacup.", "ティーカップに収まる小さなかたまり。"),
				MutantDef(defs, "mutant_lv2", 2, 9, lv2, "It grew legs. Nobody asked it to.", "足が生えた。誰も頼んでいない。"),
				MutantDef(defs, "mutant_lv3", 3, 12, lv3, "Now it is as big as a dog, and twice as hungry.", "犬ほどの大きさになり、食欲は二倍。"),
				MutantDef(defs, "mutant_lv4", 4, -1, lv4, "The final form. The town trembles.", "最終形態。町がふるえている。"),
			};
			// The scene's mutant starts as the first form; its list gives the first launch's fade colour.
			mc.mutantGameObject.GetComponent<Mutant>().levelupSequences = intro;
			// Index 3 is the level 4 form, the only one given its own BGM here.
			mc.mutantLevels[3].levelBGM = new AudioClip("bgm_final");
			// Built with lv 5, so its background is bg_lv5 and its library stats are 125, 200 and
			// 300 by MutantDef's formulas.
			mc.lastAlternativeMutant = MutantDef(defs, "mutant_lv4B", 5, -1, lv4B, "The other final form. Quiet, but always watching.", "もう一つの最終形態。静かだが、いつも見ている。");
			mc.lastAlternativeMutant.alternativeImage = new Sprite("mutant_lv4B_alt");
			mc.lastAlternativeMutant.alternativeImageSize = new Vector2(2, 2);
			PlayerLoop.EndScene();
			return mc;
		}

		/// <summary>
		/// Adds the chosen respawn component to the main object. Any type other than the two named
		/// ones falls to the default case, Ver1_0_0, with a 30-second respawn.
		/// </summary>
		static RespawnLogic AddLogic(GameObject main, SceneOptions.RespawnLogicType type) {
			switch (type) {
				case SceneOptions.RespawnLogicType.Ver0_1_0_firstTest:
					return main.AddComponent<RespawnLogicVer0_1_0_firstTest>();
				case SceneOptions.RespawnLogicType.Ver2_0_0:
					var v2 = main.AddComponent<RespawnLogicVer2_0_0>();
					// Ten counts for Ver2_0_0's tables, which it builds in its own Start.
					v2.respawnSecLeftCounts = new List<int> { 2, 2, 3, 3, 5, 5, 10, 10, 20, 30 };
					return v2;
				default:
					var v1 = main.AddComponent<RespawnLogicVer1_0_0>();
					v1.respawnSec = 30;
					return v1;
			}
		}

		/// <summary>
		/// Hands the respawn logic its partners. Version 0 gets the main screen instead of the
		/// controller. A logic of any other type is left unwired.
		/// </summary>
		static void Wire(RespawnLogic logic, CharaManager cm, GameObject mainScreen) {
			if (logic is RespawnLogicVer0_1_0_firstTest v0) {
				v0.charaManager = cm;
				v0.mainScreen = mainScreen;
			} else if (logic is RespawnLogicVer1_0_0 v1) {
				v1.charaManager = cm;
				v1.mainController = mc;
			} else if (logic is RespawnLogicVer2_0_0 v2) {
				v2.charaManager = cm;
				v2.mainController = mc;
			}
		}

		/// <summary>
		/// The main screen. gameRect (640×720) holds the charactors container and the scene's
		/// mutant, which Build looks up as gameRect/mutant.
		/// </summary>
		static GameObject BuildMainScreen(GameObject canvas, ShareReward share) {
			var s = Go("MainScreen", canvas);
			Go("background_fix", s, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = new Sprite("bg_lv1");
			var rect = Go("gameRect", s);
			((RectTransform)rect.transform).sizeDelta = new Vector2(640, 720);
			Go("charactors", rect);
			Go("mutant", rect, typeof(Mutant), typeof(AudioSource));
			Go("Slider_exp", s, typeof(Slider));
			// The bracketed words are tokens that scripts fill in; only the two languages are
			// given.
			Lang(Txt(s, "Text_experience").gameObject, "EXP [current] / [next]", "経験値 [current] / [next]");
			Txt(s, "Text_itemcount");
			Btn(s, "SpriteButton_item", () => mc.OpenIAPPanel());
			Btn(s, "SpriteButton_movieReward", () => mc.OpenMovieRewardPanel());
			Btn(s, "SpriteButton_charaLibs", () => mc.SetLibraryScreen());
			Btn(s, "SpriteButton_serialInput", () => mc.OpenSerialKeyPanel());
			Btn(s, "SpriteButton_share", () => share.OpenShareConfirmPanel());

			// The TestItems subtree holds debug buttons and on-screen log objects. It is built
			// whatever the debug option is.
			var test = Go("TestItems", s);
			Txt(test, "Text_Debug");
			Go("i18nTestIcon", test, typeof(SpriteRenderer));
			Btn(test, "Button_Fx1", () => mc.ButtonTestFx1(), "Fx1");
			Btn(test, "Button_Fx2", () => mc.ButtonTestFx2(), "Fx2");
			Btn(test, "Button_Fx3", () => mc.ButtonTestFx3(), "Fx3");
			Btn(test, "Button_Get1000Coin", () => mc.ButtonTestGet1000Coin(), "+1000 coins");
			Btn(test, "Button_PlayI18nSound", () => mc.ButtonTestPlayI18nSound(), "i18n sound");
			Btn(test, "Button_Test", () => mc.ButtonTestClicked(), "test");
			// The particle buttons call into this DebugTestButton, whose particle system is its
			// own Particle child.
			var dtbGo = Go("DebugTestButton", test, typeof(DebugTestButton));
			var dtb = dtbGo.GetComponent<DebugTestButton>();
			dtb.myParticleSystem = Go("Particle", dtbGo, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			Btn(dtbGo, "Button_Play", () => dtb.Particle_Play(), "Play");
			Btn(dtbGo, "Button_Stop", () => dtb.Particle_Stop(), "Stop");
			Btn(dtbGo, "Button_Clear", () => dtb.Particle_Clear(), "Clear");
			Btn(dtbGo, "Button_DumpStatus", () => dtb.Particle_DumpStatus(), "Dump");
			Go("OnScreenLog", test, typeof(OnScreenLog));
			var fixedGo = Go("OnScreenFixedText", test, typeof(Text), typeof(OnScreenFixedText));
			// OnScreenFixedText writes through the Text on the same object.
			fixedGo.GetComponent<OnScreenFixedText>().text = fixedGo.GetComponent<Text>();
			return s;
		}

		/// <summary>
		/// Returns the controller rather than the screen object, because Build sets its mc and
		/// background list afterwards.
		/// </summary>
		static LibraryScreenController BuildLibraryScreen(GameObject canvas, ShareReward share) {
			var s = Go("LibraryScreen", canvas, typeof(LibraryScreenController));
			var lib = s.GetComponent<LibraryScreenController>();
			Go("back_dot_plain", s, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = new Sprite("lib_back_dot");
			Go("back_lib", s, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = new Sprite("lib_back_lv1");
			Go("mutantAnim", s, typeof(ImageAnimation));
			Go("Image_alt", s, typeof(Image));
			Lang(Txt(s, "Text_CharaStatus").gameObject, "Lv.[level]  Strength [strength]  Length [length]cm  Weight [weight]kg",
				"Lv.[level]  つよさ [strength]  体長 [length]cm  体重 [weight]kg");
			var about = Go("ScrollTextPanel_AboutChara", s, typeof(ScrollRect));
			Lang(Txt(about, "Text").gameObject, "About: [detail]", "解説: [detail]");
			Btn(s, "SpriteButton_backToHome", () => mc.SetMainScreen());
			Btn(s, "SpriteButton_current", () => lib.OnLibraryCurrent());
			Btn(s, "SpriteButton_prev", () => lib.OnLibraryPrev());
			Btn(s, "SpriteButton_next", () => lib.OnLibraryNext());
			Btn(s, "SpriteButton_news", () => mc.OpenNewsWebView());
			Btn(s, "SpriteButton_reset", () => mc.OpenResetPanel());
			Btn(s, "SpriteButton_share", () => share.OpenShareConfirmPanel());
			return lib;
		}

		/// <summary>
		/// Builds every panel on the front canvas. Buttons passed a null action are bound only by
		/// the scripts that own them. The share panels' parts are handed straight to the
		/// ShareReward.
		/// </summary>
		static void BuildFrontCanvas(GameObject f, ShareReward share) {
			Go("dummy_layout_800x1200_guide", f, typeof(Image));
			Txt(Go("dummy_ad_rect", f, typeof(Image)), "Text");
			Go("ClickGuard", f, typeof(Image), typeof(ClickGuard));
			Go("Panel_ScrollTextBack", f, typeof(Image));
			var scroll = Go("Panel_ScrollText", f);
			// No listener here; the skip button is left for the scroll-text scripts to bind.
			Btn(scroll, "Button_Skip", null, "Skip");

			// Item and shop panel
			var iap = Go("Panel_ItemAndShop", f, typeof(CanvasGroup));
			Go("WhiteFadeout", iap, typeof(SpriteRenderer));
			var coin = Go("Panel_Coin", iap);
			Go("Image", coin, typeof(Image));
			Txt(coin, "Text_CurrentCurrency");
			Btn(iap, "tab_inventry", () => mc.SetInventryTab());
			Btn(iap, "tab_shop", () => mc.SetShopTab());
			Btn(iap, "Button_Back", () => mc.CloseIAPPanel());
			Btn(iap, "Button_Tokushouhou", () => mc.OpenTokushouhouPanel());
			var inv = Go("Panel_Inventry", iap, typeof(CanvasGroup));
			// Three inventory slots, Item1 to Item3, each with its own buy and use buttons and
			// detail text.
			for (int i = 1; i <= 3; i++) {
				var item = Go("Item" + i, inv);
				Btn(item, "Button_Buy", null);
				Btn(item, "Button_Use", null);
				Txt(item, "Text_Detail");
			}
			var shop = Go("Panel_Shop", iap, typeof(CanvasGroup));
			// Four shop entries, Buy1 to Buy4. Each has a buy button with no bound action, and a
			// detail text.
			for (int i = 1; i <= 4; i++) {
				var buy = Go("Buy" + i, shop);
				Btn(buy, "Button_Buy", null);
				Txt(buy, "Text_Detail");
			}
			var use = Go("Panel_UseConfirm", iap, typeof(CanvasGroup));
			Txt(use, "Text");
			// An empty label still makes a Text child, with an empty string. A null label makes
			// none.
			Btn(use, "Button_yes", () => mc.UseItem(), "");
			Btn(use, "Button_no", () => mc.CloseItemUseConfirmPanel(), "");

			var legal = Go("Panel_Tokushouhou", f, typeof(CanvasGroup));
			// Makes ScrollView/Viewport/Content/Text, where the notice text is shown.
			Txt(Go("Viewport", Go("ScrollView", legal, typeof(ScrollRect))), "Content/Text");
			Btn(legal, "Button_back", () => mc.BackToIAPPanel(), "Back");

			var movie = Go("Panel_MovieReward", f, typeof(CanvasGroup));
			Txt(movie, "Text");
			Btn(movie, "Button_yes", () => mc.StartMovieReward(), "");
			Btn(movie, "Button_no", () => mc.CloseMovieRewardPanel(), "");

			var serial = Go("Panel_SerialKey", f, typeof(CanvasGroup));
			Txt(serial, "Text");
			Go("InputField", serial, typeof(InputField));
			Txt(serial, "Text_result");
			Btn(serial, "Button_submit", () => mc.GetBySerialKey(), "");
			Btn(serial, "Button_close", () => mc.CloseSerialKeyPanel(), "");

			var network = Go("Panel_NetworkError", f, typeof(CanvasGroup));
			Txt(network, "Text");
			Btn(network, "Button_close", () => mc.CloseNetworkErrorPanel(), "");

			// MyPanels: their buttons are wired by the scripts (Utils.AddEvent)
			foreach (var name in new[] { "Panel_reset1", "Panel_resetLast" }) {
				// Neither reset panel is cancellable, so neither gets a clickguard child.
				var p = Panel(f, name, false);
				Txt(p, "Text");
				Btn(p, "Button_yes", null, "");
				Btn(p, "Button_no", null, "");
			}
			var last = Panel(f, "Panel_lastLevelupConfirm", false);
			Txt(last, "Text");
			Btn(last, "Button_A", null, "");
			Btn(last, "Button_B", null, "");

			// Passing PanelLoginBonus as a component lets Panel reuse it if it is a MyPanel,
			// rather than add a second one.
			var login = Panel(f, "Panel_LoginBonus", true, typeof(PanelLoginBonus));
			Btn(login, "Button_OK", null, "OK");
			var loginText = Txt(Go("back", login), "Text").gameObject;
			Lang(Go("i18nBonusTitle", loginText), "Login bonus!", "ログインボーナス！");
			Lang(Go("i18nDailyLine", loginText), "Day [day]: [type] x[amount]", "[day]日目: [type] ×[amount]");
			Lang(Go("i18nDOWReward", loginText), "Weekday bonus: [type] x[amount]", "曜日ボーナス: [type] ×[amount]");
			var def = login.AddComponent<LoginBonusDef>();
			def.resetWithDateInterval = true;
			// Seven rewards, one per consecutive login day, in order. Day 3 is one Boost1, day 7
			// one Boost3.
			def.continuousRewardItems = new List<Reward> {
				R(ItemType.Coin, 10), R(ItemType.Coin, 20), R(ItemType.Boost1, 1), R(ItemType.Coin, 30),
				R(ItemType.Boost2, 1), R(ItemType.Coin, 50), R(ItemType.Boost3, 1),
			};
			def.dayOfWeekRewardItems = new LoginBonusDef.RewardItemDOWPairTable();
			// Only three weekdays carry a bonus; the other four have no entry.
			def.dayOfWeekRewardItems.SetListForTest(new List<LoginBonusDef.RewardItemDOWPair> {
				new LoginBonusDef.RewardItemDOWPair(DayOfWeek.Wednesday, R(ItemType.Coin, 15)),
				new LoginBonusDef.RewardItemDOWPair(DayOfWeek.Saturday, R(ItemType.Boost1, 1)),
				new LoginBonusDef.RewardItemDOWPair(DayOfWeek.Sunday, R(ItemType.Coin, 50)),
			});
			// Hands the definition to the login bonus component.
			login.GetComponent<LoginBonus>().def = def;

			var loading = Panel(f, "Panel_NowLoading", false, typeof(PanelNowLoading));
			Go("loadingicon", loading, typeof(Image));
			Btn(loading, "Button_cancel", null, "Cancel");

			var confirm = Panel(f, "Panel_ShareConfirm", true);
			// The share panels are cancellable, so each also has a clickguard child. Their close
			// buttons have no action here and are given to the ShareReward as objects.
			share.confirm = confirm.GetComponent<MyPanel>();
			share.Panel_ShareConfirm = confirm;
			share.sharePanelCG = confirm.GetComponent<CanvasGroup>();
			share.shareLeftText = Txt(confirm, "Text_left");
			share.i18nText_getReward = Lang(Go("i18nGetReward", confirm), "Share now and get [coin] coins!", "今シェアすると[coin]コインもらえるよ！");
			share.i18nText_wait = Lang(Go("i18nWait", confirm), "The next share reward comes in [left].", "あと[left]で、シェア報酬がもらえるよ");
			Btn(confirm, "Button_share", () => share.OnPushShare(), "Share");
			share.ConfirmPanelCloseButtonGO = Btn(confirm, "Button_close", null, "Close").gameObject;

			var shared = Panel(f, "Panel_Shared", true);
			share.shared = shared.GetComponent<MyPanel>();
			share.Panel_Shared = shared;
			share.sharedPanelCG = shared.GetComponent<CanvasGroup>();
			share.shareResultText = Txt(shared, "Text_result");
			share.i18nText_result = Lang(Go("i18nResult", shared), "Thanks for sharing! You got [coin] coins.", "シェアありがとう！[coin]コインゲット！");
			share.SharedPanelCloseButtonGO = Btn(shared, "Button_close", null, "Close").gameObject;
		}

		/// <summary>
		/// Builds a login bonus reward of the given item type and amount.
		/// </summary>
		static Reward R(ItemType type, int amount) {
			return new Reward { itemType = type, amount = amount };
		}

		/// <summary>
		/// Makes a chara object for one level and turns it into a prefab. Only the left-facing walk
		/// and wait sprite lists get two frames; the other directions are empty lists, not null.
		/// </summary>
		static Chara CharaPrefab(int lv) {
			var go = new GameObject("chara_lv" + lv, typeof(Chara));
			var c = go.GetComponent<Chara>();
			// The blue channel falls by 0.2 a level: level 1 gives 0.8 and level 4 gives 0.2.
			c.color = new Color(1, 1, 1 - lv * 0.2f, 1);
			c.walkAnimationDuration = 20;
			c.waitAnimationDuration = 30;
			c.walkLeftSprites = Sprites("chara_lv" + lv + "_walk", 2);
			c.walkRightSprites = new List<Sprite>();
			c.walkUpSprites = new List<Sprite>();
			c.walkDownSprites = new List<Sprite>();
			c.waitLeftSprites = Sprites("chara_lv" + lv + "_wait", 2);
			c.waitRightSprites = new List<Sprite>();
			c.waitUpSprites = new List<Sprite>();
			c.waitDownSprites = new List<Sprite>();
			c.damageSprite = new Sprite("chara_lv" + lv + "_damage");
			c.deadSprite = new Sprite("chara_lv" + lv + "_dead");
			return PlayerLoop.MakePrefab(go).GetComponent<Chara>();
		}

		/// <summary>
		/// Makes one inactive Mutant definition under defs. It gets sprites, sounds, a background
		/// and library stats, and an i18nText holding its description, which goes on the same
		/// object as the Mutant. Its ShareText child carries a level-up share message with the
		/// level number.
		/// </summary>
		static Mutant MutantDef(GameObject defs, string name, int lv, int nextExp, List<StageSequence> seqs, string en, string ja) {
			var go = Go(name, defs, typeof(Mutant), typeof(Text));
			var m = go.GetComponent<Mutant>();
			m.nextLevelExp = nextExp;
			m.levelupSequences = seqs;
			m.levelBackground = new Sprite("bg_lv" + lv);
			// Library stats come from the level. For lv 3 they are strength 75, length 120 and
			// weight 108 (3·3·12).
			m.libStrength = lv * 25;
			m.libLength = lv * 40;
			m.libWeight = lv * lv * 12;
			m.walkAnimationDuration = 20;
			m.waitAnimationDuration = 30;
			// Sprites(name + "_attack", 2) gives name_attack0 and name_attack1.
			m.attackLeftSprites = Sprites(name + "_attack", 2);
			m.eatLeftSprites = Sprites(name + "_eat", 2);
			m.walkLeftSprites = Sprites(name + "_walk", 2);
			m.waitLeftSprites = Sprites(name + "_wait", 2);
			m.attackUpSprites = new List<Sprite>(); m.attackDownSprites = new List<Sprite>(); m.attackRightSprites = new List<Sprite>();
			m.eatUpSprites = new List<Sprite>(); m.eatDownSprites = new List<Sprite>(); m.eatRightSprites = new List<Sprite>();
			m.walkUpSprites = new List<Sprite>(); m.walkDownSprites = new List<Sprite>(); m.walkRightSprites = new List<Sprite>();
			m.waitUpSprites = new List<Sprite>(); m.waitDownSprites = new List<Sprite>(); m.waitRightSprites = new List<Sprite>();
			m.attackSound = new AudioClip("se_attack");
			m.eatSound = new AudioClip("se_eat");
			Lang(go, en, ja);
			Lang(Go("ShareText", go), "My monster reached level " + lv + "! #MonsterFeeder", "うちのモンスターがレベル" + lv + "になったよ！ #モンスターフィーダー");
			// Deactivated, so Describe skips it and only its fields are used.
			go.SetActive(false);
			return m;
		}

		/// <summary>
		/// Makes one chara-up sequence under the scroll-text panel. Its sprites are charaup_lvN_0
		/// and _1. It has three particle systems, with the thunder sound played through this
		/// object's own AudioSource.
		/// </summary>
		static CharaUp CharaUpSeq(GameObject parent, string name, int lv, Color fadeColor) {
			var go = Go(name, parent, typeof(CharaUp), typeof(AudioSource));
			var s = go.GetComponent<CharaUp>();
			s.sprites = Sprites("charaup_lv" + lv + "_", 2);
			s.waitSec = 2;
			s.blurSec = 2;
			s.imageAnim = Go("imageAnim", go, typeof(ImageAnimation)).GetComponent<ImageAnimation>();
			s.clickTarget = Go("clickTarget", go, typeof(Image));
			// Shown by the sequence when it plays
			s.imageAnim.gameObject.SetActive(false);
			s.clickTarget.SetActive(false);
			s.kirakira = Go("kirakira", go, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			s.thunder = Go("thunder", go, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			s.fire = Go("fire", go, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			s.thunderSource = go.GetComponent<AudioSource>();
			s.thunderSound = new AudioClip("se_thunder");
			SetFader(s, fadeColor);
			return s;
		}

		/// <summary>
		/// Makes one text sequence that uses the shared line template. Lines are created under its
		/// own texts child.
		/// </summary>
		static DanmakuText DanmakuSeq(GameObject parent, string name, Color fadeColor, string en, string ja) {
			var go = Go(name, parent, typeof(Text), typeof(DanmakuText));
			var s = go.GetComponent<DanmakuText>();
			Source(go, en, ja);
			s.textPrefab = linePrefab;
			s.textPlaceHolder = Go("texts", go);
			SetFader(s, fadeColor);
			return s;
		}

		/// <summary>
		/// Makes a staff roll with its own BGM clip and a scroll speed of 250. Like the text
		/// sequences, it uses the shared line template and its own texts child.
		/// </summary>
		static StaffRoll StaffRollSeq(GameObject parent, string name, Color fadeColor, string bgm, string en, string ja) {
			var go = Go(name, parent, typeof(Text), typeof(StaffRoll));
			var s = go.GetComponent<StaffRoll>();
			s.bgm = new AudioClip(bgm);
			Source(go, en, ja);
			s.scrollSpeed = 250;
			s.textPrefab = linePrefab;
			s.textPlaceHolder = Go("texts", go);
			SetFader(s, fadeColor);
			return s;
		}

		// The sequence's source text: read by the script, not drawn.
		static void Source(GameObject go, string en, string ja) {
			go.GetComponent<Text>().enabled = false;
			Lang(go, en, ja);
		}

		static void SetFader(StageSequenceWithFader s, Color fadeColor) {
			// Copies the current static fader; if this ran before Build set fader, the sequence
			// would get null.
			s.fader = fader;
			s.fadeColor = fadeColor;
		}

		// ---- building helpers ----

		static GameObject Go(string name, GameObject parent, params Type[] components) {
			var go = new GameObject(name, components);
			if (parent != null) go.transform.SetParent(parent.transform, false);
			return go;
		}

		static GameObject Child(GameObject go, string path) {
			// Throws when path names nothing, because .gameObject is read on a null transform.
			return go.transform.Find(path).gameObject;
		}

		/// <summary>A Text named by path's last segment (earlier segments are made as plain objects).</summary>
		static Text Txt(GameObject parent, string path, string text = "") {
			// Each segment makes a new object even if one with that name exists. So "Content/Text"
			// always adds two objects, and the Text goes on the last.
			foreach (var part in path.Split('/')) parent = Go(part, parent);
			var t = parent.AddComponent<Text>();
			t.text = text;
			return t;
		}

		/// <summary>
		/// Reuses an existing i18nText, but its text list is always replaced with exactly two
		/// entries, English and Japanese.
		/// </summary>
		static i18nText Lang(GameObject go, string en, string ja) {
			var t = go.GetComponent<i18nText>() ?? go.AddComponent<i18nText>();
			t.texts.SetListForTest(new List<i18nText.LangText> {
				new i18nText.LangText(SystemLanguage.English, en), new i18nText.LangText(SystemLanguage.Japanese, ja),
			});
			return t;
		}

		/// <summary>A button (Image + Button) calling onClick; a label makes a "Text" child.</summary>
		static Button Btn(GameObject parent, string name, UnityAction onClick, string label = null) {
			var go = Go(name, parent, typeof(Image), typeof(Button));
			var b = go.GetComponent<Button>();
			b.image = go.GetComponent<Image>();
			if (onClick != null) b.onClick.AddListener(onClick);
			if (label != null) Txt(go, "Text", label);
			return b;
		}

		/// <summary>A MyPanel; a cancellable one closes by a tap on its "clickguard" child.</summary>
		static GameObject Panel(GameObject parent, string name, bool cancellable, params Type[] components) {
			// Reuses a MyPanel from the component list if one is present; otherwise adds one.
			var go = Go(name, parent, components);
			var p = go.GetComponent<MyPanel>() ?? go.AddComponent<MyPanel>();
			p.cancellable = cancellable;
			if (cancellable) Go("clickguard", go, typeof(Image));
			return go;
		}

		/// <summary>
		/// Makes count sprites named name plus a number, starting at first. For example, ("x", 2,
		/// 1) gives x1 and x2.
		/// </summary>
		static List<Sprite> Sprites(string name, int count, int first = 0) {
			var list = new List<Sprite>();
			for (int i = 0; i < count; i++) list.Add(new Sprite(name + (first + i)));
			return list;
		}

		// ---- for the program and tests ----

		/// <summary>
		/// The object at a path from a root, inactive ones too ("Canvases/MainCanvas/MainScreen"). A segment
		/// that names no child may be a child index (".../charactors/3"). Null when missing.
		/// </summary>
		public static GameObject Find(string path) {
			// Outer slashes are trimmed, so "/Canvases/" and "Canvases" both work.
			var parts = path.Trim('/').Split('/');
			GameObject go = null;
			foreach (var root in PlayerLoop.roots) {
				if (root.name == parts[0]) {
					go = root;
					break;
				}
			}
			for (int i = 1; go != null && i < parts.Length; i++) {
				Transform next = null;
				// Enumerating the transform includes inactive children, unlike GameObject.Find.
				foreach (Transform c in go.transform) {
					if (c.gameObject.name == parts[i]) {
						next = c;
						break;
					}
				}
				int index;
				if (next == null && int.TryParse(parts[i], out index) && index >= 0 && index < go.transform.childCount) {
					next = go.transform.GetChild(index);
				}
				go = next == null ? null : next.gameObject;
			}
			return go;
		}

		/// <summary>
		/// The stand-in for the screen: the active objects under path (every root when null), one line each with
		/// what they show, then the GUI labels drawn in the last frame.
		/// </summary>
		public static string Show(string path = null) {
			var sb = new StringBuilder();
			if (path == null) {
				foreach (var root in PlayerLoop.roots) Describe(root, 0, sb);
			} else {
				var go = Find(path);
				if (go == null) return "no object at " + path + "\n";
				Describe(go, 0, sb);
			}
			// Labels drawn by immediate-mode GUI come last, one per line, with newlines escaped.
			foreach (var label in GUI.drawn) sb.Append("GUI: ").Append(Escape(label)).Append('\n');
			return sb.ToString();
		}

		/// <summary>
		/// Writes one line for an active object and recurses into its children, indented two spaces
		/// per depth. An inactive object hides its whole subtree. Each known component adds its own
		/// fixed marker in a set order.
		/// </summary>
		static void Describe(GameObject go, int depth, StringBuilder sb) {
			if (!go.activeInHierarchy) return;
			sb.Append(' ', depth * 2).Append(go.name);
			var text = go.GetComponent<Text>();
			if (text != null && text.enabled) sb.Append(" \"").Append(Escape(text.text)).Append('"').Append(Alpha(text.color.a));
			var image = go.GetComponent<Image>();
			if (image != null && image.enabled) sb.Append(" [").Append(Name(image.sprite)).Append(']').Append(Alpha(image.color.a));
			var sr = go.GetComponent<SpriteRenderer>();
			if (sr != null && sr.enabled) {
				sb.Append(" <").Append(Name(sr.sprite)).Append('>').Append(Alpha(sr.color.a));
				// The material's alpha is shown only when it is not 1.
				if (sr.material.color.a != 1) sb.Append(" material").Append(Alpha(sr.material.color.a));
			}
			var cg = go.GetComponent<CanvasGroup>();
			if (cg != null) sb.Append(" group").Append(Alpha(cg.alpha));
			var button = go.GetComponent<Button>();
			if (button != null) sb.Append(button.interactable ? " (button)" : " (button, not interactable)");
			var input = go.GetComponent<InputField>();
			if (input != null) sb.Append(" input=\"").Append(Escape(input.text)).Append('"');
			var slider = go.GetComponent<Slider>();
			if (slider != null) sb.Append(" value=").Append(slider.value.ToString("0.00"));
			var audio = go.GetComponent<AudioSource>();
			// A source with no clip is left out even when it is playing.
			if (audio != null && audio.clip != null) sb.Append(" audio=").Append(audio.clip.name).Append(audio.isPlaying ? " playing" : " stopped").Append(" vol=").Append(audio.volume.ToString("0.00"));
			var ps = go.GetComponent<ParticleSystem>();
			if (ps != null) sb.Append(ps.isPlaying ? " particles playing" : " particles stopped");
			var alphas = go.GetComponent<DebugCharaTransparentCheck>();
			if (alphas != null) sb.Append(" creature alphas=").Append(string.Join(",", Array.ConvertAll(new[] { alphas.c1, alphas.c2, alphas.c3,
				alphas.c4, alphas.c5, alphas.c6, alphas.c7, alphas.c8, alphas.c9, alphas.c10 }, a => a.ToString("0.00"))));
			sb.Append('\n');
			foreach (Transform child in go.transform) Describe(child.gameObject, depth + 1, sb);
		}

		static string Alpha(float a) {
			// Omits full opacity: 1 gives nothing, 0.5 gives " a=0.50".
			return a == 1 ? "" : " a=" + a.ToString("0.00");
		}

		static string Name(UnityEngine.Object o) {
			return o == null ? "-" : o.name;
		}

		static string Escape(string s) {
			// Null prints as an empty string, so text fields never print "null".
			return (s ?? "").Replace("\n", "\\n");
		}
	}
}
