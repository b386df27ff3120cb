using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared base for game components. It provides root-based child lookup plus one timeout, one
/// iTween value tween and one overlay fade at a time.
/// </summary>
[AddComponentMenu("MyComponents/MyBehaviour")]
/// <summary>
/// よく使う処理を集めた MonoBehaviour if に1 プロジェクト 1ファイルかもう結構限界。
/// </summary>
public class MyBehaviour : MonoBehaviour {

	private Finder finder;

	/// <summary>
	/// Init Component してない時に非同期関数を処理したときの挙動が不安定。
	/// そんな時も確実に動くよう Init が済んだ時フラグで管理しておく。
	/// </summary>
	protected bool componentInited;

	//timeout と tween は1件ずつ。同時に走らせたい必要はなく、望ましくないので専用機能を持つ
	private IEnumerator timeoutCoroutine;
	protected System.Action latestTimeoutAction;

	protected System.Action iTweenOnCompleteAction;
	protected System.Action<object> iTweenOnUpdateAction;

	private GameObject whiteFadeOutObject;
	private SpriteRenderer whiteFadeOut;
	protected System.Action iTweenFadeInCompleteAction;
	protected System.Action iTweenFadeOutCompleteAction;
	private float fadeTime = 0.5f;

	/// <summary>
	/// new で実体作成後、Componentの初期化時に呼び出すような処理をフックするのに使います。
	/// 非同期通信などの直後に finder で要素を検出するような検出を使用する際に使います。
	/// </summary>
	/// 
	protected virtual void InitComponent() {
		// Idempotent. Overrides should call the base so that componentInited gets set.
		if (componentInited) {
			return;
		}

		componentInited = true;
	}
	/// <summary>
	/// The fallback root must be an active object named "Canvases", since GameObject.Find skips
	/// inactive objects.
	/// </summary>
	private void InitFinder() {
		Debug.Log ("`Canvases` search rule is Obsolute. use SetFindRoot(Transform) first.");
		SetFindRoot (GameObject.Find("Canvases").GetComponent<Transform>());
	}

	/// <summary>
	/// Find の root を指定する。
	/// 基本的に overload されていないメソッドや参照は、
	/// この指定が App 全体で一回だけするべき処理とみなされ
	/// 別の階層にある Find 対象の取得に失敗する可能性がある。
	/// </summary>
	/// <param name="tf">Tf.</param>
	protected void SetFindRoot (Transform tf) {
		// A new Finder starts with an empty component cache.
		this.finder = new Finder (tf);
	}
	/// <summary>
	/// Find の root を指定する。
	/// 基本的に overload されていないメソッドや参照は、
	/// この指定が App 全体で一回だけするべき処理とみなされ
	/// 別の階層にある Find 対象の取得に失敗する可能性がある。
	/// </summary>
	/// <param name="tPath">T path.</param>
	protected void SetFindRoot(string tPath) {
		this.finder = new Finder (tPath);
	}
	/// <summary>
	/// 指定した root より下を、GetComponentList()内の searchpath で指定された符号のように検索します。
	/// </summary>
	/// <returns>The find.</returns>
	/// <param name="path">Path.</param>
	public GameObject Find(string path) {
		// Used only when no root was set before the first lookup.
		if (this.finder == null) {
			this.InitFinder();
		}
		return finder.Find(path);
	}
	/// <summary>
	/// 指定した root より下を、GetComponentList()内の searchpath で指定された符号のように検索します。
	/// </summary>
	/// <returns>The find.</returns>
	/// <param name="path">Path.</param>
	public T Find<T>(string path) where T : Component {
		if (this.finder == null) {
			this.InitFinder();
		}
		return finder.Find<T>(path);
	}

