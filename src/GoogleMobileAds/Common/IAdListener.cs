#pragma warning disable 0067

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// This interface is required by the IGoogleMobileAdsBannerClient to notify
    /// the Google Mobile Ads Unity plugin various ad life cycle events.
    /// </summary>
    internal interface IAdListener
    {
        /// <summary>
        /// This method is called when an ad request has successfully loaded an ad.
        /// </summary>
        void FireAdLoaded();

        /// <summary>
        /// Android only: This method is called when an ad request has failed to load.
        /// </summary>
        /// <param name="message">Message.</param>
        void FireAdFailedToLoad(string message);

        /// <summary>
        /// This method gets called when the user clicks the banner to launch a browser, typically starting another activity.
        /// </summary>
        void FireAdOpened();

        /// <summary>
        /// This method gets called when the ad is about to close.
        /// </summary>
        void FireAdClosing();

        /// <summary>
        /// This method gets called when the user returns from the activity.
        /// </summary>
        void FireAdClosed();

        /// <summary>
        /// This method gets called when the user clicks a link that is going to start a new application. For example, launching the Browser, Google Play.
        /// </summary>
        void FireAdLeftApplication();
    }
}
