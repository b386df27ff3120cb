/*
 * Adds position properties to the sprite behaviour. x, y and pos read and write the
 * RectTransform's anchored position, while z uses the local position because the anchored position
 * has no depth.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[AddComponentMenu("MyComponents/MyBehaviour2DSpriteWithRectTransform")]
[RequireComponent(typeof(SpriteRenderer))]
public class MyBehaviour2DSpriteWithRectTransform : MyBehaviour2DSprite {

	private RectTransform _rtf;
	public RectTransform rtf {
		get { return this._rtf ?? (this._rtf = this.gameObject.GetComponent<RectTransform>()); }
	}
	
	/// <summary>
	/// x座標
	/// </summary>
	/// <value>The x.</value>
	public float x {
		get { return this.rtf.anchoredPosition.x; }
		// Vector2 is a value type, so the whole anchoredPosition is reassigned with one coordinate
		// changed; y and z follow the same pattern.
		set { this.rtf.anchoredPosition = new Vector2(value, this.rtf.anchoredPosition.y); }
	}
	/// <summary>
	/// y座標
	/// </summary>
	/// <value>The y.</value>
	public float y {
		get { return this.rtf.anchoredPosition.y; }
		set { 
			this.rtf.anchoredPosition = new Vector2(this.rtf.anchoredPosition.x, value);
		}
	}
	
	/// <summary>
	/// z座標
	/// </summary>
	/// <value>The z.</value>
	public float z {
		get { return this.transform.localPosition.z; }
		set { this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, value); }
	}
	
	/// <summary>
	/// x,y 座標を同時に操作したい時に
	/// </summary>
	/// <value>The position.</value>
	public Vector2 pos {
		get { return this.rtf.anchoredPosition; }
		set { this.rtf.anchoredPosition = value; }
	}
}