	/// <summary>
	/// 時間を消費する系で、制限以下ならfalseで先に（例えば発射）進む、のを制御したい時に使います
	/// </summary>
	/// <returns><c>true</c> if this instance is time over limit spans latest_sec interval sec; otherwise, <c>false</c>.</returns>
	/// <param name="latestSec">Latest sec.</param>
	/// <param name="interval">Interval.</param>
	public bool IsTimeOver(float latestSec, float interval) {
		return Utils.IsTimeOver (latestSec, interval, -1f);
	}
	/// <summary>
	/// コルーチン的な待ち時間を書く
	/// 空気を読まずに起動すると、前回のタイムアウト待ちを上書きしてしまう
	/// ClearTimeout() で前の待ちを消せればいいけど、同時に走る可能性があるケースで使うならisActionTiemoutなり使う必要あり
	/// </summary>
	/// <param name="timeoutAction">Timeout action.</param>
	/// <param name="sec">Sec.</param>
	public void SetTimeout(System.Action timeoutAction, float sec) {
		// Only the newest wait is kept: an earlier one is stopped first.
		ClearTimeout ();
		this.timeoutCoroutine = TimeoutCoroutine (timeoutAction, sec);
		StartCoroutine (this.timeoutCoroutine);
	}
	public IEnumerator TimeoutCoroutine(System.Action timeoutAction, float sec) {
		// Holds the action of the most recent wait until it fires or is cleared.
		this.latestTimeoutAction = timeoutAction;
		yield return new WaitForSeconds (sec);
		if (timeoutAction != null) {
			// Cleared first, so a wait that the action sets keeps its own.
			this.latestTimeoutAction = null;
			timeoutAction ();
		}
	}
	public void ClearTimeout() {
		if (this.timeoutCoroutine != null) {
			StopCoroutine (this.timeoutCoroutine);
			this.latestTimeoutAction = null;
		}
	}


	/// <summary>
	/// iTween 完了時に呼ぶハンドラと関数 
	/// </summary>
	public void iTweenOnCompleteHandler() {
		// Throws if no action is stored. SetTween routes completion here only when onComplete is
		// given.
		this.iTweenOnCompleteAction ();
		this.iTweenOnCompleteAction = null;
		this.iTweenOnUpdateAction = null;
	}
	/// <summary>
	/// 完了のたびにコールされる。
	/// Chain なのは都度都度完了処理を改めて指定し直して使いまわす前提だから。
	/// </summary>
	public void iTweenOnCompleteChainHandler() {
		// Keeps the action, so each completion reruns it until it is replaced.
		this.iTweenOnCompleteAction ();
	}
	/// <summary>
	/// 実行中のtweenを破棄する。
	/// </summary>
	public void ClearTween() {
		// Only the value tween that SetTween started on this object is stopped.
		iTween.StopByName (this.gameObject, "SetTween");
		this.iTweenOnCompleteAction = null;
		this.iTweenOnUpdateAction = null;
	}
	/// <summary>
	/// iTween でonUpdate: value を受け取った時の機能を設定するハンドラ
	/// </summary>
	/// <param name="obj">Object.</param>
	public void iTweenOnUpdateHandler(object obj) {
		// Set by SetTween. Calling this before then throws.
		this.iTweenOnUpdateAction (obj);
	}
	/// <summary>
	/// 渡した関数を iTween Value To に渡す。
	/// 以前あった各パターン用的なものを汎用的に使えるよう整理した結果。
	/// </summary>
	/// <returns>The tween.</returns>
	/// <param name="time">Time.</param>
	/// <param name="onUpdate">On update.</param>
	/// <param name="onComplete">On complete.</param>
	/// <param name="easeType">Ease type.</param>
	protected void SetTween(float time, System.Action<float> onUpdate, System.Action onComplete = null, iTween.EaseType easeType = iTween.EaseType.linear ) {
		//onUpdate 時に特に何もしなくても iTween 的に必須だから必ずメソッドを渡している
		iTweenOnUpdateAction = (object obj) => {
			onUpdate ((float)obj);
		};

		// Always tweens from 0 to 1, and onUpdate maps the fraction. Without onComplete, any
		// stored completion action is left as it is.
		if (onComplete == null) {
			// iTween calls handlers by method name on this gameObject, so renaming them breaks the
			// tween without a compile error.
			iTween.ValueTo (this.gameObject, iTween.Hash("name", "SetTween", "from", 0f, "to", 1f, "time", time, "onupdate", "iTweenOnUpdateHandler", "easetype", easeType));
		} else {
			this.iTweenOnCompleteAction = onComplete;
			iTween.ValueTo (this.gameObject, iTween.Hash("name", "SetTween", "from", 0f, "to", 1f, "time", time, "onupdate", "iTweenOnUpdateHandler", "oncomplete", "iTweenOnCompleteHandler", "easetype", easeType));
		}
	}

