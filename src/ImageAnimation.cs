/*
 * Frame animation that shows each sprite by setting the attached Image's sprite. The Image is
 * fetched in Awake before playOnAwake starts playback, and disabling the object stops playback.
 * The alpha property changes only the Image color's alpha.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UGUI Image座標専用アニメーションクラス
/// 
/// フレームごとのスプライト更新処理を継承したクラス
/// 
/// Imageのsprite変数更新処理を実装
/// 
/// </summary>
[RequireComponent(typeof(Image))]
[AddComponentMenu("MyComponents/ImageAnimation")]
public class ImageAnimation : FrameAnimationUpdater
{
	[HideInInspector] public Image image;
	
	void Awake ()
	{
		image = GetComponent<Image> ();
		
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
		image.sprite = sprite;
	}
	
	public float alpha {
		get {
			return image.color.a;
		}
		set {
			image.color = new Color (image.color.r, image.color.g, image.color.b, value);
		}
	}
}
