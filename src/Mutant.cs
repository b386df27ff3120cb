/*
 * Drives one character's on-screen behaviour through a state machine inside the state setter. Each
 * transition stops the running iTween and timeout, then starts the new state's sprites, tween or
 * timer, whose callbacks set the next state. Idle alternates between wait and walk to positions
 * from GetRandomPos. DashAndAttack and DashAndEat tween to a target, then hit or bite and invoke
 * the caller's callback. LevelUp flickers toward another Mutant's sprites and then copies its
 * settings. SetupByPrefab must run first, because it builds the four direction helpers and enables
 * Update's sprite animation.
 */
#define LOCAL_DEBUG

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Sprite = UnityEngine.Sprite;


/// <summary>
/// ここでは見た目のみの処理を行う
/// ユーザ操作等の処理はCharaBehaviorで行う
/// </summary>
public class Mutant : CharaBehaviour {

	/// <summary>
	/// Stays false until SetupByPrefab runs, and Update does nothing before then.
	/// </summary>
	bool inited = false;

	// レベルによって変わる項目
	[Header("レベル別設定")]
	public AudioClip levelBGM;
	public Sprite levelBackground;

	// 図鑑の情報
	[Header("図鑑情報")]
	public float libStrength;
	public float libWeight;
	public float libLength;
	public Sprite alternativeImage;
	public Vector2 alternativeImageSize;

	[Header("次のレベルまでに必要な経験値")]
	public int nextLevelExp = -1;

	public List<StageSequence> levelupSequences;

	// スプライト類
	[Header("キャラクタ表示設定")]
	public Vector2 size = new Vector2(160f,160f);
	public Color color = Color.white;

	public List<Sprite> attackUpSprites;
	public List<Sprite> attackDownSprites;
	public List<Sprite> attackLeftSprites;
	public List<Sprite> attackRightSprites;
	CharactorDirectionHelper attackDH;
	
	public List<Sprite> eatUpSprites;
	public List<Sprite> eatDownSprites;
	public List<Sprite> eatLeftSprites;
	public List<Sprite> eatRightSprites;
	CharactorDirectionHelper eatDH;
	
	public int walkAnimationDuration;
	public List<Sprite> walkUpSprites;
	public List<Sprite> walkDownSprites;
	public List<Sprite> walkLeftSprites;
	public List<Sprite> walkRightSprites;
	CharactorDirectionHelper walkDH;
	
	public int waitAnimationDuration;
	public List<Sprite> waitUpSprites;
	public List<Sprite> waitDownSprites;
	public List<Sprite> waitLeftSprites;
	public List<Sprite> waitRightSprites;
	CharactorDirectionHelper waitDH;

	AudioSource audioSource;
	[Header("キャラ行動効果音設定")]
	public AudioClip attackSound;
	[Range(0.1f,1f)][SerializeField]
	public float attackVolume = 1f;
	public AudioClip eatSound;
	[SerializeField][Range(0.1f,1f)]
	public float eatVolume = 1f;
	[HideInInspector]
	public string shareText;

	void Start(){
		audioSource = GetComponent<AudioSource> ();
	}

	void Update ()
	{
		if (!inited) {
			return;
		}
		UpdateSpriteAnimation (Time.frameCount);

		// 状態更新テスト
		if (state == State.initwait) {
			// initwait is the enum's default and therefore the starting state, so the first Update
			// after setup moves to wait, which starts the idle timer.
			state = State.wait;
		}
	}

	void OnEnable(){
		// A timeout action still pending when the object is enabled runs at once and is cleared,
		// so it fires only once.
		if(latestTimeoutAction != null){
			latestTimeoutAction ();
			latestTimeoutAction = null;
		}
		// reonですでに食べたから食べる動きに入っている、明示的にもとの状態に修正
		if (state == State.eatAndStop) {
			LOG("eatAndStop to wait");
			state = State.wait;
		}
	}

	/// <summary>
	/// Builds the four direction helpers from another Mutant's sprite lists. Left and right lists
	/// are applied only when they are non-empty. Walk and wait get a frame duration for looping;
	/// attack and eat don't, because the state machine picks their frames by index.
	/// </summary>
	public void InitDirectionHelper(Mutant mb){
		attackDH = CharactorDirectionHelper.Builder()
			.SetUpSprites(mb.attackUpSprites)
			.SetDownSprites(mb.attackDownSprites);
		if(mb.attackLeftSprites.Count != 0) attackDH.SetLeftSprites(mb.attackLeftSprites);
		if(mb.attackRightSprites.Count != 0) attackDH.SetRightSprites(mb.attackRightSprites);

		eatDH = CharactorDirectionHelper.Builder()
			.SetUpSprites(mb.eatUpSprites)
			.SetDownSprites(mb.eatDownSprites);
		if(mb.eatLeftSprites.Count != 0) eatDH.SetLeftSprites(mb.eatLeftSprites);
		if(mb.eatRightSprites.Count != 0) eatDH.SetRightSprites(mb.eatRightSprites);

		walkDH = CharactorDirectionHelper.Builder()
			.SetAnimationFrame(mb.walkAnimationDuration)
			.SetUpSprites(mb.walkUpSprites)
			.SetDownSprites(mb.walkDownSprites);
		if(mb.walkLeftSprites.Count != 0) walkDH.SetLeftSprites(mb.walkLeftSprites);
		if(mb.walkRightSprites.Count != 0) walkDH.SetRightSprites(mb.walkRightSprites);

		waitDH = CharactorDirectionHelper.Builder()
			.SetAnimationFrame(mb.waitAnimationDuration)
			.SetUpSprites(mb.waitUpSprites)
			.SetDownSprites(mb.waitDownSprites);
		if(mb.waitLeftSprites.Count != 0) waitDH.SetLeftSprites(mb.waitLeftSprites);
		if(mb.waitRightSprites.Count != 0) waitDH.SetRightSprites(mb.waitRightSprites);
	}

