/*
 * Shows one stage sequence between screen covers: InitComplete covers the screen in fadeColor
 * unless hasPrev says it is already covered, then opens it and runs the caller's action. SetFinish
 * covers it again, runs the cleanup, and passes on either still covered (hasNext) or after
 * opening. The completion actions then run as a chain, each given a callback that starts the next.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * フェード付き演出の基盤クラス
 * 演出と演出の間は fader（MainController の whitePlain の Fader）が fadeColor で画面を覆い、
 * 演出中は画面を開けて中身を見せる。
 * hasPrev : 開始時に既に画面が覆われている
 * hasNext : 終了後に次の演出が続く（画面は覆ったまま渡す）
 */
public class StageSequenceWithFader : StageSequence {
	[HideInInspector] public bool hasPrev;
	[HideInInspector] public bool hasNext;
	[HideInInspector] public bool hasNextBGM;
	protected float startTime;
	protected bool enable;
	protected bool lastFadeWaiting;
	protected float skipSec;
	public bool skippable = true;
	protected Func<bool> skipmodeChecker;

	public Color fadeColor = Color.white;
	public Fader fader;
	// 指定があれば、演出中にシーンの "bgm" AudioSource で再生する
	public AudioClip bgm;

	/// <summary>
	/// Each action gets a continuation and must call it for the later actions to run.
	/// </summary>
	private List<Action<Action>> onCompleteActions = new List<Action<Action>>();
	// SetFinish は1回の再生につき1回だけ（スキップと自然終了の二重呼び出し対策）
	private bool finished = false;
	// InitComplete より前に終了させられた
	private bool finishedBeforeInit = false;

	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	static void LOG(string str, string prefix = "StageSequenceWithFader: ") {
		Debug.Log(prefix + str);
	}

	/**
	 * 演出の準備完了。必要なら画面を覆ってから開け、見えたら act を実行する。
	 */
	protected void InitComplete(Action act) {
		componentInited = true;
		// A SetFinish before this call already covered the screen and ran the chain, so the
		// sequence is not opened; clearing the flag lets the next run start normally.
		if(finishedBeforeInit) {
			finishedBeforeInit = false;
			return;
		}
		finished = false;
		enable = true;
		lastFadeWaiting = true;
		// hasPrev means the screen is already covered, so only the opening fade runs.
		if(hasPrev) {
			Open(act);
		} else {
			fader.color = fadeColor;
			fader.FadeIn(() => Open(act), bgm != null ? bgmSource : null);
		}
	}

	private void Open(Action act) {
		AudioSource source = null;
		if(bgm != null) {
			source = bgmSource;
			source.clip = bgm;
		}
		fader.FadeOut(() => {
			LOG("opened: " + name);
			lastFadeWaiting = false;
			startTime = Time.time;
			if(act != null) {
				act();
			}
		}, source);
	}

	/**
	 * 演出終了。画面を覆ってから act（パーツの片付け）を実行し、完了処理へ渡す。
	 * 次が無ければ画面を開けてから渡す。
	 */
	protected void SetFinish(Action act) {
		if(finished) {
			return;
		}
		finished = true;
		if(!componentInited) {
			finishedBeforeInit = true;
		}
		fader.color = fadeColor;
		fader.FadeIn(() => {
			if(act != null) {
				act();
			}
			// Covered hand-over: the next sequence starts on a covered screen and opens it itself.
			if(hasNext) {
				RunCompleteActions();
			} else {
				fader.FadeOut(RunCompleteActions);
			}
		}, hasNextBGM ? bgmSource : null);
	}

	private void RunCompleteActions() {
		// A copy, so actions added while the chain runs wait for the next finish.
		RunCompleteAction(new List<Action<Action>>(onCompleteActions), 0);
	}

	private void RunCompleteAction(List<Action<Action>> actions, int idx) {
		if(idx < actions.Count) {
			actions[idx](() => RunCompleteAction(actions, idx + 1));
		}
	}

	private AudioSource bgmSource {
		get {
			return GameObject.Find("bgm").GetComponent<AudioSource>();
		}
	}

	public override void SetOnCompleteAction(Action<Action> onComplete) {
		onCompleteActions = new List<Action<Action>>();
		onCompleteActions.Add(onComplete);
	}

	public override void AddOnCompleteAction(Action<Action> onComplete) {
		onCompleteActions.Add(onComplete);
	}

	public override void SetSkipmodeChecker(Func<bool> checker) {
		skipmodeChecker = checker;
	}
}
