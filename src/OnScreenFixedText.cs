/*
 * Shows the string last passed to the static Set in this component's Text on the next Update.
 * Because the state is static, any instance may apply it.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnScreenFixedText : MonoBehaviour
{
	public Text text;
	static bool needUpdate = false;
	static string nextText = null;

	void Update ()
	{
		if (text == null) {
			Debug.LogWarning ("出力先textコンポーネントがインスペクタに設定されていません！");
		}
		
		if (needUpdate) {
			text.text = nextText;
			needUpdate = false;
		}
	}

	public static void Set (string str)
	{
		if (needUpdate) {
			Debug.LogWarning ("同一フレームでOnScreenFixedText.Set()が呼ばれました。無視します。str=" + str);
		}
		nextText = str;
		needUpdate = true;
	}
}
