// Stand-in for the Chartboost ad plug-in (outside code, namespace ChartboostSDK): Chartboost's rewarded video,
// CBLocation and CBImpressionError. Nothing is shown: it prints what it would show. A shown video completes with
// the reward the stand-in is set to (Chartboost.rewardAmount), then closes; offline it fails to load.
using System;
using UnityEngine;

namespace ChartboostSDK {
	public class CBLocation {
		readonly string name;

		CBLocation(string name) {
			this.name = name;
		}

		public static readonly CBLocation Default = new CBLocation("Default");
		public static readonly CBLocation MainMenu = new CBLocation("MainMenu");

		public override string ToString() {
			return name;
		}
	}

	public enum CBImpressionError {
		InternetUnavailable,
	}

	public static class Chartboost {
		/// <summary>Stand-in only: the reward a completed video gives (10 again after a reset).</summary>
		public static int rewardAmount = 10;

		public static event Action<CBLocation, int> didCompleteRewardedVideo;
		public static event Action<CBLocation> didDismissRewardedVideo;
		public static event Action<CBLocation> didCloseRewardedVideo;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

		static Chartboost() {
			PlayerLoop.onReset += () => {
				didCompleteRewardedVideo = null;
				didDismissRewardedVideo = null;
				didCloseRewardedVideo = null;
				didFailToLoadRewardedVideo = null;
				rewardAmount = 10;
			};
		}

		public static void cacheRewardedVideo(CBLocation location) {
			Debug.Log("Chartboost stand-in: cache rewarded video at " + location);
		}

		public static void showRewardedVideo(CBLocation location) {
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				Debug.Log("Chartboost stand-in: rewarded video at " + location + " failed to load (offline)");
				if (didFailToLoadRewardedVideo != null) didFailToLoadRewardedVideo(location, CBImpressionError.InternetUnavailable);
				return;
			}
			Debug.Log("Chartboost stand-in: shows rewarded video at " + location + ", reward " + rewardAmount);
			if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, rewardAmount);
			if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
		}
	}
}
