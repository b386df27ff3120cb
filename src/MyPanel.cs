/*
 * Shows and hides a panel by fading its CanvasGroup alpha with iTween, enabling its child Buttons
 * while open and disabling them during close. Start, Open, Close and CloseImmediate each run
 * ComponentInit first if it has not run yet; when cancellable, it wires a click on the child named
 * clickguard to Close. Open runs the SetInitAction callback on its first call only. Close fades
 * out, then closeCompleteHandler deactivates the object and runs the stored action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("MyComponents/MyPanel")]
[RequireComponent(typeof(CanvasGroup))]
public class MyPanel : MonoBehaviour {

	private CanvasGroup cg;
	private Button[] buttons;
	private Action initAction; //一回だけ最初に呼ぶ処理を保存
	private bool componentInited;

	/// <summary>
	/// 「パネルを開いていい状態か」 
	/// タップした時の状態を見て、勝手に開かないようにしないといけない時はこのプロパティを使う
	/// </summary>
	/// <value><c>true</c> if opened; otherwise, <c>false</c>.</value>
	public bool isOpen = false;

	private bool _inited;
	public bool inited {
		get { return this._inited; }
	}

	private Action onCompleteAction;
	public bool cancellable = true; //タップして消してもいいかどうか
	public float fadeSpeed = 1f;
	
	void Start () {
		//Initなしで実行したらInitを呼ぶ。
		//ただ、MyBehaviourを継承した別のスクリプトと違って継承ベースではないので、Init強制はちょっと難しい。
		//また、開いていない時だって非同期処理などが走り得る。一応フラグで管理してみる。
		if (!this.componentInited) {
			this.ComponentInit();
		}
	}
	/// <summary>
	/// Guarded by componentInited, so the clickguard listener is added once even though several
	/// entry points call this.
	/// </summary>
	private void ComponentInit() {
		if (this.componentInited) {
			return;
		}
		this.cg = this.GetComponent<CanvasGroup>();
		if (this.cancellable) {
			//タップでパネルを消す場合は、
            Utils.AddEvent(this.Find("clickguard"), UnityEngine.EventSystems.EventTriggerType.PointerClick, ( ev ) => {
                this.Close();
            } );
		}
		this.componentInited = true;
	}

	private void SetButtonStatuses(bool enable) {
		// Collected once, inactive children included; Buttons added later are not in the array.
		if (this.buttons == null)
			this.buttons = this.gameObject.GetComponentsInChildren<Button>(true);
		
		foreach(Button btn in this.buttons) {
			btn.interactable = enable;
		}
	}
	/// <summary>
	/// 指定した root より下を、GetComponentList()内の searchpath で指定された符号のように検索します。
	/// </summary>
	/// <returns>The find.</returns>
	/// <param name="path">Path.</param>
	public GameObject Find(string path) {
		return this.transform.Find(path).gameObject;
	}
	/// <summary>
	/// 指定した root より下を、GetComponentList()内の searchpath で指定された符号のように検索します。
	/// </summary>
	/// <returns>The find.</returns>
	/// <param name="path">Path.</param>
	public T Find<T>(string path) where T : Component {
		return this.Find(path).GetComponent<T>();
	}

	public void SetInitAction(Action initAction) {
		this.initAction = initAction;
	}

	public void Open() {
		//Initなしで実行したらInitを呼ぶ。
		//ただ、MyBehaviourを継承した別のスクリプトと違って継承ベースではないので、Init強制はちょっと難しい。
		if (!this.componentInited) {
			this.ComponentInit();
		}

		this.isOpen = true;
		this.SetButtonStatuses(true);

		if (!this._inited) {
			if (this.initAction != null)
				this.initAction();
			this._inited = true;
		}
		// Alpha is zeroed before activation so the panel starts invisible and then fades in.
		this.cg.alpha = 0;
		this.gameObject.SetActive(true);
		iTween.ValueTo( this.gameObject, iTween.Hash( "from",0f, "to",1f, "time",this.fadeSpeed, "onupdate","openUpdateHandler" )); 
	}
	public void openUpdateHandler(object obj) {
		this.cg.alpha = (float)obj;
	}

	public void Close(Action onCompleteAction = null) {
		//Initなしで実行したらInitを呼ぶ。
		//ただ、MyBehaviourを継承した別のスクリプトと違って継承ベースではないので、Init強制はちょっと難しい。
		if (!this.componentInited) {
			this.ComponentInit();
		}
		
		// A null argument leaves any previously stored action in place.
		if (onCompleteAction != null)
			this.onCompleteAction = onCompleteAction;

		this.SetButtonStatuses(false);
		// The tween runs 0 to 1 as in Open and closeUpdateHandler inverts it, so alpha falls from
		// 1 to 0; at 0.25 the alpha is 0.75.
		iTween.ValueTo( this.gameObject, iTween.Hash( "from",0f, "to",1f, "time",this.fadeSpeed, "onupdate","closeUpdateHandler", "oncomplete","closeCompleteHandler" )); 
	}
	public void CloseImmediate() {
		//Initなしで実行したらInitを呼ぶ。
		//ただ、MyBehaviourを継承した別のスクリプトと違って継承ベースではないので、Init強制はちょっと難しい。
		if (!this.componentInited) {
			this.ComponentInit();
		}

		this.gameObject.SetActive(false);
		this.isOpen = false;
	}
	public void closeUpdateHandler(object obj) {
		this.cg.alpha = 1-(float)obj;
	}
	public void closeCompleteHandler() {
		this.CloseImmediate();
		if (this.onCompleteAction != null) {
			this.onCompleteAction();
			this.onCompleteAction = null;
		}
	}
}
