using UnityEngine;
using System.Diagnostics;

[RequireComponent(typeof(SpriteRenderer))]
public class Fader : MonoBehaviour
{

	SpriteRenderer sprRenderer = null;			// アタッチ済みのSpriteRendererの参照を保持
	bool componentInited = false;				// コンポーネントの初期化が完了したかフラグ
	AudioSource bgmSource = null;				// FadeInまたはFadeOut中のBGMオーディオへの参照
	public float fadeSec = 0.5f;					// フェードインまたはアウトにかける時間（秒）
	
	System.Action iTweenFadeInCompleteAction = null;	// iTweenを使ったフェードイン完了時に実行する処理の格納庫
	System.Action iTweenFadeOutCompleteAction = null;	// iTweenを使ったフェードアウト時に実行する処理の格納庫

	// Use this for initialization
	void Start ()
	{ 
		if (!componentInited)
			InitComponent ();
	}

	// コンポーネントの初期化
	void InitComponent ()
	{
		sprRenderer = GetComponent<SpriteRenderer> ();
		
		componentInited = true;
	}

	// SpriteのRGB値を取得または設定
	public Color color {
		get {
			if (!componentInited) {
				InitComponent ();
			}
			return sprRenderer.color;
		}

		set {
			if (!componentInited) {
				InitComponent ();
			}
			// Only RGB changes here; the current alpha is kept, so fading goes through alpha
			// alone.
			sprRenderer.color = new Color (value.r, value.g, value.b, sprRenderer.color.a);
		}
	}
	
	// Spriteのアルファ値を取得または設定
	public float alpha {
		// Unlike color, alpha does not call InitComponent, so Start or another public member must
		// have run first.
		get  {
			return sprRenderer.color.a;
		}
		set {
			sprRenderer.color = new Color (sprRenderer.color.r, sprRenderer.color.g, sprRenderer.color.b, value);
		}
	}

	// フェードイン（瞬間）
	// Spriteを瞬間的に表示状態にし、BGMの再生も停止する
	public void FadeInImmediate ()
	{

		if (!componentInited) {
			InitComponent ();
		}
		
		alpha = 1;
		
		if (bgmSource != null) {
			// フェードインが未完了でフェードイン処理の中断が呼ばれたとき、bgmSourceへの参照から再生を止める
			bgmSource.volume = 0;
		}
		bgmSource = null;
		
		// FadeOutImmediate deactivates this object, so it is reactivated here and in FadeIn before
		// anything is shown.
		gameObject.SetActive (true);
	}

	// フェードアウト（瞬間）
	// Spriteを瞬間的に非表示またはBGM再生を再開させる
	public void FadeOutImmediate ()
	{
		if (!componentInited) {
			InitComponent ();
		}

		if (bgmSource != null) {
			// フェードアウトが未完了でフェードイン処理の中断が呼ばれたとき、bgmSourceへの参照から再生を復活させる
			bgmSource.volume = 1.0f;
		}
		bgmSource = null;
		
		alpha = 0;
		
		gameObject.SetActive (false);
	}

	// フェードイン（アニメーション）
	// Spriteを徐々に表示させ、再生中のBGMの音量もフェードアウトさせる
	public void FadeIn (System.Action onComplete = null, AudioSource bgmSource = null)
	{

		// フェードインアニメーション中のiTween待機を割り込ませるために標的となるGameObjectのiTweenを一旦中止する
		iTween.Stop (gameObject);

		if (!componentInited) {
			InitComponent ();
		}

		// フェードイン中にBGMを変更しようとしたとき、音量をコントロールできるようにbgmSourceに参照を保管
		if (bgmSource != null) {
			this.bgmSource = bgmSource;
		}

		// 指定があれば、フェードイン後に実行するコールバック処理を保管
		if (onComplete != null) {
			// A null onComplete keeps any callback stored earlier rather than clearing it.
			iTweenFadeInCompleteAction = onComplete;
		}
		
		gameObject.SetActive (true);

		// iTweenを使ってSpriteの表示とBGMの音量をコントロール
		// 機能の詳細は「iTween Documentation」等で検索してください
		iTween.ValueTo (gameObject, iTween.Hash ("from", 0f, "to", 1f, "time", fadeSec, "onupdate", "OnFadeHandler", "oncomplete", "iTweenFadeinCompleteHandler"));

	}

	// フェードアウト（アニメーション）
	// Spriteを徐々に非表示に、BGMも徐々に音量を復活させる
	public void FadeOut (System.Action onComplete = null, AudioSource bgmSource = null)
	{
		// FadeIn と同様、走っているフェードを止めてから始める
		iTween.Stop (gameObject);

		if (!componentInited) {
			InitComponent ();
		}

		// フェードアウト中にBGMを変更しようとしたとき、音量をコントロールできるようにbgmSourceに参照を保管
		if (bgmSource != null) {
			this.bgmSource = bgmSource;
			// Volume starts at 0 so OnFadeHandler's 1 - value ramps it up to 1 as alpha falls from
			// 1 to 0.
			bgmSource.volume = 0;
			bgmSource.Play ();
		}
		
		// 指定があれば、フェードアウト後に実行するコールバック処理を保管
		if (onComplete != null) {
			iTweenFadeOutCompleteAction = onComplete;
		}
		
		// iTweenを使ってSpriteの表示とBGMの音量をコントロール
		// 機能の詳細は「iTween Documentation」等で検索してください
		iTween.ValueTo (gameObject, iTween.Hash ("from", 1f, "to", 0f, "time", fadeSec, "onupdate", "OnFadeHandler", "oncomplete", "OnFadeOutCompleteHandler"));

	}

	// 演出中の内容を表示、再生、更新する
	// 引数'value'はiTweeの'ValueTo()'メソッドが0.0～1.0の値を送りつけてくるので、その値をそっくりパラメータに写経して使う
	public void OnFadeHandler (float value)
	{
		alpha = value;

		if (bgmSource != null) {
			// Volume mirrors alpha: alpha 0.25 gives volume 0.75.
			bgmSource.volume = 1.0f - value;
		}
	}

	/// <summary>
	/// このメソッドはiTweenから呼ばれるコールバックメソッドです。呼ぶことがないようにしてください。
	/// </summary>
	public void iTweenFadeinCompleteHandler ()
	{
		// iTween calls this by the string name given in FadeIn, so renaming it breaks completion.
		// State snaps to the end, bgmSource is dropped and the stored action is cleared before the
		// callback runs, so the callback may start a new fade with a callback of its own.
		FadeInImmediate ();
		
		System.Action action = iTweenFadeInCompleteAction;
		iTweenFadeInCompleteAction = null;	// 毎回リセット
		if (action != null) {
			action ();
		}
	}

	/// <summary>
	/// このメソッドはiTweenから呼ばれるコールバックメソッドです。呼ぶことがないようにしてください。
	/// </summary>
	public void OnFadeOutCompleteHandler ()
	{
		// Same order as the fade-in handler: final state first, then the stored action is cleared,
		// then the callback.
		FadeOutImmediate ();
		
		System.Action action = iTweenFadeOutCompleteAction;
		iTweenFadeOutCompleteAction = null; // 毎回リセット
		if (action != null) {
			action ();
		}
	}

	///<summary>
	/// 
	/// フェード演出のログ出力
	/// 
	/// </summary>
	[Conditional("LOCAL_DEBUG")]
	public static void LOG (string str, string prefix = "Fader: ")
	{
		// Calls to LOG, including their argument expressions, are compiled out unless LOCAL_DEBUG
		// is defined.
		UnityEngine.Debug.Log(prefix + str);
	}

}
