/*
 * Moves each on-screen character through a state machine driven by the state setter: disable,
 * respawn, wait, walk, damage and dead. Entering a state stops running iTween animations and
 * clears any pending timeout. It then starts the next animation or timer, whose callback sets the
 * following state, so wait and walk alternate on their own. A tap makes the mutant on mc attack a
 * living character, which leads to damage and then dead, or eat a dead one, which grants
 * experience and returns it to disable for a later respawn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Positioning helpers for a sprite inside gameRectRTF: random placement, facing set by the sign of
/// the horizontal scale, and depth set by y.
/// </summary>
public class CharaBehaviour : MyBehaviour2DSpriteWithRectTransform
{
	public MainController mc;

	void Start()
	{
	}

	public Vector2 GetRandomPos()
	{
		// Picks a uniform point inside the rect, with x from rect.x to rect.x + width and y
		// likewise, in the rect's local coordinates.
		return new Vector2(UnityEngine.Random.Range(this.mc.gameRectRTF.rect.x, this.mc.gameRectRTF.rect.width + this.mc.gameRectRTF.rect.x),
													UnityEngine.Random.Range(this.mc.gameRectRTF.rect.y, this.mc.gameRectRTF.rect.height + this.mc.gameRectRTF.rect.y)
													);
	}

	public void SetRandomPos()
	{
		this.pos = this.GetRandomPos();
		// Resets z and recomputes sorting so depth matches the new y.
		this.z = 0;
		this.SetSortingOrder();
	}

	protected void SetDirection(bool isLeft)
	{
		// A positive x scale means facing left and a negative one right. Abs keeps the magnitude,
		// so a scale of -160 becomes 160 for left and stays -160 for right.
		this.rtf.localScale = new Vector3(System.Math.Abs(this.rtf.localScale.x) * (isLeft ? 1 : -1), this.rtf.localScale.y, this.rtf.localScale.z);
	}

	protected void SetDirection(Vector2 newPos)
	{
		// Faces left when the target is left of the current x; an equal x counts as right.
		this.SetDirection(newPos.x < this.pos.x ? true : false);
	}

	protected void SetSortingOrder()
	{
		// Characters lower on screen draw in front: y = -200 gives 1200 and y = 300 gives 700. The
		// cast truncates toward zero.
		this.sortingOrder = (int)(-y) + 1000;
	}

}
public class Chara : CharaBehaviour, IPointerDownHandler
{
	public bool debugmode = false;
	[HideInInspector]
	public string Name;

	public Color color = Color.white;

	#region スプライト


	public int walkAnimationDuration = 0;
	public List<Sprite> walkLeftSprites;
	public List<Sprite> walkRightSprites;
	public List<Sprite> walkUpSprites;
	public List<Sprite> walkDownSprites;

	private CharactorDirectionHelper walkDH;

	public int waitAnimationDuration = 0;
	public List<Sprite> waitLeftSprites;
	public List<Sprite> waitRightSprites;
	public List<Sprite> waitUpSprites;
	public List<Sprite> waitDownSprites;

	private CharactorDirectionHelper waitDH;

	public Sprite damageSprite;
	public bool damageSpriteNotFlip;

	public Sprite deadSprite;
	public bool deadSpriteNotFlip;

	#endregion

	public enum State
	{
		initwait, disable, respawn,
		wait, walk, damage, dead
	}

	/// <summary>
	/// Backing field; change it only through state, whose setter runs the entry actions. Its
	/// default is initwait, the first enum value.
	/// </summary>
	public State _state;
	State _preState;

	#region エサ化
	/// <summary>
	/// 最終エサ化時刻
	/// </summary>
	public long latestDeflateUnixtime = -1;
	#endregion

	public Vector2 size = new Vector2(160, 160);

	/// <summary>
	/// Entering disable here hides the character off-screen until a respawn.
	/// </summary>
	private void Start()
	{
		this.state = State.disable;
		spriteRenderer.color = color;
	}

	/// <summary>
	/// Empty left or right lists are not passed to the helpers. All lists must be non-null, since
	/// Count is read.
	/// </summary>
	private void InitDirectionHelper(Chara cb)
	{
		walkDH = CharactorDirectionHelper.Builder()
									.SetAnimationFrame(cb.walkAnimationDuration)
									.SetUpSprites(cb.walkUpSprites)
									.SetDownSprites(cb.walkDownSprites);
		if (cb.walkLeftSprites.Count != 0)
			walkDH.SetLeftSprites(cb.walkLeftSprites);
		if (cb.walkRightSprites.Count != 0)
			walkDH.SetRightSprites(cb.walkRightSprites);


		waitDH = CharactorDirectionHelper.Builder()
									.SetAnimationFrame(cb.waitAnimationDuration)
									.SetUpSprites(cb.waitUpSprites)
									.SetDownSprites(cb.waitDownSprites);
		if (cb.waitLeftSprites.Count != 0)
			waitDH.SetLeftSprites(cb.waitLeftSprites);
		if (cb.waitRightSprites.Count != 0)
			waitDH.SetRightSprites(cb.waitRightSprites);
	}

	/// <summary>
	/// Copies looks from a prefab and rebuilds both direction helpers; the current state and
	/// position are kept.
	/// </summary>
	public void SetupByPrefab(Chara cb)
	{
		this.color = cb.color;
		this.size = cb.size;
		this.InitDirectionHelper(cb);

		this.damageSprite = cb.damageSprite;
		this.damageSpriteNotFlip = cb.damageSpriteNotFlip;

		this.deadSprite = cb.deadSprite;
		this.deadSpriteNotFlip = cb.deadSpriteNotFlip;

		// Sets the scale to a positive size, which makes the character face left until the next
		// SetDirection.
		gameObject.transform.localScale = new Vector3(size.x, size.y, 1);
		spriteRenderer.color = color;
	}

	public float damageDurationSec = 0.5f;

	void Update()
	{
		// Advances the sprite animation each frame using the frame count.
		this.UpdateSpriteAnimation(Time.frameCount);
		if (this.state == State.initwait)
		{
			this.state = State.wait;
		}
	}

	/// <summary>
	/// Puts the character in wait without triggering the setter's same-state exception. When the
	/// object is inactive, the change is deferred to OnEnable through latestTimeoutAction, together
	/// with a zero-time fade to full alpha.
	/// </summary>
	public void SetWait()
	{
		if (gameObject.activeInHierarchy)
		{
				if (this.state != State.wait)
					this.state = State.wait;
		}
		else if (this.state != State.wait)
		{
			this.latestTimeoutAction = () =>
			{
				this.state = State.wait;
				// これでalpha=0で初期化されてしまう為、致し方ない。うまく制御できるロジックに改良する事。
				iTween.FadeTo(gameObject, iTween.Hash("alpha", 1f, "time", 0f));
			};
		}
	}

	/// <summary>
	/// Runs a deferred action left by SetWait once, then clears it so a later enable does not
	/// repeat it.
	/// </summary>
	void OnEnable()
	{
		// ゲーム起動後に非表示にしても continueTimeoutActionでタイムアウトが残存してしまって
		// 再表示時にメモリリーク的に実行されてしまうので、それを制御する
		if (latestTimeoutAction != null)
		{
			Debug.Log("latestTimeoutAction残留発覚: " + gameObject.name);
			latestTimeoutAction();
			latestTimeoutAction = null;
		}
	}

	/// <summary>
	/// Only wait and walk count as alive. Taps attack only these, and the wait and walk callbacks
	/// stop once this turns false.
	/// </summary>
	public bool isAlive
	{
		get { return this.state == State.wait || this.state == State.walk; }
	}
	bool isLeft
	{
		get { return this.rtf.localScale.x > 0; }
	}

	public bool isRespawnWait
	{
		get { return this.state == State.initwait || this.state == State.disable; }
	}
	public State state
	{
		get
		{
			return this._state;
		}
		set
		{
			// Assigning the current state throws, so callers such as SetWait check first.
			if (this._state == value)
				throw new UnityException("chara : 同じステートに変更しようとしました。state=" + value.ToString() + " : prestate=" + this._preState.ToString());

			this._preState = this._state;
			this._state = value;

			if (debugmode)
				Debug.Log(Name + " : ステート変更 : " + this._state.ToString() + ": prestate=" + this._preState.ToString());

			// Stops the old state's tweens and pending timeouts so their callbacks cannot change
			// state after this point.
			iTween.Stop(gameObject);
			this.ClearTimeout();
			switch (this._state)
			{
				case State.disable:
					this.SetRandomPos();
					// x = -5000 parks the character off-screen after the random pick, and the
					// near-instant fade makes it invisible.
					this.x = -5000;
					iTween.FadeTo(this.gameObject, 0, 0.001f);
					break;
				case State.respawn:
					// Respawn is allowed only from disable; CharaManager picks disable characters
					// for this.
					if (this._preState != State.disable)
						throw new UnityException("生きてるキャラをリスポーンしようとしました。（想定外動作）");

					this.SetRandomPos();
					this.SetDirection(UnityEngine.Random.value > 0.5f);
					SetSpriteAnimation(this.waitDH);

					this.iTweenOnCompleteAction = () =>
					{
						this.state = State.wait;
					};
					// A two-second fade-in; on completion iTweenOnCompleteHandler runs the action
					// above, which enters wait.
					iTween.FadeTo(gameObject, iTween.Hash("alpha", 1f, "time", 2f, "oncomplete", "iTweenOnCompleteHandler", "oncompletetarget", gameObject));
					break;
				case State.wait:
					SetSpriteAnimation(this.waitDH);
					// After a random pause between catWaitMinSec and catWaitMaxSec, switches to
					// walk if still alive.
					this.SetTimeout(() =>
					{
						if (this.isAlive == false)
						{
							return;
						}
						this.state = State.walk;
					}, UnityEngine.Random.Range(mc.catWaitMinSec, mc.catWaitMaxSec));
					break;
				case State.walk:
					Vector2 targetPos = this.GetRandomPos();
					// Both helpers take the new heading so the wait sprites face the same way
					// after arrival; facing follows walkDH.mirrored.
					this.walkDH.CheckDirection(this.pos, targetPos);
					this.waitDH.CheckDirection(this.pos, targetPos);
					this.SetDirection(!this.walkDH.mirrored);

					SetSpriteAnimation(this.walkDH);
					// The tween time is distance over catWalkSpeed, giving a constant speed: 300
					// units at 150 per second takes 2 seconds.
					float dist = Vector2.Distance(targetPos, this.pos);

					// update is called once per frame
					this.iTweenOnUpdateAction = (obj) =>
						{
							if (this.isAlive == false)
							{
								return;
							}
							this.pos = (Vector2)obj;
							this.SetSortingOrder();		// 毎回4x4座標に割り当ててutilsで呼ぶと重たいので対角線の距離を考慮せずに設定
						};

					this.iTweenOnCompleteAction = () =>
					{
						if (this.isAlive == false)
							return;
						this.state = State.wait;
					};
					// iTweenで目的地まで移動させる
					iTween.ValueTo(this.gameObject,	iTween.Hash("from", this.pos,
																		"to", targetPos,
																		"onupdate", "iTweenOnUpdateHandler",
																		"time", dist / mc.catWalkSpeed, // 等速
																		"oncomplete", "iTweenOnCompleteHandler"));
					break;
				case State.damage:
					// Shows the damage sprite, optionally fixed facing left, and becomes dead
					// after damageDurationSec, 0.5 by default.
					this.sprite = damageSprite;
					if (this.damageSpriteNotFlip)
						this.SetDirection(true);
					this.SetTimeout(() => this.state = State.dead, this.damageDurationSec);
					break;
				case State.dead:
					this.sprite = deadSprite;
					if (this.deadSpriteNotFlip)
						this.SetDirection(true);
					break;
			}
		}
	}

	/// <summary>
	/// Ignores taps while the mutant is acting or during levelupFx. A dead character is eaten, any
	/// other non-alive one is ignored, and a living one is attacked. The state changes happen in
	/// the callbacks after the dash.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		if (this.mc.mutant.isAction)
			return;

		if (this.mc.state == MainController.State.levelupFx)
			return;

		if(this.state == State.dead)
		{
			mc.SetMainButtonState(false);
			this.mc.mutant.DashAndEat(
					this.pos,
					() =>
					{
						// Eating grants eatExperience and records the time. It then lets the
						// respawn logic update and hides the character for a later respawn.
						this.mc.UpExperience(mc.eatExperience);
						this.latestDeflateUnixtime = Utils.GetUnixTime();
						this.mc.charaManager.UpdateWhenUpdate();
						this.state = State.disable;
					});
			return;
		}

		if (this.isAlive == false )
			return;

		this.mc.mutant.DashAndAttack(
					this.pos,
					() =>
					{
						this.state = State.damage; // ダメージ処理
					});
	}

	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	public static void LOG(string str, string prefix = "CHARA: ")
	{
		UnityEngine.Debug.Log(prefix + str);
	}

	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	private void DUMP(string prefix = "CHARA: ")
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("\tname: " + Name + "\n");
		sb.Append("\tstate: " + state.ToString() + "\n");
		sb.Append("\tlatestDeflateUnixtime: " + latestDeflateUnixtime + "\n");
	}

}
