/*
 * Plays a character reveal in which a sprite animation fades in while its jitter narrows, with
 * optional sparkle, fire and thunder particles, thunder sounds and a click target that can skip
 * ahead or end the sequence. Play resets and calls InitComponent only when the sequence is not
 * already running. InitComponent checks the settings, hides everything, sets up imageAnim and
 * attaches the click handler once, then hands InitComplete a callback that starts the CharaUp2
 * wait and the ThunderSub loop. After waitSec, CharaUp3 starts an iTween value from 0 to 1 that
 * drives CharaUpBlurUpdate and then CharaUpBlurComplete. charaUpState moves from init to fadein to
 * clickwait, and a click in clickwait calls ForceFinish.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

/**
 * キャラアップ演出
 */
public class CharaUp : StageSequenceWithFader {
	/*
	 * 演出共通設定
	 */
	public Vector2 charaSize = new Vector2(300.0f, 300.0f);
    public bool waitSkippable = true;
    public bool blurSkippable = true;
    public float spritesIntervalSec = 0.5f;
    public float waitSec = 3.0f;
    public float blurSec = 3.0f;
    public Vector2 blurSize = new Vector2(300.0f, 30.0f);
    [Range(0.1f, 1.0f)]
    [SerializeField]
    public float thunderSoundVolume = 1.0f;
    [Range(0.1f, 5)]
    [SerializeField]
    public float thunderIntervalMinSec = 1.0f;
    [SerializeField]
    [Range(0.1f, 5)]
    public float thunderIntervalMaxSec = 3.0f;
    
    /// <summary>
    /// Starts true and is cleared by the InitComplete callback; ThunderSub stops rescheduling
    /// itself once a final click sets it back to true.
    /// </summary>
    private bool thunderFinished = true;
    
    /*
	 * 演出パーツ
	 */
	public List<Sprite> sprites;
	public ParticleSystem kirakira;
	public ParticleSystem thunder;
	public ParticleSystem fire;
	
	// 雷の音再生用
    public AudioClip thunderSound;
    public AudioSource thunderSource;
    
    // コンポーネント初期化
    private bool firstInited = false;
    
    [Header("開発用参照など")]
    public ImageAnimation imageAnim;
    public GameObject clickTarget;
    /// <summary>
    /// Tells the click handler which step is running: init while CharaUp2 waits, fadein during the
    /// tween, clickwait once the image is settled.
    /// </summary>
    private CharaUpState charaUpState;
    /// <summary>
    /// Blocks a second click from being handled while the current one is processed.
    /// </summary>
    private bool charaUpClicked;
    private RectTransform imageAnimRTF;
    
    /// <summary>
    /// Default parameter values come from the declared type at the call site, so a call made
    /// through a StageSequence reference gets hasNextBGM false, not true.
    /// </summary>
    public override void Play(bool hasPrev, bool hasNext, bool hasNextBGM = true) {
		this.hasPrev = hasPrev;
		this.hasNext = hasNext;
		this.hasNextBGM = hasNextBGM;
		
		// まだ初期化してなければ
		if(! nowPlaying) {
			// Calling Play while the sequence is already running only updates the three flags and
			// does not restart it.
			componentInited = false;
			InitComponent();
			startTime = Time.time;
		}
    }
    public override void Play() {
		Play(false, false, false);
    }
    
    /**
     * 再生中かどうか
     */
    private bool nowPlaying {
		// False before initialization, after ForceFinish clears enable, and while lastFadeWaiting
		// is set; ThunderSub checks this after each wait.
		get {
			return componentInited && enable && ! lastFadeWaiting;
		}
    }

    /// <summary>
    /// Used both to reset at the start of InitComponent and inside ForceFinish's finish callback;
    /// each particle system may be missing.
    /// </summary>
    private void HideAndStopAll() {
		this.imageAnim.gameObject.SetActive(false);
		
		if(kirakira != null) {
			kirakira.Stop();
			
			Debug.Log("kirakira.Stop()");
		}
		if(thunder != null) {
			thunder.Stop();
		}
		if(fire != null) {
			fire.Stop();
		}

		this.clickTarget.SetActive(false);
    }

