/*
 * Runs the main game scene, from startup through feeding, evolving, shopping and resetting. Start
 * loads save data, sets up ads, purchases, fonts and dialogs. Once the I18n object calls back with
 * localized assets, Start2 plays the first-launch intro or resumes, then starts a one-second
 * update loop. UpExperience turns total experience into a level through the cumulative thresholds
 * in needExps; a level rise moves the state machine into levelupFx, which after a delay plays the
 * evolution sequence and then opens the library screen or, at the last level, the ending choice.
 * The shop, serial-code, movie-reward, reset and network-error dialogs share one click guard and
 * the iTweenOnUpdateAction/iTweenOnCompleteAction slots, and every state change stops tweens and
 * timeouts on this object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using net.talvira;
using Soomla.Store;
using ChartboostSDK;

/// <summary>
/// RequireComponent makes Unity attach a MainSaveData to the same GameObject, which the saveData
/// property then fetches lazily.
/// </summary>
[RequireComponent(typeof(MainSaveData))]
public class MainController : MyBehaviour {
    /* ------------------------------------------------------------------
     * 開発用各種パラメータなど
     * ------------------------------------------------------------------
     */
    // ------------------------------
    // Inspector上に公開
    // ------------------------------
    // デバッグモードフラグ
    [Header("デバッグモード設定")]
    public bool debugMode;
    /// <summary>
    /// Takes effect only together with debugMode, and only when needExps is first built: every
    /// threshold is then eatExperience (3 by default) above the previous one instead of using each
    /// mutant's nextLevelExp.
    /// </summary>
    public bool instantLevelupMode;

    // ------------------------------
    // デバッグモード用
    // ------------------------------
    public SystemLanguage debugLanguage = SystemLanguage.English;



    /* ------------------------------------------------------------------
     * 課金 (デバッグ以外は触らなくてよい)
     * ------------------------------------------------------------------
     */
    // ------------------------------
    // デバッガー上で公開しないもの
    // ------------------------------
    [NonSerialized]
    public bool ignoreNextOnApplicationPause;
    // 最終形態のステージ切り替えフレーム時にボタンを連続でタップできないようにする
    [HideInInspector]
    public bool eatAndStopper;

    // 「最後にとことんリセットする！！！」ボタンを選択した後に開始される進化演出中は、餌やりボタンが押せないフラグです。
    public bool lastForceReset;



    /*
     * --------
     * 演出テスト
     * --------
     * 
     */
    [Header("演出テスト1〜3")]
    public List<StageSequence> seqTest1;
    public List<StageSequence> seqTest2;
    public List<StageSequence> seqTest3;

    [Header("基本設定")]
    public long iOSAppAppleId;
    public string androidPackage;
    /// <summary>
    /// When set, Start assigns this font to every Text under Canvases, inactive ones included.
    /// </summary>
    public Font mainFont;



    /*
     * --------
     * その他テスト用パラメータ
     * --------
     * 
     */
    public int firstLaunchCoin = 234;



    // テキストコンポーネント
    Text text_debug;
    Text text_exp;
    i18nText text_exp_i18nText;
    Text text_item;

    /// <summary>
    /// Also serves as the per-level step in needExps when debugMode and instantLevelupMode are both
    /// on.
    /// </summary>
    public int eatExperience = 3;
    public float catWalkSpeed = 70;
    public float catWaitMinSec = 1f;
    public float catWaitMaxSec = 2f;
    /// <summary>
    /// Delay in seconds between entering State.levelupFx and starting the evolution sequence;
    /// eatAndStopper stays true during this delay.
    /// </summary>
    public float levelUpMarginSec = 1.2f;
    /// <summary>
    /// The usingItemType setter copies the matching duration into currentItemInterval and the ratio
    /// into currentBoostRatio when an item is used; the ratio returns to 1 when the effect ends.
    /// </summary>
    [Header("アイテム効果設定")]
    // 1ブースト： 60秒間ブーストが掛かる
    public float boost1sec = 60;
    // 1ブースト：5倍の経験値になる
    public float boost1ratio = 5;

    // 2ブースト： 60秒間ブーストが掛かる
    public float boost2sec = 60;
    // 2ブースト：15倍の経験値になる
    public float boost2ratio = 15;

    // 3ブースト： 180秒間ブーストが掛かる
    public float boost3sec = 180;
    // 3ブースト：50倍の経験値になる
    public float boost3ratio = 50;

    [Header("ダイアログなどの設定")]
    public float dialogFadeSpeed = 0.3f;
    /// <summary>
    /// The Tokushouhou button in the shop stays visible only when this is true and the effective
    /// language is Japanese; otherwise InitIAPPanel hides it and tokushouhouText is never shown.
    /// </summary>
    public bool tokushouhouEnabledInJapanese = true;
    [TextArea(2, 5)]
    [SerializeField]
    public string tokushouhouText = string.Empty;

    /// <summary>
    /// Plain-text codes compared directly with the input in GetBySerialKey; a match in list N
    /// grants one boostN item.
    /// </summary>
    [Header("アプリ埋め込みのアイテムシリアルコード登録枠")]
    public List<string> item1Serials = new List<string>();
    public List<string> item2Serials = new List<string>();
    public List<string> item3Serials = new List<string>();

    /// <summary>
    /// When enableServerDefs is on, Start forces the three reward flags off, and only server lines
    /// with the value ON turn them back on.
    /// </summary>
    [Header("リワード設定")]
    public bool enableMovieReward = true;
    public bool enableSocialConnectorReward = true;
    public bool enableSerialCodeItem = true;
    public bool enableServerDefs = true;

    /// <summary>
    /// Chosen in Start: the Android release URL, or the Android dev URL in debugMode; an empty
    /// result throws when enableServerDefs is on.
    /// </summary>
    string ServerSideDefsURL = string.Empty;
    [Header("release用サーバサイドURL")]
    public string ServerSideDefsURL_iOS = "https://defs.example/serversidedef/release/android.txt";
    public string ServerSideDefsURL_Android = "https://defs.example/serversidedef/release/android.txt";
    [Header("DebugMode設定時のサーバサイドURL")]
    public string ServerSideDefsURL_iOS_dev = "https://defs.example/serversidedef/develop_TOKEN_PLACEHOLDER/ios.txt";
    public string ServerSideDefsURL_Android_dev = "https://defs.example/serversidedef/develop_TOKEN_PLACEHOLDER/android.txt";

    /// <summary>
    /// Filled by GetServerSideDefs. Each key is compared with the upper-cased Utils.GetSHA256String
    /// of the typed serial, and each value is one of boost1, boost2 or boost3.
    /// </summary>
    Dictionary<string, string> remoteItemSerials = new Dictionary<string, string>();
    /// <summary>
    /// Filled by GetServerSideDefs from lines like coin500: the key is the upper-cased hash text
    /// and the value is the coin count taken from the number after "coin".
    /// </summary>
    Dictionary<string, int> remoteCoinSerials = new Dictionary<string, int>();



    // おたからキャラクター情報
    [Header("キャラ設定")]
    public List<Chara> materialCharaLevels;
    /// <summary>
    /// Index lv-1 holds the definition for level lv. The last entry may be replaced by
    /// lastAlternativeMutant; the displaced one is kept in lastAlternativeMutantPrev so
    /// ResetGameStateOnly can put it back.
    /// </summary>
    public List<Mutant> mutantLevels;
    public Mutant lastAlternativeMutant;
    Mutant lastAlternativeMutantPrev;

    // BGM系
    private GameObject bgmGameObject;
    private AudioSource bgm;
    // 最終進化演出
    [Header("最終進化演出設定")]
    public List<StageSequence> endingA;
    /// <summary>
    /// endingB plays instead of endingA whenever saveData.lastAlternativeMutantSelected is set.
    /// </summary>
    public List<StageSequence> endingB;

    [Header("BGM設定")]
    public AudioClip mainBGM;
    // //// ブーストBGM
    public AudioClip boostBGM;

    // 各種画面のメインCanvasへの組み込み方とパス
    GameObject mainScreen;
    GameObject libraryScreen;
    LibraryScreenController libraryScreenController;
    List<Button> mainScreenButtons;

    // WebViewをオプションで開くためのパラメータ
    WebViewObject webViewObject;
    public string newsURL;

    // アプリ内課金管理クラス
    MyInAppPurchase myIAP;

    // 言語切り替えオブジェクト
    [HideInInspector]
    public I18n i18n;

    // 開発者用の各コンポーネント参照
    [Header("開発用参照（触らないでください）")]
    public GameObject FrontCanvasObj;
    public GameObject MainCanvasObj;
    public GameObject Panel_NetworkError;

    // ボタン以外を押したときに画面を閉じさせるアレ
    public GameObject Panel_ItemAndShop;
    public GameObject Panel_Tokushouhou;
    public GameObject Panel_reset1;
    public GameObject Panel_MovieReward;
    public GameObject clickGuardObj;
    /// <summary>
    /// Shared by the shop, Tokushouhou and movie-reward dialogs. Whichever dialog opened last owns
    /// onClick, which closes that dialog or steps back from it.
    /// </summary>
    public ClickGuard clickGuard;
    public GameObject whitePlain;
    public GameObject mutantGameObject;
    [HideInInspector]
    public Mutant mutant;
    public CharaManager charaManager;
    public RectTransform gameRectRTF;
    public AdManager adManager;
    public FelloPush fello;

    /// <summary>
    /// With the Conditional attribute, calls to LOG and the evaluation of their arguments are
    /// removed unless LOCAL_DEBUG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("LOCAL_DEBUG")]
    public static void LOG(string str, string prefix = "MainCtl: "){
        Debug.Log(prefix + str);
    }

    MainSaveData _saveData;
    /// <summary>
    /// Fetched lazily so it works even when read before Start. Start calls saveDataManager.Init
    /// before reading any saved values.
    /// </summary>
    public MainSaveData saveData {
        get {
            if (_saveData == null) {
                _saveData = GetComponent<MainSaveData>();
            }
            return _saveData;
        }
    }
    public SaveDataManager saveDataManager;

    public void Save(){
        saveDataManager.Save();
    }

    public void OnApplicationQuit() {
        SetApplicationStopActions();
    }

    /// <summary>
    /// Runs with false on resume and with true when the app goes to the background. Backgrounding
    /// schedules the notification; resuming shows the ad popup unless one of the two guards returns
    /// first.
    /// </summary>
    public void OnApplicationPause(bool isPause){
        if(!isPause){

            // アイテム詳細パネルが表示中属性させた場合は、ペットの成長状態を見れるようにするため、ポップアップしない
            if(Panel_ItemAndShop.activeInHierarchy){
                return;
            }

            // シリアルコード入力を見れるようにするため、ポップアップしない
            if(ignoreNextOnApplicationPause){
                // One-shot: the flag is consumed by the first resume after it was set, so later
                // resumes show the popup again.
                ignoreNextOnApplicationPause = false;
                return;
            }


            adManager.ShowIMobilePopup();


        } else {
            SetApplicationStopActions();
        }
    }

    /// <summary>
    /// Schedules a local notification for the moment charaManager reports all charas will be full.
    /// Both app quit and app pause come through here.
    /// </summary>
    private void SetApplicationStopActions(){
        if(charaManager != null && i18n != null){
            // 最終状態になるまでの秒数で通知スケジュールを登録
            var toMaxSec = charaManager.GetNextFullCharaSec();

            // A result of 0 means there is nothing to schedule. Otherwise the seconds are
            // truncated to int, so 3599.7 becomes 3599 seconds after the current UTC time.
            if(toMaxSec != 0) {
                DateTime notifyAt = DateTime.UtcNow;
                notifyAt = notifyAt.AddSeconds((int)toMaxSec);
                fello.ScheduleLocalNotification(i18n.Get<string>("localNotificationMessage"), notifyAt, "chara_max");
            }

        } else {
            // Thrown when either reference is missing; i18n stays null until Start reaches the
            // I18n constructor.
            throw new UnityException("SetApplicationStopActions(): sharaManager is NULL!!");
        }
    }

    private void StartTemporaryTest(){
    }

    /// <summary>
    /// The order matters: save data must load before level is computed, the IAP callbacks and
    /// dialogs must be ready before anything opens them, and i18n-dependent work is deferred to the
    /// I18n callback, which calls Start2.
    /// </summary>
    void Start() {
        // vSyncCount must be 0 for Application.targetFrameRate to take effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        Debug.Log("Fello GetDeviceToken:"+ fello.GetDeviceToken());
        // Canvasを展開
        SetFindRoot("Canvases");

        // DebugMode時のみ、デバッグ用UI要素を表示
        if (debugMode){
            Find("MainCanvas/MainScreen/TestItems").SetActive(true);
        } else {
            Find("MainCanvas/MainScreen/TestItems").SetActive(false);
            Find("FrontCanvas/dummy_layout_800x1200_guide").SetActive(false);
        }

        // セーブデータ読み込み
        saveDataManager.Init();
        // Incremented before the launch checks below, so a fresh install reads 1 in both Start and
        // Start2.
        saveData.launchCount++;


        Utils.SetUserIdToAnalytics(saveData.uuid);


        // AdMobの初期化（実際の広告出力は途中から）
        adManager.InitAd();

        // サーバサイドで取得する情報のURLを設定
        ServerSideDefsURL = ServerSideDefsURL_Android;
        // In debugMode the dev definitions file replaces the release one.
        if(debugMode){
            ServerSideDefsURL = ServerSideDefsURL_Android_dev;
        }

        // Android限定：SDK23以上だったら、権限リクエスト
        if(fello.HasOverlayPermission()){
            fello.RequestOverlayPermission(false);
        }

        // 課金クラスの初期化
        myIAP = new MyInAppPurchase(
            this,
            firstLaunchCoin, // 初期化後、ここでコイン所持数を手動でセットする
            () => {
            },
            str => {
                // Logs the error reported to the constructor's error callback; nothing else reacts
                // to it here.
                Debug.Log("Soomlaコンストラクタ : エラーです。\n"+str);
            }
        )
            .SetOnCurrencyBalanceChangedAction(ammount => {
                // Any coin or item balance change refreshes the shop texts.
                // UpdateIAPCurrencyAndItemText builds the shop panel on its first call if needed.
                UpdateIAPCurrencyAndItemText();
            })
            .SetOnGoodBalanceChangedAction(()=>{
                UpdateIAPCurrencyAndItemText();
            })
            .SetOnMarketPurchaseStartedAction(pvi => {
                // The loading overlay stays up from purchase start until success, cancellation or
                // a store error, which closes it without animation.
                Find<PanelNowLoading>("FrontCanvas/Panel_NowLoading").Open();
            })
            .SetOnMarketPurchaseAction((pvi, payload, extra)=>{
                Find<PanelNowLoading>("FrontCanvas/Panel_NowLoading").Close();
            })
            .SetOnMarketPurchaseCancelledAction(pvi => {
                Find<PanelNowLoading>("FrontCanvas/Panel_NowLoading").Close();
            })
            .SetOnUnexpectedStoreErrorAction(errorCode => {
                Find<PanelNowLoading>("FrontCanvas/Panel_NowLoading").CloseImmediate();
                // Store errors are shown to the user as the generic network error dialog.
                OpenNetworkErrorPanel();
            });
            ;


        // 各種メイン画面に対応したGameObjectを退避しておく
        // 各種画面の準備
        MainCanvasObj.SetActive(true);
        FrontCanvasObj.SetActive(true);

        mainScreen = Find("MainCanvas/MainScreen");
        mainScreen.SetActive(true);

        // 背景として機能
        libraryScreen = Find("MainCanvas/LibraryScreen");
        // The library screen starts hidden; the state setter is the only place that shows it.
        libraryScreen.SetActive(false);
        libraryScreenController = libraryScreen.GetComponent<LibraryScreenController>();

        // 各ダイアログが開いている時だけアクティブ化される、プル除去用オブジェクトを用意しておく
        clickGuardObj.SetActive(false);
        // The guard object stays inactive until a dialog that uses it opens.
        clickGuard = clickGuardObj.GetComponent<ClickGuard>();
        Panel_ItemAndShop.SetActive(false);
        Panel_Tokushouhou.SetActive(false);
        Panel_reset1.SetActive(false);
        Panel_MovieReward.SetActive(false);

        Panel_NetworkError.SetActive(false);
        Find("FrontCanvas/Panel_SerialKey").SetActive(false);

        Find("FrontCanvas/Panel_ScrollText").SetActive(false);
        Find("FrontCanvas/Panel_ScrollTextBack").SetActive(false);

        // Every MyPanel under Canvases, inactive ones included, is closed without animation so no
        // dialog left open in the scene shows at startup.
        var allPanels = GameObject.Find("Canvases").GetComponentsInChildren<MyPanel>(true);
        foreach(var panel in allPanels) panel.CloseImmediate();


        // デバッグモードなら経験値などの情報を見る
        if(debugMode){
            // text_debug is only looked up in debugMode and stays null otherwise.
            text_debug = Find<Text>("MainCanvas/MainScreen/TestItems/Text_Debug");
        }
        text_exp = Find<Text>("MainCanvas/MainScreen/Text_experience");
        text_item = Find<Text>("MainCanvas/MainScreen/Text_itemcount");


        // public属性で差し替えられる足影フォントを初期化する
        if(mainFont!=null){
            var allTexts = GameObject.Find("Canvases").GetComponentsInChildren<Text>(true);
            foreach(var text in allTexts){
                text.font = mainFont;
            }
        }

        // 最終形態に分岐がある場合は初期化
        if(saveData.lastAlternativeMutantSelected){
            // Brings back the alternative final form chosen in an earlier session before anything
            // reads mutantLevels. needExps is unaffected, because the last entry only ever
            // contributes the closing -1.
            lastAlternativeMutantPrev = mutantLevels[mutantLevels.Count-1];
            mutantLevels[mutantLevels.Count-1] = lastAlternativeMutant;
        }

        // Needed before updateMutantAndCharaLevel, which configures this component.
        mutant = mutantGameObject.GetComponent<Mutant>();

        // level is computed from the loaded experience, so the visuals and the chara level match
        // the save before the UI refresh below.
        updateMutantAndCharaLevel(level);

        // Adds no experience and only refreshes the slider and texts. With the level unchanged it
        // takes the non-levelup branch: main buttons are enabled and the ad counter receives
        // amount 0. i18n is not needed yet, because no boost is active at startup.
        UpExperience(0);
        FadeInit(whitePlain);

        // サーバサイドから定義を読んで置き換え
        if(enableServerDefs){
            // ServerSideDefsURL is always filled above, so this throws only when both chosen
            // inspector URLs are empty.
            if(ServerSideDefsURL == string.Empty){
                throw new UnityException("サーバサイド定義URLが設定されていません！");
            }


            // ローカルからは強制OFFしておきます
            enableMovieReward    = false;
            // These stay off until GetServerSideDefs reads ON for them, so a failed or empty
            // download leaves the features disabled.
            enableSocialConnectorReward = false;
            enableSerialCodeItem = false;


            // The download runs alongside the rest of startup and may finish at any time,
            // including after Start2.
            StartCoroutine(GetServerSideDefs());
        }

        // The buttons reflect the flags at this moment. With server definitions enabled they are
        // hidden here, and GetServerSideDefs shows them when it reads ON.
        Find("MainCanvas/MainScreen/SpriteButton_movieReward").SetActive(enableMovieReward);
        Find("MainCanvas/MainScreen/SpriteButton_serialInput").SetActive(enableSerialCodeItem);

        // BGM変更用のコントロール
        bgmGameObject = GameObject.Find("bgm");
        bgm = bgmGameObject.GetComponent<AudioSource>();



        // First launch: the screen is covered at once with the fade color of the opening sequence,
        // so the intro played by Start2 starts from that color.
        if(saveData.launchCount == 1){
            // 初回起動時は、最初の演出のフェード色で画面を覆っておく
            if(mutant.levelupSequences.Count != 0){
                // The cast throws InvalidCastException unless the first level-up sequence of the
                // first mutant is a StageSequenceWithFader.
                var fader = (StageSequenceWithFader)mutant.levelupSequences[0];
                SetFadeColor(fader.fadeColor);
            }
            FadeInImmediate();

        } else {
            // Later launches fade out and keep the loading panel open until Start2 closes it.
            FadeOut();
            this.Find<PanelNowLoading>("FrontCanvas/Panel_NowLoading").Open();
        }


        // デバッグ用i18n
        SystemLanguage lang = Application.systemLanguage;
        if(debugMode){
            lang = debugLanguage;
        }
        // Static texts under "defs" and "Canvases", inactive ones included, are switched to the
        // effective language before the I18n object exists.
        var i18nTexts = GameObject.Find("defs").GetComponentsInChildren<i18nText>(true);
        foreach(var t in i18nTexts){
            t.Set(lang);
        }

        i18nTexts = GameObject.Find("Canvases").GetComponentsInChildren<i18nText>(true);
        foreach(var t in i18nTexts){
            t.Set(lang);
        }

        // 各種サーバーサイドテキストを取得する
        i18n = new I18n(this, lang, ()=>{
            // Runs when I18n calls back: localized button sprites are set, then Start2 runs, so
            // every use of i18n at startup waits for this point.
            var mainScreenPath = "MainCanvas/MainScreen/";
            var libraryScreenPath = "MainCanvas/LibraryScreen/";

            if (debugMode){
                SetI18nSpr(mainScreenPath+"TestItems/i18nTestIcon", "spr1");
                SetI18nStr("FrontCanvas/dummy_ad_rect/Text", "dummy_ad_text");
            }
            SetI18nBtn(mainScreenPath+"SpriteButton_item", "button_item");
            SetI18nBtn(mainScreenPath+"SpriteButton_movieReward", "button_moviereward");
            SetI18nBtn(mainScreenPath+"SpriteButton_charaLibs", "button_pict");
            SetI18nBtn(mainScreenPath+"SpriteButton_serialInput", "button_serialcode");
            SetI18nBtn(mainScreenPath+"SpriteButton_share", "button_share");

            SetI18nBtn(libraryScreenPath+"SpriteButton_backToHome", "button_back");
            SetI18nBtn(libraryScreenPath+"SpriteButton_current", "button_currentmutant");
            SetI18nBtn(libraryScreenPath+"SpriteButton_news", "button_news");
            SetI18nBtn(libraryScreenPath+"SpriteButton_next", "button_next");
            SetI18nBtn(libraryScreenPath+"SpriteButton_prev", "button_prev");
            SetI18nBtn(libraryScreenPath+"SpriteButton_reset", "button_reset");
            SetI18nBtn(libraryScreenPath+"SpriteButton_share", "button_share");

            Start2();
        });


        // Runs right away, before the I18n callback; this is only safe while no boost is active,
        // because the boost text reads i18n.
        UpdateExperienceAndItemSec();

        // 1回だけ連続でタップされても、ダブルタップをガードする
        bool skipButtonDoubleCheck = false;
        // skipButtonDoubleCheck is a local captured by the lambda, so it persists between clicks;
        // it blocks repeat taps until ForceFinishAllSequence reports that the sequences have
        // finished.
        Utils.AddEvent(Find("FrontCanvas/Panel_ScrollText/Button_Skip"), EventTriggerType.PointerClick, (ev)=>{
            var btn = Find<Button>("FrontCanvas/Panel_ScrollText/Button_Skip");
            if(skipButtonDoubleCheck) return;
            skipButtonDoubleCheck = true;
            btn.interactable = false;

            StageSequencer.ForceFinishAllSequence(()=>{
                skipButtonDoubleCheck = false;
                btn.interactable = true;
            });
        });


    } // ---start---

    /// <summary>
    /// First launch plays the level-1 intro without an initial fade-in and starts the update loop
    /// when it ends. Later launches restore the BGM, show the ad popup and start the loop at once.
    /// </summary>
    void Start2() {
        // 初回起動時かそうでないかの判定
        if(saveData.launchCount == 1) {
            // レベル０での登場シーンを動かす
            StartStageEffects(mutantLevels[0], false, ()=>{
                StartOrFirstLaunchFxFinished();
            });
        } else {
            audioToMainBGM();
            adManager.ShowIMobilePopup();
            StartOrFirstLaunchFxFinished();
        }

        // Closes the loading panel opened in Start; on first launch it was never opened.
        this.Find<PanelNowLoading>("FrontCanvas/Panel_NowLoading").Close();
    }

    private void StartOrFirstLaunchFxFinished(){
        // Called once per session, from either branch of Start2, so exactly one update chain runs.
        StartCoroutine(SecondUpdater());
    }

    /// <summary>
    /// Every second, runs charaManager.MyUpdate and the login bonus check, then starts a new copy
    /// of itself, forming an endless chain for as long as this behaviour runs coroutines.
    /// </summary>
    private IEnumerator SecondUpdater() {
        charaManager.MyUpdate();
        var panel = this.Find<PanelLoginBonus>("FrontCanvas/Panel_LoginBonus");
        panel.CheckLoginBonus(saveDataManager);
        yield return new WaitForSeconds(1f);
        StartCoroutine(SecondUpdater());
    }


    /// <summary>
    /// Cache for level: the level is recomputed only when experience differs from the value seen
    /// last time; ResetGameStateOnly writes -1 here to force a recompute.
    /// </summary>
    int _lastCheckExperience = -1;
    int _lastCheckLevel      = -1;

    // 現在のレベル
    // レベル0が0を含有する配列
    public int level {
        get {
            if(_lastCheckExperience == saveData.experience.intvalue){
                return _lastCheckLevel;
            } else{
                var lv = -1;
                foreach(var needExp in needExps){
                    lv += 1;
                    // 現在の経験値は、必要経験値を満たしていない
                    if(saveData.experience.intvalue < needExp){
                        break;
                    }
                }

                _lastCheckExperience = saveData.experience.intvalue;
                _lastCheckLevel      = lv;

                return lv;
            }
        }
    }

    // 現在のレベルが最大レベルかどうか
    bool isLevelMax {
        // True when the level has reached the index of the closing -1 in needExps.
        get {
            return nextLevelExp == -1;
        }
    }

    // 次のレベルになるまでに必要な経験値数
    int nextLevelExp {
        get {
            // needExps[level] is the total needed for the next level, or -1 at the maximum level.
            return needExps[level];
        }
    }

    // 現在のレベル内で、次のレベルに到達するまでの総合経験値数
    int nextLevelExpInCurrentLevel {
        get {
            return nextLevelExp - currentLevelExp;
        }
    }

    // 現在のレベルになるまで必要であった経験値数
    int currentLevelExp {
        get {
            // Requires level ≥ 1. A negative experience would give level 0 and an index of -1,
            // which throws.
            return needExps[level - 1];
        }
    }

    // 現在のレベルになってから、を現在の経験値数から引いた値
    int expInCurrentLevel {
        get {
            // Example with needExps [0,10,30,-1] and experience 15: level 2, 15-10 = 5 gained
            // within this level.
            return saveData.experience.intvalue - currentLevelExp;
        }
    }

    // 次のレベルになるために必要な経験値の定義を配列化します。
    // 0 番目に 0 を含有しているので、また、エラー防止のため、最後に-１を付与します。
    // 要するに、「-1」は、レベルアップしないレンジを設定しているのと同じ。
    List<int> _needExps;
    /// <summary>
    /// Built once and cached, so later changes to mutantLevels or the debug flags are not picked
    /// up. Mutants with nextLevelExp 10, 20 and 30 give [0,10,30,-1]: each entry except the last
    /// adds its nextLevelExp to a running total, and the list always ends in -1.
    /// </summary>
    List<int> needExps {
        get {
            if(_needExps == null){
                _needExps = new List<int>();
                int currentTotalExp = 0;

                // にゅ先生は０を含有し、-1を最後に含有します。
                _needExps.Add(0);
                for(int i=0; i<mutantLevels.Count; i++ ){
                    int mutantN_NextLevelExp = mutantLevels[i].nextLevelExp;

                    // 2つ以上の連続したマイナスが無いことを確認
                    if(mutantN_NextLevelExp <= 0){
                        _needExps.Add(-1);
                        break;
                    }

                    // レベルMAX時はこれ以下に通常は到達しない
                    if(i == mutantLevels.Count-1){
                        _needExps.Add(-1);
                        break;
                    }

                    if(debugMode && instantLevelupMode){
                        currentTotalExp += eatExperience;
                    }else{
                        currentTotalExp += mutantN_NextLevelExp;
                    }
                    _needExps.Add(currentTotalExp);
                }
            }

            return _needExps;
        }
    }

    // レベルアップ演出
    private void StartLevelUpEffect(Mutant mutantDef = null){
        // 進化演出が終了するであろう値に、直接対象のミュータントを強制指定することが可能
        if(mutantDef == null){
            // level has already risen when this runs, so level-1 is the new form's index; for
            // example, the move to level 2 uses mutantLevels[1].
            mutantDef = mutantLevels[level-1];
        }

        Action onFinishLevelup;

        // At the last level the player is returned to the main screen and asked to choose an
        // ending; otherwise the new form is shown in the library.
        if(isLevelMax){
            onFinishLevelup = () => {
                state = State.mainScreenImmediate;
                OpenLastLevelupConfirmPanel();
            };
        } else {
            onFinishLevelup = () => {
                state = State.libraryScreenImmediate;
                // Reloads the mutant and chara level from the current experience after the
                // sequence has played.
                updateMutantAndCharaLevel(-1);
                // Counted only for ordinary level-ups, not for the last one.
                adManager.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.LVUPComplete);
            };
        }

        // State.libraryScreen
        StartStageEffects(mutantDef, true, onFinishLevelup);
    }

    // 最終形態エンディング演出
    private void StartEnding(){
        // パラメータのトラッキング
        string eventName = "StartEnding()";
        var eParam = new Dictionary<string, object>();
        eParam.Add("coin", myIAP.coin);
        Utils.SendCustomEventToAnalytics(eventName, eParam);

        List<StageSequence> seq;
        Action onFinishLevelup;

        // A forced reset plays the ending and then the first mutant's intro as one chained run,
        // and resets the game only after both finish.
        if(lastForceReset){
            seq = new List<StageSequence>();
            seq.AddRange(saveData.lastAlternativeMutantSelected ? endingB : endingA);
            seq.AddRange(mutantLevels[0].levelupSequences);
            onFinishLevelup = () => {
                ResetGameStateOnly(); // mutant, nowLevelなどのデータをここでリセットしておく。
                state = State.mainScreenImmediate;
            };

            StartStageEffects(seq, true, onFinishLevelup);

        } else {
            onFinishLevelup = () => {
                state = State.mainScreenImmediate;
                // Brings the visuals up to date after the ending before the reset question is
                // asked.
                updateMutantAndCharaLevel(-1);
                OpenLastResetPanel();
            };

            StartStageEffects(saveData.lastAlternativeMutantSelected ? endingB : endingA, true, onFinishLevelup);
        }
    }

    // 現状のexperienceに基づいてキャラクテリスティクスをロードする
    private void updateMutantAndCharaLevel(int lv = -1){
        // The default of -1 means the current level; the level is 1-based, so the definition is
        // read at lv-1.
        if(lv == -1 ) lv = level;
        mutant.SetupByPrefab(this, mutantLevels[lv-1]);
        charaManager.SetLevel(lv);

        // レベル毎に背景を切り替え
        if(mutant.levelBackground != null){
            // The background changes only when the loaded mutant defines one; otherwise the
            // previous sprite stays.
            Find<SpriteRenderer>("MainCanvas/MainScreen/background_fix").sprite = mutant.levelBackground;
        }
    }

    // 指定されたMutantの演出を再生する。次の値を合わせてセット可能
    // 仕様変更前は、進化演出の際に色がRGB(255,255,255"0"）の状態から、Mutantの色に戻すFadein演出をしていたが、
    // 仕様変更（現行）では、Mutantの色に戻すことはあんまりしなくなったので、最初のFadeinを行うかどうかのオプション引数を追加した。
    private void StartStageEffects(Mutant mutantDef, bool firstFadeInEnabled = true, Action onComplete = null){
        // Plays the given mutant's level-up sequences.
        StartStageEffects(mutantDef.levelupSequences, firstFadeInEnabled, onComplete);
    }

    /// <summary>
    /// Shows the scroll-text panel, which holds the Skip button, for the whole run and marks
    /// isStageEffectPlaing until completion.
    /// </summary>
    private void StartStageEffects(List<StageSequence> seqs, bool firstFadeInEnabled = true, Action onComplete = null){
        Find("FrontCanvas/Panel_ScrollText").SetActive(true);
        isStageEffectPlaing = true;
        // onComplete runs before audioToMainBGM, so the BGM picked reflects any mutant that
        // onComplete loads, for example through updateMutantAndCharaLevel.
        StageSequencer.Play(seqs, () => {
            Find("FrontCanvas/Panel_ScrollText").SetActive(false);
            if(onComplete != null) onComplete();
            audioToMainBGM();
            isStageEffectPlaing = false;
        }, () => {
            // Passed to StageSequencer.Play as the key-press check.
            return KeyPressChecker.pressed;
        }, firstFadeInEnabled);
    }

    // アイテム状態管理
    enum UsingItemState {
        None,   // 0
        Boost1,
        Boost2,
        Boost3,
    }
    /// <summary>
    /// True for the whole of a StartStageEffects run; the usingItemType setter reads it to leave
    /// the BGM alone.
    /// </summary>
    bool isStageEffectPlaing;

    UsingItemState _usingItemType;
    /// <summary>
    /// Setting a boost copies its duration and ratio, restarts the timer from Time.time, switches
    /// to boostBGM if one is set, and starts the countdown coroutine. Setting None resets the ratio
    /// to 1 and fades the BGM back to normal.
    /// </summary>
    UsingItemState usingItemType {
        get {
            return _usingItemType;
        }
        set {
            _usingItemType = value;

            if(_usingItemType != UsingItemState.None){
                switch(_usingItemType){
                    case UsingItemState.Boost1:
                        currentItemInterval = boost1sec;
                        currentBoostRatio   = boost1ratio;
                        break;
                    case UsingItemState.Boost2:
                        currentItemInterval = boost2sec;
                        currentBoostRatio   = boost2ratio;
                        break;
                    case UsingItemState.Boost3:
                        currentItemInterval = boost3sec;
                        currentBoostRatio   = boost3ratio;
                        break;
                }
                // Using another item while one is active restarts the timer and replaces the
                // ratio; a further UpdateItemState chain is started as well.
                currentBoostItemLatestUsedSec = UnityEngine.Time.time;
                if(boostBGM != null){
                    bgm.clip = boostBGM;
                    bgm.Play();
                }

                StartCoroutine(UpdateItemState());

            } else {
                // 1 means experience gains are no longer scaled.
                currentBoostRatio = 1;
                if(boostBGM != null){
                    // While a stage effect is playing the BGM is left alone: the effect's
                    // completion restores it itself.
                    if(isStageEffectPlaing) return;
                    // Fades the volume to 0 over one second, then iTween calls audioToMainBGM by
                    // name. That method restores volume 1 and, since isItemUsing is now false,
                    // picks a non-boost clip.
                    iTween.AudioTo(bgmGameObject, iTween.Hash(
                        "time", 1f,
                        "volume", 0f,
                        "oncomplete", "audioToMainBGM",
                        "oncompletetarget", this.gameObject
                    ));
                }
            }
        }
    }

    /// <summary>
    /// -1 until the first item is used.
    /// </summary>
    float currentBoostItemLatestUsedSec = -1;
    float currentItemInterval           = -1;
    [HideInInspector]
    public float currentBoostRatio      = 1;
    /// <summary>
    /// A boost is active until Utils.IsTimeOver reports that currentItemInterval seconds have
    /// passed since currentBoostItemLatestUsedSec.
    /// </summary>
    bool isItemUsing {
        get {
            if(usingItemType == UsingItemState.None){
                return false;
            } else {
                return !Utils.IsTimeOver(currentBoostItemLatestUsedSec, currentItemInterval);
            }
        }
    }

    /// <summary>
    /// Refreshes the remaining-time text every second while the boost lasts; once it expires,
    /// setting None ends the chain and restores the BGM.
    /// </summary>
    IEnumerator UpdateItemState() {
        UpdateExperienceAndItemSec();

        if(isItemUsing) {
            yield return new WaitForSeconds(1f);
            StartCoroutine(UpdateItemState());
        } else {
            Debug.Log("アイテム効果が切れました");
            // BGMのリセット材料に使用している
            usingItemType = UsingItemState.None;
        }
    }

    IEnumerator GetServerSideDefs(){
        // Reads the definitions file as lines of the form "key: value", for example "MovieReward:
        // ON", "coin500: <hash>" or "boost2: <hash>"; lines starting with # and empty lines are
        // skipped.
        WWW www = new WWW(ServerSideDefsURL);

        // 終わるまでスルー
        while (!www.isDone) yield return null;

        // In debugMode the exception ends the coroutine and the remaining lines are not read.
        // Otherwise it logs and sends an analytics event that includes the whole downloaded body.
        Action<string> raiseInvalidLine = line => {
            var msg = "GetServerSideDefs() : 不正な書式です。\nline=" + line;
            if(debugMode){
                throw new UnityException(msg);
            }
            Debug.Log(msg);
            var eName = "ERROR";
            var eParam = new Dictionary<string, object>();
            eParam.Add("functionName", "GetServerSideDefs()");
            eParam.Add("line", line);
            eParam.Add("url", ServerSideDefsURL);
            eParam.Add("body", www.text);
            Utils.SendCustomEventToAnalytics(eName, eParam);
        };
        // Same error handling for messages that are not tied to a raw line.
        Action<string> raise = str => {
            if(debugMode){
                throw new UnityException(str);
            }
            Debug.Log(str);
            var eName = "ERROR";
            var eParam = new Dictionary<string, object>();
            eParam.Add("functionName", "GetServerSideDefs()");
            eParam.Add("message", str);
            Utils.SendCustomEventToAnalytics(eName, eParam);
        };

        // Splitting on \n and trimming each line also strips the \r of CRLF files.
        var lines = www.text.Split('\n');
        foreach(var line in lines){
            string trimmed = line.Trim();

            // コメントは無視
            if(trimmed.IndexOf("#") == 0) continue;
            if(trimmed == string.Empty) continue;

            // Each line needs exactly one colon; the Length check below rejects values that
            // contain another colon.
            if(trimmed.IndexOf(":") == -1){
                raiseInvalidLine(line);
                continue;
            }
            var words = trimmed.Split(':');

            if(words.Length != 2){
                raiseInvalidLine(line);
                continue;
            }

            // Spaces around the colon are allowed.
            words[0] = words[0].Trim();
            words[1] = words[1].Trim();

            switch(words[0]){
                case "MovieReward":
                    // ON and OFF are compared upper-cased, so "on" also works. OFF changes nothing
                    // because Start already cleared the flag.
                    if(words[1].ToUpper() == "ON"){
                        enableMovieReward = true;
                        Find("MainCanvas/MainScreen/SpriteButton_movieReward").SetActive(true);
                    } else if(words[1].ToUpper() == "OFF"){
                    } else {
                        raiseInvalidLine(line);
                        continue;
                    }
                    break;
                case "SocialConnectorReward":
                    if(words[1].ToUpper() == "ON"){
                        enableSocialConnectorReward = true;
                    } else if(words[1].ToUpper() == "OFF") {
                    } else {
                        raiseInvalidLine(line);
                        continue;
                    }
                    break;
                case "SerialCodeItem":
                    if(words[1].ToUpper() == "ON"){
                        enableSerialCodeItem = true;
                        Find("MainCanvas/MainScreen/SpriteButton_serialInput").SetActive(enableSerialCodeItem);
                    } else if(words[1].ToUpper() == "OFF"){
                    } else {
                        raiseInvalidLine(line);
                        continue;
                    }
                    break;
                default:
                    // Any key starting with "coin" is a coin serial: "coin500" gives coinStr
                    // "500". A bare "coin" gives an empty string, which int.Parse rejects.
                    if(words[0].IndexOf("coin") == 0){
                        string coinStr = words[0].Substring(4, words[0].Length - 4);
                        int tempCoin = -1;
                        try{
                            tempCoin = int.Parse(coinStr);
                        }catch(Exception e){
                            raise("GetServerSideDefs() : coinStrのパースに失敗しました。coinStr=" + coinStr + "\n" + e.ToString());
                            continue;
                        }

                        // A repeated hash overwrites the earlier entry, so the last line wins.
                        remoteCoinSerials[words[1].ToUpper()] = tempCoin;
                    } else if(words[0].IndexOf("boost") == 0){
                        // Only boost1 to boost3 are stored, which GetBySerialKey relies on when it
                        // reads the digit at index 5.
                        if(words[0] != "boost1" && words[0] != "boost2" && words[0] != "boost3"){
                            raise("GetServerSideDefs() : boostアイテムが未定義の値でした。words[0]=" + words[0]);
                        } else {
                            remoteItemSerials[words[1].ToUpper()] = words[0];
                        }
                    } else {
                        raiseInvalidLine(line);
                    }
                    break;
            }
        }
    }

    /*
     * ゲームの状態を制御するメソッドセット
     */
    public enum State {
        mainScreen,
        mainScreenImmediate,
        levelupFx,
        libraryScreen,
        libraryScreenImmediate,
    }
    State _state;
    State _preState;
    /// <summary>
    /// Each assignment records the previous state, stops all iTween tweens and pending timeouts on
    /// this object, then runs the screen switch for the new value.
    /// </summary>
    public State state {
        get {
            return _state;
        }
        set {
            // Assigning the current state again throws, so callers must not set the same value
            // twice, for example levelupFx while it is already active.
            if(_state == value){
                throw new UnityException("MainController : 同じステートに変更しようとしました。state=" + value + " : prestate=" + _preState);
            }
            _preState = _state;
            _state = value;

            // This also cancels a dialog fade in progress and a pending level-up start scheduled
            // by levelupFx.
            iTween.Stop(this.gameObject);
            ClearTimeout();

            Action<bool> setAllScreen = b => {
                mainScreen.SetActive(b);
                libraryScreen.SetActive(b);
            };
            Action setLibraryScreenImmediate = () => {
                setAllScreen(false);
                libraryScreen.SetActive(true);
                SetMainButtonState(true);
                libraryScreenController.UpdateLibraryViewSub(level);
            };
            Action setMainScreenImmediate = ()=>{
                setAllScreen(false);
                mainScreen.SetActive(true);
                SetMainButtonState(true);
            };

            switch(_state){
                case State.mainScreen:
                    // Leaving the library fades to cover the switch. Coming from any other state
                    // updates only the stored value.
                    if(_preState == State.libraryScreen){
                        SetMainButtonState(false);
                        FadeIn(()=>{
                            adManager.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.OnBackToMainByEmaki);
                            setMainScreenImmediate();
                            FadeOut();
                        });
                    }
                    break;
                case State.mainScreenImmediate:
                    setMainScreenImmediate();
                    // Written directly so the equality check on the next assignment compares
                    // against mainScreen.
                    _state = State.mainScreen;
                    break;
                case State.libraryScreen:
                    SetMainButtonState(false);
                    FadeIn(()=>{
                        adManager.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.OnEmaki);
                        setLibraryScreenImmediate();
                        FadeOut();
                    });
                    break;
                case State.libraryScreenImmediate:
                    setLibraryScreenImmediate();
                    // Written directly so the equality check on the next assignment compares
                    // against libraryScreen.
                    _state = State.libraryScreen;
                    break;
                // Feeding is paused and the mutant is told to stop. After levelUpMarginSec the
                // evolution sequence starts, unless another state change clears the timeout first.
                case State.levelupFx:
                    // おあずけ
                    eatAndStopper = true;
                    mutant.SetEatAndStop();

                    // すぐには演出を開始しない
                    SetTimeout(()=>{
                        StartLevelUpEffect();
                        eatAndStopper = false;
                    }, levelUpMarginSec);
                    break;
            }
        }
    }

    /// <summary>
    /// Priority: the boost BGM while a boost is active, then the current mutant's own BGM, then
    /// mainBGM.
    /// </summary>
    AudioClip GetBGM(){
        if(boostBGM != null && isItemUsing) return boostBGM;

        if(mutant.levelBGM!=null){
            return mutant.levelBGM;
        }
        return mainBGM;
    }

    // 現在の状態に応じたBGMをアタッチして再生する
    public void audioToMainBGM(){
        // Also named as a string in the iTween oncomplete hash of the usingItemType setter, so
        // renaming it breaks that callback. The volume is reset because that fade leaves it at 0.
        bgm.clip = GetBGM();
        bgm.volume = 1.0f;
        bgm.Play();
    }

    public void SetMainButtonState(bool flag){
        // Covers every Button under MainCanvas, inactive ones included, so it also reaches the
        // library screen buttons.
        var btns = Find("MainCanvas").GetComponentsInChildren<Button>(true);
        foreach(var btn in btns){
            btn.interactable = flag;
        }
    }

    private void SetI18nStr(string path, string key){
        Find(path).GetComponent<Text>().text = i18n.Get<string>(key);
    }

    private void SetI18nSpr(string path, string key){
        Find(path).GetComponent<SpriteRenderer>().sprite = i18n.Get<Sprite>( key);
    }

    /// <summary>
    /// The highlighted sprite uses the key plus "_h", so "button_item" also loads "button_item_h".
    /// </summary>
    private void SetI18nBtn(string path, string key){
        var spriteState = new SpriteState();
        spriteState.highlightedSprite = i18n.Get<Sprite>( key + "_h" );
        Find(path).GetComponent<Button>().spriteState = spriteState;
        Find(path).GetComponent<Image>().sprite = i18n.Get<Sprite>( key       );
    }

    private void SetI18nBtn(string path, string key, string pushedKey){
        var spriteState = new SpriteState();
        spriteState.highlightedSprite = i18n.Get<Sprite>( pushedKey );
        Find(path).GetComponent<Button>().spriteState = spriteState;
        Find(path).GetComponent<Image>().sprite       = i18n.Get<Sprite>( key        );
    }

    /// <summary>
    /// Compares the level before and after adding the experience. Any rise, even across several
    /// levels, triggers a single levelupFx; otherwise the main buttons are re-enabled and the ad
    /// counter receives the amount.
    /// </summary>
    public void UpExperience(int amount){
        int prevLevel = level;

        saveData.experience += amount;

        // 経験値が足りたら、LVUPとする。
        if(level > prevLevel){
            // パラメータのトラッキング
            string eventName = "UpExperience Levelup()";
            var eParam = new Dictionary<string, object>();
            eParam.Add("newLevel", level);
            eParam.Add("coin", myIAP.coin);
            Utils.SendCustomEventToAnalytics(eventName, eParam);

            // Throws in the state setter if levelupFx is already the current state.
            state = State.levelupFx;

        } else {
            // LVUPのパターン以外であれば、ボタンを有効化
            SetMainButtonState(true);

            // インタースティシャル広告
            adManager.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.OnGetExp, amount);
        }

        // Runs in both branches so the slider and texts show the new total.
        UpdateExperienceAndItemSec();
    }

    /// <summary>
    /// Builds the boost countdown text and the experience gauge. The boost part needs i18n and runs
    /// only while a boost is active.
    /// </summary>
    void UpdateExperienceAndItemSec(){
        // ブースト効果
        string itemSec = string.Empty;
        if(isItemUsing){
            SystemLanguage lang = Application.systemLanguage;
            if(debugMode){
                lang = debugLanguage;
            }

            // Seconds left = start + duration − now, truncated. Used at 100 with 60 seconds and
            // now 130.4 gives 29.
            string leftSecStr = Utils.GetTimeHumaniseStr((int)( currentBoostItemLatestUsedSec + currentItemInterval - Time.time), null, lang);

            // An empty humanised string is shown as the finished message instead.
            if(leftSecStr == string.Empty){
                itemSec = i18n.Get<string>("itemFinished");
            } else {
                itemSec = i18n.Get<string>("itemLeft").Replace("[leftSec]", leftSecStr);
            }
        }
        text_item.text = itemSec;


        // 経験値ゲージ ＆ テキスト
        if(slider_exp == null){
            slider_exp = Find<Slider>("MainCanvas/MainScreen/Slider_exp");
        }
        // Example: 5 of 20 within the level gives 0.25. At the maximum level the divisor is
        // negative, but the slider is hidden right after.
        slider_exp.value = (float)expInCurrentLevel / (float)nextLevelExpInCurrentLevel;

        if(isLevelMax){
            slider_exp.gameObject.SetActive(false);
            text_exp.text = string.Empty;
        } else {
            slider_exp.gameObject.SetActive(true);
            if(text_exp_i18nText==null){
                text_exp_i18nText = text_exp.gameObject.GetComponent<i18nText>();
            }
            // The current-language template's [current] and [next] are replaced with the
            // experience gained and needed within this level.
            text_exp.text = text_exp_i18nText.GetCurrentLangDefaultText()
                            .Replace("[current]", expInCurrentLevel.ToString())
                            .Replace("[next]",    nextLevelExpInCurrentLevel.ToString());
        }
    }
    Slider slider_exp;

    /// <summary>
    /// Opens the news page in a full-screen web view once the network check passes. The page closes
    /// it by sending "close", which destroys the object and counts an ad event.
    /// </summary>
    public void OpenNewsWebView(){
        if(!CheckNetwork()) return;

        if(newsURL == null){
            Debug.Log("ニュースURLが登録されていませんでした。");
            return;
        }

        webViewObject = new GameObject("WebViewObject").AddComponent<WebViewObject>();
        webViewObject.Init((msg)=>{
            if (msg == "close"){
                webViewObject = null;
                // Destroys the GameObject found by the name given when it was created.
                Destroy(GameObject.Find("WebViewObject"));
                adManager.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.KawarabanComplete);
            }
        });
        webViewObject.SetMargins(0, 0, 0, 0);
        // Kept hidden while the bridge script is injected and the URL starts loading, then shown.
        webViewObject.SetVisibility(false);
        switch (Application.platform) {
        case RuntimePlatform.OSXEditor:
        case RuntimePlatform.OSXPlayer:
        case RuntimePlatform.IPhonePlayer:
        case RuntimePlatform.Android:
            // On iOS and macOS the page gets a window.Unity.call that sends messages through a
            // short-lived iframe with a unity: URL; Android skips this injection.
            if(Application.platform != RuntimePlatform.Android){
                webViewObject.EvaluateJS(@"
                    window.addEventListener('load', function() {
                        window.Unity = {
                            call:function(msg) {
                                var iframe = document.createElement('IFRAME');
                                iframe.setAttribute('src', 'unity:' + msg);
                                document.documentElement.appendChild(iframe);
                                iframe.parentNode.removeChild(iframe);
                                iframe = null;
                            }
                        }}, false);");
            }
            break;
        case RuntimePlatform.OSXWebPlayer:
        case RuntimePlatform.WindowsWebPlayer:
            // Web player builds instead forward messages through the parent page's
            // unityWebView.sendMessage.
            webViewObject.EvaluateJS(@"
                parent.$(function() {
                    window.Unity = {
                        call:function(msg) {
                            parent.unityWebView.sendMessage('WebViewObject', msg)
                    }
                };});");
            break;
        }
        webViewObject.LoadURL(newsURL);
        webViewObject.SetVisibility(true);
    }


    // ボタン操作に伴い、呼び出されるコールバックとそれに付随する属性を定義します
    public void SetMainScreen() {
        state = State.mainScreen;
    }

    public void SetLibraryScreen() {
        state = State.libraryScreen;
    }

    public void ButtonTestClicked(){
        Debug.Log("test clicked");
    }

    IEnumerator unSetNowLoadingTestCoroutine;
    IEnumerator UnSetNowLoadingTest() {
        yield return new WaitForSeconds(10f);
        Debug.Log("テスト：ロード完了");
        Find<PanelNowLoading>("FrontCanvas/Panel_NowLoading").Close();
    }

    public void ButtonTestFx1(){
        StartStageEffects(seqTest1);
    }
    public void ButtonTestFx2(){
        StartStageEffects(seqTest2);
    }
    public void ButtonTestFx3(){
        StartStageEffects(seqTest3);
    }

    public void ButtonTestGet1000Coin(){
        Soomla.Store.StoreInventory.GiveItem("currency_my_coin", 1000);
    }

    AudioSource audioSource;
    AudioClip i18nClip;
    /// <summary>
    /// The clip is loaded from i18n on first use and cached; later calls replay it.
    /// </summary>
    public void ButtonTestPlayI18nSound(){
        if(audioSource == null){
            audioSource = GetComponent<AudioSource>();
        }

        if(i18nClip == null){
            i18nClip = i18n.Get<AudioClip>( "newKey");
            audioSource.clip = i18nClip;
        }

        audioSource.Play();
    }

    SpriteRenderer IAPBackWhite;
    GameObject Panel_Shop;
    GameObject Panel_Inventry;
    GameObject Panel_UseConfirm;

    /// <summary>
    /// Guards InitIAPPanel so its click handlers are bound only once. It can become true before the
    /// panel is ever opened, because balance-change callbacks also call InitIAPPanel.
    /// </summary>
    bool IAPPanelButtonInited = false;
    /// <summary>
    /// Touches three inventory items and four shop packs; these paths must exist under
    /// Panel_ItemAndShop.
    /// </summary>
    private void SetIAPPanelButtonStatus(bool enable){
        Find("FrontCanvas/Panel_ItemAndShop/Button_Tokushouhou").GetComponent<Button>().interactable = enable;
        Find("FrontCanvas/Panel_ItemAndShop/tab_shop"        ).GetComponent<Button>().interactable = enable;
        Find("FrontCanvas/Panel_ItemAndShop/tab_inventry"    ).GetComponent<Button>().interactable = enable;

        for(int i=1; i<=3; i++){
            Find("FrontCanvas/Panel_ItemAndShop/Panel_Inventry/Item"+i+"/Button_Buy").GetComponent<Button>().interactable = enable;
            Find("FrontCanvas/Panel_ItemAndShop/Panel_Inventry/Item"+i+"/Button_Use").GetComponent<Button>().interactable = enable;
        }
        for(int i=1; i<=4; i++){
            Find("FrontCanvas/Panel_ItemAndShop/Panel_Shop/Buy"+i+"/Button_Buy").GetComponent<Button>().interactable = enable;
        }
    }

    Text text_CurrentCurrency;
    /// <summary>
    /// Requires network and an initialized store. Builds the panel once, then shows the inventory
    /// tab and fades the panel and a half-white backdrop in, with the click guard set to close it.
    /// </summary>
    public void OpenIAPPanel(){
        if(!CheckNetwork()) return;

        if(!myIAP.inited){
            Debug.Log("TODO : アプリ内課金が初期化されていません。中断します。");
            return;
        }

        if(!IAPPanelButtonInited){
            InitIAPPanel();
        }

        adManager.CountUpAndShowFullscreenAd(AdManager.InterstitialScene.OnIAPPanelOpen);

        // The tab objects and their CanvasGroup alphas are set directly so the panel always opens
        // on the inventory tab, whatever state the last tab switch left.
        Panel_Shop.SetActive(false);
        Panel_Inventry.SetActive(true);
        Panel_UseConfirm.SetActive(false);
        UpdateIAPCurrencyAndItemText();

        IAPPanelButtonInited = true;
        currentIAPTab = IAPTab.Inventry;

        Panel_Shop.GetComponent<CanvasGroup>().alpha = 0;
        Panel_Inventry.GetComponent<CanvasGroup>().alpha = 1;

        Panel_Shop.SetActive(false);
        Panel_Inventry.SetActive(true);

        SetIAPPanelButtonStatus(true);

        Panel_ItemAndShop.GetComponent<CanvasGroup>().alpha = 0;
        Panel_ItemAndShop.SetActive(true);

        clickGuardObj.SetActive(true);

        iTweenOnUpdateAction = obj => {
            var rate = (float)obj;
            Panel_ItemAndShop.GetComponent<CanvasGroup>().alpha = rate;
            // The backdrop alpha is half the tween rate, so it peaks at 0.5.
            IAPBackWhite.color = new Color(1,1,1, rate / 2);
        };
        // The handler is named as a string. Any other dialog that sets iTweenOnUpdateAction during
        // this fade takes over the updates.
        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 0f,
            "to", 1f,
            "time", dialogFadeSpeed,
            "onupdate", "iTweenOnUpdateHandler"
        ));

        clickGuard.onClick = () => {
            CloseIAPPanel();
        };
    }

    enum IAPTab {
        Shop,
        Inventry,
    }

    IAPTab currentIAPTab = IAPTab.Inventry;

    /// <summary>
    /// Looks up and caches the sub-panels, applies localized sprites and texts, and binds the buy
    /// and use handlers for three items and the buy handlers for four store packs.
    /// </summary>
    void InitIAPPanel(){
        var tempPanelName = "FrontCanvas/Panel_ItemAndShop/";

        // 特商法ダイアログにテキストを挿入
        SystemLanguage lang = Application.systemLanguage;
        if(debugMode){
            lang = debugLanguage;
        }
        // Only here is tokushouhouText copied into its dialog. For any other language the button
        // that opens that dialog is hidden.
        if(tokushouhouEnabledInJapanese && lang == SystemLanguage.Japanese){
            Find("FrontCanvas/Panel_Tokushouhou/ScrollView/Viewport/Content/Text").GetComponent<Text>().text = tokushouhouText;
        } else {
            Find(tempPanelName+"Button_Tokushouhou").SetActive(false);
        }

        if(IAPBackWhite==null){
            IAPBackWhite = Find(tempPanelName+"WhiteFadeout").GetComponent<SpriteRenderer>();
        }

        if(Panel_Shop==null){
            Panel_Shop = Find(tempPanelName+"Panel_Shop");
        }
        if(Panel_Inventry==null){
            Panel_Inventry = Find(tempPanelName+"Panel_Inventry");
        }
        if(Panel_UseConfirm==null){
            Panel_UseConfirm = Find(tempPanelName+"Panel_UseConfirm");
        }

        Find(tempPanelName+"Panel_Coin/Image").GetComponent<Image>().sprite = i18n.Get<Sprite>( "coinHeaderImage");
        Find(tempPanelName+"tab_inventry").GetComponent<Image>().sprite = i18n.Get<Sprite>( "item_tab_inventry");
        Find(tempPanelName+"tab_shop"    ).GetComponent<Image>().sprite = i18n.Get<Sprite>( "item_tab_shop");

        SetI18nBtn(tempPanelName+"Button_Back", "item_button_back");

        SetI18nStr(tempPanelName+"Panel_UseConfirm/Text", "item_use_confirm");
        SetI18nStr(tempPanelName+"Panel_UseConfirm/Button_no/Text", "no");
        SetI18nStr(tempPanelName+"Panel_UseConfirm/Button_yes/Text", "yes");

        for(int i=1; i<=3; i++){
            SetI18nBtn(tempPanelName+"Panel_Inventry/Item"+i+"/Button_Buy", "item_button_buy");
            SetI18nBtn(tempPanelName+"Panel_Inventry/Item"+i+"/Button_Use", "item_button_use");

            // Each iteration gets its own copy, so every handler keeps its own item number instead
            // of the loop variable's final value.
            int _i = i;
            Utils.AddEvent(Find(tempPanelName+"Panel_Inventry/Item"+i+"/Button_Buy"), EventTriggerType.PointerClick, e => {
                myIAP.Buy("boost"+_i);

                // パラメータのトラッキング
                string eventName = "purchase item";
                var eParam = new Dictionary<string, object>();
                eParam.Add("itemName", "boost"+_i);
                Utils.SendCustomEventToAnalytics(eventName, eParam);
            });
            Utils.AddEvent(Find(tempPanelName+"Panel_Inventry/Item"+i+"/Button_Use"), EventTriggerType.PointerClick, e => {
                latestUseItemID = _i;

                OpenItemUseConfirmPanel();
            });
        }

        // Packs are used by position, the first four from GetCurrencyPacks. Each must have a
        // PurchaseWithMarket purchase type, or the cast yields null and the next line throws.
        VirtualCurrencyPack[] curPacks =  myIAP.storeAssets.GetCurrencyPacks();

        for(int i=1; i<=4; i++){
            SetI18nBtn(tempPanelName+"Panel_Shop/Buy"+i+"/Button_Buy", "item_button_buy");

            var purchaseWithMarket = (curPacks[i-1].PurchaseType as PurchaseWithMarket);
            var marketItem = purchaseWithMarket.MarketItem;

            Utils.AddEvent(Find(tempPanelName+"Panel_Shop/Buy"+i+"/Button_Buy"), EventTriggerType.PointerClick, e => {
                myIAP.Buy(marketItem.ProductId);
            });

            // For yen the price comes from micros: 120000000 / 1000000 = 120, shown with 円. Other
            // currencies use the store's formatted price string.
            if(marketItem.MarketCurrencyCode == "JPY") {
                var amount = marketItem.MarketPriceMicros / 1000000L;
                this.Find<Text>(tempPanelName+"Panel_Shop/Buy"+i+"/Text_Detail").text
                = ""
                +marketItem.MarketDescription
                +" (" + amount.ToString() + "円)";
            } else {
                this.Find<Text>(tempPanelName+"Panel_Shop/Buy"+i+"/Text_Detail").text
                = ""
                +marketItem.MarketDescription
                +" (" + marketItem.MarketPriceAndCurrency + ")";
            }

        } // end for
        IAPPanelButtonInited = true;
    }

    /// <summary>
    /// Refreshes the coin total and, for each boost, the owned count, the price and whether the use
    /// and buy buttons work.
    /// </summary>
    void UpdateIAPCurrencyAndItemText(){
        if(!IAPPanelButtonInited){
            InitIAPPanel();
        }

        if(text_CurrentCurrency == null){
            text_CurrentCurrency = Find("FrontCanvas/Panel_ItemAndShop/Panel_Coin/Text_CurrentCurrency").GetComponent<Text>();
        }
        // The "#,0" format adds group separators, so 12345 becomes "12,345".
        text_CurrentCurrency.text = myIAP.coin.ToString("#,0")+i18n.Get<string>("coin");

        for(int i=1; i<=3; i++){
            // Goods are taken by position: the i-th good supplies the price shown for boost i.
            var virGood = myIAP.storeAssets.GetGoods()[i-1];
            var pur = (virGood.PurchaseType as PurchaseWithVirtualItem);

            var detailText = Find("FrontCanvas/Panel_ItemAndShop/Panel_Inventry/Item"+i+"/Text_Detail").GetComponent<Text>();
            var itemCount = Soomla.Store.StoreInventory.GetItemBalance( "boost"+i );
            var detailStr = i18n.Get<string>(  "boostItem"+i )
                .Replace("[count]", itemCount.ToString())
                .Replace("[cost]", pur.GetPrice().ToString());
            detailText.text = detailStr;


            var useBtn = Find("FrontCanvas/Panel_ItemAndShop/Panel_Inventry/Item"+i+"/Button_Use");
            // With none owned, the use button is disabled, dimmed to half alpha and its
            // EventTrigger turned off, because the click handler is bound through EventTrigger and
            // not through the Button.
            var isActive = itemCount > 0;
            useBtn.GetComponent<Button>().interactable = isActive;
            useBtn.GetComponent<Image>().color = isActive ? Color.white : new Color(1,1,1,0.5f);
            useBtn.GetComponent<EventTrigger>().enabled = isActive;

            var buyBtn = Find("FrontCanvas/Panel_ItemAndShop/Panel_Inventry/Item"+i+"/Button_Buy");
            // Affordability is looked up by the "boostN" id; the buy button is enabled only when
            // that entry is true.
            var affordableItem = myIAP.itemsAffordability["boost"+i];
            buyBtn.GetComponent<Button>().interactable = affordableItem;
            buyBtn.GetComponent<Image>().color = affordableItem ? Color.white : new Color(1,1,1,0.5f);
            buyBtn.GetComponent<EventTrigger>().enabled = affordableItem;
        }

    }

    /// <summary>
    /// Disables the panel buttons, fades the panel and backdrop out, then hides them and releases
    /// the click guard.
    /// </summary>
    public void CloseIAPPanel(){
        SetIAPPanelButtonStatus(false);


        iTweenOnUpdateAction = obj => {
            var rate = (float)obj;
            Panel_ItemAndShop.GetComponent<CanvasGroup>().alpha = rate;
            IAPBackWhite.color = new Color(1,1,1, rate / 2);
        };
        iTweenOnCompleteAction = () => {
            Panel_ItemAndShop.SetActive(false);
            clickGuardObj.SetActive(false);
            clickGuard.onClick = null;
        };
        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 1f,
            "to", 0f,
            "time", dialogFadeSpeed,
            "onupdate", "iTweenOnUpdateHandler",
            "oncomplete", "iTweenOnCompleteHandler"
        ));
    }

    /// <summary>
    /// Gives the confirm panel's own fade a short head start before the shop panel closes.
    /// </summary>
    IEnumerator CloseIAPPanelDelayed(){
        yield return new WaitForSeconds(0.1f);
        CloseIAPPanel();
    }

    CanvasGroup itemUseConfirmPanelCanvasGroup;
    /// <summary>
    /// Needs Panel_UseConfirm, which InitIAPPanel fills in.
    /// </summary>
    public void OpenItemUseConfirmPanel(){
        if(itemUseConfirmPanelCanvasGroup == null){
            itemUseConfirmPanelCanvasGroup = Panel_UseConfirm.GetComponent<CanvasGroup>();
        }
        itemUseConfirmPanelCanvasGroup.alpha = 0;

        Panel_UseConfirm.SetActive(true);

        SetTween(dialogFadeSpeed, progress => {
            itemUseConfirmPanelCanvasGroup.alpha = progress;
        }, null, iTween.EaseType.easeInOutCirc);
    }

    // YES: アイテムを使う
    public void UseItem(){
        // The close animations run while the item is consumed and the boost applied below.
        CloseItemUseConfirmPanel(()=>{
            StartCoroutine(CloseIAPPanelDelayed());
        });

        // latestUseItemID was set by the Use button handler that opened this confirmation.
        StoreInventory.TakeItem( "boost" + latestUseItemID, 1);

        // パラメータのトラッキング
        string eventName = "use item";
        var eParam = new Dictionary<string, object>();
        eParam.Add("itemName", "boost"+latestUseItemID);
        Utils.SendCustomEventToAnalytics(eventName, eParam);

        // Any other id leaves usingItemType unchanged, though the item has already been taken
        // above.
        switch(latestUseItemID){
            case 1:
                usingItemType = UsingItemState.Boost1;
                break;
            case 2:
                usingItemType = UsingItemState.Boost2;
                break;
            case 3:
                usingItemType = UsingItemState.Boost3;
                break;
        }
    }

    // NO: アイテムを使わない
    public void CloseItemUseConfirmPanel(){
        // Parameterless form for button bindings; it passes no completion action.
        CloseItemUseConfirmPanel(null);
    }

    // NO: アイテムを使わない
    public void CloseItemUseConfirmPanel(Action onFinish = null){
        SetTween(dialogFadeSpeed, progress => {
            itemUseConfirmPanelCanvasGroup.alpha = 1-progress;
        }, ()=>{
            Panel_UseConfirm.SetActive(false);
            if(onFinish != null) onFinish();
        }, iTween.EaseType.easeInOutCirc);
    }

    /// <summary>
    /// -1 until a Use button is pressed.
    /// </summary>
    int latestUseItemID = -1;
    /// <summary>
    /// Crossfades from the inventory to the shop tab with the panel buttons disabled; currentIAPTab
    /// changes only when the fade completes.
    /// </summary>
    public void SetShopTab(){
        if(currentIAPTab == IAPTab.Shop) return;

        SetIAPPanelButtonStatus(false);

        Panel_Shop.GetComponent<CanvasGroup>().alpha = 0;
        Panel_Inventry.GetComponent<CanvasGroup>().alpha = 1;

        Panel_Shop.SetActive(true);
        Panel_Inventry.SetActive(true);

        iTweenOnUpdateAction = obj => {
            var rate = (float)obj;
            Panel_Shop.GetComponent<CanvasGroup>().alpha = rate;
            Panel_Inventry.GetComponent<CanvasGroup>().alpha = 1.0f - rate;
        };

        iTweenOnCompleteAction = () => {
            SetIAPPanelButtonStatus(true);
            Panel_Inventry.SetActive(false);
            currentIAPTab = IAPTab.Shop;
        };

        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 0f,
            "to", 1f,
            "time", dialogFadeSpeed,
            "onupdate", "iTweenOnUpdateHandler",
            "oncomplete", "iTweenOnCompleteHandler"
        ));

    }

    /// <summary>
    /// Mirror of SetShopTab with the two panels' roles swapped.
    /// </summary>
    public void SetInventryTab(){
        if(currentIAPTab == IAPTab.Inventry) return;

        SetIAPPanelButtonStatus(false);

        Panel_Shop.GetComponent<CanvasGroup>().alpha = 1;
        Panel_Inventry.GetComponent<CanvasGroup>().alpha = 0;

        Panel_Shop.SetActive(true);
        Panel_Inventry.SetActive(true);

        iTweenOnUpdateAction = obj => {
            var rate = (float)obj;
            Panel_Shop.GetComponent<CanvasGroup>().alpha = 1.0f - rate;
            Panel_Inventry.GetComponent<CanvasGroup>().alpha = rate;
        };

        iTweenOnCompleteAction = () => {
            SetIAPPanelButtonStatus(true);
            Panel_Shop.SetActive(false);
            currentIAPTab = IAPTab.Inventry;
        };

        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 0f,
            "to", 1f,
            "time", dialogFadeSpeed,
            "onupdate", "iTweenOnUpdateHandler",
            "oncomplete", "iTweenOnCompleteHandler"
        ));
    }

    private void SetTokushouhouPanelButtonStatus(bool enable){
        Find("FrontCanvas/Panel_Tokushouhou/Button_back").GetComponent<Button>().interactable = enable;
    }

    /// <summary>
    /// Crossfades from the shop panel to the Tokushouhou panel and points the click guard at
    /// BackToIAPPanel; the shop panel is deactivated once the fade ends.
    /// </summary>
    public void OpenTokushouhouPanel(){
        SetTokushouhouPanelButtonStatus(true);

        Panel_Tokushouhou.GetComponent<CanvasGroup>().alpha = 0;
        Panel_Tokushouhou.SetActive(true);

        iTweenOnUpdateAction = obj => {
            var rate = (float)obj;
            Panel_ItemAndShop.GetComponent<CanvasGroup>().alpha = 1 - rate;
            IAPBackWhite.color = new Color(1,1,1, ( 1 - rate) / 2);
            Panel_Tokushouhou.GetComponent<CanvasGroup>().alpha = rate;
        };

        iTweenOnCompleteAction = () => {
            Panel_ItemAndShop.SetActive(false);
        };

        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 0f,
            "to", 1f,
            "time", dialogFadeSpeed,
            "onupdate", "iTweenOnUpdateHandler",
            "oncomplete", "iTweenOnCompleteHandler"
        ));

        clickGuard.onClick = () => {
            BackToIAPPanel();
        };
    }

    /// <summary>
    /// Reverses OpenTokushouhouPanel and only after the fade gives the click guard back to
    /// CloseIAPPanel.
    /// </summary>
    public void BackToIAPPanel(){
        SetTokushouhouPanelButtonStatus(false);

        Panel_ItemAndShop.GetComponent<CanvasGroup>().alpha = 0;
        Panel_ItemAndShop.SetActive(true);

        iTweenOnUpdateAction = obj => {
            var rate = (float)obj;
            Panel_ItemAndShop.GetComponent<CanvasGroup>().alpha = rate;
            IAPBackWhite.color = new Color(1,1,1, rate / 2);
            Panel_Tokushouhou.GetComponent<CanvasGroup>().alpha = 1 - rate;
        };

        iTweenOnCompleteAction = () => {
            Panel_Tokushouhou.SetActive(false);
            clickGuard.onClick = () => {
                CloseIAPPanel();
            };
        };

        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 0f,
            "to", 1f,
            "time", dialogFadeSpeed,
            "onupdate", "iTweenOnUpdateHandler",
            "oncomplete", "iTweenOnCompleteHandler"
        ));
    }


    // リセット確認画面開く
    public void OpenResetPanel(){
        Sub_OpenResetPanel(Find<MyPanel>("FrontCanvas/Panel_reset1"), "reset1");
    }
    public void OpenLastResetPanel(){
        Sub_OpenResetPanel(Find<MyPanel>("FrontCanvas/Panel_resetLast"), "resetLast");
    }
    /// <summary>
    /// The panel's texts and yes/no handlers are set up once through SetInitAction; the captured
    /// i18nKey selects the message. Yes closes the panel and restarts the game; no only re-enables
    /// the main buttons.
    /// </summary>
    private void Sub_OpenResetPanel(MyPanel panel, string i18nKey){
        SetMainButtonState(false);

        if(!panel.inited){
            panel.fadeSpeed = dialogFadeSpeed;
            panel.SetInitAction(()=>{
                panel.Find<Text>("Text").text = i18n.Get<string>(i18nKey);
                panel.Find<Text>("Button_yes/Text").text = i18n.Get<string>("yes");
                panel.Find<Text>("Button_no/Text").text = i18n.Get<string>("no");

                Utils.AddEvent(panel.Find("Button_yes"), EventTriggerType.PointerClick, ev=>{
                    panel.Close(()=>{
                        SetMainButtonState(true);
                        TurnToFirstGameStatus();
                    });
                });
                Utils.AddEvent(panel.Find("Button_no"), EventTriggerType.PointerClick, ev=>{
                    panel.Close(()=>{
                        SetMainButtonState(true);
                    });
                });
            });
        }
        panel.Open();
    }

    // リセット直前の意思確認画面
    public void OpenLastLevelupConfirmPanel(){
        // Button A keeps the current final form for the ending. Button B saves the alternative
        // choice and swaps it into the last level before the ending, so StartEnding picks endingB.
        var panel = Find<MyPanel>("FrontCanvas/Panel_lastLevelupConfirm");
        if(!panel.inited){
            panel.fadeSpeed = dialogFadeSpeed;
            panel.SetInitAction(()=>{
                panel.Find<Text>("Text").text = i18n.Get<string>("lastConfirm");
                panel.Find<Text>("Button_A/Text").text = i18n.Get<string>("lastA");
                panel.Find<Text>("Button_B/Text").text = i18n.Get<string>("lastB");

                Utils.AddEvent(panel.Find("Button_A"), EventTriggerType.PointerClick, ev=>{
                    panel.Close(()=>{
                        StartEnding();
                    });
                });
                Utils.AddEvent(panel.Find("Button_B"), EventTriggerType.PointerClick, ev=>{
                    saveData.lastAlternativeMutantSelected = true;
                    Save();

                    // The displaced definition is kept so ResetGameStateOnly can restore it.
                    lastAlternativeMutantPrev = mutantLevels[mutantLevels.Count-1];
                    mutantLevels[mutantLevels.Count-1] = lastAlternativeMutant;

                    panel.Close(()=>{
                        StartEnding();
                    });
                });
            });
        }
        panel.Open();
    }


    private void SetMovieRewardPanelButtonStatus(bool enable){
        Find("FrontCanvas/Panel_MovieReward/Button_yes").GetComponent<Button>().interactable = enable;
        Find("FrontCanvas/Panel_MovieReward/Button_no").GetComponent<Button>().interactable = enable;
    }

    bool moviePanelOpened;
    /// <summary>
    /// The flag is set before the network check and cleared on failure, so a quick second tap
    /// cannot open the panel twice.
    /// </summary>
    public void OpenMovieRewardPanel(){
        // Guards against opening twice. Every close path clears the same flag.
        if(moviePanelOpened){
            return;
        }
        moviePanelOpened = true;

        if(!CheckNetwork()){
            moviePanelOpened = false;
            return;
        }
        SetMovieRewardPanelButtonStatus(true);

        Find("FrontCanvas/Panel_MovieReward/Text").GetComponent<Text>().text = i18n.Get<string>( "movie_reward");
        Find("FrontCanvas/Panel_MovieReward/Button_yes/Text").GetComponent<Text>().text = i18n.Get<string>( "yes");
        Find("FrontCanvas/Panel_MovieReward/Button_no/Text").GetComponent<Text>().text = i18n.Get<string>( "no");

        Panel_MovieReward.GetComponent<CanvasGroup>().alpha = 0;
        Panel_MovieReward.SetActive(true);

        clickGuardObj.SetActive(true);


        iTweenOnUpdateAction = obj => {
            var rate = (float)obj;
            Panel_MovieReward.GetComponent<CanvasGroup>().alpha = rate;
        };
        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 0f,
            "to", 1f,
            "time", dialogFadeSpeed,
            "onupdate", "iTweenOnUpdateHandler"
        ));

        clickGuard.onClick = () => {
            CloseMovieRewardPanel();
        };

    }
    /// <summary>
    /// Returns early if the panel is not open, so the several video callbacks that may each call
    /// this do not start overlapping fades.
    /// </summary>
    public void CloseMovieRewardPanel(){
        if(!moviePanelOpened){
            return;
        }
        moviePanelOpened = false;

        SetMovieRewardPanelButtonStatus(false);


        iTweenOnUpdateAction = obj => {
            var rate = (float)obj;
            Panel_MovieReward.GetComponent<CanvasGroup>().alpha = rate;
        };
        iTweenOnCompleteAction = () => {
            CloseMovieRewardPanelImmediate();
        };
        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 1f,
            "to", 0f,
            "time", dialogFadeSpeed,
            "onupdate", "iTweenOnUpdateHandler",
            "oncomplete", "iTweenOnCompleteHandler"
        ));
    }

    /// <summary>
    /// Hides the panel at once and frees the click guard; also the completion step of the animated
    /// close.
    /// </summary>
    public void CloseMovieRewardPanelImmediate(){
        moviePanelOpened = false;
        Panel_MovieReward.SetActive(false);
        clickGuardObj.SetActive(false);
        clickGuard.onClick = null;
    }

    /// <summary>
    /// Subscribes the four video events once per lifetime of this object, fades the BGM volume to 0
    /// over one second, then asks Chartboost for the rewarded video.
    /// </summary>
    public void StartMovieReward(){
        // イベント情報がまだ無かったら、リスナーに追加
        if(!rewardVideoEventInited){
            Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
            Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
            Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
            Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
            rewardVideoEventInited = true;
        }

        iTween.AudioTo(bgmGameObject, 0f, 1f, 1f);
        Chartboost.showRewardedVideo(CBLocation.MainMenu);
    }

    bool rewardVideoEventInited;
    /// <summary>
    /// Restores the BGM volume, closes the offer and grants coins equal to the reward value the SDK
    /// reports.
    /// </summary>
    void didCompleteRewardedVideo(CBLocation location, int reward) {
        iTween.AudioTo(bgmGameObject, 1f, 1f, 1f);
        CloseMovieRewardPanel();
        Soomla.Store.StoreInventory.GiveItem("currency_my_coin", reward);

        // パラメータのトラッキング
        string eventName = "ChartBoost complete";
        var eParam = new Dictionary<string, object>();
        eParam.Add("location", location.ToString());
        eParam.Add("reward", reward);
        Utils.SendCustomEventToAnalytics(eventName, eParam);
    }
    void didDismissRewardedVideo(CBLocation location) {
        iTween.AudioTo(bgmGameObject, 1f, 1f, 1f);
        CloseMovieRewardPanel();
    }
    void didCloseRewardedVideo(CBLocation location) {
        iTween.AudioTo(bgmGameObject, 1f, 1f, 1f);
        CloseMovieRewardPanel();
    }
    /// <summary>
    /// Closes the offer at once and shows the network error dialog in place of the SDK's error.
    /// </summary>
    void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error) {
Debug.Log(string.Format("didFailToLoadRewardedVideo: {0} at location {1}", error, location));

        // パラメータのトラッキング
        string eventName = "ChartBoost fail to load";
        var eParam = new Dictionary<string, object>();
        eParam.Add("location", location.ToString());
        eParam.Add("error", error.ToString());
        Utils.SendCustomEventToAnalytics(eventName, eParam);

        iTween.AudioTo(bgmGameObject, 1f, 1f, 1f);
        CloseMovieRewardPanelImmediate();

        // エラー文言をネットワークエラー文言で上書き
        OpenNetworkErrorPanel();
    }



    bool       serialKeyPanelInited;
    GameObject Panel_SerialKey;
    Text       serialKeyText;
    Text       serialKeyResultText;
    InputField serialKeyIF;
    CanvasGroup serialKeyCG;

    /// <summary>
    /// Built once in OpenSerialKeyPanel from the three embedded serial lists, in boost order.
    /// </summary>
    List<List<string>> serialSet;

    /// <summary>
    /// Component lookups run on the first open only; the texts and the input are reset on every
    /// open.
    /// </summary>
    public void OpenSerialKeyPanel(){
        if(!CheckNetwork()) return;

        if(!serialKeyPanelInited){
            Panel_SerialKey       = Find("FrontCanvas/Panel_SerialKey");
            serialKeyText         = Find("FrontCanvas/Panel_SerialKey/Text"       ).GetComponent<Text>();
            serialKeyResultText   = Find("FrontCanvas/Panel_SerialKey/Text_result").GetComponent<Text>();
            serialKeyIF           = Find("FrontCanvas/Panel_SerialKey/InputField" ).GetComponent<InputField>();
            serialSet = new List<List<string>>(){item1Serials, item2Serials, item3Serials};
            serialKeyCG = Panel_SerialKey.GetComponent<CanvasGroup>();

            serialKeyPanelInited = true;
        }

        Find("FrontCanvas/Panel_SerialKey/Button_submit/Text").GetComponent<Text>().text = i18n.Get<string>( "receive");
        Find("FrontCanvas/Panel_SerialKey/Button_close/Text" ).GetComponent<Text>().text = i18n.Get<string>( "close");

        serialKeyText.text       = i18n.Get<string>( "serialInput");
        serialKeyResultText.text = string.Empty;
        serialKeyIF.text         = string.Empty;

        serialKeyCG.alpha = 0;
        Panel_SerialKey.SetActive(true);

        SetTween(dialogFadeSpeed, progress =>{
            serialKeyCG.alpha = progress;
        }, null, iTween.EaseType.easeInOutCirc);
    }

    /// <summary>
    /// Checks in order: empty input, an already used code, the embedded lists by plain text, then
    /// the downloaded coin and item hashes. The first match grants the reward, records the raw
    /// input as used and saves.
    /// </summary>
    public void GetBySerialKey(){
        if(serialKeyIF.text == string.Empty){
            serialKeyResultText.text = i18n.Get<string>("serialNoInputError");
            return;
        }

        // 既に埋め込み、ダウンロードデータで受け取っているものを確認する。
        if(saveData.usedSerials.Contains(serialKeyIF.text)){
            serialKeyResultText.text = i18n.Get<string>("serialAlreadyUsed");
            return;
        }

        // アプリ中に埋め込みで用意されているもののみ走査して対応
        for(int i=1; i<=3; i++){
            var set = serialSet[i-1];
            if(set.Contains(serialKeyIF.text)){
                serialKeyResultText.text = i18n.Get<string>("serialGet").Replace("[itemname]", i18n.Get<string>("boostItemTitle"+i));
                saveData.usedSerials.Add(serialKeyIF.text);
                StoreInventory.GiveItem("boost"+i, 1);
                Save();
                return;
            }
        }

        // （外部のみ）入力値のハッシュを大文字にして照合する
        var serialHashUpper = Utils.GetSHA256String(serialKeyIF.text).ToUpper();

        // 外部のものを探す
        foreach(var serial in remoteCoinSerials){
            // Remote keys are compared with the upper-cased hash of the input, never with the
            // input itself.
            if(serial.Key == serialHashUpper){
                serialKeyResultText.text = i18n.Get<string>("serialGetCoin").Replace("[coincount]", serial.Value.ToString());
                saveData.usedSerials.Add(serialKeyIF.text);
                StoreInventory.GiveItem("currency_my_coin", serial.Value);
                Save();
                return;
            }
        }
        foreach(var serial in remoteItemSerials){
            if(serial.Key == serialHashUpper){
                // The stored value is boost1 to boost3, so the character at index 5 is the item
                // number; "boost2" gives 2.
                int i = int.Parse(serial.Value.Substring(5,1));
                serialKeyResultText.text = i18n.Get<string>("serialGet").Replace("[itemname]", i18n.Get<string>("boostItemTitle"+i));
                saveData.usedSerials.Add(serialKeyIF.text);
                StoreInventory.GiveItem(serial.Value, 1);
                Save();
                return;
            }
        }


        serialKeyResultText.text = i18n.Get<string>("serialNotMatchError");
    }

    public void CloseSerialKeyPanel(){
        SetTween(dialogFadeSpeed, progress =>{
            serialKeyCG.alpha = 1-progress;
        }, ()=>{
            Panel_SerialKey.SetActive(false);
        }, iTween.EaseType.easeInOutCirc);
    }

    /// <summary>
    /// Shows the network error dialog and returns false when Unity reports no reachability; any
    /// Wi-Fi or carrier connection counts as available.
    /// </summary>
    public bool CheckNetwork(){
        if(!IsNetworkAvairable()){
            OpenNetworkErrorPanel();
            return false;
        }
        return true;
    }

    private bool IsNetworkAvairable(){
        NetworkReachability reach = Application.internetReachability;
        if(reach != NetworkReachability.NotReachable){
            // Wifi or Carriier
        }
        else{
            // Network unreachable
            return false;
        }

        return true;
    }

    // ローカライズと初期化
    Text       networkErrorText;
    CanvasGroup networkErrorPanelCG;
    /// <summary>
    /// The localized texts are set only on the first call; a null networkErrorPanelCG marks that
    /// call. Needs i18n to exist.
    /// </summary>
    public void OpenNetworkErrorPanel(){
        if(networkErrorPanelCG == null){
            Find<Text>("FrontCanvas/Panel_NetworkError/Text").text = i18n.Get<string>( "network_error_message");
            Find<Text>("FrontCanvas/Panel_NetworkError/Button_close/Text").text = i18n.Get<string>( "close");

            networkErrorPanelCG = Panel_NetworkError.GetComponent<CanvasGroup>();
        }

        networkErrorPanelCG.alpha = 0;
        Panel_NetworkError.SetActive(true);

        SetTween(dialogFadeSpeed, progress =>{
            networkErrorPanelCG.alpha = progress;
        }, null, iTween.EaseType.easeInOutCirc);

    }

    public void CloseNetworkErrorPanel(){
        SetTween(dialogFadeSpeed, progress =>{
            networkErrorPanelCG.alpha = 1-progress;
        }, ()=>{
            Panel_NetworkError.SetActive(false);
        }, iTween.EaseType.easeInOutCirc);
    }

    /// <summary>
    /// Waits until the end of the current frame before restarting the game.
    /// </summary>
    IEnumerator TurnToFirstGameStatusOnNextFrame(){
        yield return new WaitForEndOfFrame();
        TurnToFirstGameStatus();
    }

    /// <summary>
    /// Resets the save and visuals first, then replays the first mutant's intro with a fade-in and
    /// returns to the main screen when it ends.
    /// </summary>
    public void TurnToFirstGameStatus(){
        ResetGameStateOnly();
        Action onFinishLevelup = () => {
            state = State.mainScreenImmediate;
        };

        // State.libraryScreen
        StartStageEffects(mutantLevels[0], true, onFinishLevelup);
    }

    /// <summary>
    /// Restores the original final form if the alternative was chosen, clears the save, forces
    /// level to be recomputed, reloads level-1 visuals, refreshes the UI, disables every chara and
    /// saves.
    /// </summary>
    private void ResetGameStateOnly(){
        if(saveData.lastAlternativeMutantSelected){
            // Done before saveData.Reset so the flag is still readable here.
            mutantLevels[mutantLevels.Count-1] = lastAlternativeMutantPrev;
        }
        saveData.Reset();
        // Forces the level getter to recompute for the reset experience.
        _lastCheckExperience = -1;

        updateMutantAndCharaLevel(1);
        // Adds nothing and only refreshes the gauge and texts.
        UpExperience(0);

        foreach(var chara in charaManager.charas){
            // Clears each chara's last-deflate time to -1 and disables any chara that is not
            // already disabled, so none stays active after the reset.
            chara.latestDeflateUnixtime = -1;
            if(chara.state != Chara.State.disable) chara.state = Chara.State.disable;
        }

        Save();
    }
} // ---class End
