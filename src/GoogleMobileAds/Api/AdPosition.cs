namespace GoogleMobileAds.Api
{
    // An enumerator representing where a banner ad should be placed on the screen.
    public enum AdPosition
    {
        // Banner position: Top
        Top,
        
        // Banner position: Bottom
        Bottom,

        // Banner position: Top Left
        TopLeft,

        // Banner position: Top Right
        TopRight,

        // Banner position: Bottom Left
        BottomLeft,

        // Banner position: Bottom Right
        BottomRight,

        // Banner position: Center
        Center,
    }
}
