/*
 * Keeps a shared list of log lines and draws them at the top-left with the immediate-mode GUI,
 * with this instance's Update count near the bottom-right. Add turns carriage returns and newlines
 * into spaces so each message takes one row. Once more than maxLines messages have been added,
 * each new one drops the oldest, so at most 32 are kept.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnScreenLog : MonoBehaviour
{
	static int msgCount = 0;
	static List<string> log = new List<string> ();
	static int maxLines = 32;
	static int fontSize = 12;
	int frameCount = 0;

	void Update ()
	{
		frameCount++;
	}

	void OnGUI ()
	{
		GUIStyle style = GUI.skin.GetStyle ("Label");
		style.fontSize = fontSize;
		style.alignment = TextAnchor.UpperLeft;
		style.wordWrap = false;

		var height = 0f;
		var body = string.Empty;
		foreach (var str in log) {
			body += " " + str;
			body += "\n";
			height += style.lineHeight;
		}
		height += 6f;
		GUI.Label (new Rect (0, 0, Screen.width - 1, height), body, style);
		
		height = style.lineHeight + 4f;
		GUI.Label (new Rect (Screen.width - 100, Screen.height - 100, Screen.width - 1, height), frameCount.ToString ());
	}

	public static void Add (string msg)
	{
		var filteredMsg = msg.Replace ("\r", " ");
		filteredMsg = filteredMsg.Replace ("\n", " ");
		log.Add (filteredMsg);
		msgCount++;
		if (msgCount > maxLines) {
			log.RemoveAt (0);
		}
	}
}
