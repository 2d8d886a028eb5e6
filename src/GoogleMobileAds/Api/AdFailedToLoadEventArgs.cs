using System;

namespace GoogleMobileAds.Api
{
    // An ad failed to load event.
    public class AdFailedToLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Text describing why the ad failed to load, passed to event handlers.
        /// </summary>
        public string Message { get; set; }
    }
}
