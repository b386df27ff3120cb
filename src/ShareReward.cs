/*
 * Shares a screenshot and store link through SocialConnector and may grant coins for it.
 * OpenShareConfirmPanel either shares at once or, when rewards are enabled, opens the confirm
 * panel with a countdown that updates every second. Share hides the share panel for the capture
 * and posts it; if the cooldown has passed, it gives coins, records the time and saves. The shared
 * dialog is opened later, from Update, and the last share time is kept through Load and Save.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ShareReward : SaveDataManager.PartialStore {
  public ShareRewardSetting releaseSetting;
  public ShareRewardSetting debugSetting;
  private ShareRewardSetting setting;

  public MainController mainController;
  public SaveDataManager saveDataManager;

  public MyPanel confirm;
  public MyPanel shared;

  public GameObject Panel_ShareConfirm;
  public CanvasGroup sharePanelCG;
  public string ShareScreenShotFileName = "screenShot.png";
  public GameObject ConfirmPanelCloseButtonGO;
  public GameObject Panel_Shared;
  public CanvasGroup sharedPanelCG;
  public GameObject SharedPanelCloseButtonGO;
  public Text shareLeftText;
  public Text shareResultText;
  public i18nText i18nText_getReward;
  public i18nText i18nText_wait;
  public i18nText i18nText_result;
  [HideInInspector]
  public long latestShareUnixTime;
  [HideInInspector]
  public bool shareRewardedAndNotConsumed;

  /// <summary>
  /// Set by Share, then run once by the next Update after initialisation and cleared.
  /// </summary>
  private System.Action onAndroidLateSharedAction = null;
  private bool componentInited = false;

  void Update() {
    if ( componentInited && onAndroidLateSharedAction != null ) {
      onAndroidLateSharedAction();
      onAndroidLateSharedAction = null;
    }
  }

  void Start() {
    if ( !componentInited ) {
      ComponentInit();
    }
  }

  private void ComponentInit() {
    gameObject.SetActive( true );

    confirm.fadeSpeed = mainController.dialogFadeSpeed;
    confirm.SetInitAction( () => {
      Utils.AddEvent( ConfirmPanelCloseButtonGO, UnityEngine.EventSystems.EventTriggerType.PointerClick, ( ev ) => {
        confirm.Close(() => {
        });
      });
    });

    shared.fadeSpeed = mainController.dialogFadeSpeed;
    shared.SetInitAction( () => {
      shareResultText.text = i18nText_result.GetCurrentLangDefaultText().Replace("[coin]", setting.socialConnectReward.ToString() );
      Utils.AddEvent( SharedPanelCloseButtonGO, UnityEngine.EventSystems.EventTriggerType.PointerClick, ( ev ) => {
        shared.Close(() => {
        });
      });
    });

    // Without a debugSetting the release setting is used; otherwise mainController.debugMode
    // chooses between the two.
    if ( debugSetting == null ) {
      setting = releaseSetting;
    } else {
      setting = mainController.debugMode ? debugSetting : releaseSetting;
    }
    componentInited = true;
  }

  /// <summary>
  /// Throws unless ComponentInit has already run, through Start or OpenShareConfirmPanel.
  /// </summary>
  public void OnPushShare() {
    if ( !componentInited ) {
      throw new UnityException("please Component Init First! (note in japanese: OnPushShare()は、OpenShareConfirmPanel()を呼んでから呼ばれることを想定しています。初期化フローをご確認ください。)" );
    }
    StartCoroutine( Share() );
  }

  public void OpenShareConfirmPanel() {
    if ( !componentInited ) {
      ComponentInit();
    }

    if ( !mainController.CheckNetwork() ) {
      return;
    }

    // If either flag turns rewards off, the confirm panel is skipped and sharing starts directly.
    if ( !setting.enableSocialConnectorReward || !mainController.enableSocialConnectorReward ) {
      StartCoroutine( Share() );
    } else {
      StartCoroutine( SharePanelSecondUpdater() );
      confirm.Open();
    }
  }

  private bool socialConnectRewardTimed() {
    return Utils.IsTimeOverUT( latestShareUnixTime, setting.socialConnectRewardInterval );
  }

  private IEnumerator SharePanelSecondUpdater() {
    if ( socialConnectRewardTimed() ) {
      shareLeftText.text = i18nText_getReward.GetCurrentLangDefaultText().Replace("[coin]", setting.socialConnectReward.ToString() );
    } else {
      // For example, an interval of 86400 with the last share 86000 seconds ago leaves 400 seconds
      // to display.
      long secondsLeft = ( setting.socialConnectRewardInterval + latestShareUnixTime ) - Utils.GetUnixTime();
      SystemLanguage lang = Application.systemLanguage;
      if ( mainController.debugMode ) {
        lang = mainController.debugLanguage;
      }
      //"あと[left]、シェアできるようになるよ"
      shareLeftText.text = i18nText_wait.GetCurrentLangDefaultText().Replace("[left]", Utils.GetTimeHumaniseStr( (int)secondsLeft, null, lang ) );
      // The countdown restarts itself every second until the cooldown is over; then it shows the
      // reward text once and stops.
      yield return new WaitForSeconds( 1 );
      StartCoroutine( SharePanelSecondUpdater() );
    }
  }

  private IEnumerator Share() {
    // The share panel is made transparent so the capture leaves it out, and it is restored after
    // the frame ends.
    sharePanelCG.alpha = 0;
    Application.CaptureScreenshot( ShareScreenShotFileName );
    yield return new WaitForEndOfFrame();
    sharePanelCG.alpha = 1;
    string url = Utils.GetStoreLink( mainController.iOSAppAppleId, mainController.androidPackage );
    // The image path assumes the screenshot file is saved in persistentDataPath under the same
    // name.
    string texture_url = Application.persistentDataPath + "/" + ShareScreenShotFileName;
    SocialConnector.Share( mainController.mutant.shareText, url, texture_url );
    mainController.ignoreNextOnApplicationPause = true;

    //シェアできる時に報酬が得られる設定で、シェアが空いている場合
    if ( ( setting.enableSocialConnectorReward )&&( mainController.enableSocialConnectorReward )&&( socialConnectRewardTimed() ) ) {
      // The reward conditions are checked again at share time, so coins are given only if the
      // cooldown has passed. The confirm panel then closes without a fade, and the new share time
      // is recorded and saved, which starts the next cooldown.
      confirm.CloseImmediate();

      // The shared panel opens from Update rather than here. Only this path sets
      // ignoreNextOnApplicationPause back to false.
      onAndroidLateSharedAction = () => {
        mainController.ignoreNextOnApplicationPause = false;
        shared.Open();
      };

      Soomla.Store.StoreInventory.GiveItem( MyIAPItem.MYCOIN_ITEM_ID, setting.socialConnectReward );

      latestShareUnixTime = Utils.GetUnixTime();
      saveDataManager.Save();
    }
  }

  public override void Load(SaveDataManager.MyStore store) {
    latestShareUnixTime = store.GetLong( "latestShareUnixTime" );
    shareRewardedAndNotConsumed = store.GetBool( "shareRewardedAndNotConsumed" );
  }
  public override void Save(SaveDataManager.MyStore store) {
    store.Set( "latestShareUnixTime", latestShareUnixTime );
    store.Set( "shareRewardedAndNotConsumed", shareRewardedAndNotConsumed );
  }
}
