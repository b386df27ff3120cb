/*
 * Grants the daily login bonus and shows what was given. CheckLoginBonus asks the sibling
 * LoginBonus component for the rewards due, based on the saved streak and the last rewarded date.
 * When rewards are due, it stores the new streak and today's date in mainController.saveData,
 * gives each item through StoreInventory, and saves. Only after that does it fill in the MyPanel
 * dialog with one line per reward and open it. Both components are looked up on the first call.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(LoginBonus))]
[RequireComponent(typeof(MyPanel))]
public class PanelLoginBonus : MonoBehaviour {
  private bool componentInited = false;
  /// <summary>
  /// Inspector switch for testing. When it is on, the first check resets the saved streak to 1 and
  /// the last reward date to yesterday, so a bonus can be tested again. debugRewarded limits this
  /// to one time.
  /// </summary>
  public bool debugRewarding = false;
  private bool debugRewarded = false;
  
  private LoginBonus loginBonus = null;
  private MyPanel panel = null;
  public MainController mainController = null;

  [Conditional("LOCAL_DEBUG")]
  public static void LOG( string str, string prefix="PanelLoginBonus: " ) {
    Debug.Log( prefix + str );
  }

  private void InitComponent() {
    if ( componentInited ) {
      return;
    }
    componentInited = true;

    panel = GetComponent<MyPanel>();
    loginBonus = GetComponent<LoginBonus>();
  }

  public void CheckLoginBonus( SaveDataManager saveDataManager ) {
    if ( !componentInited ) {
      InitComponent();
    }

    // While the bonus dialog is open, the call returns before checking anything, so no second
    // grant starts behind it.
    if ( panel.isOpen ) {
      return;
    }

    if ( debugRewarding && !debugRewarded ) {
      debugRewarded = true;
      mainController.saveData.dailyBonusContinuousDays.intvalue = 1;
      mainController.saveData.dailyBonusLastRewardedYmdInt.intvalue = LoginBonus.GetYesterdayYmdInt();
    }
    LoginBonus.ResultSet resultSet = loginBonus.GetRewards( mainController.saveData.dailyBonusContinuousDays.intvalue, mainController.saveData.dailyBonusLastRewardedYmdInt.intvalue );

    switch ( resultSet.resultType ) {
      case LoginBonus.ResultType.AlreadyRewarded:
        // NOP
        break;
      case LoginBonus.ResultType.RewardingNow: {
        // A RewardingNow result with an empty reward list throws before any save data is changed.
        if ( resultSet.rewards.Count == 0 ) {
          throw new UnityException( "no reward data Rewarding..." + resultSet.Dump() );
        }
        // The streak and date are written before the items are given, and all of it is persisted
        // by the single Save below.
        mainController.saveData.dailyBonusContinuousDays.intvalue = resultSet.nextContinuousDays;
        mainController.saveData.dailyBonusLastRewardedYmdInt.intvalue = LoginBonus.GetTodayYmdInt();
        // Stays false when every reward is NoItem or of an unknown type. In that case the date is
        // still advanced and saved, but no dialog opens.
        bool rewardedCheck = false;
        foreach ( LoginBonusDef.Reward reward in resultSet.rewards ) {
          switch ( reward.itemType ) {
            case LoginBonusDef.ItemType.NoItem:
              break;
            case LoginBonusDef.ItemType.Coin:
              rewardedCheck = true;
              Soomla.Store.StoreInventory.GiveItem( MyIAPItem.MYCOIN_ITEM_ID, reward.amount );
              break;
            case LoginBonusDef.ItemType.Boost1:
              rewardedCheck = true;
              Soomla.Store.StoreInventory.GiveItem( MyIAPItem.ITEM_ID_BOOST1, reward.amount );
              break;
            case LoginBonusDef.ItemType.Boost2:
              rewardedCheck = true;
              Soomla.Store.StoreInventory.GiveItem( MyIAPItem.ITEM_ID_BOOST2, reward.amount );
              break;
            case LoginBonusDef.ItemType.Boost3:
              rewardedCheck = true;
              Soomla.Store.StoreInventory.GiveItem( MyIAPItem.ITEM_ID_BOOST3, reward.amount );
              break;
            default:
              LOG( "Undefined LoginBonus item type: " + reward.itemType.ToString() );
              break;
          }
        }

        saveDataManager.Save();

        if ( rewardedCheck ) {
          OpenLoginBonusPanel( resultSet );
        }
      }
        break;
      // A Backdated result changes neither the save data nor the inventory; it only logs in
      // LOCAL_DEBUG builds.
      case LoginBonus.ResultType.Backdated:
        LOG( "Error LoginBonus type(Backdated)" );
        // NOP
        break;
      default:
        LOG( "Undefined LoginBonus result type: " + resultSet.resultType.ToString() );
        break;
    }
  }

  private void OpenLoginBonusPanel( LoginBonus.ResultSet resultSet ) {
    // Fade speed and the init action are set only while panel.inited is false. The init action
    // hooks Button_OK so that it closes the panel.
    if ( !panel.inited ) {
      panel.fadeSpeed = mainController.dialogFadeSpeed;
      panel.SetInitAction( () => {
        Utils.AddEvent( panel.Find( "Button_OK" ), UnityEngine.EventSystems.EventTriggerType.PointerClick, (ev) => {
          panel.Close(() => {
          });
        });
      });
    }
    StringBuilder sb = new StringBuilder();
    sb.Append( panel.Find<i18nText>("back/Text/i18nBonusTitle").GetCurrentLangDefaultText() );
    sb.Append( '\n' );

    string dailyLineStr = panel.Find<i18nText>("back/Text/i18nDailyLine").GetCurrentLangDefaultText();
    string DOWRewardStr = panel.Find<i18nText>("back/Text/i18nDOWReward").GetCurrentLangDefaultText();
    foreach ( LoginBonusDef.Reward reward in resultSet.rewards ) {
      switch ( reward.rewardType ) {
        case LoginBonusDef.RewardType.ContinuousDaily:
          // Placeholders are filled by plain replacement. For example, a template "Day [day]:
          // [type] x[amount]" with nextContinuousDays 3, a Coin reward and amount 50 gives "Day 3:
          // ", then the coin name, then " x50".
          sb.Append( dailyLineStr.Replace( "[day]", resultSet.nextContinuousDays.ToString() ).Replace( "[type]", GetItemNameByOldi18n( reward.itemType ) ).Replace( "[amount]", reward.amount.ToString() ) );
          sb.Append( '\n' );
          break;
        case LoginBonusDef.RewardType.DayOfWeek:
          sb.Append( DOWRewardStr.Replace( "[type]", GetItemNameByOldi18n( reward.itemType ) ).Replace( "[amount]", reward.amount.ToString() ) );
          sb.Append( '\n' );
          break;
        default:
          // A reward type other than these two throws here, after the items were already given and
          // saved.
          throw new UnityException( "undefined login reward type : " + reward.rewardType.ToString() );
      }
    }

    panel.Find<Text>("back/Text").text = sb.ToString();

    panel.Open();
  }

  private string GetItemNameByOldi18n( LoginBonusDef.ItemType type ) {
    switch ( type ) {
      case LoginBonusDef.ItemType.Coin:
        return mainController.i18n.Get<string>("coin");
      case LoginBonusDef.ItemType.Boost1:
        return mainController.i18n.Get<string>("boost1");
      case LoginBonusDef.ItemType.Boost2:
        return mainController.i18n.Get<string>("boost2");
      case LoginBonusDef.ItemType.Boost3:
        return mainController.i18n.Get<string>("boost3");
      // NoItem, and any other type not listed, returns the literal text "undefined".
      default:
        return "undefined";
    }
  }
}
