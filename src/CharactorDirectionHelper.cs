/*
 * Tracks a character's facing (up, down, left or right) and picks the sprite list to play for it,
 * borrowing a left or right list when a facing has no sprites of its own. Builder and the
 * Set*Sprites methods fill the lists in a chain; the left and right setters clear their mirror
 * flag and re-run the direction setter so mirrored stays in step. CheckDirection turns an angle or
 * a pair of positions into a facing, and SetDirection sets one directly. GetCurrentAnimation then
 * returns the list for the current facing, and mirrored tells the caller whether that list is
 * another side's. latestIsLeft remembers the last horizontal side so up and down can fall back to
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Text;

/// <summary>
/// キャラクターの向きアニメーションヘルパー
/// 　前後左右の向きに対応するアニメーション制御・管理補助を行うためのヘルパークラス
/// 
/// </summary>
public class CharactorDirectionHelper
{
	/// <summary>
	/// Writing this field directly skips the setter, so mirrored is not recomputed.
	/// </summary>
	public Direction _direction = Direction.Undefined;

	public Direction direction {
		get{
			return _direction;
		}

		// Up or down with a null or empty list falls back to the side in latestIsLeft. For
		// example, with up empty, latestIsLeft true and leftIsRightMirror true, mirrored becomes
		// true and GetCurrentAnimation returns the right list.
		private set{
			_direction = value;
			mirrored = false;

			// && binds tighter than ||, so this reads as (Up with no up sprites) or (Down with no
			// down sprites).
			if(value == Direction.Up && (up == null || 0 == up.Count) || value == Direction.Down && (down == null || 0 == down.Count)){
				if(latestIsLeft && leftIsRightMirror){
					mirrored = true;
				}
				if(!latestIsLeft && rightIsLeftMirror){
					mirrored = true;
				}
			}else{
				if(value == Direction.Left && leftIsRightMirror){
					mirrored = true;
				}
				if(value == Direction.Right && rightIsLeftMirror){
					mirrored = true;
				}
			}
		}
	}

	/// <summary>
	/// Last angle stored by GetDegree, in degrees from -180 to 180.
	/// </summary>
	public float latestDegree = 0;
	public bool latestIsLeft = true;
	public bool mirrored = false;

	public int animationFrame = -1;
	//	最後に向いた方向を覚えておく必要がある。
	//	上下方向は基本左右で代用するので、どちらを向いたか、を覚える。イコール左右方向は常に保持しておく必要がある。

	// 左右向きアニメーション
	private List<Sprite> left = null;
	private bool leftIsRightMirror = false;	// left向きのアニメーションが無いとき、right向きのアニメーションを反転させることで対応している場合なら
	private List<Sprite> right = null;
	/// <summary>
	/// Same as leftIsRightMirror, but for the right side borrowing the left list.
	/// </summary>
	private bool rightIsLeftMirror = false;
	
	// 上下向きアニメーション
	private List<Sprite> up = null;
	private List<Sprite> down = null;
	
	public CharactorDirectionHelper ()
	{
		// Random.Range with int arguments excludes the upper bound, so this gives 0 or 1 and each
		// side is equally likely.
		direction = (Random.Range (0, 2) == 1 ? Direction.Left : Direction.Right);
		latestIsLeft = direction == Direction.Left;
		leftIsRightMirror = true;
		rightIsLeftMirror = true;
	}

	//**************************************************
	//************** ビルダー **************************
	//**************************************************
	public static CharactorDirectionHelper Builder ()
	{
		return new CharactorDirectionHelper ();
	}
	
	/// <summary>
	/// A negative value throws. Returns this so the call can be chained.
	/// </summary>
	public CharactorDirectionHelper SetAnimationFrame (int f)
	{
		if (f < 0) {
			throw new System.Exception ("負数を設定することはできません。");
		}

		animationFrame = f;
		return this;
	}
	
	/// <summary>
	/// Each list may be set only once: null or a second call throws. Clearing leftIsRightMirror
	/// makes Left use this list instead of the right one.
	/// </summary>
	public CharactorDirectionHelper SetLeftSprites (List<Sprite> ss)
	{
		if (ss == null) {
			throw new System.Exception ("null値を設定することはできません。");
		}

		if (left != null) {
			throw new System.Exception ("左向き画像はすでに設定されています。\n設定をご確認ください");
		}
		
		leftIsRightMirror = false;
		left = ss;
		direction = direction;	// mirrored follows the new flag
		return this;
	}
	
	public CharactorDirectionHelper SetRightSprites (List<Sprite> ss)
	{
		if (ss == null) {
			throw new System.Exception ("null値を設定することはできません。");
		}

		if (right != null) {
			throw new System.Exception ("右向き画像はすでに設定されています。\n設定をご確認ください");
		}
		
		rightIsLeftMirror = false;
		right = ss;
		direction = direction;	// mirrored follows the new flag
		return this;
	}
	
	/// <summary>
	/// The up and down setters do not touch the mirror flags or mirrored. An empty list here still
	/// counts as missing in the fallback checks.
	/// </summary>
	public CharactorDirectionHelper SetUpSprites (List<Sprite> ss)
	{
		if (ss == null) {
			throw new System.Exception ("null値を設定することはできません。");
		}
		
		if (up != null) {
			throw new System.Exception ("上向き画像はすでに設定されています。\n設定をご確認ください");
		}
		
		up = ss;
		return this;
	}
	
	public CharactorDirectionHelper SetDownSprites (List<Sprite> ss)
	{
		if (ss == null) {
			throw new System.Exception ("null値を設定することはできません。");
		}

		if (down != null) {
			throw new System.Exception ("下向き画像はすでに設定されています。\n設定をご確認ください");
		}
		
		down = ss;	
		return this;
	}
	

	//**************************************************
	//**************向き角度判定計算 ********************
	//**************************************************

	public void SetDirection(Direction dir)
	{
		direction = dir;

		// The setter has set mirrored, for up and down from the last left or right facing, which
		// is kept; a new left or right facing is remembered here.
		if(direction == Direction.Left){
			latestIsLeft =true;
			if(leftIsRightMirror){
				mirrored = true;
			}
		}
		
		if(direction == Direction.Right){
			latestIsLeft =false;
			if(rightIsLeftMirror){
				mirrored = true;
			}
		}
	}

	/// <summary>
	/// Measures the angle from pos1 toward pos2, which also updates latestDegree.
	/// </summary>
	public Direction CheckDirection (Vector2 pos1, Vector2 pos2)
	{
		float degree = GetDegree (pos1, pos2);
		return CheckDirection (degree);
	}

	// 角度判定
	public Direction CheckDirection (float degree)
	{
		// Updated on every call, even when the result is Up or Down. Exactly 90 or -90 counts as
		// right. For example, 100° gives Up with latestIsLeft true, so an empty up list falls back
		// to the left side.
		latestIsLeft = (degree > 90 || degree < -90);
		
		// 45 goes to Right, 135 to Up, -135 to Left and -45 to Down. The Right test holds for
		// every number, so only NaN, for which every comparison is false, reaches the throw.
		if (degree > 45 && degree <= 135) {
			direction = Direction.Up;
		} else if (degree > 135 || degree <= -135) {
			direction = Direction.Left;
		} else if (degree > -135 && degree <= -45) {
			direction = Direction.Down;
		} else if (degree > -45 || degree <= 45) {
			direction = Direction.Right;
		} else {
			throw new System.ArgumentException ("CheckDirection : 角度判定がどの条件にも一致しませんでした。degree=" + degree);
		}
		
		return direction;
	}
	
	/// <summary>
	/// Atan2 returns 0 when pos2 is straight right and 90 when it is straight up (y up). For
	/// example, (0,0) to (0,1) gives 90, which is Up. Equal points give Atan2(0,0) = 0, which is
	/// Right.
	/// </summary>
	public float GetDegree (Vector2 pos1, Vector2 pos2)
	{
		float dx = pos2.x - pos1.x;
		float dy = pos2.y - pos1.y;
		float radian = Mathf.Atan2 (dy, dx);
		float degree = radian * Mathf.Rad2Deg;
		latestDegree = degree;
		
		return degree;
	}
	

	//**************************************************
	//*********** アニメーション更新処理 ****************
	//**************************************************
	public List<Sprite> GetCurrentAnimation ()
	{
		// When a mirror flag is set, the other side's list is returned. This is null if that list
		// was never set. Undefined can only appear after a direct write to _direction, and it
		// throws.
		switch (direction) {
		case Direction.Up:
			if (up == null || up.Count == 0) {
				return latestIsLeft ? (leftIsRightMirror ? right : left) : (rightIsLeftMirror ? left : right);
			} else {
				return up;
			}

		case Direction.Down:
			if (down == null || down.Count == 0) {
				return latestIsLeft ? (leftIsRightMirror ? right : left) : (rightIsLeftMirror ? left : right);
			} else {
				return down;
			}

		case Direction.Left:
			return leftIsRightMirror ? right : left;

		case Direction.Right:
			return rightIsLeftMirror ? left : right;

		default:
			throw new System.Exception ("想定外のDirectionでGetCurrentAnimationに来ました。" + direction.ToString ());
		}
	}

	/// <summary>
	/// Calls GetCurrentAnimation, so it throws while the direction is Undefined.
	/// </summary>
	public override string ToString(){
		var sb = new StringBuilder ();
		sb.Append ("direction=" + direction.ToString () + "\n");
		sb.Append ("mirrored?" + mirrored + "\n");
		sb.Append ("latestIsLeft?" + latestIsLeft + "\n");
		sb.Append ("currentAnimation is null?" + (GetCurrentAnimation () == null) + "\n");
		sb.Append ("up is null? " + (up == null) + "\n");
		if (up != null) {
			sb.Append ("up count= " + up.Count + "\n");
		}
		sb.Append ("down is null? " + (down == null) + "\n");
		if (down != null) {
			sb.Append ("down count= " + down.Count + "\n");
		}
		sb.Append ("left is null? " + (left == null) + "\n");
		if (left != null) {
			sb.Append ("left count= " + left.Count + "\n");
		}
		sb.Append ("leftIsRightMirror?" + leftIsRightMirror + "\n");
		sb.Append ("right is null? " + (right == null) + "\n");
		if (right != null) {
			sb.Append ("right count= " + right.Count + "\n");
		}
		sb.Append ("rightIsLeftMirror?" + rightIsLeftMirror + "\n");
		return sb.ToString ();
	}
	
	
	/// <summary>
	/// キャラクター向き
	///  Updownと左右で保持対象が違うタイプもある。例：戦場の狼の操作キャラクター
	/// </summary>
	public enum Direction
	{
		/// <summary>
		/// This is the field's default value; GetCurrentAnimation throws on it.
		/// </summary>
		Undefined	= 0,
		Up		= 1,
		Down	= 2,
		Left	= 3,
		Right	= 4,
	}
}
