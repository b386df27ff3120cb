/*
 * Scrolls lines of text from right to left across a panel, with each line starting at its own
 * time. The constructor splits the text on newlines, reads "[sec:N]body" tags, gives untagged
 * lines random start times before the next tag, and makes one text object per line. InitCheck
 * waits for layout, records the widths and sets the heights. Update then re-runs itself each
 * frame, moving lines that have started and hiding those past the left edge. Once all lines are
 * done, onComplete runs. Destroy ends the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text.RegularExpressions;

/// <summary>
/// テキストコメント流しヘルパークラス
/// </summary>
public class DanmakuHelper
{

	/// <summary>
	/// At time 0 a line's left edge sits at x 400. It is done once its right edge passes -400, so
	/// it travels 800 plus its width.
	/// </summary>
	const float startPos = 400f;
	MonoBehaviour mb;

	List<ScrollText> scrollItems = new List<ScrollText>();

	float startTime;
	float lineHeight;
	float scrollSpeed;
	bool skippable;
	/// <summary>
	/// While skippable is set and this returns true, skipSec grows at five times real time, so
	/// scrolling runs six times faster.
	/// </summary>
	System.Func<bool> pressCheck;
	GameObject textPlaceHolder;
	public bool enable = false;
	
	System.Action onComplete;

	public class ScrollText
	{
		public MyBehaviour2DSpriteWithRectTransform go;
		public Text textComponent;
		public RectTransform rtf;
		public float sec;
		public float width;
		
		public ScrollText(MyBehaviour2DSpriteWithRectTransform obj)
		{
			go = obj;
			// Parked far off to the right until InitCheck places it.
			go.transform.localPosition = new Vector3(10000, 0, 0);
			go.transform.localScale = new Vector3(1, 1, 1);
			
			textComponent = go.GetComponent<Text>();
			rtf = go.GetComponent<RectTransform>();
		}
	}


	public DanmakuHelper( MonoBehaviour mb, string text, Font font , Color fontColor , GameObject basePanel ,GameObject textPlaceHolder, GameObject textPrefab, System.Action onComplete, bool skippable, System.Func<bool> pressCheck, int fontSize, float scrollSpeed )
	{
		this.mb = mb;

		string [] lines = text.Split(new char[]{'\n'});
		int i = 0;

		// Group 1 is the text between "[sec:" and the first "]", and group 2 is the rest of the
		// line. For example, "[sec:2.5]hi" gives 2.5 and "hi".
		Regex reg = new Regex(  @"\[sec:(.+?)\](.+?)$" );
		System.Func <string, ResultSetTemp> parse = (string line) => {
			Match match = reg.Match(line);
			if(!match.Success){
				throw new UnityEngine.UnityException ("DanmakuHelper : 時間書式のパースに失敗しました。line=" + line);
			}
			string secstr = match.Groups[1].Value;
			string body = match.Groups[2].Value;
			float sec = 0;
			try{
				sec = float.Parse(secstr, System.Globalization.CultureInfo.InvariantCulture);
			}catch(System.Exception e){
				throw new UnityEngine.UnityException ("DanmakuHelper : 時間のfloatパースに失敗しました。secstr=" + secstr + "\n" + e.ToString());
			}
			return new ResultSetTemp(){ body = body, sec = sec};
		};

		// One list per tagged line after the first, holding the sorted start times of the untagged
		// lines just before that tag.
		List<List<float>> secs = new List<List<float>>();

		bool first = true;
		bool isLast = false;
		i = -1;
		float prev = 0;
		float next = -1;
		int untaggedCount = 0;
		List<float> tmplist = new List<float>();
		foreach(var line in lines){
			i++;

			if(first){

				first = false;
			}else{
				if(i == lines.Length - 1){
					isLast = true;
				}

				if(line.IndexOf('[') != -1){
					var rs = parse(line);

					next = rs.sec;

					for(int k = 0;k < untaggedCount;k++){
						// With prev 2 and a tag at 5, the untagged lines get times from 2 to 4.9.
						// Before the first tag, prev is 0.
						tmplist.Add( UnityEngine.Random.Range(prev , next - 0.1f) );
					}

					tmplist.Sort();
					
					secs.Add (tmplist);
					tmplist = new List<float>();
					untaggedCount = 0;
					prev = next;
			}else{
					if(isLast){
						// Every untagged line needs a later tag to close its group.
						throw new UnityEngine.UnityException ("DanmakuHelper : フォーマットエラーです。最後の要素にはsecタグが必ず必要です。");
					}
					untaggedCount++;
				}
			}
		}

		i = -1;

		int sectionIdx = 0;
		int indexInSection = 0;
		foreach(var line in lines){
			i++;
			var data = new ScrollText(Utils.CreateRTF2DInstance<MyBehaviour2DSpriteWithRectTransform>(textPrefab, textPlaceHolder));
			data.sec = -1f;
			if(line.IndexOf('[') == -1){
				if( i == 0){
					data.sec = 0;
				}else{
					data.sec = secs[sectionIdx][indexInSection];
					indexInSection++;
				}
				data.textComponent.text = line;
			}else{
				var rs = parse(line);

				if(i == 0 && rs.sec != 0){
					rs.sec = 0;
				}
				data.sec = rs.sec;
				data.textComponent.text = rs.body;

				if(i != 0) sectionIdx++; // the first pass opens no group for the first line
				indexInSection = 0;
			}

			data.textComponent.font = font;
			data.textComponent.color = fontColor;
			data.textComponent.fontSize = fontSize;

			scrollItems.Add(data);
		}

		enable = true;
		startTime = Time.time;
		this.textPlaceHolder = textPlaceHolder;
		this.scrollSpeed = scrollSpeed;
		this.onComplete = onComplete;
		this.skippable = skippable;
		this.pressCheck = pressCheck;

		// 初期化チェック
		mb.StartCoroutine(InitCheck());
	}

	/// <summary>
	/// Widths are 0 until layout runs, so this waits to the end of the frame. The loop stops at the
	/// first item that still has zero width.
	/// </summary>
	IEnumerator InitCheck()
	{
		// とりあえずフレーム停止して^非同期で値帰ってくるのを待つ
		yield return new WaitForEndOfFrame();

		bool inited = false;
		// スクロールオブジェクトを初期化していないなら強制初期化
		int i = -1;
		float height = -1;
		float viewHeight = -1;
		foreach(var item in scrollItems)
		{
			i++;

			if(item.rtf.rect.width == 0){
				break;
			}

			if(item.rtf.rect.width != 0){
				inited = true;
			}

		item.width = item.rtf.rect.width;
		item.go.x = 10000;

			if(height == -1){
				height = item.rtf.rect.height;
			}
			if(viewHeight == -1){
				viewHeight = 1600 - height * 2;
			}
			// For height 50, viewHeight is 1500 and the value works out to 1400 - 50·i, so each
			// line sits one height lower. Past the bottom it wraps around: item 29 gives 1451.
			float y = (viewHeight * 100f + ( viewHeight - i * height ) ) % (viewHeight + 1);



			// Moves the value into a 1600-high panel centered at 0. For example, item 0 lands at
			// 1400 - 800 + 50 = 650.
			item.go.y = y - 800 + height;
		}


		if(!inited)
		{
			mb.StartCoroutine(Update());
		}else
		{
			// itemの初期化が済んでいるならアップデートに入る
			mb.StartCoroutine(Update());
		}
	}

	float skipSec = 0f;
	/// <summary>
	/// This is a coroutine started by InitCheck, not Unity's Update message. Each run advances one
	/// frame and starts the next run while enable is set.
	/// </summary>
	IEnumerator Update ()
	{
		if(!enable){
			yield break;
		}
		// 外部入力割り込み
		// 指定IFがnull値でない and コールバックが成功した場合はクリックしたとみなす
		if(skippable && pressCheck != null && pressCheck() ){
			skipSec += Time.deltaTime * 5;
		}
		
		float deltaSec = Time.time - startTime + skipSec;

		bool allFinished = true;
		int i = -1;
		foreach(var item in scrollItems)
		{
			i++;

			var t = item.go;
			if(item.sec > deltaSec){
				allFinished = false;
				continue;
			}
			
			float sec = deltaSec - item.sec;

			float endPos = -400 - item.width * 0.5f;
		
			// For example, with width 200 and speed 100, the line is at x 200 after 3 s and
			// reaches endPos -500 at 10 s.
			item.go.x = startPos + item.width * 0.5f - sec * scrollSpeed;
	
					if(item.go.x < endPos){
						item.go.gameObject.SetActive(false);
					}else{
						allFinished = false;
					}


	
		}

		// onComplete runs only once, because clearing enable stops the loop.
		if(allFinished){

			if(onComplete != null){
				onComplete();
			}
			enable = false;
		}
		
		yield return new WaitForEndOfFrame();

		if(enable)
			mb.StartCoroutine( Update() );
	}

	/// <summary>
	/// Stops the loop without calling onComplete and destroys every child of textPlaceHolder.
	/// </summary>
	public void Destroy()
	{
		enable = false;
		foreach(Transform t in textPlaceHolder.transform)
		{
			GameObject.Destroy(t.gameObject);
		}
		scrollItems = new List<ScrollText>();
	}

	public struct ResultSetTemp{
		public string body;
		public float sec;
	}

}
