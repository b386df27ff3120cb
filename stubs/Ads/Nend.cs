// Stand-in for the nend ad plug-in (outside code, namespace NendUnityPlugin.AD): the banner and icon components
// and the interstitial. Nothing is shown: each prints what it would show.
using UnityEngine;

namespace NendUnityPlugin.AD {
	public class NendAdBanner : MonoBehaviour {
		public void Show() {
			Debug.Log("nend stand-in: shows banner " + name);
		}
	}

	public class NendAdIcon : MonoBehaviour {
		public void Show() {
			Debug.Log("nend stand-in: shows icon " + name);
		}
	}

	public class NendAdInterstitial {
		public static readonly NendAdInterstitial Instance = new NendAdInterstitial();

		public void Load(string apiKey, string spotId) {
			Debug.Log("nend stand-in: loads interstitial spot " + spotId);
		}

		public void Show() {
			Debug.Log("nend stand-in: shows interstitial");
		}
	}
}