	public void SetupByPrefab(MainController _mc, Mutant mutantBase){
		mc = _mc;
		SetupByPrefab (mutantBase);
	}
	/// <summary>
	/// Copies a prefab's level, library and display settings onto this instance and marks it ready.
	/// The prefab needs a child named ShareText with an i18nText component, or Find returns null
	/// and this line throws. The tint's alpha is forced to 1.
	/// </summary>
	public void SetupByPrefab(Mutant mutantBase){
		size = mutantBase.size;
		nextLevelExp = mutantBase.nextLevelExp;
		levelBGM = mutantBase.levelBGM;
		levelBackground = mutantBase.levelBackground;
		libStrength = mutantBase.libStrength;
		libWeight = mutantBase.libWeight;
		libLength = mutantBase.libLength;
		InitDirectionHelper(mutantBase);
		SetSpriteAnimation (waitDH);
		attackSound = mutantBase.attackSound;
		eatSound = mutantBase.eatSound;
		shareText = mutantBase.gameObject.transform.Find ("ShareText").GetComponent<i18nText> ().GetCurrentLangDefaultText ();
		SetSortingOrder ();
		rtf.localScale = new Vector3(mutantBase.size.x, mutantBase.size.y, 1);
		Color col = mutantBase.color;
		GetComponent<SpriteRenderer>().color = ( new Color(col.r,col.g,col.b,1) );
		inited = true;
	}

	/// <summary>
	/// True for the dash, hit, bite and level-up states; the wait and walk callbacks check it so
	/// they don't override an action in progress.
	/// </summary>
	public bool isAction {
		get { return state == State.dash || state == State.attack || state == State.dashToEat || state == State.eat || state == State.levelUp; }
	}

