namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Defines a handler for notification upon purchase completion.
    /// </summary>
    public interface IInAppPurchaseHandler
    {
        /// <summary>
        /// Android ONLY: Implement with the public key for your app. This public key can be found in the
        /// Google Play Developer Console in Services and API > Developer Profile > Licensing and In-app
        /// Billing options.
        /// </summary>
        /// <value>The android public key.</value>
        string AndroidPublicKey
        {
            // Call order per purchase: IsValidPurchase(sku), then OnInAppPurchaseFinished(result).
            // The plugin keeps its resources until result.FinishPurchase() is called.
            get;
        }

        /// <summary>
        /// Validates an in-app purchase before purchase processing is finished.
        /// This method is called before the OnInAppPurchaseFinished method.
        /// </summary>
        /// <param name="sku">Sku.</param>
        bool IsValidPurchase(string sku);

        /// <summary>
        /// When in-app processing has completed, call the FinishPurchase method from your IInAppPurchaseHandler
        /// (that is, from InAppPurchaseFinished method below) to release the resources within the Google Mobile Ads Unity Plugin.
        /// The GMA Unity Plugin holds onto resources after the ad is clicked in order to process the in-app purchase so that the
        /// in-app purchase processing can work even after your game code is no longer running.
        /// </summary>
        /// <param name="result"> Result.</param>
        void OnInAppPurchaseFinished(IInAppPurchaseResult result);
    }
}