    // コンポーネント初期化
    protected override void InitComponent() {
		// サンチェック
		if(thunderIntervalMinSec > thunderIntervalMaxSec) {
			// Equal minimum and maximum are allowed and give a fixed thunder interval.
			throw new UnityException("thunderIntervalMinSecはthunderIntervalMaxSecより大きくすることはできません！ " +
				"thunderIntervalMinSec=" + thunderIntervalMinSec + "/ " +
				"thunderIntervalMaxSec=" + thunderIntervalMaxSec
			);
		}
		
		// Editor参照エラー
		if(imageAnim == null) {
			throw new UnityException("CharaUp演出にimageAnimは必須です。");
		}
		
		this.charaUpState = CharaUpState.init;
		
		this.HideAndStopAll();

		this.imageAnim.gameObject.SetActive(true);

		// With an empty sprite list this block is skipped, but the assignment and Play further
		// down still run.
		if(this.sprites.Count > 0) {
			this.imageAnim.alpha = 0.0f;
			this.imageAnim.sprites = this.sprites;
			this.imageAnim.intervalSec = this.spritesIntervalSec;
			this.imageAnim.looping = true;
			this.imageAnim.Play();
		}
		
		imageAnimRTF = this.imageAnim.gameObject.GetComponent<RectTransform>();
		if(imageAnimRTF == null) {
			throw new UnityException("CharaUp演出エラー : imageAnimにはRectTransformが必須です！");
		}
		// charaSize becomes the x and y scale factors of the RectTransform, not its size in
		// pixels.
		imageAnimRTF.localScale = new Vector3(this.charaSize.x, this.charaSize.y, 1.0f);

		this.clickTarget.SetActive(true);
		this.charaUpClicked = false;
		// The click handler is attached only on the first initialization, so replaying the
		// sequence does not attach it again.
		if(! firstInited) {
			firstInited = true;
			Utils.AddEvent(clickTarget, EventTriggerType.PointerClick, delegate(BaseEventData ev) {
				// charaUpClicked stops clicks until the current step is done; the init and fadein
				// branches reset it whether or not they skip, and clickwait leaves it set because
				// the sequence ends there.
				if(charaUpClicked) {
					return;
				}
				this.charaUpClicked = true;
				switch(this.charaUpState) {
					case CharaUpState.init:
						if(this.waitSkippable) {
							// Stopping by string works because CharaUp2 is started by name;
							// Unity's string overload only stops coroutines started that way.
							this.StopCoroutine("CharaUp2");
							CharaUp3();
						}
                        this.charaUpClicked = false;
						break;
						
					case CharaUpState.fadein:
						if(this.blurSkippable) {
							// Jumps straight to clickwait with the image opaque and centred; the
							// running tween keeps calling CharaUpBlurUpdate, which returns early
							// in clickwait, and CharaUpBlurComplete later centres the image and
							// sets clickwait again.
							this.charaUpState = CharaUpState.clickwait;
                            this.imageAnim.alpha = 1f;
                            this.imageAnimRTF.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
						}
                        this.charaUpClicked = false;
						break;
						
					case CharaUpState.clickwait:
						this.thunderFinished = true;
                        this.ForceFinish();	// おわり
						break;
				}
			});
		}
		
		this.imageAnim.sprites = this.sprites;
		this.imageAnim.intervalSec = this.spritesIntervalSec;
		// The colour is made fully transparent, so nothing shows until CharaUpBlurUpdate raises
		// the alpha.
		this.imageAnim.image.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		this.imageAnim.Play();

		
		if(kirakira != null) {
			Debug.Log("kirakira play!");
			kirakira.Play();
		}
		
		// The clip and volume are assigned only when all three are set; ThunderSub also checks for
		// a clip before playing.
		if(thunder != null && thunderSource != null && thunderSound != null) {
			thunderSource.clip = thunderSound;
			thunderSource.volume = thunderSoundVolume;
		}
		
		this.InitComplete(() => {
			// Started by name so the init click branch can stop it with StopCoroutine("CharaUp2").
			this.StartCoroutine("CharaUp2");
			this.thunderFinished = false;
			
			if(thunder != null) {
				StartCoroutine(ThunderSub());
			}
		});
    }
    
    /**
     * 強制的に演出を終わらせます。
     * SEは残りますー
     */
    public override void ForceFinish() {
		// Clearing enable makes nowPlaying false, so a pending ThunderSub round ends after its
		// wait.
		this.enable = false;
		SetFinish(() => {
			this.HideAndStopAll();
		});
    }

    private enum CharaUpState {
		init, fadein, clickwait
    }


    IEnumerator CharaUp2() {
		// しばし座頭
		yield return new WaitForSeconds(this.waitSec);

		// キャラ収束
		CharaUp3();
    }
    void CharaUp3() {
		this.charaUpState = CharaUpState.fadein;
		
		if(fire != null) {
			fire.Play();
		}

		// iTween calls the onupdate and oncomplete methods by name on this GameObject, so those
		// two methods must stay public with these names.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", this.blurSec,
			"onupdate", "CharaUpBlurUpdate",
			"oncomplete", "CharaUpBlurComplete"
		));
    }
    // キャラブラー
    public void CharaUpBlurUpdate(object obj) {
		// The tween value, 0 at the start of blurSec and 1 at the end, which serves directly as
		// alpha.
		var progress = (float)obj;
		
		if(this.charaUpState == CharaUpState.clickwait) {
			// 既に止めてるのでスルー
			return;
		}
		
		this.imageAnim.alpha = progress;
		float xPos = 0.0f;
		float yPos = 0.0f;
		// shakeScale goes from 1 to 0 as alpha rises, so the shake narrows; with blurSize 300×30 it
		// starts at ±150×±15 and ends at 0.
		float shakeScale = 1.0f - progress;
		Vector2 halfBlurSize = this.blurSize / 2.0f;
		xPos = Random.Range(-halfBlurSize.x * shakeScale, halfBlurSize.x * shakeScale);
		yPos = Random.Range(-halfBlurSize.y * shakeScale, halfBlurSize.y * shakeScale);
		imageAnimRTF.localPosition = new Vector3(xPos, yPos, 0.0f);
    }
    public void CharaUpBlurComplete() {
		imageAnimRTF.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		this.charaUpState = CharaUpState.clickwait;
    }


    IEnumerator ThunderSub() {
		// Random.Range with floats includes both ends, so with a minimum of 1 and a maximum of 3
		// each thunder comes 1 to 3 seconds after the previous one.
		float nextInterval = Random.Range(thunderIntervalMinSec, thunderIntervalMaxSec);
		yield return new WaitForSeconds(nextInterval);
		
		// 中断
		if(! nowPlaying || thunderFinished) {
			// Checked after the wait, so a sequence that finished or was clicked out during the
			// delay plays no further thunder.
			yield break;
		}
		
		if(thunderSource != null && thunderSource.clip != null) {
			thunderSource.Play();
		}
		if(thunder != null) {
			// Each round ends by starting a new ThunderSub coroutine instead of looping inside
			// one.
			thunder.Play();
		}
		
		// ループ
		StartCoroutine(ThunderSub());
    }

}
