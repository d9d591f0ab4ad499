/*
 * Holds at most one loaded interstitial and turns the SDK's load and full-screen callbacks into
 * three plain Action hooks. The same instance is passed to every InterstitialAd.Load after Renew
 * has cleared the previous ad and its full-screen callback. OnAdLoaded keeps the new ad and
 * attaches a MyFullScreenContentCallback, so dismissal and failure to show come back here. Both of
 * those renew before invoking Closed or Failed, so IsLoaded is already false when the owner
 * reacts.
 */
using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;

namespace FourTwelve2.Droid
{
    public class InterstitialCallbackInherit : InterstitialCallback
    {
        private InterstitialAd _interstitialAd;

        public Action Loaded { get; set; }

        public Action Closed { get; set; }

        public Action Failed { get; set; }

        public bool IsLoaded => _interstitialAd != null;

        public InterstitialCallbackInherit Renew()
        {
            if( _interstitialAd != null )
            {
                // Detaching the callback stops a replaced ad from reaching Closed or Failed later.
                _interstitialAd.FullScreenContentCallback = null;
            }

            _interstitialAd = null;

            return this;
        }

        public void Show( global::Android.App.Activity activity )
        {
            try
            {
                // Does nothing when no ad is loaded, and SDK exceptions are swallowed, so the
                // caller cannot tell whether the ad appeared.
                _interstitialAd?.Show( activity );
            }
            catch
            {
            }
        }


        public override void OnAdLoaded( InterstitialAd interstitialAd )
        {
            _interstitialAd = interstitialAd;
            _interstitialAd.FullScreenContentCallback = new MyFullScreenContentCallback( this );

            // Loaded runs after the ad is stored, so IsLoaded is already true inside the hook.
            Loaded?.Invoke();

            base.OnAdLoaded( interstitialAd );
        }

        public override void OnAdFailedToLoad( LoadAdError p0 )
        {
            _interstitialAd = null;

            Failed?.Invoke();

            base.OnAdFailedToLoad( p0 );
        }

        private void AdDismissed()
        {
            Renew();
            Closed?.Invoke();
        }

        private void AdFailedToShow()
        {
            Renew();
            Failed?.Invoke();
        }


        private sealed class MyFullScreenContentCallback : FullScreenContentCallback
        {
            private InterstitialCallbackInherit _owner;

            public MyFullScreenContentCallback( InterstitialCallbackInherit owner )
            {
                _owner = owner;
            }

            public override void OnAdDismissedFullScreenContent()
            {
                base.OnAdDismissedFullScreenContent();
                _owner.AdDismissed();
            }

            public override void OnAdFailedToShowFullScreenContent( Android.Gms.Ads.AdError p0 )
            {
                base.OnAdFailedToShowFullScreenContent( p0 );
                _owner.AdFailedToShow();
            }
        }
    }
}
