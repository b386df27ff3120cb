/*
 * Base class for stage sequences: virtual hooks that do nothing here and are overridden by each
 * sequence and called by the scene's sequence framework.
 */
using UnityEngine;

/**
 * 基盤クラス
 */
[System.Serializable]
public class StageSequence : MyBehaviour {

	/*
	 * 演出からの戻り値メソッド。シーンのSequenceClassフレームワークより呼ばれる。
	 */
	public virtual void InitView() {
		// 継承して利用する
	}
	public virtual void Play() {
		// 継承して利用する
	}
    /// <summary>
    /// In each subclass shown, the parameterless Play forwards to this overload with every flag
    /// false.
    /// </summary>
    public virtual void Play(bool hasPrev, bool hasNext, bool hasNextBGM = false) {
		// 継承して利用する
    }
    /**
     * onComplete: 演出終了時にフレームワーク側.csより渡されてくる処理。
     * フレームワーク側はこれを演出終了後のイベント設定に加えているので、
     * 演出側でこれを利用する必要がある。
     * 
     * 画面遷移は練出側から実行しても良いし、シーンのSequenceClassフレームワークを通してもよい。
     * （フレームワークでキャッチして静的スタティック変数でフレームワーク内で保持するなど）
     * 演出終了時処理はテストプレイ時間計測することを検討しているので、フレームワーク側でラップして別途追加してもいい
     */    
    public virtual void SetOnCompleteAction(System.Action<System.Action> onComplete) {}
    public virtual void AddOnCompleteAction(System.Action<System.Action> onComplete) {}
    
    /**
     * フレームワークからスキップモードかどうか尋ねるデリゲート
     */
    public virtual void SetSkipmodeChecker(System.Func<bool> checker) {}
    /**
     * 演出を強制的に終わらせます
     */
    public virtual void ForceFinish() {}
}
