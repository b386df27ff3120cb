// Stand-in for the Google Mobile Ads plug-in (outside code, namespace GoogleMobileAds.Api): AdSize, AdRequest and
// its Builder, BannerView, InterstitialAd. Nothing is shown: each prints what it would show. An interstitial loads
// while online; a shown one closes again at once (AdClosed).
using System;
using UnityEngine;

namespace GoogleMobileAds.Api {
	public class AdSize {
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public class AdRequest {
		public class Builder {
			public Builder AddTestDevice(string deviceId) {
				return this;
			}

			public AdRequest Build() {
				return new AdRequest();
			}
		}
	}

	public class BannerView {
		readonly string adUnitId;
		readonly AdPosition position;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) {
			this.adUnitId = adUnitId;
			this.position = position;
		}

		public void LoadAd(AdRequest request) {
			Debug.Log("AdMob stand-in: shows banner " + adUnitId + " at " + position);
		}
	}

	public class InterstitialAd {
		readonly string adUnitId;
		bool loaded;

		public event EventHandler<EventArgs> AdClosed;

		public InterstitialAd(string adUnitId) {
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) {
			loaded = Application.internetReachability != NetworkReachability.NotReachable;
			Debug.Log("AdMob stand-in: interstitial " + adUnitId + (loaded ? " loaded" : " failed to load (offline)"));
		}

		public bool IsLoaded() {
			return loaded;
		}

		public void Show() {
			Debug.Log("AdMob stand-in: shows interstitial " + adUnitId);
			loaded = false;
			if (AdClosed != null) AdClosed(this, EventArgs.Empty);
		}

		public void Destroy() {
			loaded = false;
		}
	}
}
