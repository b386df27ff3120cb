/*
 * Sets up and shows ads from one of three networks chosen by adMode, and decides when a
 * full-screen ad is due. InitAd must run first. It resolves the unit and spot IDs, swapping in
 * AdConsts test values when a test flag is set, creates banners, loads the first interstitial and
 * sets initialized. Game code then calls CountUpAndShowFullscreenAd with a scene. Each scene owns
 * a Counter whose onReached calls ShowFullScreenAd, which picks the network by adMode. The AdMob
 * interstitial reloads itself after each close or failed show.
 */
using ChartboostSDK;
using GoogleMobileAds.Api;
using NendUnityPlugin.AD;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdManager : MonoBehaviour
{
    [Header("開発用参照（触らないでください）")]
    public MainController mainController;

    /// <summary>
    /// Set true at the end of InitAd; ShowIMobilePopup does nothing until then.
    /// </summary>
    private bool initialized;

    [Header("広告設定")]
    public AdManager.AdMode adMode;
    /// <summary>
    /// GetAdMobRequest adds each non-empty entry as an AdMob test device; a null list is allowed
    /// and adds nothing.
    /// </summary>
    public List<string> adMobTestDevices;

    public string androidAdMobBannerUnitID = "YOUR_ANDROID_ADMOB_BANNER_UNIT_ID";
    public string androidAdMobInterstitialUnitID = "YOUR_ANDROID_ADMOB_INTERSTITIAL_UNIT_ID";

    public string iosAdMobBannerUnitID = "YOUR_IOS_ADMOB_BANNER_UNIT_ID";
    public string iosAdMobInterstitialUnitID = "YOUR_IOS_ADMOB_INTERSTITIAL_UNIT_ID";

    /// <summary>
    /// When imobileTestAdMode is set, InitAd overwrites this with the AdConsts test publisher ID,
    /// and the replacement stays for the component's lifetime.
    /// </summary>
    public int imobilePublisherID = 0;
    public bool imobileTestAdMode = false;
    public int iosImobileMediaID = 0;
    public int androidImobileMediaID = 0;
    public int iosImobileBannerSpotID = 0;
    public int iosImobileFullScreenSpotID = 0;
    /// <summary>
    /// In IMobileOnly mode, this picks the icon spot instead of the banner spot for the inline ad,
    /// unless imobileTestAdMode replaces the spot.
    /// </summary>
    public bool androidUseIconAd = true;
    public int androidImobileBannerSpotID = 0;
    public int androidImobileIconSpotID = 0;
    public int androidImobileFullScreenSpotID = 0;

    public bool nendTestAdMode = false;
    /// <summary>
    /// In NendOnly test mode, nendBanner1 and nendIcon1 are overwritten with the test components
    /// before one of them is shown.
    /// </summary>
    public NendAdBanner nendBanner1;
    public NendAdBanner nendTestBanner1;
    public bool useNendIconAd = false;
    public NendAdIcon nendIcon1;
    public NendAdIcon nendTestIcon1;
    /// <summary>
    /// Overwritten with AdConsts test values in NendOnly test mode; InitAd loads the interstitial
    /// with the Android key and spot.
    /// </summary>
    public string iosNendInterstitialApiKey = "YOUR_IOS_NEND_INTERSTITIAL_API_KEY";
    public int iosNendInterstitialSpotID = 0;
    public string androidNendInterstitialApiKey = "YOUR_ANDROID_NEND_INTERSTITIAL_API_KEY";
    public int androidNendInterstitialSpotID = 0;

    #region test

    /// <summary>
    /// Fires onReached once every goal counts; a goal of 0 disables it.
    /// </summary>
    public class Counter
    {
        public int goal;
        public int count;
        public System.Action onReached;

        /// <summary>
        /// Adds amount and, once count reaches goal, resets and fires onReached, returning true
        /// only on that call. With goal 3 and amount 1, three calls return false, false, true.
        /// Overshoot is dropped: with goal 3 and count 2, CountUp(5) makes 7, fires, and leaves 0,
        /// not 4.
        /// </summary>
        public bool CountUp(int amount = 1)
        {
            // With goal 0 the method returns before adding, so count stays frozen and onReached
            // never fires.
            if (this.goal == 0)
                return false;

            this.count += amount;
            if (this.goal > this.count)
                return false;

            this.ForceReqchAndReset();
            return true;
        }

        /// <summary>
        /// Clears count before invoking onReached, so a callback that calls CountUp again starts
        /// from zero. It can also be called directly to fire without reaching goal.
        /// </summary>
        public void ForceReqchAndReset()
        {
            this.count = 0;
            this.onReached?.Invoke();
        }
    }

#pragma warning disable 162


    /// <summary>
    /// Fixed test credentials per network and platform. InitAd reads only the Nend interstitial
    /// pairs and the Android i-mobile PUBLISHER_ID, MEDIA_ID, BANNER_SPOT_ID and WALL_SPOT_ID.
    /// </summary>
    public static class AdConsts
    {
        /// <summary>
        /// An API key paired with its spot ID.
        /// </summary>
        public class ApiKeySpotIdPair
        {
            public string apiKey;
            public int spotID;
        }

        public static class nendTestAds
        {

            //https://www.nendsolution.com/faq/232/
            public static class android
            {
                public static ApiKeySpotIdPair banner320x50 = new ApiKeySpotIdPair { apiKey = "c5b35a228dccee58dd4f058fb516d4b69596bb87", spotID = 3174 };

                public static ApiKeySpotIdPair banner320x100 = new ApiKeySpotIdPair { apiKey = "893545d1ea9716f81c2b50a13cf708f1316e0c80", spotID = 71000 };

                public static ApiKeySpotIdPair banner300x100 = new ApiKeySpotIdPair { apiKey = "1e53b0473a713d2dc5b5813929577d8f354f6636", spotID = 71001 };
                public static ApiKeySpotIdPair banner300x250 = new ApiKeySpotIdPair { apiKey = "49251e423677dce573741d08ef6179022a45ac4f", spotID = 70357 };
                public static ApiKeySpotIdPair banner728x90 = new ApiKeySpotIdPair { apiKey = "02ce94fe558f138be222e23ec952782455fedd1c", spotID = 71002 };
                public static ApiKeySpotIdPair icon = new ApiKeySpotIdPair { apiKey= "0c553f215dc996c76de88eab034471ebc2908beb", spotID = 101282 };
                public static ApiKeySpotIdPair interstitial = new ApiKeySpotIdPair { apiKey = "8c22d9d28510da6582722bdd989a7c386fd7286a", spotID = 213206 };
            }

            public static class iOS
            {
                public static ApiKeySpotIdPair banner320x50 = new ApiKeySpotIdPair { apiKey = "a60d4d290c849e4c20fafcdc6a8a5c33a8ab2b36", spotID = 3172 };

                public static ApiKeySpotIdPair banner320x100 = new ApiKeySpotIdPair { apiKey = "ebe970903f666dfb8bf793e95cf4bd827e7bff02", spotID = 70996 };

                public static ApiKeySpotIdPair banner300x100 = new ApiKeySpotIdPair { apiKey = "255388da1f68e903c86e96b5fe1a7fcb05aa8244", spotID = 70998 };
                public static ApiKeySpotIdPair banner300x250 = new ApiKeySpotIdPair { apiKey = "8813ea1447f66fc64a57d13c0a6b1f1108a9dc48", spotID = 70356 };
                public static ApiKeySpotIdPair banner728x90 = new ApiKeySpotIdPair { apiKey = "2e903bf023fa01e72b944348aec3e8b8b3114f4c", spotID = 70999 };
                public static ApiKeySpotIdPair interstitial = new ApiKeySpotIdPair { apiKey = "30386f5829d5fc5c4d9fc0bfd85c8450df8fdb21", spotID = 213208 };
            }
        }
        public static class imobileTestAds
        {

            public static class android
            {
                public const int PUBLISHER_ID = 34816;

                public const int MEDIA_ID = 135179;

                public const int INTERSTITIAL_SPOT_ID = 342418;
                public const int BANNER_SPOT_ID = 342414;
                public const int BIG_BANNER_SPOT_ID = 342415;
                public const int RECTANGLE_BANNER_SPOT_ID = 342416;
                public const int ICON_SPOT_ID = 342417;
                public const int WALL_SPOT_ID = 342419;
                public const int TEXT_POPUP_SPOT_ID = 342420;
            }
            public static class iOS
            {
                public const int PUBLISHER_ID = 34816;

                public const int MEDIA_ID = 135002;

                public const int INTERSTITIAL_SPOT_ID = 342411;
                public const int BANNER_SPOT_ID = 342407;
                public const int BIG_BANNER_SPOT_ID = 342408;
                public const int RECTANGLE_BANNER_SPOT_ID = 342410;
                public const int TEXT_POPUP_SPOT_ID = 342412;
            }

        }
    }

    /// <summary>
    /// AdMob mode also registers an i-mobile full-screen spot; the other two modes each use one
    /// network.
    /// </summary>
    public enum AdMode
    {
        AdMob,
        IMobileOnly,
        NendOnly
    }

#pragma warning restore 162

    /// <summary>
    /// i-mobile IDs resolved by InitAd, where -1 means not yet set. They stay -1 in NendOnly mode,
    /// and bannerSpotID is set only in IMobileOnly mode.
    /// </summary>
    private int media = -1;
    private int bannerSpotID = -1;
    private int fullscreenSpotID = -1;

    #endregion

    /// <summary>
    /// The current AdMob interstitial. RequestInterstitial replaces it after each close or failed
    /// show, and it is null until InitAd runs in AdMob mode.
    /// </summary>
    InterstitialAd adMobInterstitial;
    string adUnitId;
    string admobInterstitialUnitID;

    [Header("インタースティシャル設定")]
    public int interstitialExpInterval = 9;
    public int ivc_OnBackToMainByEmaki = 1;
    public int ivc_OnEmaki = 3;
    public int ivc_ShareComplete = 1;
    public int ivc_LVUPComplete = 1;
    public int ivc_KawarabanComplete = 2;
    public int ivc_OnIAPPanelOpen = 5;

    /// <summary>
    /// Built lazily by lazyinitInterstitialSceneSetting, with one Counter per InterstitialScene.
    /// </summary>
    public Dictionary<InterstitialScene, Counter> interstitialSceneSettings;

    static Action cs;

    /// <summary>
    /// Calls to LOG are removed at compile time unless LOCAL_DEBUG is defined, so their arguments
    /// are not evaluated either.
    /// </summary>
    [System.Diagnostics.Conditional("LOCAL_DEBUG")]
    public static void LOG(string str, string prefix = "AdManager: ")
    {
        UnityEngine.Debug.Log(prefix + str);
    }

    [System.Diagnostics.Conditional("LOCAL_DEBUG")]
    public static void LOG2(string str, string prefix = "AdManager: verbose: ")
    {
    }

    /// <summary>
    /// Must run once before ads are shown. Each mode first resolves its IDs from the inspector,
    /// then the test flags overwrite them with AdConsts values, and only then are the SDK calls
    /// made with the result.
    /// </summary>
    public void InitAd()
    {
        // Hides the placeholder rectangle, then caches a Chartboost rewarded video at the default
        // location whatever adMode is.
        Utils.FindByCanvas("FrontCanvas/dummy_ad_rect").SetActive(false);
        ChartboostSDK.Chartboost.cacheRewardedVideo(ChartboostSDK.CBLocation.Default);
        switch (this.adMode)
        {
            case AdMode.AdMob:
                {
                    this.adUnitId = androidAdMobBannerUnitID;
                    this.admobInterstitialUnitID = androidAdMobInterstitialUnitID;
                    AdRequest request = this.GetAdMobRequest();
                    // A smart-size banner anchored at the bottom, loaded with the shared
                    // test-device request.
                    BannerView bannerView1 = new BannerView(adUnitId, AdSize.SmartBanner, AdPosition.Bottom);
                    bannerView1.LoadAd(request);

                    // インタースティシャル広告
                    RequestInterstitial();

                    // AdMob mode also registers an i-mobile full-screen spot, which
                    // ShowIMobilePopup uses.
                    this.media = androidImobileMediaID;
                    this.fullscreenSpotID = androidImobileFullScreenSpotID;

                    if (this.imobileTestAdMode)
                    {
                        imobilePublisherID = AdConsts.imobileTestAds.android.PUBLISHER_ID;
                        media = AdConsts.imobileTestAds.android.MEDIA_ID;
                        // Test mode uses the WALL spot as the full-screen spot.
                        fullscreenSpotID = AdConsts.imobileTestAds.android.WALL_SPOT_ID;
                    }
                    IMobileSdkAdsUnityPlugin.registerFullScreen(imobilePublisherID.ToString(), media.ToString(), fullscreenSpotID.ToString());
                    IMobileSdkAdsUnityPlugin.start(this.fullscreenSpotID.ToString());
                    break;
                }
            case AdMode.IMobileOnly:
                {
                    this.media = androidImobileMediaID;
                    // Chooses the icon or the plain banner spot for the inline ad; in test mode
                    // the banner test spot replaces either choice.
                    if (this.androidUseIconAd)
                    {
                        this.bannerSpotID = androidImobileIconSpotID;
                    }
                    else
                    {
                        this.bannerSpotID = androidImobileBannerSpotID;
                    }
                    this.fullscreenSpotID = androidImobileFullScreenSpotID;
                    if (this.imobileTestAdMode)
                    {
                        imobilePublisherID = AdConsts.imobileTestAds.android.PUBLISHER_ID;
                        media = AdConsts.imobileTestAds.android.MEDIA_ID;
                        bannerSpotID = AdConsts.imobileTestAds.android.BANNER_SPOT_ID;
                        fullscreenSpotID = AdConsts.imobileTestAds.android.WALL_SPOT_ID;
                    }

                    IMobileSdkAdsUnityPlugin.inlinieAdOrientation = IMobileSdkAdsUnityPlugin.ImobileSdkAdsInlineAdOrientation.Portrait;
                    // Each spot is registered and then started before the inline one is shown at
                    // top centre. The full-screen spot is only prepared here and is shown later by
                    // ShowFullScreenAd or ShowIMobilePopup.
                    IMobileSdkAdsUnityPlugin.registerInline(imobilePublisherID.ToString(), media.ToString(), bannerSpotID.ToString());
                    IMobileSdkAdsUnityPlugin.start(bannerSpotID.ToString());

                    IMobileSdkAdsUnityPlugin.registerFullScreen(imobilePublisherID.ToString(), media.ToString(), fullscreenSpotID.ToString());
                    IMobileSdkAdsUnityPlugin.start(this.fullscreenSpotID.ToString());

                    IMobileSdkAdsUnityPlugin.show(this.bannerSpotID.ToString(), IMobileSdkAdsUnityPlugin.AdType.Inline, IMobileSdkAdsUnityPlugin.AdAlignPosition.Center, IMobileSdkAdsUnityPlugin.AdValignPosition.Top, true);

                    break;
                }
            case AdMode.NendOnly:
                {
                    // Test mode swaps both platforms' interstitial keys and the banner and icon
                    // components before anything is shown.
                    if (this.nendTestAdMode)
                    {
                        {
                            iosNendInterstitialApiKey = AdConsts.nendTestAds.iOS.interstitial.apiKey;
                            iosNendInterstitialSpotID = AdConsts.nendTestAds.iOS.interstitial.spotID;
                            androidNendInterstitialApiKey = AdConsts.nendTestAds.android.interstitial.apiKey;
                            androidNendInterstitialSpotID = AdConsts.nendTestAds.android.interstitial.spotID;
                        }
                        this.nendBanner1 = this.nendTestBanner1;
                        this.nendIcon1 = this.nendTestIcon1;
                    }
                    // Only one of icon or banner is shown, chosen by useNendIconAd.
                    if (this.useNendIconAd)
                    {
                        this.nendIcon1.Show();
                    }
                    else
                    {
                        this.nendBanner1.Show();
                    }

                    // Loads the interstitial now so ShowFullScreenAd can show it later.
                    NendAdInterstitial.Instance.Load(androidNendInterstitialApiKey, androidNendInterstitialSpotID.ToString());
                    break;
                }
        }
        // Set last, so ShowIMobilePopup stays inactive if any step above throws.
        this.initialized = true;
    }

    /// <summary>
    /// Builds a fresh request on each call, marking the simulator and every non-empty configured ID
    /// as test devices.
    /// </summary>
    private AdRequest GetAdMobRequest()
    {
        var builder = new AdRequest.Builder();

        // テストデバイスを設定。接続しているデバイスのIDはログに表示されます。
        builder.AddTestDevice("SIMULATOR");
        if (this.adMobTestDevices != null)
        {
            foreach (string id in this.adMobTestDevices)
            {
                if (id != string.Empty)
                {
                    builder.AddTestDevice(id);
                }
            }
        }

        // AdRequestをビルドして返します。
        return builder.Build();
    }

    /// <summary>
    /// Creates and loads a new interstitial for admobInterstitialUnitID, which InitAd must have
    /// set. The AdClosed handler destroys the shown ad and requests the next one, so a fresh ad
    /// starts loading after each close.
    /// </summary>
    private void RequestInterstitial()
    {
        // ビルドした広告リクエストを取得。
        AdRequest request = this.GetAdMobRequest();

        // インタースティシャルインスタンスを初期化。
        this.adMobInterstitial = new InterstitialAd(this.admobInterstitialUnitID);
        this.adMobInterstitial.AdClosed += (object sender, EventArgs args) =>
        {
            adMobInterstitial.Destroy();
            this.RequestInterstitial();
        };

        // 初期化したインスタンスに広告リクエストを読み込ませる。
        this.adMobInterstitial.LoadAd(request);
    }

    /// <summary>
    /// Shows the full-screen ad for adMode at once; the Counters call this when a scene's goal is
    /// reached. In AdMob mode adMobInterstitial must exist, so InitAd has to run first.
    /// </summary>
    public void ShowFullScreenAd()
    {
        switch (this.adMode)
        {
            case AdMode.AdMob:
                {
                    if (this.adMobInterstitial.IsLoaded() == true)
                    {
                        this.mainController.ignoreNextOnApplicationPause = true;// 広告表示時にエラーが生じないように制御する
                        this.adMobInterstitial.Show();// インタースティシャル広告の表示
                    }
                    else
                    {
                        // When the ad is not loaded yet, the pending ad is discarded and a new
                        // request starts, so this call shows nothing and a later call may succeed.
                        this.adMobInterstitial.Destroy();
                        RequestInterstitial();
                    }
                    break;
                }
            case AdMode.IMobileOnly:
                {
                    IMobileSdkAdsUnityPlugin.show(this.fullscreenSpotID.ToString());
                    break;
                }
            case AdMode.NendOnly:
                {
                    NendAdInterstitial.Instance.Show();
                    break;
                }
        }

    }

    /// <summary>
    /// Shows the i-mobile full-screen spot directly, bypassing the scene counters; it is ignored
    /// before InitAd.
    /// </summary>
    public void ShowIMobilePopup()
    {
        if (initialized == false)
            return;

        IMobileSdkAdsUnityPlugin.show(this.fullscreenSpotID.ToString());
    }

    #region インタースティシャル制御

    /// <summary>
    /// Each value maps to one inspector interval in lazyinitInterstitialSceneSetting; OnGetExp uses
    /// interstitialExpInterval.
    /// </summary>
    public enum InterstitialScene
    {
        OnGetExp,
        OnBackToMainByEmaki,
        OnEmaki,
        ShareComplete,
        LVUPComplete,
        KawarabanComplete,
        OnIAPPanelOpen,
    }

    /// <summary>
    /// Advances the counter for istScene by amount and returns true when that call reached the goal
    /// and ShowFullScreenAd ran. For example, with ivc_OnEmaki at 3, the third OnEmaki call shows
    /// an ad and returns true.
    /// </summary>
    public bool CountUpAndShowFullscreenAd(InterstitialScene istScene, int amount = 1)
    {
        this.lazyinitInterstitialSceneSetting();
        return this.interstitialSceneSettings[istScene].CountUp(amount);
    }

    /// <summary>
    /// Runs once: the first caller builds the counters from the current inspector values. Every
    /// counter shares one callback to ShowFullScreenAd. Scenes missing from setting are skipped,
    /// and indexing such a scene in CountUpAndShowFullscreenAd would then throw.
    /// </summary>
    void lazyinitInterstitialSceneSetting()
    {
        if (this.interstitialSceneSettings != null)
            return;

        this.interstitialSceneSettings = new Dictionary<InterstitialScene, Counter>();

        System.Action ifReachedShowAd = () => this.ShowFullScreenAd();

        Dictionary<InterstitialScene, int> setting = new Dictionary<InterstitialScene, int>
        {
            { InterstitialScene.OnGetExp, interstitialExpInterval},
            { InterstitialScene.OnBackToMainByEmaki, ivc_OnBackToMainByEmaki},
            { InterstitialScene.OnEmaki, ivc_OnEmaki},
            { InterstitialScene.ShareComplete, ivc_ShareComplete},
            { InterstitialScene.LVUPComplete, ivc_LVUPComplete},
            { InterstitialScene.KawarabanComplete, ivc_KawarabanComplete},
            { InterstitialScene.OnIAPPanelOpen , ivc_OnIAPPanelOpen },
        };

        foreach (InterstitialScene e in Enum.GetValues(typeof(InterstitialScene)))
        {
            if (setting.ContainsKey(e) == false)
                continue;

            this.interstitialSceneSettings[e] = new Counter
            {
                goal = setting[e],
                onReached = ifReachedShowAd,
            };
        }
    }

    /// <summary>
    /// Reads or writes the OnGetExp count, building the counters if needed. A value set at or above
    /// the goal does not fire until the next CountUp: with goal 9 and count set to 12, CountUp(1)
    /// makes 13, fires and resets to 0.
    /// </summary>
    public int interstitialExp {
        get
        {
            this.lazyinitInterstitialSceneSetting();
            return this.interstitialSceneSettings[InterstitialScene.OnGetExp].count;
        }
        set
        {
            this.lazyinitInterstitialSceneSetting();
            this.interstitialSceneSettings[InterstitialScene.OnGetExp].count = value;
        }
    }
    /// <summary>
    /// Checks Counter with goal 3 by logging three CountUp results against the expected false,
    /// false, true; it never touches the ad counters.
    /// </summary>
    public void UNITTEST_CountUpAndShowFullscreenAd()
    {
        Counter testCounter = new Counter
        {
            goal = 3,
            onReached = () => Debug.Log("testCounter Reached!"),
        };

        bool result = false;
        bool expected = false;
        result = testCounter.CountUp(1);
        expected = false;
        Debug.Log("UnitTest 1 result=" + result + ". expected=" + expected + ", " + (expected == result ? "succeed." : "FAILURE!!!"));
        result = testCounter.CountUp(1);
        expected = false;
        Debug.Log("UnitTest 2 result=" + result + ". expected=" + expected + ", " + (expected == result ? "succeed." : "FAILURE!!!"));
        result = testCounter.CountUp(1);
        expected = true;
        Debug.Log("UnitTest 3 result=" + result + ". expected=" + expected + ", " + (expected == result ? "succeed." : "FAILURE!!!"));
    }

    #endregion
}
