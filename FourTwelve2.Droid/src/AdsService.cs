/*
 * Configures and starts the Google Mobile Ads SDK for the shared code and answers which ad types
 * may be shown. Initialize builds a RequestConfiguration from the current one and adds test device
 * ids. Through SetMaxAdContentRating it then adds an age-based content rating and child or consent
 * tags, and also sets the two flags that MayPresentAds reads. It then calls MobileAds.Initialize
 * with a CompletionListener. HasInitCompleted stays false until that listener fires, which also
 * posts an AdsInitialized message; AdInterstitial and AdViewRenderer check it before each load.
 */
using Android.Gms.Ads;
using Xamarin.Forms;
using Java.Lang;
using Android.Gms.Ads.Initialization;
using System.Collections.Generic;
using Android.Gms.Ads.Identifier;
using System;
using System.Linq;
using Android.Runtime;

[assembly: Dependency( typeof( FourTwelve2.Droid.AdsService ) )]

namespace FourTwelve2.Droid
{
    [Preserve( AllMembers = true )]
    public class AdsService : IAdsService
    {
        private bool _adsBannerEnabled;
        private bool _adsInterstitialEnabled;

        /// <summary>
        /// Null until Initialize reaches it, and HasInitCompleted treats null as not initialized.
        /// </summary>
        private CompletionListener _initListener;
        // Keep reference to prevent the listener from being garbage collected

        private sealed class CompletionListener : Java.Lang.Object, IOnInitializationCompleteListener
        {
            private readonly IAdsService _service;
            public bool InitComplete { get; private set; }

            public CompletionListener( IAdsService service )
            {
                _service = service;
            }

            public void OnInitializationComplete( IInitializationStatus status )
            {
                // The flag is set before the message is sent, so subscribers that call
                // HasInitCompleted in response already see true.
                InitComplete = true;
                MessagingCenter.Send( _service, "AdsInitialized" );
            }
        }


        public AdsService()
        {
        }


        /// <summary>
        /// The request configuration is assigned before MobileAds.Initialize starts. Any exception
        /// is swallowed. If it happens before SetMaxAdContentRating, both flags keep their default
        /// false; if it happens before the listener is stored, HasInitCompleted stays false.
        /// </summary>
        public void Initialize( int adYear )
        {
            try
            {
                // Starts from the SDK's current configuration when there is one, so settings made
                // elsewhere are kept and only the fields set below change.
                RequestConfiguration.Builder requestCfgBuilder = MobileAds.RequestConfiguration?.ToBuilder() ?? new RequestConfiguration.Builder();

                List<string> testDevices = new List<string>
                {
                    "YOUR_TEST_DEVICE_ID", // test device
                    "1BA4CD35478669EC3C905535B516A565", // Pixel 8 Emulator
                };

                requestCfgBuilder.SetTestDeviceIds( testDevices );
                SetMaxAdContentRating( requestCfgBuilder, adYear );

                MobileAds.RequestConfiguration = requestCfgBuilder.Build();

                // MobileAds.Initialize - initializes the Mobile Ads SDK, must be called before loading any ads

                _initListener = new CompletionListener( this );
                MobileAds.Initialize( global::Android.App.Application.Context, _initListener );

                MobileAdsInitProvider dumm = new MobileAdsInitProvider();
                string dmy = dumm.ToString();

                AdActivity dumm3 = new AdActivity(); // old Plugins
            }
            catch { }
        }

        /// <summary>
        /// An AdType not matched by the switch gets false, as do both types before Initialize has
        /// set the flags.
        /// </summary>
        public bool MayPresentAds( AdType adType )
        {
            switch( adType )
            {
                case AdType.Banner:
                    return _adsBannerEnabled;
                case AdType.Interstitial:
                    return _adsInterstitialEnabled;
            }

            return false;
        }

        public bool HasInitCompleted()
        {
            return _initListener != null && _initListener.InitComplete;
        }


        /// <summary>
        /// Age uses whole years only: adYear 2010 in 2023 gives 13, hence T, whatever the
        /// birthday. 0 means no year given and maps to G. Because the over-120 check comes
        /// last, a future year gives a negative age and returns G, not Unknown.
        /// </summary>
        public AgeRange GetAgeRange( int adYear )
        {
            if( adYear == 0 ) return AgeRange.G;

            int age = DateTime.Today.Year - adYear;

            if( age < 8  )  return AgeRange.G;
            if( age < 13 )  return AgeRange.PG;
            if( age < 18 )  return AgeRange.T;
            if( age > 120 ) return AgeRange.Unknown;

            return AgeRange.MA;
        }


        /// <summary>
        /// Uses the same age bands as GetAgeRange. Age is the current year minus adYear, so a year
        /// 8 before the current one gives 8, which means rating PG, child-directed, and both ad
        /// types on. Unlike GetAgeRange, a future year gives a negative age, falls into the under-8
        /// branch and turns interstitials off.
        /// </summary>
        private void SetMaxAdContentRating( RequestConfiguration.Builder requestCfgBuilder, int adYear )
        {
            if( adYear == 0 )
            {
                // 0 covers incomplete Age-Ranges (less than 8 years of age)
                requestCfgBuilder.SetMaxAdContentRating( RequestConfiguration.MaxAdContentRatingG );
                requestCfgBuilder.SetTagForChildDirectedTreatment( RequestConfiguration.TagForChildDirectedTreatmentTrue );
                _adsBannerEnabled = true;
                _adsInterstitialEnabled = true;
                return;
            }

            int age = DateTime.Today.Year - adYear;

            if ( age < 8 )
            {
                // age < 8: no interstitials
                requestCfgBuilder.SetMaxAdContentRating( RequestConfiguration.MaxAdContentRatingG );
                requestCfgBuilder.SetTagForChildDirectedTreatment( RequestConfiguration.TagForChildDirectedTreatmentTrue );
                _adsBannerEnabled = true;
                _adsInterstitialEnabled = false;
                return;
            }

            if ( age < 13 )
            {
                // implying that 8 <= age < 13.
                requestCfgBuilder.SetMaxAdContentRating( RequestConfiguration.MaxAdContentRatingPg );
                requestCfgBuilder.SetTagForChildDirectedTreatment( RequestConfiguration.TagForChildDirectedTreatmentTrue );
                _adsBannerEnabled = true;
                _adsInterstitialEnabled = true;
                return;
            }
                
            // Teenagers get the under-age-of-consent tag instead of the child-directed tag.
            if ( age < 18 )
            {
                // implying that 13 <= age < 18.
                requestCfgBuilder.SetMaxAdContentRating( RequestConfiguration.MaxAdContentRatingT );
                requestCfgBuilder.SetTagForUnderAgeOfConsent( RequestConfiguration.TagForUnderAgeOfConsentTrue );
                _adsBannerEnabled = true;
                _adsInterstitialEnabled = true;
                return;
            }

            // Ages above 120 set neither a rating nor a tag, so the builder keeps whatever it
            // already had.
            if ( age > 120)
            {
                _adsBannerEnabled = true;
                _adsInterstitialEnabled = true;
                return;
            }

            // no filter for adults
            requestCfgBuilder.SetMaxAdContentRating( RequestConfiguration.MaxAdContentRatingMa );
            requestCfgBuilder.SetTagForUnderAgeOfConsent( RequestConfiguration.TagForUnderAgeOfConsentFalse );
            _adsBannerEnabled = true;
            _adsInterstitialEnabled = true;
        }
    }
}
