// Stand-in for the SocialConnector share plug-in (outside code): the share sheet. Nothing is shared: it prints
// what it was handed and keeps the last share for tests.
using UnityEngine;

public static class SocialConnector {
	/// <summary>Stand-in only: what the last Share was handed (null after a reset).</summary>
	public static string lastText, lastUrl, lastImagePath;

	static SocialConnector() {
		PlayerLoop.onReset += () => lastText = lastUrl = lastImagePath = null;
	}

	public static void Share(string text, string url, string textureUrl) {
		Debug.Log("SocialConnector stand-in: share \"" + text + "\" " + url + " " + textureUrl);
		lastText = text;
		lastUrl = url;
		lastImagePath = textureUrl;
	}
}
