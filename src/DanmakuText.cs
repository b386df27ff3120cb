/*
 * Scrolls each line of the attached Text from right to left across the screen, with each line
 * starting at its own time. InitComponent parses the text: lines written as "[sec:N]body" fix a
 * start time, and untagged lines between two tags get random, sorted times between them. One
 * ScrollText is created per line from textPrefab under textPlaceHolder. InitCheck waits one frame
 * so that layout has run, then records widths, assigns rows and calls InitComplete. Update moves
 * every started line left at scrollSpeed, hides lines past the left edge and calls ForceFinish
 * once nothing is waiting or visible.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

/**
 * 弾幕スクロールテキスト演出
 */
[System.Serializable]
[RequireComponent(typeof(i18nText))]
public class DanmakuText : StageSequenceWithFader {
	/// <summary>
	/// Each line's x starts at startPos plus half its width, so its leading edge begins here.
	/// </summary>
	private const float startPos = 450.0f;
	[Header("演出固有設定")]
	public Font font;
	public int fontSize = 80;
	public Color fontColor = Color.white;
    public float scrollSpeed = 500f;

	[Header("開発用参照など")]
	public GameObject textPrefab;
	public GameObject textPlaceHolder;
    private Text textComponent;

	public override void Play(bool hasPrev, bool hasNext, bool hasNextBGM = false) {
		this.hasPrev = hasPrev;
		this.hasNext = hasNext;
		this.hasNextBGM = hasNextBGM;
		
		// まだ初期化してなければ
		if(! nowPlaying) {
			// Reinitializing also resets skipSec, so time gained by fast-forwarding in a previous
			// run does not carry over.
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


	/// <summary>
	/// One entry per text line, in line order; Update reads them in this order.
	/// </summary>
	private List<ScrollText> scrollItems = new List<ScrollText>();
	public class ScrollText
	{
		public MyBehaviour2DSpriteWithRectTransform go;
		public Text textComponent;
		public RectTransform rtf;
		public float sec;
		public float width;

		public ScrollText(MyBehaviour2DSpriteWithRectTransform obj) {
			go = obj;
			// Parked far off-screen at x 10000 until Update first positions it.
			go.transform.localPosition = new Vector3(10000.0f, 0.0f, 0.0f);
			go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			textComponent = go.GetComponent<Text>();
			rtf = go.GetComponent<RectTransform>();
		}
	}
	
	
	
	public struct ResultSetTemp {
		public string body;
		public float sec;
	}

	protected override void InitComponent() {
		textComponent = this.GetComponent<Text>();
		
		
		// テキストをパースします。各行をスクロールさせるのに必要であればです。
		string[] lineList = textComponent.text.Split('\n');
		int idx = 0;
		// "[sec:2.5]Hello" gives group 1 "2.5" and group 2 "Hello"; the body must contain at least
		// one character.
		System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\[sec:(.+?)\](.+?)$");
		System.Func<string, ResultSetTemp> parseLineFunc = (string line) => {
			var match = reg.Match(line);
			if( ! match.Success) {
				throw new UnityException("DanmakuHelper : 時間書式のパースに失敗しました。line=" + line);
			}
			float sec;
			var secStr = match.Groups[1].Value;
			var body = match.Groups[2].Value;

			try {
				// The text writes times with a dot whatever the device's locale.
				sec = float.Parse(secStr, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch(System.Exception e) {
				throw new UnityException("DanmakuHelper : 時間のfloatパースに失敗しました。secstr=" + secStr + "\n" + e.ToString());
			}
			return new ResultSetTemp() { body = body, sec = sec };
		};

		

		// 分割配置するため
		List<List<float>> arrangement = new List<List<float>>();
		bool firstSectionFlg = true;
		bool lastSectionFlg = false;
		idx = -1;
		float lastFrom = 0.0f;
		float lastTo = -1.0f;
		int sectionCount = 0;
		List<float> sectionSeconds = new List<float>();
		// First pass. The first line is skipped, untagged lines are counted, and each tag closes a
		// section; for "[sec:0]A", "B", "C", "[sec:4]D", B and C get two sorted random times
		// between 0 and 3.9, stored in arrangement[0].
		foreach(string line in lineList) {
			idx++;
			if(firstSectionFlg) {
				firstSectionFlg = false;
				continue;
			}
			if(lineList.Length - 1 == idx) {
				lastSectionFlg = true;
			}

			// secタグ付きかどうか
			if(line.IndexOf('[') != -1) {
				// 新秒数作成
				var parsed = parseLineFunc(line);
				// 秒数
				lastTo = parsed.sec;
				for(int i = 0; i < sectionCount; i++) {
					// The 0.1 s margin keeps the untagged lines from starting at the same time as
					// the tagged line that closes their section.
					sectionSeconds.Add(Random.Range(lastFrom, lastTo - 0.1f));
				}
				// ソートします
				sectionSeconds.Sort();
				// 配列に突っ込む
				arrangement.Add(sectionSeconds);
				// リセット
				sectionSeconds = new List<float>();
				sectionCount = 0;
				lastFrom = lastTo;
			}
			else {
				// ラース
				if(lastSectionFlg) {
					// A trailing untagged line would belong to no section, so the last line must
					// carry a tag.
					throw new UnityException("DanmakuHelper : フォーマットエラーです。最後の要素にはsecタグが必ず必要です。");
				}
				sectionCount++;
			}

		}

		// 初期化
		idx = -1;
		int sectionIdx = 0;
		int indexInSection = 0;
		// Second pass. Untagged lines take the times from the first pass in order; in the example
		// above, B gets arrangement[0][0], C gets arrangement[0][1], and D's tag moves sectionIdx
		// on to 1.
		foreach(string line in lineList) {
			idx++;
			// クソ汚い

			ScrollText content = new ScrollText(Utils.CreateRTF2DInstance<MyBehaviour2DSpriteWithRectTransform>(textPrefab, textPlaceHolder));
			content.sec = -1.0f;
			if(line.IndexOf('[') == -1) {
				if(idx == 0) {
					content.sec = 0.0f;
				}
				else {
					// 最後は指定がないので、挿入できない↓
					content.sec = arrangement[sectionIdx][indexInSection];
					indexInSection++;
				}
				content.textComponent.text = line;
			}
			else {
				// 秒数パース
				var parsed = parseLineFunc(line);
				
				if(idx == 0 && parsed.sec != 0.0f) {
					// The first line always starts at 0, whether it is tagged or not.
					parsed.sec = 0.0f;
				}
				content.sec = parsed.sec;
				content.textComponent.text = parsed.body;
				
				// セクション++
				if(idx != 0) sectionIdx++; // the first pass opens no section for the first line
				indexInSection = 0;
			}

			if(font != null) {
				content.textComponent.font = font;
			}
			content.textComponent.color = fontColor;
			content.textComponent.fontSize = fontSize;

			scrollItems.Add(content);
		}

		StartCoroutine(InitCheck());
	}

	/// <summary>
	/// The wait to the end of the frame lets the text's size fitter lay out each line; a width of 0
	/// means layout has not happened.
	/// </summary>
	private IEnumerator InitCheck() {
		// ウェイトを入れます
		yield return new WaitForEndOfFrame();
		
		
		int idx = -1;
		float height = -1.0f;
		float viewHeight = -1.0f;
		foreach(var item in scrollItems) {
			idx++;
			if(item.rtf.rect.width == 0.0f) {
    			throw new UnityException("開発中デバッグ案件：テキストのsizeFitterが初期化されていないようでした。(width=0)");
			}
			item.width = item.rtf.rect.width;
			item.go.x = 10000.0f;
			
			if(height == -1.0f) {
				height = item.rtf.rect.height;
			}
			if(viewHeight == -1.0f) {
				// Rows fill a 1600-unit span less two line heights; the viewHeight*100 term keeps
				// the dividend positive, because % can return a negative result in C#.
				viewHeight = 1600.0f - height * 2.0f;
			}
			var bunbo = viewHeight + 1.0f;
			// With height 100, viewHeight is 1400: idx 0 gives y 600, idx 1 gives 500, idx 13
			// gives -700, and idx 14 wraps back to 601.
			float yy = (viewHeight * 100.0f + (viewHeight - (idx * height))) % bunbo;
			item.go.y = yy - 800.0f + height;
		}

		InitComplete(null);
	}


	/**
	 * 再生中かどうか
	 */
	private bool nowPlaying {
		get {
			return componentInited && enable && ! lastFadeWaiting;
		}
	}
	
	
    void Update() {
		if(! nowPlaying) {
			return;
		}
		
		if(skippable && skipmodeChecker != null && skipmodeChecker()) {
			// While skip mode is on, each frame adds five more frame-lengths of time, so the
			// scroll runs six times as fast.
			skipSec += Time.deltaTime * 5.0f;
		}
		
		float nowSec = Time.time - startTime + skipSec;
		bool allSop = true;
		int idx = -1;
		foreach(ScrollText content in scrollItems) {
			idx++;
			var go = content.go;
			if(content.sec > nowSec) {
				allSop = false;
				continue;
			}
			
			// 挙動開始座標は画面の右端から
			// 実際の秒数
			float elapsedSec = nowSec - content.sec;
			// For a width of 200, x starts at 550 and the line is hidden below -500; at 500 units
			// per second that takes 2.1 s.
			float endPos = -400.0f - (content.width * 0.5f);
			go.x = startPos + (content.width * 0.5f) - (elapsedSec * scrollSpeed);
			if(go.x < endPos) {
				go.gameObject.SetActive(false);
				continue;
			}
			
			allSop = false;
		}
		
		// True only when every line has started and has already been hidden.
		if(allSop) {
			// 完了
			ForceFinish();
		}    	

    }
    
    /// <summary>
    /// The instances are destroyed and the list is cleared only inside the SetFinish callback.
    /// </summary>
    public override void ForceFinish() {
		this.enable = false;
		SetFinish(() => {
			foreach(Transform childTransform in textPlaceHolder.transform) {
				Destroy(childTransform.gameObject);
			}

			scrollItems = new List<ScrollText>();
		});
    }
}
