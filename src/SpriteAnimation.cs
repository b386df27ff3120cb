/*
 * Frame animation that shows each sprite by setting the attached SpriteRenderer's sprite. The
 * renderer is fetched in Awake before playOnAwake starts playback, and disabling the object stops
 * playback.
 */
using UnityEngine;

/// <summary>
/// SpriteRenderer座標専用アニメーションクラス
/// 
/// フレームごとのスプライト更新処理を継承したクラス
/// 
/// SpriteRendererのsprite変数更新処理を実装
/// 
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
[AddComponentMenu("MyComponents/SpriteAnimation")]
public class SpriteAnimation : FrameAnimationUpdater
{
	[HideInInspector] public SpriteRenderer sprRenderer;

	void Awake ()
	{
		sprRenderer = GetComponent<SpriteRenderer> ();
		
		if (playOnAwake) {
			Play ();
		}
	}

	void OnDisable ()
	{
		Stop ();
	}

	public override void Updater (Sprite sprite)
	{
		sprRenderer.sprite = sprite;
	}
}
