namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;

    /// <summary>
    /// This interface defines methods for handling a banner ad.
    /// </summary>
    internal interface IGoogleMobileAdsBannerClient
    {
        /// <summary>
        /// Creates the banner view.
        /// <param name="position">Position.</param>
        /// </summary>
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        /// <summary>
        /// Loads the ad with default or targeting options.
        /// </summary>
        /// <param name="request">the request to load an ad</param>
        void LoadAd(AdRequest request);

        /// <summary>
        /// Shows the ad.
        /// </summary>
        void ShowBannerView();

        /// <summary>
        /// Hides the ad.
        /// </summary>
        void HideBannerView();

        /// <summary>
        /// Destroys the ad.
        /// </summary>
        void DestroyBannerView();
    }
}
