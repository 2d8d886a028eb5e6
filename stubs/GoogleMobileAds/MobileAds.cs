// Stand-in for the Google Mobile Ads SDK's initialization (an ad service): plain, prints the call.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            Console.WriteLine("ads: initialized " + appId);
        }
    }
}
