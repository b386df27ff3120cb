// Stand-in for the Fello push-notification plug-in (outside code, FelloPush component): device token, overlay
// permission and local notifications. Nothing is sent: each call prints what it was asked and the last local
// notification is kept for tests.
using System;
using UnityEngine;

public class FelloPush : MonoBehaviour {
	/// <summary>Stand-in only: the last scheduled local notification.</summary>
	public string lastMessage { get; private set; }
	public DateTime lastAt { get; private set; }
	public string lastId { get; private set; }

	public string GetDeviceToken() {
		Debug.Log("FelloPush stand-in: device token asked");
		return "stand-in-device-token";
	}

	public bool HasOverlayPermission() {
		Debug.Log("FelloPush stand-in: overlay permission asked");
		return true;
	}

	public void RequestOverlayPermission(bool force) {
		Debug.Log("FelloPush stand-in: overlay permission requested (force " + force + ")");
	}

	public void ScheduleLocalNotification(string message, DateTime at, string id) {
		Debug.Log("FelloPush stand-in: local notification " + id + " at " + at.ToString("u") + ": " + message);
		lastMessage = message;
		lastAt = at;
		lastId = id;
	}
}
