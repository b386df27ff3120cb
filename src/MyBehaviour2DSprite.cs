/*
 * Adds sprite-frame animation and renderer shortcuts to MyBehaviour. SetSpriteAnimation stores a
 * list of sprites and shows its first one at once. The owner then calls UpdateSpriteAnimation with
 * a frame count each frame, and every animDurationFrame frames the index advances and wraps over
 * the list. Setting sprite directly stops both the SpriteAnimation component and this frame loop.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 2D のアニメーションと座標を扱うスクリプト
/// </summary>
[AddComponentMenu("MyComponents/MyBehaviour2DSprite")]
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(SpriteAnimation))]
public class MyBehaviour2DSprite : MyBehaviour {
	private SpriteRenderer _renderer;
	private SpriteAnimation _anim;
	private List<Sprite> _currentAnimation;
	/// <summary>
	/// Grows without limit; the modulo in UpdateSpriteAnimationSub maps it onto the current list.
	/// </summary>
	private int animFrame;
	private int animDurationFrame = 20;

	/// <summary>
	/// 現在のスプライト
	/// </summary>
	/// <value>スプライト</value>
	public Sprite sprite {
		get { return this.spriteRenderer.sprite; }
		set {
			// Stops the SpriteAnimation component and clears the frame list, so
			// UpdateSpriteAnimation no longer replaces the assigned sprite.
			anim.Stop();
			this.StopSpriteAnimation();
			this.spriteRenderer.sprite = value;
		}
	}
	/// <summary>
	/// SpriteRenderer
	/// </summary>
	/// <value>The sprite renderer.</value>
	public SpriteRenderer spriteRenderer {
		// Fetched once and cached; the setter can swap in a different renderer.
		get { return _renderer ?? (_renderer = this.gameObject.GetComponent<SpriteRenderer>()); }
		set { _renderer = value; }
	}

	/// <summary>
	/// SpriteAnimation
	/// </summary>
	/// <value>The sprite animation.</value>
	public SpriteAnimation spriteAnimation {
		get { return _anim ?? (_anim = this.gameObject.GetComponent<SpriteAnimation>()); }
	}

	public SpriteAnimation anim {
		get { return this.spriteAnimation; }
	}

	public bool visible {
		get { return this.spriteRenderer.enabled; }
		set { this.spriteRenderer.enabled = value;}
	}
	public string sortingLayer {
		get { return this.spriteRenderer.sortingLayerName; }
		set { this.spriteRenderer.sortingLayerName = value; }
	}
	public int sortingOrder {
		get { return this.spriteRenderer.sortingOrder; }
		set { this.spriteRenderer.sortingOrder = value; }
	}

	/// <summary>
	/// テスト用。AnimationFrame を取得したりする。
	/// </summary>
	/// <returns>アニメーション</returns>
	public int TestGetAnimDurationFrame() {
		return this.animDurationFrame;
	}

	/// <summary>
	/// フレーム数を指定し、アニメーションの表示間隔を指定する
	/// </summary>
	/// <param name="frame">Frame.</param>
	public void SetSpriteAnimationIntervalFrame(int frame) {
		this.animDurationFrame = frame;
	}

	/// <summary>
	/// 秒数を指定し、アニメーションの表示間隔を指定する
	/// </summary>
	/// <param name="sec">Sec.</param>
	public void SetSpriteAnimationIntervalSec(float sec) {
		// Assumes 60 frames per second: 0.5 s becomes 30 frames, and anything under about 0.017 s
		// truncates to 0.
		this.animDurationFrame = (int)(sec * 60);
	}

	/// <summary>
	/// アニメーションを差し替える。
	/// ForceAnimationだから差し替えフレームは項目がアニメーションが終了しているかどうかに関わらず強制差し替え。
	/// </summary>
	/// <param name="newAnimation">アニメーションフレーム</param>
	/// <param name="frame">表示間隔のフレーム数。-1を指定した場合は変更しない。</param>
	public void SetSpriteAnimation(List<Sprite> newAnimation, int frame = -1) {
		if (frame != -1) SetSpriteAnimationIntervalFrame (frame);
		// Restarts at the first sprite and shows it at once instead of waiting for the next
		// interval.
		this.animFrame = 0;
		_currentAnimation = newAnimation;
		this.UpdateSpriteAnimationSub ();
	}

	/// <summary>
	/// キャラクタの向きアニメーション継続用
	/// CharactorDirectionHelperで向き調整した方が汎用性が高いのでそこ触る。で、direction helper を突っ込む。
	/// </summary>
	/// <param name="dh">キャラクタの向きアニメーション継続用</param>
	public void SetSpriteAnimation(CharactorDirectionHelper dh) {
		this.SetSpriteAnimation (dh.GetCurrentAnimation(), dh.animationFrame);
	}
	/// <summary>
	/// フレームに基づいて2Dスプライトアニメーションの継続更新をする
	/// MonoBehviourのUpdateに毎フレーム渡すことを想定している
	/// </summary>
	/// <param name="_framecount">フレームカウント</param>
	public void UpdateSpriteAnimation(int _framecount) {
		// With the default 20, frame counts 20, 40 and 60 advance the animation. animDurationFrame
		// must not be 0, because it is the modulo divisor here.
		if (this._currentAnimation != null && _framecount % this.animDurationFrame == 0) {
			this.animFrame++;
			this.UpdateSpriteAnimationSub();
		}
	}

	private void UpdateSpriteAnimationSub() {
		// With three sprites, animFrame 4 shows index 1.
		this.spriteRenderer.sprite = this._currentAnimation[this.animFrame % this._currentAnimation.Count];
	}

	public void StopSpriteAnimation() {
		this._currentAnimation = null;
	}

}
