namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents the positions an AdView may appear at the top or bottom of the screen.
    /// </summary>
    public enum AdPosition
    {
        /// <summary>
        /// Explicit values fix each position's number regardless of declaration order.
        /// </summary>
        Top = 0,
        Bottom = 1,
        TopLeft = 2,
        TopRight = 3,
        BottomLeft = 4,
        BottomRight = 5,
    }
}
