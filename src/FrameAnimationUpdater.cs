/*
 * Makes Updater abstract, so every concrete animation must say how a sprite is shown.
 */
using UnityEngine;

/// <summary>
/// スプライトアニメーション基底クラス
/// 
/// ゲームオブジェクト参照を保持しないクラス。継承して使われる前提。Updaterを継承して、スプライトの描画更新処理を実装し、使う。
/// 
/// </summary>
public abstract class FrameAnimationUpdater : FrameAnimationBase
{
	public override abstract void Updater (Sprite sprite);
}
