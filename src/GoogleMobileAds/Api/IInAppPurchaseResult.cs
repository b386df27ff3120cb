namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Result of an in-app purchase started from an ad.
    /// </summary>
    public interface IInAppPurchaseResult
    {
        /// <summary>
        /// The product id of the purchased item.
        /// </summary>
        string ProductId
        {
            // Product id of the item bought from the ad. Call FinishPurchase only after the item
            // for this id has been processed.
            get;
        }

        /// <summary>
        /// Releases the resources held for the purchase once processing is done.
        /// </summary>
        void FinishPurchase();
    }
}