	public enum State { initwait, wait, walk, dash, attack, dashToEat, eat, eatAndStop,levelUp}
	State _state;
	State _preState;
	/// <summary>
	/// Assigning the current state throws, so calling DashAndAttack while already dashing raises a
	/// UnityException. When mc.eatAndStopper is set, the new state is recorded after the tween and
	/// timeout are stopped, but nothing new starts.
	/// </summary>
	public State state {
		get {
			return this._state;
		}
		private set {
			if (this._state == value) {
				throw new UnityException ("mutant : 同じステートに変更しようとしました。state=" + value + " : prestate=" + _preState);
			}
			_preState = _state;
			_state = value;	// ここはチェックした後で値をセットする
			iTween.Stop (gameObject);
			ClearTimeout ();

			if (mc.eatAndStopper) {
				return;
			}

			switch (_state) {
			case State.wait:
				SetSpriteAnimation (waitDH);
				// After a random idle delay between mc.catWaitMinSec and mc.catWaitMaxSec, starts
				// walking unless an action has begun in the meantime.
				SetTimeout (() => {if (isAction) return;
					state = State.walk;
				}, UnityEngine.Random.Range (mc.catWaitMinSec, mc.catWaitMaxSec));
				break;
			case State.walk:
				Vector2 destPos = GetRandomPos ();
				// The wait helper is turned as well, so the character keeps facing the same way
				// when it stops.
				walkDH.CheckDirection (pos, destPos);
				waitDH.CheckDirection (pos, destPos);
				SetDirection (!walkDH.mirrored);
				SetSpriteAnimation (walkDH);
				iTweenOnUpdateAction = (object obj) => {if (isAction) return;
					pos = (Vector2)obj;
					SetSortingOrder ();
				};
				iTweenOnCompleteAction = () => {
					state = State.wait;
				};
				// Tween time is distance divided by mc.catWalkSpeed, so 200 units at speed 100
				// take 2 seconds; on completion the state returns to wait.
				iTween.ValueTo (gameObject, iTween.Hash (
						"from", pos, 
						"to", destPos, 
						"time", Vector2.Distance (destPos, pos) / mc.catWalkSpeed, 
						"onupdate", "iTweenOnUpdateHandler",
						"oncomplete", "iTweenOnCompleteHandler"));
				break;
			case State.dash:
				attackDH.CheckDirection (pos, targetPos);
				SetDirection (!attackDH.mirrored);
				waitDH.CheckDirection (pos, targetPos);
				// Shows attack frame 0 while closing in over a fixed 0.2 seconds, then switches to
				// attack.
				sprite = attackDH.GetCurrentAnimation () [0];
				iTweenOnUpdateAction = (object obj) => { 
					pos = (Vector2)obj;
					SetSortingOrder ();
				};
				iTweenOnCompleteAction = () => {
					state = State.attack;
				};
				iTween.ValueTo (gameObject, iTween.Hash (
						"from", pos, 
						"to", targetPos, 
						"time", 0.2f, 
						"onupdate", "iTweenOnUpdateHandler",
						"oncomplete", "iTweenOnCompleteHandler"));
				break;
			case State.attack:
				if (attackSound != null) {
					audioSource.clip = attackSound;
					audioSource.volume = attackVolume;
					audioSource.Play ();
				}
				// Frame 1 is the hit pose, so each attack direction needs at least two sprites.
				// The callback fires at the moment of the hit, and the pose is held for 0.5
				// seconds before returning to wait.
				sprite = attackDH.GetCurrentAnimation () [1];
				if (onAttackCallback != null) {
					onAttackCallback ();
				}
				SetTimeout (() => {
					state = State.wait;
				}, 0.5f);
				break;
			case State.dashToEat:
				eatDH.CheckDirection (pos, targetPos);
				SetDirection (!eatDH.mirrored);
				waitDH.CheckDirection (pos, targetPos);
				sprite = eatDH.GetCurrentAnimation () [0];
				iTweenOnUpdateAction = (object obj) => {
					pos = (Vector2)obj;
					SetSortingOrder ();
				};
				iTweenOnCompleteAction = () => {
					state = State.eat;
				};
				iTween.ValueTo (gameObject, iTween.Hash (
						"from", pos, 
						"to", targetPos, 
						"time", 0.2f, 
						"onupdate", "iTweenOnUpdateHandler",
						"oncomplete", "iTweenOnCompleteHandler"));
				break;
			case State.eat:
				// Switching to wait first starts the idle timer and wait animation; the sound,
				// bite frame and callback follow after that nested transition has returned.
				state = State.wait;
				if (eatSound != null) {
					audioSource.clip = eatSound;
					audioSource.volume = eatVolume;
					audioSource.Play ();
				}
				sprite = eatDH.GetCurrentAnimation () [1];
				if (onEatCallback != null) {
					onEatCallback ();
				}
				break;
			case State.eatAndStop:
				iTween.Stop (gameObject);
				ClearTimeout ();
				// Holds the bite frame with no tween or timeout running, so the character stays
				// still until another state is set, for example by OnEnable.
				sprite = eatDH.GetCurrentAnimation () [1];
				break;
			case State.levelUp:
				// The next form's helpers are built from its own lists and given the current
				// facing, so the flicker shows both forms turned the same way.
				nextMutant.InitDirectionHelper (nextMutant);
				nextMutant.waitDH.SetDirection (waitDH.direction);
				iTweenOnUpdateAction = (object obj) => {
					float t = (float)obj;
					// t runs from 0 to 1 with easeInQuad over 3 seconds. Within every 0.05 of t,
					// the first half shows the current form and the second half the next: t=0.03
					// leaves 0.03 and shows the next form, while t=0.06 leaves 0.01 and shows the
					// current one. The ease makes the flicker speed up toward the end.
					sprite = (t % (1f / 20f) > (1f / 40f)) ? nextMutant.waitDH.GetCurrentAnimation () [0] : waitDH.GetCurrentAnimation () [0];
				};
				iTweenOnCompleteAction = () => { 
					// The completion callback runs before this object takes on the next form's
					// settings through SetupByPrefab.
					if(onLevelupComplete != null) onLevelupComplete();
					SetupByPrefab (nextMutant);
					state = State.wait;
				};
				iTween.ValueTo (gameObject, iTween.Hash (
						"from", 0f, 
						"to", 1f, 
						"time", 3f, 
						"easetype", iTween.EaseType.easeInQuad, 
						"onupdate", "iTweenOnUpdateHandler",
						"oncomplete", "iTweenOnCompleteHandler"));
				break;
			}
		}
	}

	Action onAttackCallback;
	Action onEatCallback;
	Action onLevelupComplete;
	Vector2 targetPos;
	/// <summary>
	/// The callback is stored here and invoked by the attack state at the moment of the hit.
	/// </summary>
	public void DashAndAttack(Vector2 _targetPos, Action callback = null){
		onAttackCallback = callback;
		targetPos = _targetPos;
		state = State.dash;
	}

	public void DashAndEat(Vector2 _targetPos, Action callback = null){
		onEatCallback = callback;
		targetPos = _targetPos;
		state = State.dashToEat;
	}

	Mutant nextMutant;
	public void LevelUp(Mutant _nextMutant, Action onComplete = null){
		onLevelupComplete = onComplete;
		nextMutant = _nextMutant;
		state = State.levelUp;
	}

	public void SetEatAndStop(){
		state = State.eatAndStop;
	}

	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	public static void LOG(string str, string prefix = "Mutant: "){
		Debug.Log(prefix + str);
	}
}
