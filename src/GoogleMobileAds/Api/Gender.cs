namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Gender specification for an ad request.
    /// This setting can be used to adjust the ad request based on the app user's
    /// gender. This "Unknown" setting will prevent the ad request from using such
    /// data. To target using the device's user gender, set this value to
    /// "Unknown".
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Unknown is 0, the enum's default value, so an unset field means no gender data.
        /// </summary>
        Unknown,
        Male,
        Female
    }
}
