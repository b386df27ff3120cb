using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// プロジェクト全体で使う小さな便利関数群
/// </summary>
public static class Utils {

	/// <summary>
	/// latestSec から intervalSec 経過したか。latestSec が -1 なら未実行なので経過扱い。
	/// nowSec が -1 なら Time.time を使う。
	/// </summary>
	public static bool IsTimeOver(float latestSec, float intervalSec, float nowSec = -1) {
		if(nowSec == -1) {
			nowSec = Time.time;
		}
		if(latestSec == -1) {
			return true;
		}
		return nowSec - latestSec >= intervalSec;
	}

	/// <summary>
	/// UnixTime版。latestUnix から intervalSec 経過したか。
	/// </summary>
	public static bool IsTimeOverUT(long latestUnix, long intervalSec) {
		return GetUnixTime() - latestUnix >= intervalSec;
	}

	/// <summary>
	/// 現在のUnixTime（秒、UTC）
	/// </summary>
	public static long GetUnixTime() {
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	/// <summary>
	/// prefab を parent の下に生成して、その T を返す
	/// </summary>
	public static T CreateRTF2DInstance<T>(GameObject prefab, GameObject parent) where T : Component {
		GameObject go = UnityEngine.Object.Instantiate<GameObject>(prefab);
		go.transform.SetParent(parent.transform, false);
		return go.GetComponent<T>();
	}

	/// <summary>
	/// ルート "Canvases" 以下のパスで検索（非アクティブも対象）
	/// </summary>
	public static GameObject FindByCanvas(string path) {
		return new Finder("Canvases").Find(path);
	}

	/// <summary>
	/// EventTrigger にイベントを追加する。EventTrigger が無ければ追加する。
	/// </summary>
	public static void AddEvent(GameObject go, EventTriggerType type, Action<BaseEventData> action) {
		EventTrigger trigger = go.GetComponent<EventTrigger>();
		if(trigger == null) {
			trigger = go.AddComponent<EventTrigger>();
		}
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = type;
		entry.callback.AddListener((ev) => action(ev));
		trigger.triggers.Add(entry);
	}

	public static void SendCustomEventToAnalytics(string eventName, Dictionary<string, object> eventData) {
		UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventData);
	}

	public static void SetUserIdToAnalytics(string userId) {
		UnityEngine.Analytics.Analytics.SetUserId(userId);
	}

	/// <summary>
	/// 秒数を人が読む形にする。例: "1h 2m 3s" / "1時間2分3秒"。0秒以下は空文字。
	/// format は今のところ未使用（呼び出し側は常に null）。
	/// </summary>
	public static string GetTimeHumaniseStr(int sec, string format, SystemLanguage lang) {
		if(sec <= 0) {
			return string.Empty;
		}
		int h = sec / 3600;
		int m = (sec % 3600) / 60;
		int s = sec % 60;
		bool ja = lang == SystemLanguage.Japanese;
		StringBuilder sb = new StringBuilder();
		if(h > 0) {
			sb.Append(h).Append(ja ? "時間" : "h ");
		}
		if(h > 0 || m > 0) {
			sb.Append(m).Append(ja ? "分" : "m ");
		}
		sb.Append(s).Append(ja ? "秒" : "s");
		return sb.ToString();
	}

	/// <summary>
	/// 実行中のプラットフォームのストアページURL
	/// </summary>
	public static string GetStoreLink(long appleId, string androidPackage) {
		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			return "https://itunes.apple.com/app/id" + appleId;
		}
		return "https://play.google.com/store/apps/details?id=" + androidPackage;
	}

	/// <summary>
	/// UTF-8 文字列の SHA-256 を小文字16進で返す
	/// </summary>
	public static string GetSHA256String(string text) {
		byte[] hash = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text));
		return Convert.ToHexString(hash).ToLowerInvariant();
	}
}