	/// <summary>
	/// 白オブジェクトでフェードをする。
	/// 最前面にこのオブジェクトがないとフェードにならない。
	/// </summary>
	/// <param name="fadeoutObject">オブジェクト</param>
	protected void FadeInit(GameObject fadeoutObject) {
		this.whiteFadeOutObject = fadeoutObject;
		// The object needs a SpriteRenderer and must be drawn in front of everything to cover the
		// screen.
		this.whiteFadeOut = whiteFadeOutObject.GetComponent<SpriteRenderer>();
		whiteFadeOutObject.SetActive(true);
	}

	/// <summary>
	/// 白フェード色を指定する
	/// </summary>
	/// <returns>The fade color.</returns>
	/// <param name="cc">Cc.</param>
	protected void SetFadeColor(Color cc) {
		// Changes the tint only and keeps the current alpha.
		this.whiteFadeOut.color = new Color(cc.r, cc.g, cc.b, this.whiteFadeOut.color.a); //passalpha;
	}

	/// <summary>
	/// フェード用オブジェクトの透過度を指定した値にする
	/// </summary>
	public void OnFadeHandler(float value) {
		whiteFadeOut.color = new Color(whiteFadeOut.color.r, whiteFadeOut.color.g, whiteFadeOut.color.b, value);
	}

	/// <summary>
	/// フェードインの終了ハンドラ
	/// </summary>
	public void iTweenFadeinCompleteHandler() {
		// Cleared before running so a later fade with no callback does not repeat it, and a fade
		// that the callback starts keeps its own.
		System.Action action = iTweenFadeInCompleteAction;
		iTweenFadeInCompleteAction = null;
		if (action != null) {
			action();
		}
	}

	/// <summary>
	/// フェードアウトの終了ハンドラ
	/// </summary>
	public void OnFadeOutCompleteHandler() {
		//画面にばら撒いたフェードオブジェクトを消す
		whiteFadeOutObject.SetActive(false);

		System.Action action = iTweenFadeOutCompleteAction;
		iTweenFadeOutCompleteAction = null;
		if (action != null) {
			action();
		}
	}


	/// <summary>
	/// 白状態から通常画面にフェードをする。onComplete は終了時に何をするか。
	/// 再配置なしなので連打等々できる。
	/// 最前面にフェード用白Spriteがないと失敗する。
	/// </summary>
	/// <param name="onComplete">終了時に行うこと。</param>
	protected void FadeIn(System.Action onComplete = null) {

		// A null onComplete keeps any earlier stored action, which then runs when this fade ends.
		if (onComplete != null)
			iTweenFadeInCompleteAction = onComplete;

		whiteFadeOutObject.SetActive(true);
		// Alpha goes from 0 to 1, so the overlay ends opaque and stays active.
		iTween.ValueTo (this.gameObject, iTween.Hash("from", 0f, "to", 1f, "time", fadeTime, "onupdate", "OnFadeHandler", "oncomplete", "iTweenFadeinCompleteHandler"));
	}
	/// <summary>
	/// 白状態から通常画面にフェードをする。FadeIn の即時移行バージョン。
	/// </summary>
	protected void FadeInImmediate() {
		whiteFadeOutObject.SetActive(true);
		OnFadeHandler(1);
	}

	/// <summary>
	/// 通常画面から白状態にフェードをする。onComplete は終了時に何をするか。
	/// </summary>
	/// <param name="onComplete">終了時に行うこと</param>
	protected void FadeOut(System.Action onComplete = null) {

		if (onComplete != null)
			iTweenFadeOutCompleteAction = onComplete;

		// Alpha goes from 1 to 0, and the handler then deactivates the overlay. Nothing activates
		// it here, so it must already be active.
		iTween.ValueTo (this.gameObject, iTween.Hash("from", 1f, "to", 0f, "time", fadeTime, "onupdate", "OnFadeHandler", "oncomplete", "OnFadeOutCompleteHandler"));
	}

}
