/*
 * Shows a loading dialog whose icon turns in -45 degree steps, driven by a coroutine that restarts
 * itself while loadingIconAnimating is true. Open activates the object, optionally adds a cancel
 * button and a timeout, restarts the spin and fades the MyPanel in. Close and CloseImmediate stop
 * the spin and deactivate the object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// NOTE: how to use
//
//		var panelNowLoading = MyPanel.FindAndOpenTypeChildEl( "PanelNowLoading", this.panels, this.transform );
//		panelNowLoading.panel.Find("LoadingText").text = i18nLoadingText.GetCurrentLangDefaultText();
//		yield return new WaitForSeconds ( 0.01f );

[RequireComponent(typeof(MyPanel))]
public class PanelNowLoading : MonoBehaviour {
  private bool componentInited = false;
  private Finder finder;

  public float fadeSpeed = 1.0f;
  /// <summary>
  /// Delay between icon steps. At 0.09 seconds, eight -45 degree steps make one full turn in about
  /// 0.72 seconds.
  /// </summary>
  public float rotateIntervalSec = 0.09f;

  private GameObject loadingIconObj;
  private bool loadingIconAnimating = false;

  //デフォルトはタイムアウトなし(-1)
  private float timeoutSec = -1;
  private System.Action timeoutAction;

  /// <summary>
  /// Time.time of the latest Open; timeoutSec is measured from this point.
  /// </summary>
  private float openSec =-1;

  private MyPanel panel;

  // Use this for initialization
  void Start () {
    if ( !componentInited ) {
      InitComponent();
    }
  }

  private void InitComponent() {
    if ( componentInited ) {
      return;
    }

    finder = new Finder( this.transform );
    panel = GetComponent<MyPanel>();

    loadingIconObj = finder.Find( "loadingicon" );
  }

  public void Open() {
    if ( !componentInited ) {
      InitComponent();
    }

    Open(null);
  }

  // args
  //
  //	cancelAction:渡された処理を実行しつつ、パネルを閉じるボタンをつける。nullなら、閉じるボタンが表示されない。
  //	* 例外で閉じれなくなることがあるので、励行
  //	timeoutSec:何秒後にキャンセルさせるか、-1でタイムアウトなし
  //	timeoutAction:キャンセル時に実行する処理
  public void Open( System.Action cancelAction, float timeoutSec=-1, System.Action timeoutAction=null) {
    this.timeoutSec = timeoutSec;
    this.timeoutAction = timeoutAction;

    openSec = Time.time;

    if ( !componentInited ) {
      InitComponent();
    }

    gameObject.SetActive( true );
    

    if ( !panel.inited ) {
      panel.fadeSpeed = fadeSpeed;
      panel.SetInitAction( () => {
        Button cancelButton = panel.Find<Button>("Button_cancel");
        // The button is shown only when a cancel action is given. Its click stops the spin, closes
        // the panel, and then runs the action.
        cancelButton.gameObject.SetActive( cancelAction != null );
        if ( cancelAction != null ) {
          cancelButton.onClick.AddListener( () => {
            loadingIconAnimating = false;
            panel.Close( null );
            cancelAction();
          });
        }
      });
    }

	  StopAllCoroutines();	// one rotation chain, even when opened again while open
	  loadingIconAnimating = true;
	  StartCoroutine(NowLoadingAnimation());

    panel.Open();
  }

  /// <summary>
  /// Each tick checks the timeout before waiting, so timeoutAction fires on the first tick after
  /// openSec plus timeoutSec has passed. For example, timeoutSec 5 fires about 5.0 to 5.09 seconds
  /// after Open. The timeout ends the spin chain but does not itself close the panel.
  /// </summary>
  private IEnumerator NowLoadingAnimation() {
    //タイムアウトチェック
    if ( ( timeoutSec != -1 )&&( timeoutAction != null )&&( openSec + timeoutSec < Time.time ) ) {
      timeoutAction();
      yield break;
    }
  
    yield return new WaitForSeconds( rotateIntervalSec );

    loadingIconObj.transform.Rotate( 0,0, -45 );

	  if ( loadingIconAnimating ) {
	    StartCoroutine( NowLoadingAnimation() );
	  }
  }

  public void Close() {
    if ( !componentInited ) {
      InitComponent();
    }

    // The icon keeps turning during the fade-out and only stops in the close callback.
    panel.Close(() => {
      loadingIconAnimating = false;
      gameObject.SetActive(false);
    });
  }

  public void CloseImmediate() {
    if ( !componentInited ) {
      InitComponent();
    }

    panel.CloseImmediate();
    loadingIconAnimating = false;
    gameObject.SetActive(false);
  }
}
