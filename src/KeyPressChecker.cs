using UnityEngine;

/// <summary>
/// マウスクリック又はスクリーンタッチを検知します。
/// ヒエラルキー上へインスペクタウィンドウからドラッグ＆ドロップして使います。
/// </summary>
public class KeyPressChecker : MonoBehaviour {

	// Use this for initialization
	private static bool started = false; //このコンポーネントが複数存在するといくつかの挙動が不安定になるのでガード
	/// <summary>
	/// started is static, so a second instance's Start throws; OnDestroy clears it for a scene reload.
	/// </summary>
	void Start () {
		if (started) {
			throw new UnityException("このコンポーネントはヒエラルキー上に二つ存在する必要はありません。");
		} else {
			started = true;
		}
	}
	void OnDestroy () {
		started = false;
	}
	
	private static bool _pressed = false;

	/// <summary>
	/// マウスが押下されたかどうかを返します。
	/// </summary>
	public static bool pressed {
		get { return _pressed; }
	}

	/// <summary>
	/// Stays true from the frame button 0 goes down until the frame it goes up.
	/// </summary>
	void Update () {
		if (Input.GetMouseButtonDown (0)) {
			_pressed = true;
		}
		if (Input.GetMouseButtonUp (0)) {
			_pressed = false;
		}
	}
}
