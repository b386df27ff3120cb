// Stand-in for the i-mobile ad plug-in (outside code, IMobileSdkAdsUnityPlugin): spot registration, start and show.
// Nothing is shown: each call prints what it would do.
using UnityEngine;

/// <summary>
/// Each call only logs a Debug.Log line naming the spot; publisher and media ids are ignored and no
/// ad appears.
/// </summary>
public static class IMobileSdkAdsUnityPlugin {
	public enum ImobileSdkAdsInlineAdOrientation { Auto, Portrait }
	public enum AdType { Inline }
	public enum AdAlignPosition { Center }
	public enum AdValignPosition { Top }

	public static ImobileSdkAdsInlineAdOrientation inlinieAdOrientation = ImobileSdkAdsInlineAdOrientation.Auto;

	public static void registerInline(string publisherId, string mediaId, string spotId) {
		Debug.Log("i-mobile stand-in: registers inline spot " + spotId + " (" + inlinieAdOrientation + ")");
	}

	public static void registerFullScreen(string publisherId, string mediaId, string spotId) {
		Debug.Log("i-mobile stand-in: registers full-screen spot " + spotId);
	}

	public static void start(string spotId) {
		Debug.Log("i-mobile stand-in: starts spot " + spotId);
	}

	public static void show(string spotId) {
		Debug.Log("i-mobile stand-in: shows spot " + spotId);
	}

	public static void show(string spotId, AdType adType, AdAlignPosition alignPosition, AdValignPosition valignPosition, bool sizeAdjust) {
		Debug.Log("i-mobile stand-in: shows " + adType + " spot " + spotId + " at " + valignPosition + " " + alignPosition);
	}
}
