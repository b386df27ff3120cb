/*
 * Scrolls multi-line credits upward, fading each line in near the bottom and out near the top. The
 * constructor creates one transparent Text object per line under the placeholder and starts a
 * coroutine on the given MonoBehaviour. Each run places every line from elapsed time, sets its
 * alpha, and after the frame ends starts a fresh run while enable is still true. When the last
 * line passes the end position, onComplete runs and the roll stops; Destroy stops it and removes
 * the created objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

public class StaffRollHelper {
	private MonoBehaviour mb;
	private List<MyBehaviour2DSpriteWithRectTransform> textObjs = new List<MyBehaviour2DSpriteWithRectTransform>();
	private Color fontColor;
	private float startTime;
	private float lineHeight;
	private float scrollSpeed;
	private float fadeSize;
	private float fadeOutStartFix;
	private bool skippable;
	private Func<bool> pressCheck;
	private GameObject textPlaceHolder;
	public bool enable;
	private Action onComplete;
	private float skipSec;

	public StaffRollHelper(MonoBehaviour mb, string text, Font font, Color fontColor, GameObject basePanel, GameObject textPlaceHolder, GameObject textPrefab, Action onComplete, bool skippable, Func<bool> pressCheck, int fontSize, float lineHeight, float fadeSize, float fadeOutStartFix, float scrollSpeed) {
		this.mb = mb;
		this.fontColor = fontColor;
		string[] texts = text.Split('\n');
		//テキストオブジェクト作成
		int nline = 0;
		foreach(string t in texts) {
			nline++;
			MyBehaviour2DSpriteWithRectTransform textObj = Utils.CreateRTF2DInstance<MyBehaviour2DSpriteWithRectTransform>(textPrefab, textPlaceHolder);
			textObj.transform.localPosition = Vector3.zero;
			textObj.transform.localScale = new Vector3(1f, 1f, 1f);
			Text textUI = textObj.GetComponent<Text>();
			textUI.text = t;
			textUI.font = font;
			textUI.fontSize = fontSize;
			textUI.color = new Color(fontColor.r, fontColor.g, fontColor.b, 0);
			textObjs.Add(textObj);
		}
		enable = true;
		startTime = Time.time;
		this.textPlaceHolder = textPlaceHolder;
		this.lineHeight = lineHeight;
		this.fadeSize = fadeSize;
		this.fadeOutStartFix = fadeOutStartFix;
		this.skippable = skippable;
		this.pressCheck = pressCheck;
		this.scrollSpeed = scrollSpeed;
		this.onComplete = onComplete;
		this.mb.StartCoroutine (Update ());
	}
	IEnumerator Update () {

		//更新対象じゃなかったら何もしない
		if (!enable) {
			yield break;
		}

		//スキップ判定
		if (skippable && pressCheck != null && pressCheck ()) {
			// While the press is held, each real second adds five extra seconds of scroll, so the
			// roll moves six times faster.
			skipSec += Time.deltaTime * 5;
		}

		//行ごとに処理
		float deltaSec = Time.time - startTime + skipSec; //開始してから経過した時間
		int i = 0;
		// Fixed band from -600 to 600, offset by half a line; fadeOutStartFix moves only the end.
		float startPos = -600 + lineHeight / 2f; //最初の行座標
		float endPos = 600 + lineHeight / 2f + fadeOutStartFix; //最終行座標
		float fadeInEndPos = startPos + fadeSize;
		float fadeOutStartPos = endPos - fadeSize;
		float fadeOutEndPos = endPos;
		foreach (MyBehaviour2DSpriteWithRectTransform textObj in textObjs) {
			float indexOffset = i * lineHeight;
			// With lineHeight 50, scrollSpeed 100 and 2 s elapsed, line index 3 sits at startPos +
			// 200 - 150 = startPos + 50.
			textObj.y = startPos + deltaSec * scrollSpeed - indexOffset;

			float alpha = 1;
			if (textObj.y < fadeInEndPos) {
				float fadePos = textObj.y - fadeInEndPos + fadeSize;
				// Alpha rises from 0 at startPos to 1 at fadeInEndPos; a line still below startPos
				// gets a negative alpha.
				alpha = fadePos / fadeSize;
			} else if (textObj.y > fadeOutStartPos) {
				float fadePos = textObj.y - fadeOutStartPos;
				alpha = 1 - fadePos / fadeSize;
			}
			textObj.GetComponent<Text>().color = new Color (fontColor.r, fontColor.g, fontColor.b, alpha);

			i++;
		}

		//最低の行が終了座標まで来たら消去処理をしたものとして終了させる
		if (textObjs [textObjs.Count-1].y > fadeOutEndPos) {
			if (onComplete != null) {
				onComplete ();
			}
			enable = false;
		}

		//次フレームへ
		yield return new WaitForEndOfFrame();
		if (enable) {
			mb.StartCoroutine (Update ());
		}
	}
	public void Destroy() {
		enable = false;
		foreach (Transform t in textPlaceHolder.transform) {
			GameObject.Destroy (t.gameObject);
		}
		textObjs = new List<MyBehaviour2DSpriteWithRectTransform> ();
	}
}
