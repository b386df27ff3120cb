// Stand-in for the web view plug-in (outside code, WebViewObject component). No page is shown: each call prints
// what it was asked. SendPageMessage (stand-in only) lets the host deliver a message from the page, such as "close".
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour {
	Action<string> callback;

	/// <summary>Stand-in only: the loaded URL and whether the view is shown.</summary>
	public string url { get; private set; }
	public bool visible { get; private set; }

	public void Init(Action<string> callback) {
		Debug.Log("WebViewObject stand-in: init");
		this.callback = callback;
	}

	public void SetMargins(int left, int top, int right, int bottom) {
		Debug.Log("WebViewObject stand-in: margins " + left + "," + top + "," + right + "," + bottom);
	}

	public void SetVisibility(bool visibility) {
		Debug.Log("WebViewObject stand-in: " + (visibility ? "shown" : "hidden"));
		visible = visibility;
	}

	public void EvaluateJS(string js) {
		Debug.Log("WebViewObject stand-in: evaluate script (" + js.Length + " chars)");
	}

	public void LoadURL(string url) {
		Debug.Log("WebViewObject stand-in: load " + url);
		this.url = url;
	}

	/// <summary>Stand-in only: the page sends msg to the host's callback.</summary>
	public void SendPageMessage(string msg) {
		Debug.Log("WebViewObject stand-in: page says " + msg);
		callback(msg);
	}
}
