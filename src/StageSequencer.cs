/*
 * Plays a list of sequences one after another through static state, so only one list runs at a
 * time. Each sequence's completion action starts the next one. Skipping or the end of the list
 * calls Complete, which runs the list callback once and then any ForceFinishAllSequence callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * 演出リストを順番に再生するフレームワーク
 */
public static class StageSequencer {
	// 再生中の演出（無ければ null）
	private static StageSequence running;
	private static Action onListComplete;
	private static bool skipping;
	private static List<Action> onForceFinished = new List<Action>();

	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	static void LOG(string str, string prefix = "StageSequencer: ") {
		Debug.Log(prefix + str);
	}

	/**
	 * seqs を順に再生し、最後に onComplete を1回呼ぶ。
	 * firstFadeInEnabled が false なら、最初の演出は既に覆われた画面から始まる。
	 */
	public static void Play(List<StageSequence> seqs, Action onComplete, Func<bool> skipChecker, bool firstFadeInEnabled) {
		onListComplete = onComplete;
		skipping = false;
		PlayAt(seqs, 0, skipChecker, firstFadeInEnabled);
	}

	private static void PlayAt(List<StageSequence> seqs, int idx, Func<bool> skipChecker, bool firstFadeInEnabled) {
		if(skipping || idx >= seqs.Count) {
			Complete();
			return;
		}
		StageSequence seq = seqs[idx];
		running = seq;
		LOG("play " + idx + " : " + seq.name);
		seq.gameObject.SetActive(true);
		seq.SetSkipmodeChecker(skipChecker);
		// The next sequence is started before this one's later completion actions run.
		seq.SetOnCompleteAction(next => {
			PlayAt(seqs, idx + 1, skipChecker, firstFadeInEnabled);
			next();
		});
		bool hasNext = idx < seqs.Count - 1;
		StageSequenceWithFader nextSeq = hasNext ? seqs[idx + 1] as StageSequenceWithFader : null;
		// hasPrev is true except for the first sequence when firstFadeInEnabled is true. With two
		// sequences and true, the first gets (false, true, whether the next has bgm) and the
		// second gets (true, false, false).
		seq.Play(idx > 0 || !firstFadeInEnabled, hasNext, nextSeq != null && nextSeq.bgm != null);
	}

	private static void Complete() {
		// State is taken and reset before the callbacks, so a callback that calls Play is not
		// wiped.
		Action onComplete = onListComplete;
		List<Action> onDones = onForceFinished;
		running = null;
		onListComplete = null;
		onForceFinished = new List<Action>();
		if(onComplete != null) {
			onComplete();
		}
		foreach(Action onDone in onDones) {
			onDone();
		}
	}

	/**
	 * 再生中の演出を終わらせ、残りは飛ばす（リストの onComplete は1回だけ呼ばれる）。その後 onDone。
	 */
	public static void ForceFinishAllSequence(Action onDone) {
		if(running == null) {
			if(onDone != null) {
				onDone();
			}
			return;
		}
		skipping = true;
		if(onDone != null) {
			onForceFinished.Add(onDone);
		}
		// 最後の演出として終わらせ、画面を開けてから完了させる
		StageSequenceWithFader withFader = running as StageSequenceWithFader;
		if(withFader != null) {
			withFader.hasNext = false;
		}
		running.ForceFinish();
	}
}
