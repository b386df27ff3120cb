/*
 * Scrolls each line of the attached Text upward as a staff roll, fading lines in near the bottom
 * and out near the top. InitComponent creates one transparent Text instance per line, and Update
 * places line i lineHeight×i below the first, moves them all up at scrollSpeed and sets each
 * line's alpha by its band. The roll finishes once the last line passes the top, and ForceFinish
 * then destroys the instances.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/**
 * スタッフロール演出
 */
[System.Serializable]
[RequireComponent(typeof(i18nText))]
public class StaffRoll : StageSequenceWithFader {
	public float lineHeight = 100.0f;
    public float scrollSpeed = 100.0f;
    public float fadeSize = 200.0f;
    /// <summary>
    /// Raises toYpos, which moves both the top fade band and the finish point.
    /// </summary>
    public float fadeOutStartFix = 0;
    [Header("演出固有設定")]
    public Font font;
    [Header("開発用参照など")]
    public GameObject textPrefab;
    public GameObject textPlaceHolder;
    public Color fontColor = Color.white;
    public int fontSize = 30;
    
    private Text textComponent;

    /**
     * 初期化
     */
	protected override void InitComponent() {
		textComponent = this.GetComponent<Text>();
		
		
		// テキストをパースします。各行をスクロールさせるのに必要であればです。
		string[] lineList = textComponent.text.Split('\n');
		int idx = 0;
		foreach(string line in lineList) {
			idx++;

			var textObj = Utils.CreateRTF2DInstance<MyBehaviour2DSpriteWithRectTransform>(textPrefab, textPlaceHolder);
			textObj.transform.localPosition = Vector3.zero;
			textObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			Text textUI = textObj.GetComponent<Text>();
			textUI.text = line;
			
			if(font != null) {
				textUI.font = font;
			}
			textUI.fontSize = fontSize;
			// Lines start fully transparent, so nothing shows before the first Update places them.
			textUI.color = new Color(fontColor.r, fontColor.g, fontColor.b, 0.0f);;

			textObjs.Add(textObj);
		}

		this.InitComplete(null);
	}
	
	/**
	 * 再生中かどうか
	 */
	private bool nowPlaying {
		get {
			return componentInited && enable && ! lastFadeWaiting;
		}
	}
	
    private List<MyBehaviour2DSpriteWithRectTransform> textObjs = new List<MyBehaviour2DSpriteWithRectTransform>();


	public override void Play(bool hasPrev, bool hasNext, bool hasNextBGM = true) {
		this.hasPrev = hasPrev;
		this.hasNext = hasNext;
		this.hasNextBGM = hasNextBGM;
		
		// まだ初期化してなければ
		if(! nowPlaying) {
			componentInited = false;
			InitComponent();
			startTime = Time.time;

			// スキップ秒をリセットします。
			skipSec = 0.0f;
		}
    }
    public override void Play() {
		Play(false, false, false);
    }
    


	
    void Update() {
		if(! nowPlaying) {
			return;
		}
		
		if(skippable && skipmodeChecker != null && skipmodeChecker()) {
			// Skip mode adds five extra frame-lengths of time each frame, so the roll runs six
			// times as fast.
			skipSec += Time.deltaTime * 5.0f;
		}

		var nowSec = Time.time - startTime + skipSec;
		var i = 0;
		// With lineHeight 100, fadeSize 200 and no adjustment, a line moves from -550 to 650,
		// fading in up to -350 and fading out from 450.
		var fromYpos = -600.0f + (lineHeight / 2.0f);
		var toYpos = 600.0f + (lineHeight / 2.0f) + fadeOutStartFix;
		var fadeAreaSmallY = fromYpos + fadeSize;
		var fadeAreaBigY = toYpos - fadeSize;
		
		var doneYpos = toYpos;
		
		foreach(var text in textObjs) {
			float indexOffset = (i * lineHeight);
			text.y = fromYpos + (nowSec * scrollSpeed) - indexOffset;
			
			// フェードを減らすため、フェード設定する
			float alpha = 1.0f;
			// At y -450, fadeY is 100 and alpha is 0.5; at y 550 in the top band, alpha is also
			// 0.5.
			if(text.y < fadeAreaSmallY) {
				float fadeY = text.y - fadeAreaSmallY + fadeSize;
				alpha = fadeY / fadeSize;
			}
			else if(text.y > fadeAreaBigY) {
				float fadeY = text.y - fadeAreaBigY;
				alpha = 1.0f - (fadeY / fadeSize);
			}
			
			text.GetComponent<Text>().color = new Color(fontColor.r, fontColor.g, fontColor.b, alpha);
			
			i++;
		}
		
		// The last of 10 lines starts at -1450, so at 100 units per second it passes 650 after 21
		// seconds.
		if(textObjs[textObjs.Count - 1].y > doneYpos) {
			// 完了
			ForceFinish();
		}
    }

    public override void ForceFinish() {
		this.enable = false;
		SetFinish(() => {
			foreach(Transform childTransform in textPlaceHolder.transform) {
				Destroy(childTransform.gameObject);
			}

			textObjs = new List<MyBehaviour2DSpriteWithRectTransform>();
		});
    }
}
